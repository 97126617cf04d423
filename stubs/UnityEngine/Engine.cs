// Stand-in for Unity's player loop (UnityEngine): the host's frame loop, lifecycle messages and destruction,
// written for this mod's tests; not Unity's code. Engine and PlayedSound are the stand-in's own host API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class PlayedSound
    {
        public AudioClip clip;
        public Vector3 position;
        public float volume;
        public string source;
    }

    public static partial class Engine
    {
        public static bool NoGraphics;
        public static readonly List<PlayedSound> PlayedSounds = new List<PlayedSound>();

        internal static readonly Dictionary<int, Object> live = new Dictionary<int, Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static readonly List<(float due, Object obj)> timed = new List<(float, Object)>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            behaviours.RemoveAll(b => b.destroyed);
            foreach (var b in behaviours.ToArray())
            {
                if (!b.started && b.awoken && !b.dying && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // No FixedUpdate is sent at any point of the frame, unlike Unity's loop.
            Each("Update");
            foreach (var c in coroutines.ToArray())
            {
                if (!c.done && c.Ready()) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
            Each("LateUpdate");
            foreach (var t in timed.Where(t => t.due <= Time.time + 1e-4f).ToList())
            {
                timed.Remove(t);
                DestroyNow(t.obj);
            }
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                DestroyNow(o);
            }
            keys.Clear();
        }

        public static void Reset()
        {
            foreach (var o in live.Values.ToList()) o.destroyed = true;
            live.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pending.Clear();
            timed.Clear();
            keys.Clear();
            PlayedSounds.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            PlayerPrefs.DeleteAll();
            AssetBundle.loaded.Clear();
            NoGraphics = false;
        }

        public static void PressKey(KeyCode key) => keys.Add(key);

        internal static IEnumerable<T> Live<T>() where T : Object =>
            live.Values.OfType<T>().Where(o => !o.destroyed).OrderBy(o => o.GetInstanceID());

        static void Each(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && !b.dying && !b.destroyed && b.isActiveAndEnabled) Send(b, message);
            }
        }

        internal static void Send(Object target, string message)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // A message method that returns IEnumerator, such as a coroutine-style Start, only
                // creates the iterator here, so its body never runs; Unity starts such a method as
                // a coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e) => System.Console.Error.WriteLine(e);

        internal static void SyncTree(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in root.Tree()) list.AddRange(g.components.OfType<MonoBehaviour>());
            foreach (var b in list) Sync(b);
        }

        internal static void Sync(MonoBehaviour b)
        {
            if (b.destroyed || b.dying || b.gameObject is null) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed || b.dying) return;
                active = b.gameObject.activeInHierarchy;
            }
            bool on = active && b.enabled;
            if (on && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
            else if (!on && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (!active) b.StopAllCoroutines();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj.dying) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = go.Tree().ToList();
                    foreach (var g in tree)
                    {
                        g.dying = true;
                        foreach (var c in g.components) c.dying = true;
                    }
                    foreach (var g in tree)
                    {
                        foreach (var b in g.components.OfType<MonoBehaviour>().ToArray()) Leave(b);
                    }
                    go.transform.SetParentRaw(null);
                    foreach (var g in tree)
                    {
                        foreach (var c in g.components) c.MarkDestroyed();
                        g.MarkDestroyed();
                    }
                    break;
                case Transform:
                    System.Console.Error.WriteLine("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    break;
                case Component comp:
                    comp.dying = true;
                    if (comp is MonoBehaviour mb) Leave(mb);
                    comp.gameObject?.components.Remove(comp);
                    comp.MarkDestroyed();
                    break;
                case AssetBundle bundle:
                    AssetBundle.loaded.Remove(bundle);
                    bundle.MarkDestroyed();
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        static void Leave(MonoBehaviour b)
        {
            if (b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (b.awoken) Send(b, "OnDestroy");
            b.StopAllCoroutines();
        }
    }
}
