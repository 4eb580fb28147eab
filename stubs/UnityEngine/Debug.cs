// Stand-in for UnityEngine's Debug (the engine): log lines go to the console (stdout).
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// context is ignored here, while Unity links the logged message to it.
        /// </summary>
        static void Write(LogType type, object message, Object context)
        {
            string line = (type == LogType.Log ? "" : "[" + type + "] ") + (message ?? "Null");
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);
    }
}
