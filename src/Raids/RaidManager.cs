/*
 * Adds one random event named EventName to the game's event system, sets it up from mod config and
 * gives it a single boss spawn entry. RegisterRaid runs from the RandEventSystem.Awake postfix and
 * again from the ZNetScene postfix, which binds the spawn entry once the boss prefab exists. A
 * SetActiveEvent postfix keeps the last active event name in a static field and acts only when
 * that name changes. It starts the fog and fanfare when the raid begins and stops the fog on any
 * other change.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using TheHeadlessWanderer.Boss;
using TheHeadlessWanderer.Audio;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Raids
{
    /// <summary>
    /// Registers Horsemann Raid event structures and reacts to the raid starting and ending.
    /// </summary>
    public static class RaidManager
    {
        /// <summary>
        /// Key for finding this mod's event in m_events, and the name compared against the active
        /// event.
        /// </summary>
        public const string EventName = "TheHeadlessWandererRaid";

        /// <summary>
        /// Registers or updates the random event structure in the passed RandEventSystem.
        /// </summary>
        public static void RegisterRaid(RandEventSystem system)
        {
            if (system == null || system.m_events == null) return;
            // When the raid is disabled, this returns without touching m_events, so an event added
            // by an earlier call stays in place.
            if (!ModConfig.EnableRaid.Value) return;

            Heightmap.Biome biomeMask = ParseBiomes(ModConfig.RaidBiomes.Value);

            // Find returns the first event with this name, so each call updates one event instead
            // of adding a duplicate.
            RandomEvent existing = system.m_events.Find(e => e.m_name == EventName);
            if (existing == null)
            {
                // "$"-prefixed messages are localization tokens. The Misty environment is forced
                // while the event runs.
                existing = new RandomEvent
                {
                    m_name = EventName,
                    m_enabled = true,
                    m_random = true,
                    m_duration = ModConfig.RaidDurationSeconds.Value,
                    m_nearBaseOnly = ModConfig.RaidRequiresBase.Value,
                    m_pauseIfNoPlayerInArea = true,
                    m_startMessage = "$event_horsemann_start",
                    m_endMessage = "$event_horsemann_end",
                    m_forceEnvironment = "Misty",
                    m_biome = biomeMask,
                    m_spawn = new List<SpawnSystem.SpawnData>()
                };
                system.m_events.Add(existing);
                Plugin.LogInfo("Added raid event structure 'TheHeadlessWandererRaid'.");
            }
            else
            {
                // Refreshes only the config-driven fields. The messages, the forced environment
                // and the other flags keep their earlier values.
                existing.m_enabled = true;
                existing.m_duration = ModConfig.RaidDurationSeconds.Value;
                existing.m_nearBaseOnly = ModConfig.RaidRequiresBase.Value;
                existing.m_biome = biomeMask;
                if (existing.m_spawn == null) existing.m_spawn = new List<SpawnSystem.SpawnData>();
            }

            // Prefers the cached BossPrefab and falls back to a name lookup. The null-conditional
            // yields null when there is no ZNetScene yet.
            GameObject bossPrefab = HorsemannBossPrefab.BossPrefab ?? ZNetScene.instance?.GetPrefab(HorsemannBossPrefab.PrefabName);
            if (bossPrefab != null)
            {
                // Clearing first leaves exactly one spawn entry after every call, carrying the
                // current biome mask.
                existing.m_spawn.Clear();
                // One level-1 boss at a time, spawning 15–35 units from the player at any hour. It
                // is allowed inside player bases and always passes its 100% chance roll.
                SpawnSystem.SpawnData spawnData = new SpawnSystem.SpawnData
                {
                    m_name = HorsemannBossPrefab.PrefabName,
                    m_prefab = bossPrefab,
                    m_enabled = true,
                    m_biome = biomeMask,
                    m_biomeArea = Heightmap.BiomeArea.Everything,
                    m_maxSpawned = 1,
                    m_spawnInterval = 30f,
                    m_spawnChance = 100f,
                    m_spawnDistance = 1000f,
                    m_spawnRadiusMin = 15f,
                    m_spawnRadiusMax = 35f,
                    m_groupSizeMin = 1,
                    m_groupSizeMax = 1,
                    m_spawnAtDay = true,
                    m_spawnAtNight = true,
                    m_huntPlayer = true,
                    m_insidePlayerBase = true,
                    m_canSpawnCloseToPlayer = true,
                    m_inForest = true,
                    m_outsideForest = true,
                    m_minAltitude = -1000f,
                    m_maxAltitude = 1000f,
                    m_minTilt = 0f,
                    m_maxTilt = 45f,
                    m_maxLevel = 1,
                    m_minLevel = 1,
                    m_groundOffset = 0.5f
                };
                existing.m_spawn.Add(spawnData);
                Plugin.LogInfo($"Successfully configured raid spawn for HeadlessWanderer (biomes: {biomeMask})");
            }
            else
            {
                // The spawn list is left as is. For a newly created event it stays empty until a
                // later call finds the prefab.
                Plugin.LogWarning("Boss prefab 'HeadlessWanderer' not yet ready; will bind on ZNetScene Awake.");
            }
        }

        /// <summary>
        /// Splits on commas, semicolons and spaces and parses each token case-insensitively, ORing
        /// the matches together. For example, "plains; Swamp, foo" gives Plains|Swamp, and "foo" is
        /// dropped. Enum.TryParse also accepts numeric tokens as raw values.
        /// </summary>
        private static Heightmap.Biome ParseBiomes(string biomesConfig)
        {
            Heightmap.Biome mask = Heightmap.Biome.None;
            string[] tokens = biomesConfig.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in tokens)
            {
                if (Enum.TryParse(token.Trim(), true, out Heightmap.Biome parsed))
                    mask |= parsed;
            }
            // An empty setting, or one with no valid token, falls back to six default biomes.
            if (mask == Heightmap.Biome.None)
            {
                mask = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest |
                       Heightmap.Biome.Plains | Heightmap.Biome.AshLands | Heightmap.Biome.Mistlands;
            }
            return mask;
        }
    }

    [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.Awake))]
    public static class RandEventSystemAwakePatch
    {
        public static void Postfix(RandEventSystem __instance)
        {
            // Runs without a try/catch, unlike the other registration postfixes.
            RaidManager.RegisterRaid(__instance);
        }
    }

    [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.SetActiveEvent))]
    public static class RandEventSystemActiveEventPatch
    {
        /// <summary>
        /// Name of the event seen on the last SetActiveEvent call, or null when none is active. It
        /// is shared by all RandEventSystem instances.
        /// </summary>
        private static string _lastActiveRaid = null;

        public static void Postfix(RandEventSystem __instance, RandomEvent ev, bool end)
        {
            // An end call or a null event counts as "no event". For example, (raid, end: true)
            // gives null.
            string currentName = (ev != null && !end) ? ev.m_name : null;
            // Repeated calls with the same event do nothing, so the fanfare does not replay.
            if (currentName == _lastActiveRaid) return;

            string previousName = _lastActiveRaid;
            _lastActiveRaid = currentName;

            if (currentName == RaidManager.EventName)
            {
                Plugin.LogInfo("Horsemann raid began: atmospheric mist active.");
                // ev is non-null here because currentName is only non-null when ev is.
                SpookyFogManager.StartSpookyFog(ev.m_pos);
                SoundManager.PlaySpawnFanfare(ev.m_pos);
            }
            else
            {
                if (previousName == RaidManager.EventName)
                {
                    Plugin.LogInfo("Horsemann raid ended.");
                }
                // Runs on every change that is not to the raid, including changes between two
                // other events.
                SpookyFogManager.StopSpookyFog();
            }
        }
    }

    public static class SpookyFogManager
    {
        // The raid forces the native Misty environment, so no custom fog is applied here.
        public static void StartSpookyFog(Vector3 center)
        {
        }

        public static void StopSpookyFog()
        {
        }
    }
}
