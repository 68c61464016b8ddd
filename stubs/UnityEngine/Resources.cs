// Stand-in for UnityEngine.Resources. Prefabs are not data here: a prefab comes back as a placeholder
// GameObject named after the last part of its path, carrying the game's MonoBehaviour of that name or
// the one Resources/PrefabScripts.txt names ("<PrefabName> <ScriptClass>" lines, # comments). Each
// serialized reference field of the script (public or [SerializeField]) gets a blank child named after
// the field carrying a blank component of its type (GameObject/Component fields) or a blank asset;
// the placeholder's parts are "blank": Find/GetComponent make what they are asked for. A TextAsset
// reads Resources/<path>.txt, .json or .bytes; other assets are blank objects. Serialized values of a
// prefab's parts that the game's code needs (sizes it divides by) come from Resources/PrefabValues.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static Dictionary<string, string> prefabScripts;
        static List<string[]> prefabValues;
        static readonly Dictionary<string, Type> scripts = new Dictionary<string, Type>();

        static string folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset) return asset;
            string name = path.Split('/').Last();
            string file = new[] { ".txt", ".json", ".bytes" }.Select(x => Path.Combine(folder, path + x)).FirstOrDefault(File.Exists);
            if (type.IsAssignableFrom(typeof(TextAsset)) && file != null)
                asset = new TextAsset { name = name, data = File.ReadAllBytes(file) };
            else if (type == typeof(TextAsset))
                asset = null;
            else if (type.IsAssignableFrom(typeof(GameObject)))
                asset = Placeholder(name);
            else if (typeof(Component).IsAssignableFrom(type))
                asset = Placeholder(name).GetComponent(type);
            else
                asset = Blank(type == typeof(Texture) ? typeof(Texture2D) : type, name);
            return loaded[key] = asset;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(c => c.GetParameters().Length > 0)) {
                if (type == typeof(Texture2D)) return new Texture2D(0, 0) { name = name };
                if (type == typeof(Material)) return new Material((Shader)null) { name = name };
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        static Type ScriptFor(string prefabName)
        {
            if (prefabScripts == null) {
                prefabScripts = new Dictionary<string, string>();
                string table = Path.Combine(folder, "PrefabScripts.txt");
                if (File.Exists(table))
                    foreach (string line in File.ReadAllLines(table).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#"))) {
                        int space = line.LastIndexOfAny(new[] { ' ', '\t' });
                        if (space > 0) prefabScripts[line.Substring(0, space).Trim()] = line.Substring(space + 1);
                    }
            }
            string script;
            if (!prefabScripts.TryGetValue(prefabName, out script)) script = prefabName;
            return FindScript(script);
        }

        static Type FindScript(string script)
        {
            Type found;
            if (scripts.TryGetValue(script, out found)) return found;
            return scripts[script] = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => (t.FullName == script || t.Name == script) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
        }

        static GameObject Placeholder(string name)
        {
            var go = new GameObject(name, true) { blank = true };
            Type script = ScriptFor(name);
            if (script != null) Fill(go.AddComponent(script), 0);
            foreach (Renderer renderer in go.GetComponents<Renderer>()) renderer.sharedMaterial = new Material((Shader)null) { name = name };
            SetValues(go);
            return go;
        }

        /// <summary>Sets the values Resources/PrefabValues.txt gives the placeholder's parts, one per line:
        /// "<PrefabName>/<part path> <Script>.<field or property> <numbers>" (one number, or those of a Vector2/3/4).</summary>
        static void SetValues(GameObject go)
        {
            if (prefabValues == null) {
                string table = Path.Combine(folder, "PrefabValues.txt");
                prefabValues = !File.Exists(table) ? new List<string[]>() : File.ReadAllLines(table).Select(l => l.Trim())
                    .Where(l => l != "" && !l.StartsWith("#")).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
            }
            foreach (string[] entry in prefabValues.Where(e => e[0].Split('/')[0] == go.name)) {
                int slash = entry[0].IndexOf('/'), dot = entry[1].LastIndexOf('.');
                Transform part = slash < 0 ? go.transform : go.transform.Find(entry[0].Substring(slash + 1));
                Component c = part.GetComponent(FindScript(entry[1].Substring(0, dot)));
                float[] n = entry.Skip(2).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                object value = n.Length == 1 ? n[0] : n.Length == 2 ? new Vector2(n[0], n[1]) : n.Length == 3 ? (object)new Vector3(n[0], n[1], n[2]) : new Vector4(n[0], n[1], n[2], n[3]);
                string member = entry[1].Substring(dot + 1);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo field = c.GetType().GetField(member, flags);
                if (field != null) field.SetValue(c, value);
                else c.GetType().GetProperty(member, flags).SetValue(c, value);
            }
        }

        /// <summary>Gives the serialized reference fields of a placeholder's script blank parts (three levels deep),
        /// and its empty arrays, lists and strings the values a loaded prefab has.</summary>
        static Component Ancestor(Transform t, Type type)
        {
            for (; t != null; t = t.parent) {
                Component c = t.gameObject.Find(type);
                if (c != null) return c;
            }
            return null;
        }

        internal static void Fill(Component script, int depth)
        {
            for (Type t = script.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (f.GetValue(script) != null) continue;
                    if (f.FieldType.IsArray) f.SetValue(script, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(script, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType == typeof(string)) f.SetValue(script, "");
                    else if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    else if (typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && Ancestor(script.transform.parent, f.FieldType) != null)
                        f.SetValue(script, Ancestor(script.transform.parent, f.FieldType)); // a script above in the prefab, as Unity keeps it
                    else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) {
                        Type concrete = f.FieldType == typeof(GameObject) ? null : GameObject.Concrete(f.FieldType);
                        if (f.FieldType != typeof(GameObject) && concrete == null) continue;
                        var part = new GameObject(f.Name, true) { blank = true };
                        script.transform.Attach(part.transform);
                        Component c = concrete == null ? null : part.Find(concrete) ?? part.AddComponent(concrete, depth < 2 ? depth + 1 : -1);
                        f.SetValue(script, f.FieldType == typeof(GameObject) ? (object)part : c);
                    } else {
                        f.SetValue(script, Blank(f.FieldType == typeof(Texture) ? typeof(Texture2D) : f.FieldType, f.Name));
                    }
                }
        }
    }
}
