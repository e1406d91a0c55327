// Stands in for the Unity engine's own loop, the host's side that player/ and tests/ drive: scenes built by a
// builder registered per name, Awake then Start, and frames on a simulated clock that run coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        const float frameTime = 0.1f;
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        /// <summary>The objects without a parent, the persistent ones among them.</summary>
        public static readonly List<Transform> roots = new List<Transform>();
        internal static string pendingScene;
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int frames;

        public static void Reset()
        {
            roots.Clear();
            invokes.Clear();
            coroutines.Clear();
            pendingScene = null;
            frames = 0;
            Time.time = 0;
        }

        /// <summary>Lets the seconds pass, a frame at a time.</summary>
        public static void Run(float seconds)
        {
            for (int end = frames + (int)Math.Round(seconds / frameTime); frames < end;)
                Frame();
        }

        static void Frame()
        {
            Time.time = ++frames * frameTime;
            foreach (var timer in invokes.ToArray())
                if (timer.at <= Time.time + 0.001f && invokes.Remove(timer) && !timer.owner.gameObject.destroyed)
                    timer.owner.Send(timer.method);
            foreach (Coroutine coroutine in coroutines.ToArray())
                Step(coroutine);
            if (pendingScene != null)
                Load();
        }

        /// <summary>Destroys the last scene's objects but the persistent ones, builds the new one, then Awake and Start.</summary>
        static void Load()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (Transform root in roots.ToArray())
                if (!root.gameObject.persistent)
                    Object.Destroy(root.gameObject);
            scenes[name]();
            List<MonoBehaviour> behaviours = roots.ToArray().SelectMany(Active).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
        }

        /// <summary>The active objects of the tree, depth first.</summary>
        public static IEnumerable<GameObject> Active(Transform root)
        {
            if (!root.gameObject.activeSelf)
                return Enumerable.Empty<GameObject>();
            return new[] { root.gameObject }.Concat(root.children.ToArray().SelectMany(Active));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>Runs the coroutine to its next yield, once what it waits for is over; it ends with its object.</summary>
        static void Step(Coroutine coroutine)
        {
            if (coroutine.owner.gameObject.destroyed)
                coroutine.stack.Clear();
            else if (coroutine.wait is WaitForSeconds seconds && seconds.until > Time.time + 0.001f
                || coroutine.wait is Coroutine nested && nested.stack.Count > 0)
                return;
            while (coroutine.stack.Count > 0)
            {
                IEnumerator top = coroutine.stack.Peek();
                if (!top.MoveNext())
                    coroutine.stack.Pop();
                else if (top.Current is IEnumerator routine)
                    coroutine.stack.Push(routine);
                else
                {
                    coroutine.wait = top.Current;
                    return;
                }
            }
            coroutines.Remove(coroutine);
        }
    }
}
