/*
 * Forwards messages at four levels to one BepInEx log source; Init has to be called first, because
 * every method uses the stored source directly.
 */
using BepInEx.Logging;

namespace DravaRio
{
    // the dll's log sink, set once by the plugin
    static class Log
    {
        static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) { logSource = source; }

        internal static void Debug(object data) { logSource.LogDebug(data); }
        internal static void Info(object data) { logSource.LogInfo(data); }
        internal static void Warning(object data) { logSource.LogWarning(data); }
        internal static void Error(object data) { logSource.LogError(data); }
    }
}
