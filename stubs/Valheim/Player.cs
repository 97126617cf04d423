// Stands in for the game's Player, SEMan, StatusEffect and Inventory (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Food and status-effect timers both advance in Update by frame time, unlike the game, where they
/// advance in fixed-update steps.
/// </summary>
public class Player : Humanoid
{
    public static Player m_localPlayer;

    public string m_hairItem = "";
    public string m_beardItem = "";
    public float m_staminaRegen = 6f;
    public float m_eitrRegen = 2f;
    public float m_runStaminaDrain = 10f;

    [NonSerialized] public List<Food> m_foods = new List<Food>();

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
        public float m_time;
    }

    /// <summary>
    /// The body is empty, so spawning sets nothing up, unlike the game's version.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float dt = Time.deltaTime;
        m_seman.Update(dt);
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            m_foods[i].m_time -= dt;
            if (m_foods[i].m_time <= 0f) m_foods.RemoveAt(i);
        }
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (item?.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable || item.m_shared.m_food <= 0f) return false;
        // Refuses any food whose name is already in the list and puts no limit on how many foods
        // run at once, unlike the game, which allows three and lets a food be eaten again once it
        // is nearly spent.
        if (m_foods.Exists(f => f.m_name == item.m_shared.m_name)) return false;
        m_foods.Add(new Food
        {
            m_name = item.m_shared.m_name,
            m_item = item,
            m_health = item.m_shared.m_food,
            m_stamina = item.m_shared.m_foodStamina,
            m_eitr = item.m_shared.m_foodEitr,
            m_time = item.m_shared.m_foodBurnTime
        });
        if (item.m_shared.m_consumeStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect);
        m_inventory.RemoveItem(item, 1);
        return true;
    }

    public float GetRunSpeed()
    {
        float speed = m_runSpeed;
        m_seman.ModifySpeed(m_runSpeed, ref speed, Vector3.zero);
        return speed;
    }

    public float GetStaminaRegen()
    {
        float regen = m_staminaRegen;
        m_seman.ModifyStaminaRegen(ref regen);
        return regen;
    }

    public float GetEitrRegen()
    {
        float regen = m_eitrRegen;
        m_seman.ModifyEitrRegen(ref regen);
        return regen;
    }

    public float GetRunStaminaDrain()
    {
        float drain = m_runStaminaDrain;
        m_seman.ModifyRunStaminaDrain(m_runStaminaDrain, ref drain, Vector3.zero);
        return drain;
    }

    public float GetHealthRegenMultiplier()
    {
        float multiplier = 1f;
        m_seman.ModifyHealthRegen(ref multiplier);
        return multiplier;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        if (statusEffect == null) return null;
        StatusEffect existing = m_statusEffects.Find(se => se.name == statusEffect.name);
        if (existing != null)
        {
            existing.m_time = 0f;
            return existing;
        }
        StatusEffect clone = UnityEngine.Object.Instantiate(statusEffect);
        clone.name = statusEffect.name;
        clone.m_character = m_character;
        clone.m_time = 0f;
        m_statusEffects.Add(clone);
        return clone;
    }

    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            se.m_time += dt;
            if (se.IsDone())
            {
                m_statusEffects.RemoveAt(i);
                UnityEngine.Object.Destroy(se);
            }
        }
    }

    public void ModifySpeed(float baseSpeed, ref float speed, Vector3 dir)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifySpeed(baseSpeed, ref speed, m_character, dir);
    }

    public void ModifyStaminaRegen(ref float staminaRegen)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyStaminaRegen(ref staminaRegen);
    }

    public void ModifyEitrRegen(ref float eitrRegen)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyEitrRegen(ref eitrRegen);
    }

    public void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyRunStaminaDrain(baseDrain, ref drain, dir);
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyHealthRegen(ref regenMultiplier);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    [NonSerialized] public float m_time;
    [NonSerialized] public Character m_character;

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// Stacks go into a plain list with no grid, slot count or weight limit, so adding never fails
    /// for lack of room, unlike the game's fixed-size grid.
    /// </summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop?.m_itemData?.m_shared == null || amount <= 0) return null;
        int maxStack = Math.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
        ItemDrop.ItemData last = null;
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (amount <= 0) break;
            if (stack.m_shared.m_name != drop.m_itemData.m_shared.m_name || stack.m_stack >= maxStack) continue;
            int added = Math.Min(maxStack - stack.m_stack, amount);
            stack.m_stack += added;
            amount -= added;
            last = stack;
        }
        while (amount > 0)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_stack = Math.Min(amount, maxStack);
            item.m_equipped = false;
            item.m_dropPrefab = prefab;
            amount -= item.m_stack;
            m_inventory.Add(item);
            last = item;
        }
        return last;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name) count += item.m_stack;
        }
        return count;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}
