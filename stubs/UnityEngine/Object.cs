// Stand-in for UnityEngine.Object: the base of every engine object (name, the destroyed test,
// Destroy / DestroyImmediate / Instantiate / DontDestroyOnLoad / FindObject(s)OfType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>
        /// Runtime hash codes are not guaranteed unique, so two live objects can share an ID here,
        /// whereas Unity's instance IDs are unique while an object exists.
        /// </summary>
        public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && !this; }

        public override int GetHashCode() { return GetInstanceID(); }

        public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null) && !exists.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = x, yAlive = y;
            if (!xAlive || !yAlive) return !xAlive && !yAlive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        /// <summary>Removed at the end of the frame (after LateUpdate and end-of-frame coroutines).</summary>
        public static void Destroy(Object obj) { if (obj) EngineHost.QueueDestroy(obj); }

        public static void Destroy(Object obj, float t)
        {
            if (t <= 0) Destroy(obj);
            else EngineHost.After(t, () => Destroy(obj));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A Transform passed here destroys its whole GameObject; Unity refuses to destroy a
            // Transform component and logs an error instead.
            if (obj is GameObject) ((GameObject)obj).DestroyNow();
            else if (obj is Transform) ((Transform)obj).gameObject.DestroyNow();
            else if (obj is Component) ((Component)obj).gameObject.RemoveComponent((Component)obj);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject) return Cloner.Clone((GameObject)original);
            if (original is Component) {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Cloner.Clone(((Component)original).gameObject, map);
                return (Object)map[original];
            }
            // Any other object is a memberwise copy, so reference fields such as a Material's
            // offset dictionary stay shared with the original, unlike Unity, which duplicates the
            // object's data.
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        /// <summary>Active objects of the scene and their enabled-or-not components.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineHost.AllObjects(false)) {
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
