// Stand-in for the Unity engine: GameObject (components, activation, Find, SendMessage/BroadcastMessage).
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only DontRequireReceiver is declared, with Unity's value 1. Unity also has RequireReceiver,
    /// with the value 0.
    /// </summary>
    public enum SendMessageOptions
    {
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isTemplate;
        internal bool dontDestroyOnLoad;
        private readonly Transform _transform;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            isTemplate = Engine.creatingTemplate;
            _transform = new Transform();
            _transform.gameObjectField = this;
            components.Add(_transform);
            Engine.objects.Add(this);
            RefreshActivation();
        }

        public Transform transform => _transform;
        public string tag { get; set; }
        public int layer { get; set; }
        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; g != null; g = g._transform.parentField?.gameObjectField)
                {
                    if (!g.activeSelfField || g.isTemplate || g.destroyed) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            RefreshActivation();
        }

        /// <summary>Wakes the scripts of this object and its children as their state now asks.</summary>
        internal void RefreshActivation()
        {
            if (Engine.activationSuspended > 0 || destroyed) return;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.RefreshState();
            }
            foreach (Transform child in _transform.children.ToArray()) child.gameObjectField.RefreshActivation();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { rc.m_Type0, rc.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null) AddComponent(required);
                }
            }
            Component c = AddComponentRaw(componentType);
            if (c is MonoBehaviour mb && Engine.activationSuspended == 0) mb.RefreshState();
            return c;
        }

        /// <summary>Adds a component without its required ones and without waking it.</summary>
        internal Component AddComponentRaw(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            // Unity's serializer gives a serialized string field "" rather than null.
            foreach (FieldInfo f in componentType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(string) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && f.GetValue(c) == null) f.SetValue(c, "");
            }
            c.gameObjectField = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in InChildren<T>(includeInactive)) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        internal IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in components.ToArray())
            {
                if (c is T t) yield return t;
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                foreach (T t in child.gameObjectField.InChildren<T>(includeInactive)) yield return t;
            }
        }

        // ---- messages ----

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the method of that name (0 or 1 parameter, private too) on every script here.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is never read, so a missing receiver is skipped silently. Unity
            // instead logs an error when the options are SendMessageOptions.RequireReceiver.
            if (destroyed || !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                var method = Engine.FindMessage(c.GetType(), methodName, value);
                if (method == null) continue;
                object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
                Engine.Call(c, method, args);
            }
        }

        /// <summary>SendMessage to this object and all its active descendants.</summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
            foreach (Transform child in _transform.children.ToArray())
            {
                if (!child.gameObjectField.destroyed) child.gameObjectField.BroadcastMessage(methodName, options);
            }
        }

        // ---- finding ----

        /// <summary>The first active object of that name; "A/B" names B under a parent A.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.objects.ToArray())
            {
                if (g.activeInHierarchy && g.MatchesPath(name)) return g;
            }
            return null;
        }

        private bool MatchesPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string[] parts = path.Split('/');
            Transform t = _transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.gameObjectField.name != parts[i]) return false;
                t = t.parentField;
            }
            return true;
        }

        /// <summary>
        /// A tag that no object uses gives an empty array in this stub, while Unity throws for a
        /// tag that is not defined in its tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }
}
