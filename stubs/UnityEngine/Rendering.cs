// Stand-ins for Unity's rendering, animation, particle, physics-collider and GUI-style objects.
// Nothing is drawn, animated or simulated: these hold the values the game sets and give them back.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A valid 1x1 transparent PNG.
        static readonly byte[] blankPng = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>A texture of downloaded image bytes; the size comes from a PNG or JPEG header when there is one.</summary>
        internal static Texture2D FromBytes(byte[] bytes)
        {
            var texture = new Texture2D(0, 0) { data = bytes };
            if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G') {
                texture.width = BigEndian(bytes, 16, 4);
                texture.height = BigEndian(bytes, 20, 4);
            } else if (bytes.Length > 4 && bytes[0] == 0xFF && bytes[1] == 0xD8) {
                for (int i = 2; i + 9 < bytes.Length && bytes[i] == 0xFF; i += 2 + BigEndian(bytes, i + 2, 2)) {
                    byte marker = bytes[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                        texture.height = BigEndian(bytes, i + 5, 2);
                        texture.width = BigEndian(bytes, i + 7, 2);
                        break;
                    }
                }
            }
            return texture;
        }

        static int BigEndian(byte[] bytes, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = value << 8 | bytes[at + i];
            return value;
        }

        /// <summary>
        /// Returns the bytes last loaded, which may be JPEG, or a fixed 1x1 PNG whatever the
        /// texture's size; Unity encodes the texture's pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() { return data ?? blankPng; }

        /// <summary>Takes PNG or JPEG bytes (as read from a file); false when no size could be read from them.</summary>
        public bool LoadImage(byte[] bytes) { var loaded = FromBytes(bytes); data = bytes; width = loaded.width; height = loaded.height; return width > 0; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader of that name; Unity returns null when no shader has the
        /// name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            mainTexture = source.mainTexture;
            color = source.color;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;

        public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

        public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
    }

    public class Mesh : Object
    {
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
    }

    public class Font : Object {}

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Renderer : Component
    {
        Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial) {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { instance = value; sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer {}

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 1;

        /// <summary>
        /// Takes the first enabled camera found, with no tag check; Unity's Camera.main is the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled); } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float speed { get; set; } = 1;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public bool enabled { get; set; }
        public float length { get { return clip != null ? clip.length : 0; } }
    }

    /// <summary>Holds clips and their states; Play starts nothing, so isPlaying stays false.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public bool playAutomatically { get; set; } = true;
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return false; } }

        /// <summary>The state of that name, made on first use when the object has no such clip.</summary>
        public AnimationState this[string name]
        {
            get
            {
                // Unity's indexer gives null for an unknown name; here a clipless state is added
                // and returned, and it then shows up when the states are enumerated.
                AnimationState state = states.FirstOrDefault(s => s.name == name);
                if (state == null) states.Add(state = new AnimationState { name = name });
                return state;
            }
        }

        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

        public bool Play() { return clip != null || states.Count > 0; }
        public bool Play(string animation) { return GetClip(animation) != null; }
        public bool IsPlaying(string name) { return false; }
        public void Stop() {}
        public void Stop(string name) {}
        public void Rewind() {}
        public void Sample() {}

        public AnimationClip GetClip(string name) { AnimationState s = states.FirstOrDefault(x => x.name == name); return s != null ? s.clip : null; }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip });
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Never plays: isPlaying stays false and Play, Stop and Clear do nothing, where Unity
        /// emits and clears particles.
        /// </summary>
        public bool isPlaying { get { return false; } }
        public void Play() {}
        public void Stop() {}
        public void Clear() {}
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() {}
        public GUIStyle(GUIStyle other) { font = other.font; normal = new GUIStyleState { textColor = other.normal.textColor }; }
        public Font font { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) {}
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720; Unity reports the current window or display size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }
}
