using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheHeadlessWanderer.Tests;

/// <summary>
/// The host's part for one test: a fresh game folder, the built plug-in loaded through the
/// loader stand-in, main-menu frames until its sounds load, then the game's world.
/// </summary>
public sealed class GameHost : IDisposable
{
    public const string ConfigName = "com.garvania.theheadlesswanderer.cfg";

    public readonly string Root;

    public GameHost()
    {
        World.Reset();
        Root = Path.Combine(Path.GetTempPath(), "hw-tests", Guid.NewGuid().ToString("N"));
        Chainloader.Initialize(Root);
        Directory.CreateDirectory(PluginDir);
        CopyAsDistinctModule(Path.Combine(AppContext.BaseDirectory, "TheHeadlessWanderer.dll"), Path.Combine(PluginDir, "TheHeadlessWanderer.dll"));
    }

    /// <summary>
    /// Every test loads its own copy of the plug-in into one process. Harmony finds a patch method
    /// again by its module's id, so each copy gets an id of its own.
    /// </summary>
    private static void CopyAsDistinctModule(string source, string target)
    {
        byte[] image = File.ReadAllBytes(source);
        using (var pe = new PEReader(new MemoryStream(image)))
        {
            MetadataReader reader = pe.GetMetadataReader();
            int guidHeap = pe.PEHeaders.MetadataStartOffset + reader.GetHeapMetadataOffset(HeapIndex.Guid);
            int mvidIndex = MetadataTokens.GetHeapOffset(reader.GetModuleDefinition().Mvid);
            Guid.NewGuid().ToByteArray().CopyTo(image, guidHeap + (mvidIndex - 1) * 16);
        }
        File.WriteAllBytes(target, image);
    }

    public string PluginDir => Path.Combine(Paths.PluginPath, "TheHeadlessWanderer");
    public string ConfigFile => Path.Combine(Paths.ConfigPath, ConfigName);
    public string Log => File.ReadAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));

    /// <summary>Starts a host with the given config lines written beforehand.</summary>
    public static GameHost Started(string config = null, string language = null)
    {
        var host = new GameHost();
        if (config != null) host.WriteConfig(config);
        return host.Start(language);
    }

    public void WriteConfig(string text) => File.WriteAllText(ConfigFile, text);

    public GameHost Start(string language = null, bool world = true)
    {
        if (language != null) PlayerPrefs.SetString("language", language);
        Chainloader.Start();
        for (int i = 0; i < 600 && Resources.FindObjectsOfTypeAll<AudioClip>().Length < 5; i++) Engine.RunFrame();
        if (world)
        {
            World.Start();
            Frames(1);
        }
        return this;
    }

    public void Frames(int count, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame(deltaTime);
    }

    public static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

    /// <summary>Changes a setting of the running plug-in, as a config manager would.</summary>
    public static void SetSetting<T>(string section, string key, T value) =>
        Chainloader.Plugins.Last().Config.Bind(section, key, value, "").Value = value;

    /// <summary>Calls a static method, public or not, of the loaded plug-in's own copy.</summary>
    public static object CallPlugin(string type, string method, params object[] args) =>
        Chainloader.Plugins.Last().GetType().Assembly.GetType("TheHeadlessWanderer." + type)
            .GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    public static ItemDrop.ItemData.SharedData Shared(string itemName) =>
        ObjectDB.instance.GetItemPrefab(itemName).GetComponent<ItemDrop>().m_itemData.m_shared;

    public static string Localize(string text) => global::Localization.instance.Localize(text);

    public static int SoundsPlayed(string clipName) => Engine.PlayedSounds.Count(s => s.clip != null && s.clip.name == clipName);

    public void Dispose()
    {
        foreach (BaseUnityPlugin plugin in Chainloader.Plugins.ToList())
        {
            if (plugin != null) UnityEngine.Object.DestroyImmediate(plugin.gameObject);
        }
        World.Reset();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
