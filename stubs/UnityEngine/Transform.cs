// Stand-in for Unity's Transform (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => parentTransform is null ? m_LocalPosition : parentTransform.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => m_LocalPosition = parentTransform is null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                var m = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one) * localToWorldMatrix;
                return new Vector3(m.m00, m.m11, m.m22);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return parentTransform is null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent => parentTransform;

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentTransform is not null) t = t.parentTransform;
                return t;
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.IsChildOf(this))
            {
                System.Console.Error.WriteLine($"SetParent: '{parent.name}' is '{name}' or one of its children.");
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent is null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.SyncTree(gameObject);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal void SetParentRaw(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public Transform Find(string n) => Find(n.Split('/'), 0);

        Transform Find(string[] parts, int i)
        {
            foreach (var child in children)
            {
                if (child.name != parts[i]) continue;
                var hit = i == parts.Length - 1 ? child : child.Find(parts, i + 1);
                if (hit is not null) return hit;
            }
            return null;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, parent)) return true;
            }
            return false;
        }
    }
}
