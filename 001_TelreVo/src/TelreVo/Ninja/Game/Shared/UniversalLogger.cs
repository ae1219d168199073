namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// The game's log: hands each message on to the engine's log.
    /// </summary>
    public static class UniversalLogger
    {
        public static void LogWarning(object msg) { UnityEngine.Debug.LogWarning(msg); }
        public static void LogInfo(object msg) { UnityEngine.Debug.Log(msg); }
        public static void LogError(object msg) { UnityEngine.Debug.LogError(msg); }
    }
}
