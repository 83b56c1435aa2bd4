// Stand-in for the Unity engine: the base Object (destroyed equals null, Destroy, Instantiate as a deep copy, FindObjectsOfType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's base object: a destroyed object compares equal to null and tests
    /// false, and Instantiate copies the source's whole GameObject hierarchy by reflection,
    /// pointing references into it at the copies.
    /// </summary>
    public class Object
    {
        private string _name = string.Empty;
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? string.Empty; }
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other == null ? destroyed : ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- destruction ----

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Destroys the object at the end of the frame once t seconds have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// Only a GameObject is accepted here, and a Component throws InvalidCastException, unlike
        /// Unity, which also takes a component and keeps its GameObject's root.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- finding ----

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.LiveObjectsOfType(type, false)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        /// <summary>Every active object of the type, in an array whose element type is that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Engine.LiveObjectsOfType(type, false).ToList();
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.LiveObjectsOfType(typeof(T), false).Cast<T>().ToArray();

        // ---- instantiation ----

        public static Object Instantiate(Object original) => Clone(original, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

        /// <summary>
        /// Copies the whole hierarchy of the original's GameObject: public and [SerializeField]
        /// fields (and public auto-properties) of every component, with references into the copied
        /// hierarchy pointing at the copies. Returns the copy of the original (same runtime type).
        /// The copy wakes after everything is filled in.
        /// </summary>
        private static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject copy;
            Engine.SuspendActivation();
            try
            {
                copy = CopyObject(source, null, map, pairs);
                copy.name = source.name + "(Clone)";
                Transform st = source.transform, ct = copy.transform;
                ct.localPosition = position ?? st.position;
                ct.localRotation = rotation ?? st.rotation;
                ct.localScale = st.localScale;
                foreach (var pair in pairs) CopyMembers(pair.from, pair.to, map);
            }
            finally
            {
                Engine.ResumeActivation();
            }
            copy.RefreshActivation();
            return (Object)map[original];
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<object, object> map,
            List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            copy.activeSelfField = source.activeSelfField;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (parent != null)
            {
                copy.transform.SetParentRaw(parent);
                copy.transform.localPosition = source.transform.localPosition;
                copy.transform.localRotation = source.transform.localRotation;
                copy.transform.localScale = source.transform.localScale;
            }
            foreach (Component c in source.components)
            {
                Component cc = c is Transform ? copy.transform : copy.AddComponentRaw(c.GetType());
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (Transform child in source.transform.children.ToArray())
                CopyObject(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        private static void CopyMembers(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Transform) return;
            if (from is Behaviour fb) ((Behaviour)to).enabledField = fb.enabledField;
            foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static readonly Dictionary<Type, FieldInfo[]> _serialized = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public fields, [SerializeField] fields and the backing fields of public auto-properties.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (_serialized.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    bool take = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    // Backing fields of public get/set auto-properties are copied too, unlike
                    // Unity, which does not serialize properties.
                    if (!take && f.Name.StartsWith("<") && f.Name.EndsWith(">k__BackingField"))
                    {
                        PropertyInfo p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1),
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                        take = p != null && p.GetMethod != null && p.GetMethod.IsPublic && p.SetMethod != null && p.SetMethod.IsPublic;
                    }
                    if (take) list.Add(f);
                }
            }
            return _serialized[type] = list.ToArray();
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case string _: return value;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (map.TryGetValue(value, out object done)) return done;
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // A plain data object (an event delegate, a status effect): copied field by field.
            object plain = RuntimeHelpers.GetUninitializedObject(type);
            // Any other class is copied whether it is [Serializable] or not, with every field,
            // private ones too, and an object reached twice is copied once and stays shared. Unity
            // copies only serializable classes and their serialized fields, and duplicates a plain
            // object at each reference.
            map[value] = plain;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(plain, CopyValue(f.GetValue(value), map));
            }
            return plain;
        }
    }
}
