// Stands in for the game's BaseAI, MonsterAI and CharacterDrop (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    public float m_viewRange = 50f;
    public float m_hearRange = 999f;
    public EffectList m_alertedEffects = new EffectList();
    public EffectList m_idleSound = new EffectList();
    public float m_idleSoundInterval = 5f;

    [NonSerialized] public bool m_alerted;

    public bool IsAlerted() => m_alerted;

    /// <summary>
    /// Only sets the field and plays the alert effects, unlike the game, which also stores the
    /// state on the network object and passes it to the animator.
    /// </summary>
    public void SetAlerted(bool alert)
    {
        if (alert == m_alerted) return;
        m_alerted = alert;
        if (alert) m_alertedEffects?.Create(transform.position, Quaternion.identity);
    }
}

public class MonsterAI : BaseAI
{
    public bool m_huntPlayer;
    public float m_circleTargetInterval = 30f;
    public float m_circleTargetDuration = 5f;
    public bool m_attackPlayerObjects = true;
    public float m_minAttackInterval;
    public float m_interceptTime;
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
    }

    public void OnDeath()
    {
        if (m_drops == null) return;
        foreach (Drop drop in m_drops)
        {
            if (drop?.m_prefab == null || UnityEngine.Random.value >= drop.m_chance) continue;
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0.5f, UnityEngine.Random.Range(-0.5f, 0.5f));
            GameObject dropped = Instantiate(drop.m_prefab, transform.position + offset, Quaternion.identity);
            ItemDrop itemDrop = dropped.GetComponent<ItemDrop>();
            if (itemDrop != null) itemDrop.m_itemData.m_stack = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
        }
    }
}
