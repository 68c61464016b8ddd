// Stand-in for UnityEngine.Resources. Prefabs are not data here: a prefab comes back as a placeholder
// GameObject named after the last part of its path, carrying the game's MonoBehaviour of that name or
// the one Resources/PrefabScripts.txt names ("<PrefabName> <ScriptClass>" lines, # comments). Each
// serialized reference field of the script (public or [SerializeField]) gets a blank child named after
// the field carrying a blank component of its type (GameObject/Component fields) or a blank asset, and
// each [Serializable] class field a new instance, filled the same way under a part named after the field;
// the placeholder's parts are "blank": Find/GetComponent make what they are asked for. A TextAsset
// reads Resources/<path>.txt, .json or .bytes; other assets are blank objects. Serialized values of a
// prefab's parts that the game's code needs (texts, arrays, wiring, sizes) come from Resources/PrefabValues.txt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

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
        /// "<PrefabName>[/<part path>] <Script>.<member>[.<member or index>...] <values>" (README), or
        /// "<PrefabName>/<part path> active false". Missing parts are made along the path, a missing script added.</summary>
        static List<string[]> values
        {
            get
            {
                if (prefabValues == null) {
                    string table = Path.Combine(folder, "PrefabValues.txt");
                    prefabValues = !File.Exists(table) ? new List<string[]>() : File.ReadAllLines(table).Select(l => l.Trim())
                        .Where(l => l != "" && !l.StartsWith("#")).Select(l => Regex.Matches(l, "\"(?:\\\\.|[^\"\\\\])*\"|\\S+").Cast<Match>().Select(m => m.Value).ToArray()).ToList();
                }
                return prefabValues;
            }
        }

        /// <summary>Whether PrefabValues.txt describes a prefab of that name.</summary>
        internal static bool IsDescribedPrefab(string name) { return values.Any(e => e[0].Split('/')[0] == name); }

        static void SetValues(GameObject go)
        {
            foreach (string[] entry in values.Where(e => e[0].Split('/')[0] == go.name)) {
                int slash = entry[0].IndexOf('/');
                Transform part = slash < 0 ? go.transform : go.transform.Find(entry[0].Substring(slash + 1), true);
                if (entry[1] == "active") { part.gameObject.SetActive(entry[2] == "true"); continue; }
                string[] members = entry[1].Split('.');
                Type script = FindScript(members[0]);
                object target = part.gameObject.Find(script) ?? part.gameObject.AddComponent(script, 0);
                for (int i = 1; i < members.Length - 1; i++)
                    target = target is IList ? ((IList)target)[int.Parse(members[i])] : Member(target, members[i], null);
                Member(target, members.Last(), entry.Skip(2).ToArray(), go, part);
            }
        }

        /// <summary>Reads a field or property (values null), or sets it to the values given.</summary>
        static object Member(object target, string name, string[] values, GameObject root = null, Transform part = null)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = null;
            for (Type t = target.GetType(); field == null && t != null; t = t.BaseType) field = t.GetField(name, flags);
            PropertyInfo property = field == null ? target.GetType().GetProperty(name, flags) : null;
            if (values == null) return field != null ? field.GetValue(target) : property.GetValue(target);
            object value = Value(field != null ? field.FieldType : property.PropertyType, name, values, root, part);
            object old = field != null ? field.GetValue(target) : null;
            GameObject made = old is Component ? ((Component)old).gameObject : old as GameObject;
            if (made != null && made.blank && made.name == name && made != (value is Component ? ((Component)value).gameObject : value as GameObject))
                Object.DestroyImmediate(made); // the blank part Fill made for the field
            if (field != null) field.SetValue(target, value);
            else property.SetValue(target, value);
            return value;
        }

        static object Value(Type type, string name, string[] values, GameObject root, Transform part)
        {
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null && values[0] != "none") {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                Match count = Regex.Match(values[0], "^\\[(\\d+)\\]$");
                for (int i = 0; i < (count.Success ? int.Parse(count.Groups[1].Value) : values.Length); i++)
                    list.Add(count.Success ? Element(element, part.Find(name + "/" + i)) : Value(element, values[i], root));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (values.Length == 1) return Value(type, values[0], root);
            float[] n = values.Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 2 ? new Vector2(n[0], n[1]) : n.Length == 3 ? (object)new Vector3(n[0], n[1], n[2]) : new Vector4(n[0], n[1], n[2], n[3]);
        }

        static object Value(Type type, string value, GameObject root)
        {
            if (value == "none") return null;
            if (value.StartsWith("\"")) return Regex.Unescape(value.Substring(1, value.Length - 2));
            if (value.StartsWith("prefab:")) return Element(type, ((GameObject)Load(value.Substring(7), typeof(GameObject))).transform);
            if (value.StartsWith("part:")) return Element(type, value == "part:" ? root.transform : root.transform.Find(value.Substring(5), true));
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(bool)) return bool.Parse(value);
            return Convert.ChangeType(double.Parse(value, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
        }

        /// <summary>A part as a GameObject or as its component of the type (added when it lacks one), or a new filled instance of a [Serializable] class.</summary>
        static object Element(Type type, Transform part)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return part.gameObject;
            if (typeof(Component).IsAssignableFrom(type)) return part.gameObject.Find(type) ?? (GameObject.Concrete(type) == null ? null : part.gameObject.AddComponent(GameObject.Concrete(type), 0));
            if (!Plain(type)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            object instance = Activator.CreateInstance(type, true);
            Fill(instance, part, 1);
            return instance;
        }

        /// <summary>A [Serializable] class of the game's or a plug-in's, which Unity creates for a serialized field.</summary>
        static bool Plain(Type type)
        {
            return type.IsClass && type.IsSerializable && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && !type.IsGenericType && !(type.Namespace ?? "").StartsWith("System") && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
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

        internal static void Fill(Component script, int depth) { Fill(script, script.transform, depth); }

        /// <summary>Fills a script or a [Serializable] class instance whose blank parts go under <paramref name="host"/>.</summary>
        static void Fill(object script, Transform host, int depth)
        {
            for (Type t = script.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (f.GetValue(script) != null) continue;
                    if (f.FieldType.IsArray) f.SetValue(script, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(script, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType == typeof(string)) f.SetValue(script, "");
                    else if (Plain(f.FieldType) && depth < 7) {
                        object instance = Activator.CreateInstance(f.FieldType, true);
                        f.SetValue(script, instance);
                        Fill(instance, host.Find(f.Name), depth + 1);
                    } else if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    else if (typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && Ancestor(host.parent, f.FieldType) != null)
                        f.SetValue(script, Ancestor(host.parent, f.FieldType)); // a script above in the prefab, as Unity keeps it
                    else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) {
                        Type concrete = f.FieldType == typeof(GameObject) ? null : GameObject.Concrete(f.FieldType);
                        if (f.FieldType != typeof(GameObject) && concrete == null) continue;
                        GameObject part = host.Find(f.Name).gameObject; // made blank, or the one a PrefabValues line made
                        Component c = concrete == null ? null : part.Find(concrete) ?? part.AddComponent(concrete, depth < 2 ? depth + 1 : -1);
                        f.SetValue(script, f.FieldType == typeof(GameObject) ? (object)part : c);
                    } else {
                        f.SetValue(script, Blank(f.FieldType == typeof(Texture) ? typeof(Texture2D) : f.FieldType, f.Name));
                    }
                }
        }
    }
}
