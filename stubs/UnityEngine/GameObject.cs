// Stand-in for Unity's GameObject (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        /// <summary>
        /// Any tag and any layer number are accepted here; Unity rejects a tag missing from its tag
        /// list and a layer outside 0 to 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t is not null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag || t.gameObject.isAsset) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.SyncTree(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
            {
                foreach (var g in child.gameObject.Tree()) yield return g;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException($"AddComponent: '{componentType}' is not a component type that can be added.");
            }
            // No RequireComponent dependencies are added, and a second Transform or a duplicate of
            // a DisallowMultipleComponent type is not refused, unlike Unity.
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour b) Engine.Sync(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed) return t;
            }
            return default;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => Children<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Children<T>(includeInactive).ToArray();

        IEnumerable<T> Children<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in GetComponents<T>()) yield return c;
            foreach (var child in transform.children.ToArray())
            {
                foreach (var c in child.gameObject.Children<T>(includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is not null; t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
