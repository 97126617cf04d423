/*
 * Each test starts a host with the given config text and finds the plug-in's raid in
 * RandEventSystem or its wild spawner in the first SpawnSystem list. It checks their fields
 * against the settings. It then changes settings and reruns that system's Awake, and expects the
 * same object to be updated in place rather than a second entry added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class EventTests
{
    [Fact]
    public void RaidIsRegisteredOnceAndUpdatedBySecondRegistration()
    {
        // The config text is written before the plug-in starts, so the raid is first built with a
        // duration of 200.
        using var host = GameHost.Started("[2 - Raid Event]\nRaidDurationSeconds = 200\n");

        RandomEvent raid = RandEventSystem.instance.m_events.Single(e => e.m_name == "TheHeadlessWandererRaid");
        Assert.Equal((200f, true, "Misty"), (raid.m_duration, raid.m_nearBaseOnly, raid.m_forceEnvironment));
        Assert.Same(GameHost.Prefab("HeadlessWanderer"), raid.m_spawn.Single().m_prefab);

        GameHost.SetSetting("2 - Raid Event", "RaidDurationSeconds", 90f);
        // Rerunning Awake registers the raid again. Assert.Same below requires the existing event
        // to be reused, now with 90, and to still have exactly one spawn entry.
        RandEventSystem.instance.Awake();
        Assert.Same(raid, RandEventSystem.instance.m_events.Single(e => e.m_name == "TheHeadlessWandererRaid"));
        Assert.Equal(90f, raid.m_duration);
        Assert.Single(raid.m_spawn);
    }

    [Fact]
    public void RaidStartPlaysTheFanfareAtTheEventPositionAndEndsQuietly()
    {
        using var host = GameHost.Started();
        RandomEvent raid = RandEventSystem.instance.m_events.Single(e => e.m_name == "TheHeadlessWandererRaid");
        raid.m_pos = new Vector3(100f, 0f, 50f);

        // A false second argument starts the event and true ends it, as the log checks show. The
        // music must play at m_pos, here (100, 0, 50).
        RandEventSystem.instance.SetActiveEvent(raid, false);
        Assert.Contains("Horsemann raid began", host.Log);
        Assert.Single(Engine.PlayedSounds, s => s.clip.name == "Ghost_Spawn_Music" && s.position == raid.m_pos);

        // Starting the event that is already active must not play the music a second time.
        RandEventSystem.instance.SetActiveEvent(raid, false);
        Assert.Single(Engine.PlayedSounds, s => s.clip.name == "Ghost_Spawn_Music");
        RandEventSystem.instance.SetActiveEvent(raid, true);
        Assert.Contains("Horsemann raid ended.", host.Log);
    }

    [Fact]
    public void WildSpawnEntryFollowsFogAndNightSettingsAndIsUpdatedOnce()
    {
        using var host = GameHost.Started("[6 - Wild Roaming]\nWildSpawnRequireFog = false\nWildSpawnRequireNight = false\nWildSpawnChance = 30\n");

        List<SpawnSystem.SpawnData> spawners = SpawnSystem.m_instances[0].m_spawnLists[0].m_spawners;
        SpawnSystem.SpawnData wild = spawners.Single(s => s.m_name == "HeadlessWanderer_Wild");
        Assert.Same(GameHost.Prefab("HeadlessWanderer"), wild.m_prefab);
        Assert.Empty(wild.m_requiredEnvironments);
        Assert.Equal((true, true), (wild.m_spawnAtDay, wild.m_spawnAtNight));
        Assert.Equal((30f, 120f), (wild.m_spawnChance, wild.m_spawnInterval));

        GameHost.SetSetting("6 - Wild Roaming", "WildSpawnRequireFog", true);
        GameHost.SetSetting("6 - Wild Roaming", "WildSpawnRequireNight", true);
        SpawnSystem.m_instances[0].Awake();
        Assert.Same(wild, spawners.Single(s => s.m_name == "HeadlessWanderer_Wild"));
        Assert.Equal(new[] { "Misty", "Fog" }, wild.m_requiredEnvironments);
        Assert.Equal((false, true), (wild.m_spawnAtDay, wild.m_spawnAtNight));
    }
}
