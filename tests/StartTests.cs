/*
 * Checks the plug-in from load onward: its log line and the defaults written to its config, and
 * which entries ServerSync synchronizes. It also checks that its Harmony patches go away with its
 * GameObject and how config values shape the boss, raid and wild spawner. Finally it covers how
 * older config file names are migrated, how texts follow the language, and where the five custom
 * sounds are loaded from and attached to the boss.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class StartTests
{
    [Fact]
    public void LoaderStartsThePluginWhichBindsItsSettingsAndPatchesUntilDestroyed()
    {
        using var host = GameHost.Started();

        Assert.Contains("The Headless Wanderer v1.0.0 initialized successfully! Happy Halloween!", host.Log);
        string config = File.ReadAllText(host.ConfigFile);
        // When no config exists, the file is written with defaults, such as 1800 boss health and
        // F8 as the toggle key.
        Assert.Contains("BossHealth = 1800", config);
        Assert.Contains("TransmogToggleKey = F8", config);
        Assert.Contains("AltarBoneCost = 4", config);

        ConfigSync sync = ConfigSync.Instances.Last();
        // ServerConfigLocked is the locking entry. BossHealth is among the synchronized entries,
        // while debug logging and the toggle key are not.
        Assert.Equal("ServerConfigLocked", sync.LockingEntry.BaseConfig.Definition.Key);
        Assert.Contains(sync.SynchronizedEntries, e => e.Definition.Key == "BossHealth");
        Assert.DoesNotContain(sync.SynchronizedEntries, e => e.Definition.Key == "EnableDebugLogging");
        Assert.DoesNotContain(sync.SynchronizedEntries, e => e.Definition.Key == "TransmogToggleKey");

        var awake = typeof(ObjectDB).GetMethod(nameof(ObjectDB.Awake));
        // The patches belong to the plug-in's Harmony id. Destroying the plug-in's GameObject must
        // remove every one of them from ObjectDB.Awake.
        Assert.Contains("com.garvania.theheadlesswanderer", Harmony.GetPatchInfo(awake).Owners);
        Object.DestroyImmediate(Chainloader.Plugins.Last().gameObject);
        Assert.True(Harmony.GetPatchInfo(awake) == null || !Harmony.GetPatchInfo(awake).Owners.Any());
    }

    [Fact]
    public void SettingsWrittenBeforehandShapeTheBossAndTheRaid()
    {
        // RaidBiomes = plains; foo gives Plains alone: the lowercase name still matches and the
        // unknown foo is dropped.
        using var host = GameHost.Started("[3 - Boss Stats]\nBossHealth = 2500\n\n[2 - Raid Event]\nRaidBiomes = plains; foo\n");

        Assert.Equal(2500f, GameHost.Prefab("HeadlessWanderer").GetComponent<Humanoid>().m_health);
        RandomEvent raid = RandEventSystem.instance.m_events.Single(e => e.m_name == "TheHeadlessWandererRaid");
        Assert.Equal(Heightmap.Biome.Plains, raid.m_biome);
    }

    [Fact]
    public void EmptyOrUnknownBiomeListsFallBackToTheDefaults()
    {
        using var host = GameHost.Started("[2 - Raid Event]\nRaidBiomes = \n\n[6 - Wild Roaming]\nWildSpawnBiomes = foo, bar\n");

        RandomEvent raid = RandEventSystem.instance.m_events.Single(e => e.m_name == "TheHeadlessWandererRaid");
        // An empty raid list falls back to six biomes. A wild list holding only unknown names
        // falls back to Plains, AshLands and Mistlands.
        Assert.Equal(Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest |
                     Heightmap.Biome.Plains | Heightmap.Biome.AshLands | Heightmap.Biome.Mistlands, raid.m_biome);
        SpawnSystem.SpawnData wild = SpawnSystem.m_instances[0].m_spawnLists[0].m_spawners.Single(s => s.m_name == "HeadlessWanderer_Wild");
        Assert.Equal(Heightmap.Biome.Plains | Heightmap.Biome.AshLands | Heightmap.Biome.Mistlands, wild.m_biome);
    }

    [Fact]
    public void OldConfigIsMovedToTheNewNameButAnExistingOneIsKept()
    {
        using (var host = new GameHost())
        {
            string oldest = Path.Combine(Paths.ConfigPath, "com.garvania.horselessheadlesshorsemann.cfg");
            string older = Path.Combine(Paths.ConfigPath, "com.garvania.headlesshorseman.cfg");
            // Both old files exist. The oldest name is taken and removed while the other file is
            // left alone, giving 2222 rather than 3333.
            File.WriteAllText(oldest, "[3 - Boss Stats]\nBossHealth = 2222\n");
            File.WriteAllText(older, "[3 - Boss Stats]\nBossHealth = 3333\n");
            host.Start();

            Assert.False(File.Exists(oldest));
            Assert.True(File.Exists(older));
            Assert.Equal(2222f, GameHost.Prefab("HeadlessWanderer").GetComponent<Humanoid>().m_health);
        }

        using (var host = new GameHost())
        {
            string older = Path.Combine(Paths.ConfigPath, "com.garvania.headlesshorseman.cfg");
            // When the current config file already exists, it is used as is and the old file's
            // 3333 is ignored, giving 2000.
            host.WriteConfig("[3 - Boss Stats]\nBossHealth = 2000\n");
            File.WriteAllText(older, "[3 - Boss Stats]\nBossHealth = 3333\n");
            host.Start();

            Assert.True(File.Exists(older));
            Assert.Equal(2000f, GameHost.Prefab("HeadlessWanderer").GetComponent<Humanoid>().m_health);
        }
    }

    [Fact]
    public void TextsFollowTheGameLanguage()
    {
        using (GameHost.Started())
        {
            Assert.Equal("The Headless Wanderer", GameHost.Localize("$enemy_horsemann"));
            // The language is switched at runtime by setting the preference and calling
            // SetupLanguage, after which the boss name reads in German.
            PlayerPrefs.SetString("language", "German");
            global::Localization.instance.SetupLanguage("German");
            Assert.Equal("Der kopflose Wanderer", GameHost.Localize("$enemy_horsemann"));
        }

        using (GameHost.Started(language: "German"))
        {
            Assert.Equal("Kürbis-Transmog: Aktiviert", GameHost.Localize("$msg_transmog_toggled_on"));
            Assert.Equal("Gruselige Süßigkeit", GameHost.Localize(GameHost.Shared("SpookyCandy").m_name));
        }

        // A language the plug-in has no texts for falls back to English.
        using (GameHost.Started(language: "Klingon"))
        {
            Assert.Equal("Spooky Candy", GameHost.Localize(GameHost.Shared("SpookyCandy").m_name));
        }
    }

    [Fact]
    public void FiveSoundsLoadAndReplaceTheBossSounds()
    {
        using var host = GameHost.Started();

        foreach (string clip in new[] { "Ghost_Attack", "Ghost_Damage", "Ghost_Death", "Ghost_Laugh", "Ghost_Spawn_Music" })
        {
            Assert.Contains("Successfully loaded custom audio: " + clip, host.Log);
        }
        // Loaded sounds are also written to a cache folder under their file names, such as
        // Ghost_Laugh.mp3.
        Assert.True(File.Exists(Path.Combine(Paths.CachePath, "TheHeadlessWanderer_Audio", "Ghost_Laugh.mp3")));

        GameObject boss = GameHost.Prefab("HeadlessWanderer");
        Humanoid humanoid = boss.GetComponent<Humanoid>();
        MonsterAI ai = boss.GetComponent<MonsterAI>();
        // The boss's hit, death, alert and idle sound effects, and the boss axe's swing effect,
        // are replaced by sfx_wanderer prefabs.
        Assert.Equal("sfx_wanderer_damage", humanoid.m_hitEffects.m_effectPrefabs.Single(e => e.m_prefab.name.StartsWith("sfx_")).m_prefab.name);
        Assert.Equal("sfx_wanderer_death", humanoid.m_deathEffects.m_effectPrefabs.Single(e => e.m_prefab.name.StartsWith("sfx_")).m_prefab.name);
        Assert.Equal("sfx_wanderer_laugh", ai.m_alertedEffects.m_effectPrefabs.Single().m_prefab.name);
        Assert.Contains(ai.m_idleSound.m_effectPrefabs, e => e.m_prefab.name == "sfx_wanderer_laugh");
        EffectList swing = GameHost.Shared("AxeHeadlessWanderer_Boss").m_attack.m_triggerEffect;
        Assert.Contains(swing.m_effectPrefabs, e => e.m_prefab.name == "sfx_wanderer_axe_swing");
        Assert.Equal("Ghost_Spawn_Music", GameHost.Prefab("sfx_wanderer_spawn").GetComponent<ZSFX>().m_audioClips[0].name);
    }

    [Fact]
    public void SoundFileBesideTheDllWinsOverTheEmbeddedOne()
    {
        using var host = new GameHost();
        Directory.CreateDirectory(Path.Combine(host.PluginDir, "Resources"));
        // A file in Resources beside the DLL is chosen over the embedded sound even when, as here,
        // it cannot be decoded. The other sounds still load.
        File.WriteAllText(Path.Combine(host.PluginDir, "Resources", "Ghost_Attack.ogg"), "not a sound");
        host.Start();

        Assert.Contains("Failed to load audio 'Ghost_Attack'", host.Log);
        Assert.Contains("Successfully loaded custom audio: Ghost_Damage", host.Log);
        // The failed clip is not cached, and the axe swing prefab that would play it is not
        // created.
        Assert.False(File.Exists(Path.Combine(Paths.CachePath, "TheHeadlessWanderer_Audio", "Ghost_Attack.ogg")));
        Assert.Null(GameHost.Prefab("sfx_wanderer_axe_swing"));
    }
}
