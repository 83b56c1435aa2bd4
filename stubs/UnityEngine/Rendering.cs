// Stand-in for the Unity engine: Camera, Light, Renderer, ParticleSystem, Animation holding only their state (no art).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Every camera here is a perspective one.</summary>
        public bool orthographic => false;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main =>
            Engine.LiveObjectsOfType(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>A viewport point (0..1, 0..1, distance) in world space.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float aspect = Screen.width / (float)Screen.height;
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Light : Behaviour
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
    }

    /// <summary>No scene or prefab has one, so Play and Stop have nothing to start or stop.</summary>
    public class ParticleSystem : Component
    {
        public void Play(bool withChildren)
        {
        }

        public void Stop(bool withChildren)
        {
        }
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    /// <summary>Legacy animation without clips: a played clip counts as playing for 0.5 simulated seconds.</summary>
    public class Animation : Behaviour
    {
        private const float ClipLength = 0.5f;
        private readonly List<(string name, double start)> _timeline = new List<(string, double)>();

        public bool IsPlaying(string name) =>
            _timeline.Any(e => e.name == name && Time.now >= e.start - 1e-6 && Time.now < e.start + ClipLength - 1e-6);

        /// <summary>PlayNow starts the clip now; CompleteOthers starts it when the clips before it end.</summary>
        public void CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
        {
            _timeline.RemoveAll(e => Time.now >= e.start + ClipLength);
            double start = Time.now;
            if (queue == QueueMode.PlayNow) _timeline.Clear();
            else if (_timeline.Count > 0) start = Math.Max(start, _timeline.Max(e => e.start) + ClipLength);
            _timeline.Add((animation, start));
        }
    }
}
