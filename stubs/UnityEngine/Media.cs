// Stand-in for the Unity engine: animation, sound and rendering components as plain state - Animator
// (current state and the animation events the host registers), AudioSource (what plays), AudioClip,
// Sprite, Texture, Material, Shader, renderers, ParticleSystem, Light, Rigidbody, CanvasGroup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Play records the state and starts the animation events registered for it (Player.RegisterAnimationEvent).</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] string state;
        [NonSerialized] internal int playId;

        /// <summary>The state last played, or null (also after the object was deactivated: the animator starts over).</summary>
        public string CurrentState => state;

        /// <summary>Does nothing on an inactive animator; playing the state it is already in does not restart it.</summary>
        public void Play(string stateName)
        {
            if (!isActiveAndEnabled || state == stateName) return;
            state = stateName;
            playId++;
            Engine.AnimatorPlayed(this, stateName);
        }

        internal void ResetState()
        {
            state = null;
            playId++;
        }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip() : this(1f) { }
        public AudioClip(float length) { this.length = length; }

        public float length { get; }
    }

    /// <summary>Records what plays; no sound comes out.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] double startTime;

        /// <summary>Every clip started with Play or PlayOneShot, in order.</summary>
        [NonSerialized] public readonly List<AudioClip> Played = new List<AudioClip>();

        /// <summary>From Play until Stop, or until a clip that does not loop has run its length.</summary>
        public bool isPlaying => playing && (loop || clip == null || Engine.time - startTime < clip.length);

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = true;
            startTime = Engine.time;
            Played.Add(clip);
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Played.Add(clip);
        }
    }

    public sealed class Sprite : Object { }

    public class Texture : Object { }

    public sealed class Texture2D : Texture { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>Every shader exists: a blank one with that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        internal Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
        }

        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool instanced;

        /// <summary>As in Unity, the first read makes this renderer its own copy of the material (a blank one if it had none).</summary>
        public Material material
        {
            get
            {
                if (!instanced) { shared = shared == null ? new Material((Shader)null) : new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>Emission settings as state; no particles are simulated.</summary>
    public sealed class ParticleSystem : Component
    {
        bool emissionEnabled = true;
        MinMaxCurve emissionRateOverTime = 10, emissionRateOverDistance = 0;

        public EmissionModule emission => new EmissionModule(this);

        /// <summary>No particles are simulated, so there are none to remove.</summary>
        public void Clear(bool withChildren = true) { }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.emissionRateOverTime; set => system.emissionRateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => system.emissionRateOverDistance; set => system.emissionRateOverDistance = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1;
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    /// <summary>No physics step: a torque changes the angular velocity at once, by one frame's worth (mass 1).</summary>
    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7;

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 change = transform.rotation * torque;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) change = change * Time.deltaTime;
            angularVelocity = angularVelocity + change;
            float speed = angularVelocity.magnitude;
            if (speed > maxAngularVelocity) angularVelocity = angularVelocity * (maxAngularVelocity / speed);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
