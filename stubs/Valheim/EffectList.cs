// Stands in for the game's EffectList and Attack (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using UnityEngine;

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// Spawns each enabled prefab and returns nothing, unlike the game's version, which returns the
    /// spawned objects.
    /// </summary>
    public void Create(Vector3 basePos, Quaternion baseRot)
    {
        if (m_effectPrefabs == null) return;
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
        }
    }

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }
}

[Serializable]
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public int m_attackRandomAnimations;
    public int m_attackChainLevels;
    public bool m_loopingAttack;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackRayWidth;
    public float m_attackAngle = 90f;
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public GameObject m_spawnOnHit;
    public float m_spawnOnHitChance;
    public GameObject m_spawnOnTrigger;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public EffectList m_trailStartEffect = new EffectList();
    public EffectList m_burstEffect = new EffectList();
}
