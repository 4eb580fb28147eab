/*
 * Thin static wrapper that forwards each message level to one BepInEx log source; Init must run
 * first, or every call throws on the null source.
 */
using BepInEx.Logging;

namespace DravaRio
{
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        internal static void Debug(object data) => logSource.LogDebug(data);
        internal static void Info(object data) => logSource.LogInfo(data);
        internal static void Warning(object data) => logSource.LogWarning(data);
        internal static void Error(object data) => logSource.LogError(data);
    }
}
