namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Every method is empty, so messages are dropped, though callers still build the argument.
    /// </summary>
    public static class UniversalLogger
    {
        public static void LogWarning(object msg) { }
        public static void LogInfo(object msg) { }
        public static void LogError(object msg) { }
    }
}
