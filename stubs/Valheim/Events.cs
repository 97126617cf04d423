// Stands in for the game's RandEventSystem, RandomEvent, SpawnSystem, SpawnSystemList, Heightmap and EnvMan (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Holds the event, spawn, biome and day-night types as plain data only: in the game they drive
/// random raids, creature spawning and the world clock, none of which this stub runs.
/// </summary>
public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;

    public List<RandomEvent> m_events = new List<RandomEvent>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The body is empty, so nothing starts or stops, unlike the game, where this call switches the
    /// active event.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveEvent(RandomEvent ev, bool end = false)
    {
    }

}

[Serializable]
public class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    public bool m_random = true;
    public float m_duration = 60f;
    public bool m_nearBaseOnly = true;
    public bool m_pauseIfNoPlayerInArea = true;
    public string m_startMessage = "";
    public string m_endMessage = "";
    public string m_forceEnvironment = "";
    public Heightmap.Biome m_biome;
    public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();
    [NonSerialized] public Vector3 m_pos;
}

public class SpawnSystem : MonoBehaviour
{
    public static List<SpawnSystem> m_instances = new List<SpawnSystem>();

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        if (!m_instances.Contains(this)) m_instances.Add(this);
    }

    private void OnDestroy()
    {
        m_instances.Remove(this);
    }

    [Serializable]
    public class SpawnData
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public float m_spawnDistance = 10f;
        public float m_spawnRadiusMin;
        public float m_spawnRadiusMax;
        public List<string> m_requiredEnvironments = new List<string>();
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public bool m_spawnAtNight = true;
        public bool m_spawnAtDay = true;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        public float m_minTilt;
        public float m_maxTilt = 35f;
        public bool m_inForest = true;
        public bool m_outsideForest = true;
        public bool m_canSpawnCloseToPlayer;
        public bool m_insidePlayerBase;
        public bool m_huntPlayer;
        public float m_groundOffset = 0.5f;
        public int m_maxLevel = 1;
        public int m_minLevel = 1;
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }

    public enum BiomeArea { Edge = 1, Median = 2, Everything = 3 }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public float m_dayFraction = 0.5f;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsNight() => instance != null && (instance.m_dayFraction < 0.25f || instance.m_dayFraction > 0.75f);

}
