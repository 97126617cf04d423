// Stand-in for BepInEx's ManualLogSource and LogLevel (BepInEx.Logging): plain replacement written for this mod's host; not BepInEx's code.
using System;
using System.IO;

namespace BepInEx.Logging
{
    /// <summary>
    /// BepInEx's LogLevel is a flags enum that also has None, Fatal, Debug and All; this stub has
    /// only these four levels.
    /// </summary>
    public enum LogLevel
    {
        Error,
        Warning,
        Message,
        Info
    }

    public class ManualLogSource
    {
        private static readonly object WriteLock = new object();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        internal static string LogFilePath => Paths.BepInExRootPath == null ? null : Path.Combine(Paths.BepInExRootPath, "LogOutput.log");

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            lock (WriteLock)
            {
                Console.Out.WriteLine(line);
                string file = LogFilePath;
                if (file != null)
                {
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
