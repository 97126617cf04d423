// Stands in for the game's Character and Humanoid (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss,
        MistlandsMonsters, Dverger
    }

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public string m_bossEvent = "";
    public float m_health = 10f;
    public float m_staggerDamage;
    public bool m_tolerateWater = true;
    public float m_speed = 2f;
    public float m_runSpeed = 6f;
    public HitData.DamageModifiers m_damageModifiers;
    public GameObject m_visual;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public bool m_onGround;
    [NonSerialized] protected SEMan m_seman;
    [NonSerialized] private Rigidbody m_body;
    [NonSerialized] private float m_currentHealth;
    [NonSerialized] private bool m_dead;
    [NonSerialized] private float m_staggerAccumulated;
    [NonSerialized] private float m_staggerEnd = -1f;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_seman = new SEMan(this);
        m_onGround = true;
        m_currentHealth = m_health;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit == null || m_dead) return;
        HitData.DamageTypes damage = hit.m_damage;
        m_damageModifiers.Apply(ref damage);
        hit.m_damage = damage;
        float total = hit.GetTotalDamage();
        m_currentHealth -= total;
        m_hitEffects?.Create(hit.m_point == Vector3.zero ? transform.position : hit.m_point, Quaternion.identity);
        m_staggerAccumulated += total;
        if (m_staggerDamage > 0f && m_staggerAccumulated >= m_staggerDamage)
        {
            m_staggerAccumulated = 0f;
            m_staggerEnd = Time.time + 1f;
        }
        if (m_currentHealth <= 0f) OnDeath();
    }

    private void OnDeath()
    {
        m_dead = true;
        m_currentHealth = 0f;
        m_deathEffects?.Create(transform.position, transform.rotation);
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop != null) drop.OnDeath();
        Destroy(gameObject, 1f);
    }

    public bool IsDead() => m_dead;

    public float GetHealth() => m_currentHealth;

    public bool IsStaggering() => Time.time < m_staggerEnd;

    public bool IsOnGround() => m_onGround;

    public Vector3 GetVelocity() => m_body != null ? m_body.velocity : Vector3.zero;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }
}

public class Humanoid : Character
{
    [Serializable]
    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    [Serializable]
    public class RandomItem
    {
        public GameObject m_prefab;
        public float m_chance = 0.5f;
    }

    public ItemDrop m_unarmedWeapon;
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomArmor = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public RandomItem[] m_randomItems = new RandomItem[0];

    [NonSerialized] public ItemDrop.ItemData m_rightItem;
    [NonSerialized] public ItemDrop.ItemData m_leftItem;
    [NonSerialized] public ItemDrop.ItemData m_chestItem;
    [NonSerialized] public ItemDrop.ItemData m_legItem;
    [NonSerialized] public ItemDrop.ItemData m_helmetItem;
    [NonSerialized] public ItemDrop.ItemData m_shoulderItem;
    [NonSerialized] public ItemDrop.ItemData m_utilityItem;
    [NonSerialized] public ItemDrop.ItemData m_trinketItem;
    [NonSerialized] public ItemDrop.ItemData m_hiddenRightItem;
    [NonSerialized] public ItemDrop.ItemData m_hiddenLeftItem;
    [NonSerialized] public VisEquipment m_visEquipment;
    [NonSerialized] public Inventory m_inventory;
    [NonSerialized] private float m_attackEnd = -1f;

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        m_inventory = new Inventory();
        if (m_defaultItems == null) return;
        foreach (GameObject prefab in m_defaultItems)
        {
            ItemDrop.ItemData item = prefab != null ? m_inventory.AddItem(prefab, 1) : null;
            if (item != null) EquipItem(item);
        }
    }

    public Inventory GetInventory() => m_inventory;

    public bool InAttack() => Time.time < m_attackEnd;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (IsDead() || InAttack()) return false;
        ItemDrop.ItemData weapon = m_rightItem ?? (m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null);
        Attack attack = weapon?.m_shared == null ? null : secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (attack == null) return false;
        // Every attack here lasts a fixed second of Time.time and spawns only its trigger effect,
        // while the game runs attacks through their animations.
        m_attackEnd = Time.time + 1f;
        attack.m_triggerEffect?.Create(transform.position, transform.rotation);
        return true;
    }

    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item?.m_shared == null) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
                Equip(ref m_rightItem, item);
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                Equip(ref m_leftItem, null);
                Equip(ref m_rightItem, item);
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                Equip(ref m_helmetItem, item);
                break;
            // Shields, chest and leg armour, utility items and every other type are refused in
            // this stub, while the game's Humanoid equips them into their own slots.
            default:
                return false;
        }
        SetupVisEquipment(m_visEquipment, false);
        return true;
    }

    private static void Equip(ref ItemDrop.ItemData slot, ItemDrop.ItemData item)
    {
        if (slot != null) slot.m_equipped = false;
        slot = item;
        if (item != null) item.m_equipped = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        if (visEq == null) return;
        // Only the helmet, plus hair and beard for a player, reach the visual equipment in this
        // stub, while the game also passes hand items, armour, shoulder and utility items.
        visEq.SetHelmetItem(PrefabName(m_helmetItem));
        if (this is Player player)
        {
            visEq.SetHairItem(player.m_hairItem);
            visEq.SetBeardItem(player.m_beardItem);
        }
        visEq.UpdateEquipmentVisuals();
    }

    private static string PrefabName(ItemDrop.ItemData item) => item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
}
