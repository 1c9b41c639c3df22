// Stand-in for the Unity engine API (not Unity's code): Object, its destroy/copy rules, and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string _name = "";
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool pendingDestroy;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // Destroy is carried out at the end of the frame; until then the object still compares non-null.
        public static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here, while Unity refuses it with an
            // error in the log.
            if (obj == null || obj.pendingDestroy || obj is Transform) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Subtree())
                {
                    g.pendingDestroy = true;
                    foreach (Component c in g.components) c.pendingDestroy = true;
                }
            }
            else obj.pendingDestroy = true;
            Engine.pendingDestroys.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any GameObject is marked, even a child, whereas Unity applies DontDestroyOnLoad only
            // to root GameObjects and warns otherwise.
            if (go != null) go.dontDestroy = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Clone(original, position, rotation, parent);
    }

    // Deep copy of a GameObject tree: same component types (constructors run), then the fields Unity would serialize.
    static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            // Assets such as a Material or Sprite make this throw, unlike Unity, which also copies
            // Objects that are neither GameObjects nor Components.
            if (srcRoot == null) throw new ArgumentException("Instantiate: the original is null or neither a GameObject nor a Component.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginDefer();
            try
            {
                GameObject root = CloneTree(srcRoot, null, map);
                root._name = srcRoot._name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map)
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
                Transform t = root.transform;
                if (parent != null) t.SetParent(parent, false);
                t.position = position;
                t.rotation = rotation;
                return original is GameObject ? root : (Object)map[original];
            }
            finally { Engine.EndDefer(); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src._name, src.transform is RectTransform);
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Transform child in src.transform._children.ToArray()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (ShouldCopy(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        // Stand-in types copy every field not marked [NonSerialized]; game types follow Unity's serialization rule.
        static bool ShouldCopy(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) return false;
            if (f.DeclaringType.Assembly == stubs) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == stubs) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericType) return false;
            string asm = t.Assembly.GetName().Name;
            return t.IsDefined(typeof(SerializableAttribute), false) && !asm.StartsWith("System") && !asm.StartsWith("Microsoft") && asm != "mscorlib" && asm != "netstandard";
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null field stays null in the copy, whereas Unity's serializer gives a field of a
            // [Serializable] class type a fresh instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) list.Add(CopyValue(item, map));
                return list;
            }
            if (!Serializable(t)) return v;
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map);
            return n;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    }
}
