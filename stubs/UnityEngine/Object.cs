// Stand-in for Unity's Object and Resources (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        int id;
        string m_ObjectName = "";
        internal bool destroyed, dying, destroyPending;

        public Object()
        {
            Init();
        }

        internal void Init()
        {
            id = ++nextId;
            Engine.live[id] = this;
        }

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : m_ObjectName;
            set
            {
                if (this is Component c && c.gameObject is not null) c.gameObject.name = value;
                else m_ObjectName = value ?? "";
            }
        }

        public int GetInstanceID() => id;

        internal void MarkDestroyed()
        {
            destroyed = true;
            Engine.live.Remove(id);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.destroyed;
            if (b is null) return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => id;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0f) Engine.timed.Add((Time.time + t, obj));
            else if (!obj.destroyPending)
            {
                obj.destroyPending = true;
                Engine.pending.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>
        /// Does nothing here; Unity moves the root object into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, false, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, false, position, rotation);
    }

    public static partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Live<T>().ToArray();
    }
}
