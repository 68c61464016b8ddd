// Stand-in for UnityEngine.Transform: the hierarchy (parent, children, Find by path, enumeration)
// and local/world position, rotation and scale. On a blank placeholder part Find makes the
// children it is asked for (see Resources).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public Transform root { get { return parentTransform != null ? parentTransform.root : this; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            GameObject go = gameObject;
            bool before = go.activeInHierarchy;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else if (!go.isAsset) EngineHost.roots.Remove(go);
            parentTransform = parent;
            go.isAsset = false;
            if (parent != null) parent.children.Add(this);
            else EngineHost.roots.Add(go);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 s = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(worldScale.x, s.x), Div(worldScale.y, s.y), Div(worldScale.z, s.z));
            }
            if (before != go.activeInHierarchy) GameObject.Activate(go, !before);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        /// <summary>Attaches a freshly made part without any messages (building placeholders and copies).</summary>
        internal void Attach(Transform child)
        {
            child.parentTransform = this;
            child.gameObject.isAsset = false;
            children.Add(child);
        }

        public Transform Find(string name) { return Find(name, false); }

        /// <summary>On a blank part, makes the missing parts, but one named as a prefab of PrefabValues.txt (the prefab the
        /// code adds, e.g. a menu's Back) only when makePrefabParts (the prefab's own lines).</summary>
        internal Transform Find(string name, bool makePrefabParts)
        {
            Transform t = this;
            foreach (string part in name.Split('/')) {
                Transform next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null) {
                    if (!t.gameObject.blank || !makePrefabParts && Resources.IsDescribedPrefab(part)) return null;
                    var made = new GameObject(part, true) { blank = true };
                    t.Attach(made.transform);
                    next = made.transform;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// A root object always gives 0 here; Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentTransform != null ? parentTransform.children.IndexOf(this) : 0; }

        public void SetAsLastSibling()
        {
            // A root object stays where it is in this stub, while Unity moves it after the scene's
            // other root objects.
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        /// <summary>
        /// Scales multiply axis by axis up the chain and ignore the rotations between levels, and
        /// TransformPoint applies this combined scale before the full rotation. Unity composes each
        /// level's matrix, so results differ under a rotated, non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale; }
        }

        public Quaternion rotation
        {
            get { return parentTransform != null ? parentTransform.rotation * localRotation : localRotation; }
            set { localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
        }

        public Vector3 position
        {
            get { return parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(rotation) * (point - position), s = lossyScale;
            return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
        }

    }
}
