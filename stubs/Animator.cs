// Stand-in for UnityEngine.Animator and what it plays (RuntimeAnimatorController, AnimatorOverrideController,
// AnimationClip, Avatar, AnimatorStateInfo, AnimatorUpdateMode, WrapMode). Poses are art and are not computed, but the
// state machine's clock is: Play/CrossFade set the state of a layer, Update (by the player loop or by the game) moves
// its normalized time over its clip's length, and the state info reads it back.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum WrapMode { Once = 1, Loop = 2 }

    public class Avatar : Object
    {
    }

    public class AnimationClip : Object
    {
        // A clip without curves lasts 0 seconds; the clips of the game are art
        public float length { get; internal set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal string[] m_Layers = { "Base Layer" };
        internal AnimationClip[] m_Clips = new AnimationClip[0];

        public virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
    }

    // The controller's clips, each one replaced by the clip set under its name
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly RuntimeAnimatorController m_Base;
        private readonly List<string> m_Slots = new List<string>();
        private readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_Base = controller;
            if (controller != null)
            {
                m_Layers = controller.m_Layers;
                foreach (AnimationClip c in controller.animationClips) m_Slots.Add(c.name);
            }
        }

        public AnimationClip this[string name]
        {
            get
            {
                if (m_Overrides.TryGetValue(name, out AnimationClip c) && c != null) return c;
                return m_Base != null ? System.Array.Find(m_Base.animationClips, a => a.name == name) : null;
            }
            set
            {
                if (!m_Slots.Contains(name)) m_Slots.Add(name);
                m_Overrides[name] = value;
            }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                var list = new List<AnimationClip>();
                foreach (string s in m_Slots)
                {
                    AnimationClip c = this[s];
                    if (c != null) list.Add(c);
                }
                return list.ToArray();
            }
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }

        // The state's duration at its current speed
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier { get; internal set; }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> m_All = new List<Animator>();
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        private sealed class State
        {
            internal string m_Name;
            internal float m_NormalizedTime;
        }

        private sealed class Layer
        {
            internal State m_Current, m_Next;
            internal float m_TransitionLeft;
        }

        private readonly Dictionary<int, Layer> m_Layers = new Dictionary<int, Layer>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        // Unity's hash of a state or parameter name: its CRC-32 (a null name hashes as an empty one)
        public static int StringToHash(string name)
        {
            byte[] b = Encoding.UTF8.GetBytes(name ?? string.Empty);
            int h = (int)ImageEncoding.Crc32(b, 0, b.Length);
            lock (s_Names) s_Names[h] = name ?? string.Empty;
            return h;
        }

        public string GetLayerName(int layerIndex)
        {
            string[] layers = runtimeAnimatorController?.m_Layers;
            return layers != null && layerIndex >= 0 && layerIndex < layers.Length ? layers[layerIndex] : null;
        }

        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }

        // normalizedTime -infinity: the state goes on from where it is, or starts
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Layer l = GetLayer(layer, true);
            if (l == null) return;
            string n = NameOf(stateNameHash);
            float t = float.IsNegativeInfinity(normalizedTime) ? (l.m_Current?.m_Name == n ? l.m_Current.m_NormalizedTime : 0f) : normalizedTime;
            l.m_Current = new State { m_Name = n, m_NormalizedTime = t };
            l.m_Next = null;
        }

        public void PlayInFixedTime(string stateName, int layer, float fixedTime) { PlayInFixedTime(StringToHash(stateName), layer, fixedTime); }
        public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime) { Play(stateNameHash, layer, fixedTime / ClipLength(NameOf(stateNameHash))); }

        // A transition whose length is a share of the current state's length, to a state started at a share of its own
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            Layer l = GetLayer(layer, true);
            if (l == null) return;
            float current = l.m_Current != null ? ClipLength(l.m_Current.m_Name) : 0f;
            StartTransition(l, NameOf(stateHashName), normalizedTransitionDuration * current, normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer, float fixedTimeOffset)
        {
            Layer l = GetLayer(layer, true);
            if (l == null) return;
            string n = NameOf(stateHashName);
            StartTransition(l, n, fixedTransitionDuration, fixedTimeOffset / ClipLength(n));
        }

        public bool IsInTransition(int layerIndex) { return GetLayer(layerIndex)?.m_Next != null; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(layerIndex, GetLayer(layerIndex)?.m_Current); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return Info(layerIndex, GetLayer(layerIndex)?.m_Next); }

        // Moves the clock of every layer by deltaTime seconds at the animator's speed
        public void Update(float deltaTime)
        {
            float dt = deltaTime * speed;
            foreach (Layer l in m_Layers.Values)
            {
                Advance(l.m_Current, dt);
                Advance(l.m_Next, dt);
                if (l.m_Next != null && (l.m_TransitionLeft -= dt) <= 0f)
                {
                    l.m_Current = l.m_Next;
                    l.m_Next = null;
                }
            }
        }

        private void StartTransition(Layer l, string name, float duration, float normalizedOffset)
        {
            var s = new State { m_Name = name, m_NormalizedTime = normalizedOffset };
            if (duration <= 0f || l.m_Current == null) { l.m_Current = s; l.m_Next = null; return; }
            l.m_Next = s;
            l.m_TransitionLeft = duration;
        }

        private void Advance(State s, float dt)
        {
            if (s != null) s.m_NormalizedTime += dt * Multiplier(s.m_Name) / ClipLength(s.m_Name);
        }

        private AnimatorStateInfo Info(int layerIndex, State s)
        {
            if (s == null) return new AnimatorStateInfo();
            float m = Multiplier(s.m_Name);
            return new AnimatorStateInfo
            {
                fullPathHash = StringToHash(GetLayerName(layerIndex) + "." + s.m_Name),
                normalizedTime = s.m_NormalizedTime,
                length = m != 0f ? ClipLength(s.m_Name) / Mathf.Abs(m) : ClipLength(s.m_Name),
                speed = 1f,
                speedMultiplier = m,
            };
        }

        // The game's controllers bind each state's speed multiplier to the float parameter "Speed" + state name
        private float Multiplier(string state)
        {
            return m_Floats.TryGetValue(StringToHash("Speed" + state), out float f) ? f : 1f;
        }

        // The clip of a state is the controller's clip named after it (the game's clips add "01"); a state without
        // a clip lasts one second, as in Unity
        private float ClipLength(string state)
        {
            if (runtimeAnimatorController != null)
                foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                    if ((c.name == state || c.name == state + "01") && c.length > 0f) return c.length;
            return 1f;
        }

        private Layer GetLayer(int layer, bool playing = false)
        {
            if (runtimeAnimatorController == null)
            {
                if (playing) Debug.LogWarning("Animator is not playing an AnimatorController");
                return null;
            }
            if (layer < 0) layer = 0;
            if (!m_Layers.TryGetValue(layer, out Layer l)) m_Layers[layer] = l = new Layer();
            return l;
        }

        private static string NameOf(int hash)
        {
            lock (s_Names) return s_Names.TryGetValue(hash, out string n) ? n : hash.ToString();
        }

        internal override void OnAttached() { if (!gameObject.m_IsAsset) m_All.Add(this); }
        internal override void OnDetached() { m_All.Remove(this); }
    }
}
