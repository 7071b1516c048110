// Stand-in for Unity's rendering, animation and effects (UnityEngine: renderers, Material, Camera,
// Animator, ParticleSystem), plus placeholders for namespaces the game imports and does not use.
// Not Unity's code: there is no renderer, these keep their values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
    }

    public class Renderer : Component
    {
        public bool enabled = true;

        /// <summary>Shared by every renderer using it, copies made by Instantiate included.</summary>
        public Material sharedMaterial { get; set; } = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    public struct AnimatorStateInfo
    {
        private readonly string name;
        internal AnimatorStateInfo(string name) => this.name = name;
        public bool IsName(string n) => n == name;
    }

    public class Animator : Behaviour
    {
        /// <summary>The current state's name, given by the host (there is no controller asset).</summary>
        public string stateName;
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private HashSet<string> triggers = new HashSet<string>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(stateName);

        internal override void Cloned(Component source, Dictionary<Object, Object> map)
        {
            bools = new Dictionary<string, bool>(bools);
            triggers = new HashSet<string>(triggers);
        }
    }

    public class ParticleSystem : Component
    {
        public bool playOnAwake;
        /// <summary>Host setting: when above 0, the object destroys itself that many seconds after it awoke.</summary>
        public float destroyAfter;
        /// <summary>The rate last written through emission.rateOverTime.</summary>
        public float emissionRate;
        public bool isPlaying { get; private set; }
        private float awakeTime;
        private bool ending;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
        public EmissionModule emission => new EmissionModule(this);

        private void Awake()
        {
            awakeTime = Time.time;
            if (playOnAwake) Play();
        }

        private void Update()
        {
            if (destroyAfter > 0 && !ending && Time.time >= awakeTime + destroyAfter - 1e-4f) {
                ending = true;
                isPlaying = false;
                Destroy(gameObject);
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) => this.system = system;
            public MinMaxCurve rateOverTime
            {
                get => new MinMaxCurve(system.emissionRate);
                set => system.emissionRate = value.constant;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) => this.constant = constant;
        }
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
