// Stand-in for Unity's sound, light, animation, rendering and camera components (UnityEngine,
// UnityEngine.Animations.Rigging): no output, only the state that the game sets and reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        [NonSerialized] double startedAt = double.NaN;

        /// <summary>
        /// Playing only means less time has passed since Play than the clip's length; pitch and
        /// looping are not taken into account.
        /// </summary>
        public bool isPlaying => clip != null && EngineHost.time - startedAt < clip.length;
        public void Play() => startedAt = EngineHost.time;
        public void Stop() => startedAt = double.NaN;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] internal string lastTrigger;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTrigger(string name) => lastTrigger = name;
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0f;
    }

    public class Renderer : Component
    {
        internal List<Material> materialList = new List<Material>();

        public Material material
        {
            get
            {
                if (materialList.Count == 0) materialList.Add(new Material());
                return materialList[0];
            }
        }

        public Material[] materials => materialList.ToArray();
        public void GetMaterials(List<Material> m) => m.AddRange(materialList);
        public void SetMaterials(List<Material> m) => materialList = m.ToList();
    }

    public class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[2];
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        public static Camera main => EngineHost.FindAll<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera");
    }

    public static class Gizmos
    {
        /// <summary>
        /// Empty: nothing is drawn, unlike Unity, which draws the sphere in the scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight = 1;
    }
}
