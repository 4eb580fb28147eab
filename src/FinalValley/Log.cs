/*
 * Static wrapper around one BepInEx log source: each method forwards to the stored source, so Init
 * must be called before any logging.
 */
using BepInEx.Logging;
using UnityEngine;
using Path = System.IO.Path;

namespace DravaRio.FinalValley
{
  internal static class Log
  {
    private static ManualLogSource logSource;

    internal static void Init(ManualLogSource source)
    {
      logSource = source;
    }

    internal static void Debug(object data) => logSource.LogDebug(data);

    internal static void Info(object data) => logSource.LogInfo(data);

    internal static void Warning(object data) => logSource.LogWarning(data);

    internal static void Error(object data) => logSource.LogError(data);
  }
}
