// Stand-in for Unity's Animator and AnimatorStateInfo (UnityEngine): keeps parameters and the current state, plays no
// animation; plain replacement written for this mod's tests; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate, CullUpdateTransforms, CullCompletely,
    }

    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return shortNameHash != 0 && (h == shortNameHash || h == fullPathHash);
        }
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<int, float> parameters = new Dictionary<int, float>();
        readonly Dictionary<int, string> states = new Dictionary<int, string>();

        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>
        /// Gives different values from Unity's StringToHash, so ids match only ids made by this
        /// stub.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "")
                {
                    h ^= c;
                    h *= 16777619;
                }
                return (int)h;
            }
        }

        float Get(int id) => parameters.TryGetValue(id, out var v) ? v : 0f;

        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get(id);
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetBool(int id, bool value) => parameters[id] = value ? 1f : 0f;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get(id) != 0f;
        /// <summary>
        /// The trigger stays set until ResetTrigger, since no transition consumes it as Unity's
        /// would.
        /// </summary>
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => states[layer < 0 ? 0 : layer] = stateName;

        /// <summary>
        /// Switches at once, ignoring duration and offset, where Unity blends over the given time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) =>
            Play(stateName, layer);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out var state)) return default;
            int dot = state.LastIndexOf('.');
            string shortName = dot >= 0 ? state.Substring(dot + 1) : state;
            string fullPath = dot >= 0 ? state : "Base Layer." + state;
            return new AnimatorStateInfo { shortNameHash = StringToHash(shortName), fullPathHash = StringToHash(fullPath) };
        }
    }
}
