// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (lifecycle, coroutines, Invoke by name), WaitForSeconds, attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField?.transform;

        public override string name
        {
            get { return gameObjectField != null ? gameObjectField.name : base.name; }
            set { if (gameObjectField != null) gameObjectField.name = value; else base.name = value; }
        }

        public string tag => gameObjectField.tag;

        public bool CompareTag(string tag) => gameObjectField.tag == tag;

        public Component GetComponent(Type type) => gameObjectField.GetComponent(type);
        public T GetComponent<T>() => gameObjectField.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObjectField.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObjectField.GetComponentsInChildren<T>(false);

        public void SendMessage(string methodName, SendMessageOptions options) => gameObjectField.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObjectField.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObjectField.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        /// <summary>Switching a script on for the first time queues its Start.</summary>
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb && Engine.activationSuspended == 0) mb.RefreshState();
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObjectField.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool startQueued;

        /// <summary>Awake when first active, Start queued when first active and enabled; an inactive script's coroutines stop.</summary>
        internal void RefreshState()
        {
            if (destroyed || gameObjectField.destroyed) return;
            if (!awoken)
            {
                if (!gameObjectField.activeInHierarchy) return;
                awoken = true;
                Engine.CallLifecycle(this, "Awake");
                if (destroyed) return;
            }
            bool active = gameObjectField.activeInHierarchy;
            if (enabledField && active && !startQueued)
            {
                startQueued = true;
                Engine.pendingStart.Add(this);
            }
            if (!active) Engine.StopCoroutines(this);
        }

        // ---- coroutines ----

        /// <summary>Runs the iterator to its first yield now, then on later frames, owned by this script.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>
        /// Both StartCoroutine forms return nothing in this stub, unlike Unity, where they return a
        /// Coroutine that StopCoroutine can be given.
        /// </summary>
        public void StartCoroutine(string methodName)
        {
            var method = Engine.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Engine.ReportError("Coroutine '" + methodName + "' couldn't be started on " + GetType().Name);
                return;
            }
            Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, method, null));
        }

        // ---- invoke by name ----

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
    }

    /// <summary>
    /// A plain class in this stub, unlike Unity, whose WaitForSeconds derives from
    /// YieldInstruction.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine.</summary>
    internal sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal double resumeAt;
        internal int steppedFrame = -1;
        internal bool done;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        /// <summary>
        /// Only one or two required types here, unlike Unity, which also has a three-type
        /// constructor and an m_Type2 field.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    /// <summary>
    /// This stub takes no line count and has no base class, unlike Unity, whose Multiline can also
    /// be given the number of lines and derives from PropertyAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
    }

    /// <summary>A private field that is saved and copied like a public one.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
