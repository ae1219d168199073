// Stand-in for UnityEngine.Debug: each message is one line on the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object sLock = new object();

        static void Write(string prefix, object message)
        {
            // Line breaks become " | " here, whereas Unity's console keeps them.
            string text = (message == null ? "Null" : message.ToString()).Replace("\r\n", " | ").Replace("\n", " | ");
            lock (sLock) Console.Out.WriteLine(prefix + text);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("[Warning] ", message); }
        public static void LogError(object message) { Write("[Error] ", message); }
        public static void LogException(Exception exception) { Write("[Exception] ", exception); }
    }
}
