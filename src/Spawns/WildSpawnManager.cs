/*
 * Adds or refreshes one roaming boss spawn entry in a SpawnSystem's first spawn list, using values
 * from mod config. It is called from the SpawnSystem.Awake postfix and from the ZNetScene postfix
 * for every live SpawnSystem. That second call lets a system that woke before the boss prefab
 * existed get its entry later. An existing entry is found by SpawnerName and updated in place
 * rather than duplicated.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using TheHeadlessWanderer.Boss;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Spawns
{
    /// <summary>
    /// Registers the Wanderer NPC as a wild roaming spawn in vanilla SpawnSystem spawn lists.
    /// </summary>
    public static class WildSpawnManager
    {
        /// <summary>
        /// Key that identifies this entry inside the spawner list.
        /// </summary>
        public const string SpawnerName = "HeadlessWanderer_Wild";

        /// <summary>
        /// Registers or updates the wild spawner SpawnData entry in the passed SpawnSystem.
        /// </summary>
        public static void RegisterWildSpawn(SpawnSystem system)
        {
            // Needs at least one spawn list, and only list 0 is ever changed.
            if (system == null || system.m_spawnLists == null || system.m_spawnLists.Count == 0) return;
            // When wild spawning is disabled, this returns without disabling an entry added
            // earlier.
            if (!ModConfig.EnableWildSpawn.Value) return;

            GameObject bossPrefab = HorsemannBossPrefab.BossPrefab ?? ZNetScene.instance?.GetPrefab(HorsemannBossPrefab.PrefabName);
            // Returns without adding anything. The retry is the later call from the ZNetScene
            // postfix.
            if (bossPrefab == null)
            {
                Plugin.LogWarning("Boss prefab not yet available when registering wild spawn; will retry.");
                return;
            }

            Heightmap.Biome biomeMask = ParseBiomes(ModConfig.WildSpawnBiomes.Value);

            List<SpawnSystem.SpawnData> spawners = system.m_spawnLists[0].m_spawners;
            if (spawners == null) return;

            // Check if registered
            SpawnSystem.SpawnData existing = spawners.Find(s => s.m_name == SpawnerName);
            // An update refreshes only the config-driven fields. m_prefab, the radii, the
            // altitudes and the other fixed values keep their first values.
            if (existing != null)
            {
                existing.m_enabled = true;
                existing.m_biome = biomeMask;
                existing.m_spawnInterval = ModConfig.WildSpawnInterval.Value;
                existing.m_spawnChance = ModConfig.WildSpawnChance.Value;
                // With WildSpawnRequireNight on, m_spawnAtDay becomes false. m_spawnAtNight stays
                // true from creation.
                existing.m_spawnAtDay = !ModConfig.WildSpawnRequireNight.Value;
                // Requiring fog restricts spawning to the Misty and Fog environments. An empty
                // list adds no environment requirement, and a fresh list is assigned on every
                // call.
                existing.m_requiredEnvironments = ModConfig.WildSpawnRequireFog.Value ? 
                    new List<string> { "Misty", "Fog" } : new List<string>();
            }
            else
            {
                // Always spawns at night; by day too when WildSpawnRequireNight is off.
                SpawnSystem.SpawnData spawnData = new SpawnSystem.SpawnData
                {
                    m_name = SpawnerName,
                    m_prefab = bossPrefab,
                    m_enabled = true,
                    m_biome = biomeMask,
                    m_biomeArea = Heightmap.BiomeArea.Everything,
                    m_maxSpawned = 1,
                    m_spawnInterval = ModConfig.WildSpawnInterval.Value,
                    m_spawnChance = ModConfig.WildSpawnChance.Value,
                    m_spawnDistance = 1000f,
                    m_spawnRadiusMin = 40f,
                    m_spawnRadiusMax = 80f,
                    m_groupSizeMin = 1,
                    m_groupSizeMax = 1,
                    m_spawnAtDay = !ModConfig.WildSpawnRequireNight.Value,
                    m_spawnAtNight = true,
                    m_huntPlayer = true,
                    m_canSpawnCloseToPlayer = false,
                    m_insidePlayerBase = false,
                    m_inForest = true,
                    m_outsideForest = true,
                    m_minAltitude = -1000f,
                    m_maxAltitude = 1000f,
                    m_minTilt = 0f,
                    m_maxTilt = 45f,
                    m_maxLevel = 1,
                    m_minLevel = 1,
                    m_groundOffset = 0.5f,
                    m_requiredEnvironments = ModConfig.WildSpawnRequireFog.Value ? 
                        new List<string> { "Misty", "Fog" } : new List<string>()
                };
                // Keeps a 40–80 radius, no close-to-player spawns and no spawns inside bases,
                // unlike the raid entry.
                spawners.Add(spawnData);
                Plugin.LogInfo($"Successfully registered wild roaming spawner for HeadlessWanderer (biomes: {biomeMask}, nightOnly: {!spawnData.m_spawnAtDay}, fogOnly: {ModConfig.WildSpawnRequireFog.Value})");
            }
        }

        /// <summary>
        /// Parsing works the same way as in RaidManager.ParseBiomes, except that the fallback is
        /// three biomes.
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
            // Default to Plains + Ashlands + Mistlands if empty
            if (mask == Heightmap.Biome.None)
            {
                mask = Heightmap.Biome.Plains | Heightmap.Biome.AshLands | Heightmap.Biome.Mistlands;
            }
            return mask;
        }
    }

    [HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.Awake))]
    public static class SpawnSystemAwakePatch
    {
        public static void Postfix(SpawnSystem __instance)
        {
            try
            {
                // The try/catch stops an error here from propagating out of SpawnSystem.Awake.
                WildSpawnManager.RegisterWildSpawn(__instance);
            }
            catch (Exception ex)
            {
                Plugin.LogError($"Error in SpawnSystem.Awake patch: {ex}");
            }
        }
    }
}
