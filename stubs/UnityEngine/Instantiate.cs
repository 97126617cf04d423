// Stand-in for Unity's Object.Instantiate cloning (UnityEngine): copies what Unity would serialize; written for this
// mod's tests; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null) return CloneAsset(original, map);

            var clone = Build(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            var src = source.transform;
            if (position.HasValue)
            {
                t.SetParentRaw(parent);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent is null || worldPositionStays)
            {
                t.localPosition = src.position;
                t.localRotation = src.rotation;
                t.localScale = src.lossyScale;
                t.SetParent(parent, true);
            }
            else
            {
                t.SetParentRaw(parent);
            }
            Engine.SyncTree(clone);
            return map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                if (child.destroyed) continue;
                Build(child.gameObject, map).transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static Object CloneAsset(Object original, Dictionary<Object, Object> map)
        {
            Object copy = original switch
            {
                Material m => new Material(m),
                Mesh mesh => mesh.Copy(),
                _ => (Object)New(original.GetType()),
            };
            if (!(copy is Material || copy is Mesh))
            {
                map[original] = copy;
                CopyFields(original, copy, map);
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static object New(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            var o = RuntimeHelpers.GetUninitializedObject(type);
            (o as Object)?.Init();
            return o;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                list.AddRange(t.GetFields(Fields).Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
                    (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)));
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Every struct counts as serializable here, while Unity serializes only structs marked
            // Serializable plus its own built-in value types.
            if (t.IsValueType) return true;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly &&
                   !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        static bool Plain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            if (plainCache.TryGetValue(t, out bool plain)) return plain;
            plainCache[t] = false;
            plain = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => Plain(f.FieldType));
            return plainCache[t] = plain;
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    // A null reference stays null, whereas Unity gives a null field of a
                    // Serializable class a new default instance when cloning.
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return value;
                case Array array:
                    var element = array.GetType().GetElementType();
                    if (Plain(element)) return array.Clone();
                    var newArray = Array.CreateInstance(element, array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map, depth), i);
                    return newArray;
            }
            var type = value.GetType();
            if (Plain(type)) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Copy(item, map, depth));
                return list;
            }
            if (type.IsValueType)
            {
                CopyFields(value, value, map, depth);
                return value;
            }
            if (depth >= 10) return null;
            // The copy keeps the value's runtime type, while Unity, without SerializeReference,
            // rebuilds such a field as its declared type and drops the derived part.
            var copy = New(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
