/*
 * Builds the SpookyCandy consumable and its SE_SugarRush buff and registers both in an ObjectDB.
 * The first successful call clones the Honey prefab, or Mushroom, and rewrites its item data. It
 * then hides the base mesh in favour of a candy visual and caches the results in ItemPrefab and
 * SugarRushEffect. Later calls, for example on a fresh ObjectDB, only add those cached objects
 * where missing. Eating the candy applies SE_SugarRush through m_consumeStatusEffect, whose
 * overrides scale the player's movement and regeneration values.
 */
using UnityEngine;

namespace TheHeadlessWanderer.Items
{
    public static class SpookyCandyItem
    {
        public const string PrefabName = "SpookyCandy";
        public static GameObject ItemPrefab;
        public static SE_SugarRush SugarRushEffect;

        public static void RegisterItem(ObjectDB db, GameObject container)
        {
            if (db == null || db.m_items == null) return;

            // On the cached path the effect and prefab are added only when absent, and
            // UpdateRegisters runs only if the item list changed, so repeated calls on one
            // ObjectDB add no duplicates.
            if (ItemPrefab != null)
            {
                if (!db.m_StatusEffects.Contains(SugarRushEffect))
                    db.m_StatusEffects.Add(SugarRushEffect);
                if (!db.m_items.Contains(ItemPrefab))
                {
                    db.m_items.Add(ItemPrefab);
                    db.UpdateRegisters();
                }
                return;
            }

            // Clone Honey as a base food item
            GameObject honeyPrefab = db.GetItemPrefab("Honey") ?? db.GetItemPrefab("Mushroom");
            // Returning here leaves ItemPrefab null, so the next call tries the clone again.
            if (honeyPrefab == null)
            {
                Plugin.LogWarning("Base food prefab not found in ObjectDB.");
                return;
            }

            // Create sugar rush custom buff
            if (SugarRushEffect == null)
            {
                SugarRushEffect = ScriptableObject.CreateInstance<SE_SugarRush>();
                SugarRushEffect.name = "SE_SugarRush";
                SugarRushEffect.m_name = "$se_sugar_rush";
                SugarRushEffect.m_tooltip = "$se_sugar_rush_tooltip";
                SugarRushEffect.m_icon = Visuals.TextureLoader.LoadSprite("icon_spooky_candy");
                SugarRushEffect.m_ttl = 900f; // 15 minutes
                // Later ObjectDBs get the effect in the early branch above.
                db.m_StatusEffects.Add(SugarRushEffect);
            }

            ItemPrefab = UnityEngine.Object.Instantiate(honeyPrefab, container.transform);
            ItemPrefab.name = PrefabName;
            ItemPrefab.SetActive(true);

            ItemDrop itemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                // Points the drop prefab at the clone so that dropped stacks spawn as SpookyCandy
                // rather than the base food.
                itemDrop.m_itemData.m_dropPrefab = ItemPrefab;

                ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                shared.m_name = "$item_spooky_candy";
                shared.m_description = "$item_spooky_candy_desc";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                shared.m_maxStackSize = 50;
                shared.m_weight = 0.1f;
                shared.m_food = 40f;
                shared.m_foodStamina = 70f;
                shared.m_foodEitr = 45f;
                // This matches the buff's m_ttl of 900 seconds, so when the candy is eaten the
                // food and the buff last the same length.
                shared.m_foodBurnTime = 900f; // 15 minutes duration
                shared.m_foodRegen = 3f;       // Health regen
                shared.m_consumeStatusEffect = SugarRushEffect;
                // If the sprite fails to load, the base item's first icon is kept, which needs the
                // base prefab to have at least one icon.
                shared.m_icons = new Sprite[] { Visuals.TextureLoader.LoadSprite("icon_spooky_candy") ?? shared.m_icons[0] };

                // Renderers are disabled rather than destroyed, including those on inactive
                // objects, and the candy visual sits at the node's origin.
                Transform attachNode = ItemPrefab.transform.Find("attach") ?? ItemPrefab.transform.Find("model");
                if (attachNode != null)
                {
                    // Disable existing honey meshes to avoid double rendering
                    foreach (MeshRenderer mr in attachNode.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        mr.enabled = false;
                    }
                    foreach (SkinnedMeshRenderer smr in attachNode.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    {
                        smr.enabled = false;
                    }

                    // Instantiate custom candy visual
                    GameObject customVisual = Visuals.CandyVisuals.CreateCandyVisualInstance(1f, honeyPrefab);
                    customVisual.transform.SetParent(attachNode, false);
                    customVisual.transform.localPosition = Vector3.zero;
                    customVisual.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    // Without an attach or model node, only MeshRenderers under the whole prefab
                    // are hidden, and the candy visual is parented to the root.
                    foreach (MeshRenderer mr in ItemPrefab.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        mr.enabled = false;
                    }
                    GameObject customVisual = Visuals.CandyVisuals.CreateCandyVisualInstance(1f, honeyPrefab);
                    customVisual.transform.SetParent(ItemPrefab.transform, false);
                    customVisual.transform.localPosition = Vector3.zero;
                    customVisual.transform.localRotation = Quaternion.identity;
                }

                // Ensure lootable physics
                ItemPhysicsHelper.SetupItemPhysics(
                    ItemPrefab,
                    new Vector3(0f, 0.08f, 0f),
                    new Vector3(0.16f, 0.18f, 0.12f),
                    0.4f,
                    true
                );
            }

            if (!db.m_items.Contains(ItemPrefab))
            {
                db.m_items.Add(ItemPrefab);
                db.UpdateRegisters();
            }
            Plugin.LogInfo("Registered candy consumable: SpookyCandy");
        }
    }

    /// <summary>
    /// Each override multiplies the value passed by reference, so it stacks multiplicatively with
    /// other effects: a speed of 5 becomes 6, a stamina regen of 4 becomes 6, and a run drain of 10
    /// becomes 8.
    /// </summary>
    public class SE_SugarRush : StatusEffect
    {
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            speed *= 1.2f; // +20% Move Speed
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            staminaRegen *= 1.5f; // +50% Stamina Regen
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            eitrRegen *= 1.5f; // +50% Eitr Regen
        }

        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            drain *= 0.8f; // 20% less stamina drain while running
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            regenMultiplier *= 1.25f; // +25% health regen
        }
    }
}
