// Namespaces the game only imports (nothing in them is used): Prime31's REST kit and its MiniJSON copy,
// and the binary stream helpers. Each needs one type so the namespace exists.
namespace P31RestKit { internal static class NamespaceMarker {} }
namespace P31RestKit.MiniJSON { internal static class NamespaceMarker {} }
namespace BinaryWriterNoAlloc { internal static class NamespaceMarker {} }
namespace BinaryStream { internal static class NamespaceMarker {} }
