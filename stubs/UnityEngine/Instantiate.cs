// Stand-in for Unity's Instantiate of a GameObject: a deep copy of the hierarchy. Every field of every
// copied component (the whole class chain, private too) is copied; references to objects inside the
// original point to their copies; arrays, List<T>s, delegates and [Serializable] objects are copied likewise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static GameObject Clone(GameObject original)
        {
            return Clone(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        public static GameObject Clone(GameObject original, Dictionary<object, object> map)
        {
            GameObject copy = Copy(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)).ToList()) RemapFields(c, map);
            copy.isAsset = false;
            EngineHost.roots.Add(copy);
            if (copy.activeInHierarchy) GameObject.Activate(copy, true);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var go = new GameObject(original.name, true) { layer = original.layer, tag = original.tag, isStatic = original.isStatic, blank = original.blank };
            if (!original.activeSelf) go.SetActive(false);
            map[original] = go;
            map[original.transform] = go.transform;
            Transform t = go.transform, from = original.transform;
            t.localPosition = from.localPosition;
            t.localRotation = from.localRotation;
            t.localScale = from.localScale;
            foreach (Component c in original.components) {
                if (c is Transform) continue;
                var clone = (Component)c.ShallowCopy();
                clone.gameObject = go;
                if (clone is MonoBehaviour) { ((MonoBehaviour)clone).awoken = false; ((MonoBehaviour)clone).started = false; }
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in from.children) t.Attach(Copy(child.gameObject, map).transform);
            return go;
        }

        /// <summary>
        /// Unity's Instantiate copies only serialized fields, so a clone's private non-serialized
        /// fields and its delegates start at their defaults there. Here every field keeps the
        /// original's value, remapped into the copy.
        /// </summary>
        static void RemapFields(object target, Dictionary<object, object> map)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.FieldType.IsPrimitive || f.FieldType == typeof(string)) continue;
                    object value = f.GetValue(target), mapped = Remap(value, map);
                    if (!ReferenceEquals(value, mapped)) f.SetValue(target, mapped);
                }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            object known;
            if (map.TryGetValue(value, out known)) return known;
            if (value is Object) return value;
            Type type = value.GetType();
            if (value is Array) {
                var array = (Array)((Array)value).Clone();
                map[value] = array;
                if (!type.GetElementType().IsValueType) for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            if (value is Delegate) {
                Delegate[] parts = ((Delegate)value).GetInvocationList();
                if (!parts.Any(d => d.Target != null && map.ContainsKey(d.Target))) return value;
                return Delegate.Combine(parts.Select(d => d.Target != null && map.ContainsKey(d.Target)
                    ? Delegate.CreateDelegate(d.GetType(), map[d.Target], d.Method) : d).ToArray());
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly) {
                object copy = memberwiseClone.Invoke(value, null);
                map[value] = copy;
                RemapFields(copy, map);
                return copy;
            }
            return value;
        }
    }
}
