// Stand-in-only controls for the UnityEngine stand-in: the host runs frames and posts work through this class.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Where Resources.Load looks for "path.*".</summary>
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Engine content (prefabs) put in place by the host: Resources.Load answers a path found here first.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>Application.persistentDataPath; PlayerPrefs keep their file here.</summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        /// <summary>
        /// Runs one frame on the calling thread: posted actions, Start for new scripts, Update,
        /// FixedUpdate, coroutines, Invoke timers, LateUpdate, end-of-frame coroutines, then the
        /// deferred Destroy and level load; Time advances by deltaTime first.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 30f) { Engine.RunFrame(deltaTime); }

        /// <summary>Thread-safe: the action runs on the frame thread at the start of the next frame.</summary>
        public static void Post(Action action) { Engine.sPosted.Enqueue(action); }

        /// <summary>For tests: destroys every object at once, resets Time, forgets the Assets and PlayerPrefs held in memory (the file stays).</summary>
        public static void Reset()
        {
            Engine.Reset();
            Time.Reset();
            Assets.Clear();
            PlayerPrefs.ForgetMemory();
        }
    }
}
