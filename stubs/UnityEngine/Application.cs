// Stand-in for UnityEngine.Application: a desktop player; levels are requested and logged, no scene content is loaded.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static string persistentDataPath { get { return StandIn.PersistentDataPath; } }

        /// <summary>At the end of the frame, destroys every root object not kept by DontDestroyOnLoad.</summary>
        public static void LoadLevel(string name)
        {
            Debug.Log("[Application] LoadLevel " + name);
            Engine.LoadLevel();
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            Debug.Log("[Application] LoadLevelAsync " + name);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            Debug.Log("[Application] LoadLevelAdditiveAsync " + name);
            return new AsyncOperation();
        }

        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }
    }
}
