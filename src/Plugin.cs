/*
 * Sets up the plugin when the game loads it. Awake stores the logger and moves a config file with
 * either of two older names to the current name if the current file does not exist yet. It then
 * initializes the mod config together with the sync object, applies every Harmony patch in this
 * assembly and starts loading the audio clips. OnDestroy removes those patches again. The static
 * helpers forward messages to the stored logger.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using System;
using System.IO;
using System.Reflection;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.garvania.theheadlesswanderer";
    public const string PluginName = "The Headless Wanderer";
    public const string PluginVersion = "1.0.0";

    /// <summary>
    /// Built in the static initializer, so it already exists when Awake passes it to
    /// ModConfig.Init.
    /// </summary>
    private static readonly ConfigSync ConfigSync = new ConfigSync(PluginGuid)
    {
        DisplayName = PluginName,
        CurrentVersion = PluginVersion,
        MinimumRequiredVersion = PluginVersion,
        ModRequired = false
    };

    /// <summary>
    /// Stays null until Awake assigns it, and the helpers use ?. for that reason, so messages
    /// logged earlier are dropped without an error.
    /// </summary>
    public static ManualLogSource Log;

    private Harmony? _harmony;

    private void Awake()
    {
        Log = Logger;

        try
        {
            string configDir = Paths.ConfigPath;
            string newConfigPath = Path.Combine(configDir, PluginGuid + ".cfg");

            // Migration runs only when the current file is absent, so an existing config is never
            // overwritten. If both older files exist, the first one is moved and the second is
            // left where it is.
            if (!File.Exists(newConfigPath))
            {
                string oldConfigPath1 = Path.Combine(configDir, "com.garvania.horselessheadlesshorsemann.cfg");
                string oldConfigPath2 = Path.Combine(configDir, "com.garvania.headlesshorseman.cfg");

                if (File.Exists(oldConfigPath1))
                {
                    File.Move(oldConfigPath1, newConfigPath);
                    LogInfo("Migrated config " + oldConfigPath1 + " to " + PluginGuid + ".cfg");
                    // Reloads so that Config reads the moved file's values before ModConfig.Init
                    // binds its entries.
                    Config.Reload();
                }
                else if (File.Exists(oldConfigPath2))
                {
                    File.Move(oldConfigPath2, newConfigPath);
                    LogInfo("Migrated config " + oldConfigPath2 + " to " + PluginGuid + ".cfg");
                    Config.Reload();
                }
            }
        }
        catch (Exception e)
        {
            // Any file error is logged as a warning and startup carries on with whatever config
            // exists.
            LogWarning("Config migration check: " + e.Message);
        }

        // Initialize config
        ModConfig.Init(Config, ConfigSync);

        _harmony = new Harmony(PluginGuid);
        // Runs after ModConfig.Init, so the config entries exist before any patched code can
        // execute.
        _harmony.PatchAll(Assembly.GetExecutingAssembly());

        // Start loading custom sound files
        StartCoroutine(Audio.SoundManager.LoadAudioClipsRoutine());

        LogInfo($"The Headless Wanderer v{PluginVersion} initialized successfully! Happy Halloween!");
    }

    private void OnDestroy()
    {
        // _harmony is still null if Awake stopped before creating it, so the unpatch is skipped in
        // that case.
        _harmony?.UnpatchSelf();
    }

    // Simple logging helpers
    public static void LogInfo(string message) => Log?.LogInfo(message);
    public static void LogWarning(string message) => Log?.LogWarning(message);
    public static void LogError(string message) => Log?.LogError(message);
    public static void LogDebug(string message)
    {
        // Debug lines go out at Info level with a [DEBUG] prefix, and only while the config toggle
        // is on.
        if (ModConfig.EnableDebugLogging.Value)
            Log?.LogInfo("[DEBUG] " + message);
    }
}
