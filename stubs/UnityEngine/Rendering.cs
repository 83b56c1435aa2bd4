// Stand-in for the Unity engine: Camera, Light, Renderer, ParticleSystem, Animation, AudioSource holding only their state (no art).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main =>
            Engine.LiveObjectsOfType(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>A viewport point (0..1, 0..1, distance) in world space.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic
                ? orthographicSize
                : position.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Light : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.isPlaying = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.isPlaying = false;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float length => Animation.ClipLength;
    }

    /// <summary>Legacy animation without clips: a played clip counts as playing for 0.5 simulated seconds.</summary>
    public class Animation : Behaviour
    {
        internal const float ClipLength = 0.5f;
        private readonly List<(AnimationState state, double start)> _timeline = new List<(AnimationState, double)>();

        public bool isPlaying => _timeline.Any(e => Playing(e.start));

        public bool IsPlaying(string name) => _timeline.Any(e => e.state.name == name && Playing(e.start));

        public bool Play(string animation)
        {
            CrossFadeQueued(animation, 0f, QueueMode.PlayNow);
            return true;
        }

        public void CrossFade(string animation) => CrossFade(animation, 0.3f);
        public void CrossFade(string animation, float fadeLength) => CrossFadeQueued(animation, fadeLength, QueueMode.PlayNow);

        public AnimationState CrossFadeQueued(string animation) => CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers);
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers);

        /// <summary>PlayNow starts the clip now; CompleteOthers starts it when the clips before it end.</summary>
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
        {
            _timeline.RemoveAll(e => Time.now >= e.start + ClipLength);
            double start = Time.now;
            if (queue == QueueMode.PlayNow) _timeline.Clear();
            else if (_timeline.Count > 0) start = Math.Max(start, _timeline.Max(e => e.start) + ClipLength);
            var state = new AnimationState { name = animation };
            _timeline.Add((state, start));
            return state;
        }

        private static bool Playing(double start) => Time.now >= start - 1e-6 && Time.now < start + ClipLength - 1e-6;
    }
}
