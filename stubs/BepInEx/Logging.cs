// Stand-in for BepInEx.Logging (the plug-in loader's logs): log sources writing "[Level  :Source] text" to stdout.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public object Source { get; }
        public LogEventArgs(object data, LogLevel level, object source) { Data = data; Level = level; Source = source; }
        /// <summary>
        /// BepInEx right-aligns the source name in ten columns, as in "[Info   :   BepInEx]", but
        /// this stub writes it unpadded.
        /// </summary>
        public override string ToString() => $"[{Level,-7}:{((ManualLogSource)Source).SourceName}] {Data}";
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            var e = new LogEventArgs(data, level, this);
            Logger.Write(e);
            LogEvent?.Invoke(this, e);
        }
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        public static readonly List<ManualLogSource> Sources = new List<ManualLogSource>();
        // Every line written, for hosts/tests that read the log back.
        public static event Action<LogEventArgs> onWrite;

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        internal static void Write(LogEventArgs e)
        {
            // This stub writes every level, Debug included, straight to stdout with no level
            // filter. BepInEx passes events to log listeners, and its default console filter
            // leaves Debug out.
            Console.Out.WriteLine(e.ToString());
            onWrite?.Invoke(e);
        }
    }
}
