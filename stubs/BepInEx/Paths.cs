// Stand-in for BepInEx's Paths: plain replacement written for this mod's host; not BepInEx's code.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string CachePath { get; private set; }
        public static string PluginPath { get; private set; }

        internal static void SetPaths(string gameRootPath)
        {
            BepInExRootPath = Path.Combine(Path.GetFullPath(gameRootPath), "BepInEx");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            CachePath = Path.Combine(BepInExRootPath, "cache");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            Directory.CreateDirectory(ConfigPath);
            Directory.CreateDirectory(CachePath);
            Directory.CreateDirectory(PluginPath);
        }
    }
}
