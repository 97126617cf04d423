/*
 * Turns the boss cleaver into a player weapon. It clones the first stock axe found in the
 * ObjectDB, rewrites that clone's shared item data, swaps its model and physics, and adds it to
 * the database's item list. The built clone is cached in ItemPrefab, so later RegisterItem calls
 * only re-add it to a database that lacks it. RemoveLightningEffects strips electric effect
 * entries that the cloned axe brings along.
 */
using System;
using UnityEngine;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Items
{
    public static class HorsemannAxeItem
    {
        public const string PrefabName = "AxeHeadlessWanderer";
        public const string LegacyPrefabName = "AxeHorsemann";

        /// <summary>
        /// Cached clone used by every later call. It stays null while no base axe is found, so a
        /// failed build is tried again on the next RegisterItem call.
        /// </summary>
        public static GameObject ItemPrefab;

        public static void RegisterItem(ObjectDB db, GameObject container)
        {
            if (db == null || db.m_items == null) return;

            // Once built, the prefab is never rebuilt. A database that already lists it is left
            // untouched; otherwise the prefab is added and UpdateRegisters is called, as on the
            // build path below.
            if (ItemPrefab != null)
            {
                if (!db.m_items.Contains(ItemPrefab))
                {
                    db.m_items.Add(ItemPrefab);
                    db.UpdateRegisters();
                }
                return;
            }

            // The first name that resolves wins, and the cleaver inherits that axe's attack data
            // and effect lists. For example, with only Battleaxe present, the first two lookups
            // return null and Battleaxe is cloned.
            GameObject baseWeapon = db.GetItemPrefab("BattleaxeGold_BloodLightning") ?? 
                                    db.GetItemPrefab("BattleaxeCrystal") ?? 
                                    db.GetItemPrefab("Battleaxe") ?? 
                                    db.GetItemPrefab("AxeBlackMetal");

            if (baseWeapon == null)
            {
                Plugin.LogWarning("Base axe prefab not found in ObjectDB.");
                return;
            }

            ItemPrefab = UnityEngine.Object.Instantiate(baseWeapon, container.transform);
            ItemPrefab.name = PrefabName;
            ItemPrefab.SetActive(true);

            ItemDrop drop = ItemPrefab.GetComponent<ItemDrop>();
            if (drop != null)
            {
                // Points the drop prefab at the clone itself, so dropping the weapon spawns this
                // item and not the base axe.
                drop.m_itemData.m_dropPrefab = ItemPrefab;
                var shared = drop.m_itemData.m_shared;
                shared.m_name = "$item_axe_horsemann";
                shared.m_description = "$item_axe_horsemann_desc";
                shared.m_itemType = ItemDrop.ItemData.ItemType.TwoHandedWeapon;
                shared.m_maxQuality = 4;
                shared.m_weight = 3f;
                shared.m_maxDurability = 350f;
                shared.m_durabilityPerLevel = 50f;
                shared.m_movementModifier = -0.15f;
                // Uses the mod's sprite when it loads and otherwise keeps the base axe's first
                // icon. Either way the array holds one sprite.
                shared.m_icons = new[] { TextureLoader.LoadSprite("icon_horsemann_axe") ?? shared.m_icons[0] };

                shared.m_damages.m_slash = 115f;
                shared.m_damages.m_spirit = 40f;
                shared.m_damages.m_fire = 30f;
                shared.m_damages.m_lightning = 0f;
                
                shared.m_damagesPerLevel.m_slash = 15f;
                shared.m_damagesPerLevel.m_spirit = 5f;
                shared.m_damagesPerLevel.m_fire = 5f;
                shared.m_damagesPerLevel.m_lightning = 0f;

                // Burning is looked up first by the stable hash of its name. If that fails, a
                // case-insensitive scan accepts 'Burning' or 'SE_Burning'. If neither is found,
                // the attack status effect and its chance are cleared, so nothing from the base
                // axe remains.
                StatusEffect burnEffect = db.GetStatusEffect("Burning".GetStableHashCode());
                if (burnEffect == null)
                {
                    burnEffect = db.m_StatusEffects?.Find(se => se != null && (se.name.Equals("Burning", StringComparison.OrdinalIgnoreCase) || 
                                                                               se.name.Equals("SE_Burning", StringComparison.OrdinalIgnoreCase)));
                }

                if (burnEffect != null)
                {
                    shared.m_attackStatusEffect = burnEffect;
                    shared.m_attackStatusEffectChance = 0.25f;
                    Plugin.LogInfo($"Assigned fire attack status effect '{burnEffect.name}' (25% chance) to AxeHeadlessWanderer");
                }
                else
                {
                    shared.m_attackStatusEffect = null;
                    shared.m_attackStatusEffectChance = 0f;
                }

                // Everything the base axe spawns on hit or trigger is removed. Its hit, terrain,
                // trigger, trail and burst effect lists are filtered for both the primary and the
                // secondary attack.
                shared.m_spawnOnHit = null;
                shared.m_spawnOnHitTerrain = null;
                
                if (shared.m_attack != null)
                {
                    shared.m_attack.m_spawnOnHit = null;
                    shared.m_attack.m_spawnOnHitChance = 0f;
                    shared.m_attack.m_spawnOnTrigger = null;
                    RemoveLightningEffects(shared.m_attack.m_hitEffect);
                    RemoveLightningEffects(shared.m_attack.m_hitTerrainEffect);
                    RemoveLightningEffects(shared.m_attack.m_triggerEffect);
                    RemoveLightningEffects(shared.m_attack.m_trailStartEffect);
                    RemoveLightningEffects(shared.m_attack.m_burstEffect);
                }

                if (shared.m_secondaryAttack != null)
                {
                    shared.m_secondaryAttack.m_spawnOnHit = null;
                    shared.m_secondaryAttack.m_spawnOnHitChance = 0f;
                    shared.m_secondaryAttack.m_spawnOnTrigger = null;
                    RemoveLightningEffects(shared.m_secondaryAttack.m_hitEffect);
                    RemoveLightningEffects(shared.m_secondaryAttack.m_hitTerrainEffect);
                    RemoveLightningEffects(shared.m_secondaryAttack.m_triggerEffect);
                    RemoveLightningEffects(shared.m_secondaryAttack.m_trailStartEffect);
                    RemoveLightningEffects(shared.m_secondaryAttack.m_burstEffect);
                }
                
                RemoveLightningEffects(shared.m_hitEffect);
                RemoveLightningEffects(shared.m_hitTerrainEffect);
                RemoveLightningEffects(shared.m_trailStartEffect);

                // A creature holding this item uses it only while walking, against enemies within
                // 3.5 range, at most every 2 seconds and within 60 degrees of its facing.
                shared.m_aiWhenWalking = true;
                shared.m_aiWhenFlying = false;
                shared.m_aiWhenSwiming = false;
                shared.m_aiTargetType = ItemDrop.ItemData.AiTarget.Enemy;
                shared.m_aiAttackRange = 3.5f;
                shared.m_aiAttackRangeMin = 0f;
                shared.m_aiAttackInterval = 2f;
                shared.m_aiAttackMaxAngle = 60f;
                shared.m_aiPrioritized = true;

                // Prefers 'attach' over 'attach_skin'. When neither exists, the base model,
                // particles and named children all stay, and only the stats and physics change.
                var attach = ItemPrefab.transform.Find("attach") ?? ItemPrefab.transform.Find("attach_skin");
                if (attach != null)
                {
                    foreach (var mr in attach.GetComponentsInChildren<MeshRenderer>(true))
                        mr.enabled = false;
                    foreach (var smr in attach.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                        smr.enabled = false;

                    // Each particle system in the clone, inactive ones included, is stopped and
                    // cleared, then destroyed along with its renderer. Destroy takes effect at the
                    // end of the frame, so these loops still walk the full child lists.
                    foreach (var ps in ItemPrefab.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        UnityEngine.Object.Destroy(ps);
                    }
                    foreach (var psr in ItemPrefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
                    {
                        UnityEngine.Object.Destroy(psr);
                    }

                    // Children are removed by exact, case-sensitive name match. The clone root
                    // itself is skipped even if its name matches.
                    string[] legacyChildrenNames = { "Clouds", "Right", "Right (1)", "Lightning", "Lightning (3)", "Sparcs", "Splats", "Particle System", "Particle System Force Field" };
                    foreach (var trans in ItemPrefab.GetComponentsInChildren<Transform>(true))
                    {
                        if (trans != null && trans.gameObject != ItemPrefab && Array.IndexOf(legacyChildrenNames, trans.gameObject.name) >= 0)
                        {
                            UnityEngine.Object.Destroy(trans.gameObject);
                        }
                    }

                    // The replacement mesh is built by AxeVisuals from the base axe and sits at
                    // the attach point's origin, so it follows the base axe's attach transform.
                    GameObject customVisual = AxeVisuals.CreateAxeVisualInstance(0.85f, baseWeapon, false);
                    customVisual.transform.SetParent(attach, false);
                    customVisual.transform.localPosition = Vector3.zero;
                    customVisual.transform.localRotation = Quaternion.identity;
                }

                // Box centered at (0.09, 0, 0.58) with size 0.75 × 0.35 × 1.65, and mass 2.5. No
                // Floating component is kept, so a dropped cleaver does not float.
                ItemPhysicsHelper.SetupItemPhysics(
                    ItemPrefab,
                    new Vector3(0.09f, 0f, 0.58f),
                    new Vector3(0.75f, 0.35f, 1.65f),
                    2.5f,
                    false
                );
            }

            // Also reached when the clone has no ItemDrop. In that case the clone is registered
            // with the base axe's data unchanged.
            if (!db.m_items.Contains(ItemPrefab))
            {
                db.m_items.Add(ItemPrefab);
                db.UpdateRegisters();
            }
            Plugin.LogInfo("Registered weapon prefab: " + PrefabName);
        }

        /// <summary>
        /// Rebuilds the array without any entry whose lowercased prefab name contains 'lightning',
        /// 'thunder', 'sparc' or 'electric'. For example, 'fx_ThunderHit' is dropped and 'fx_slash'
        /// stays. Null entries are dropped, entries with a null prefab are kept, and a null or
        /// empty list is left as is.
        /// </summary>
        public static void RemoveLightningEffects(EffectList effectList)
        {
            if (effectList?.m_effectPrefabs == null || effectList.m_effectPrefabs.Length == 0) return;

            var keep = new System.Collections.Generic.List<EffectList.EffectData>();
            foreach (var ed in effectList.m_effectPrefabs)
            {
                if (ed is not null)
                {
                    if (ed.m_prefab != null)
                    {
                        string name = ed.m_prefab.name.ToLowerInvariant();
                        if (name.Contains("lightning") || 
                            name.Contains("thunder") || 
                            name.Contains("sparc") || 
                            name.Contains("electric"))
                        {
                            continue;
                        }
                    }
                    keep.Add(ed);
                }
            }

            effectList.m_effectPrefabs = keep.ToArray();
        }
    }
}
