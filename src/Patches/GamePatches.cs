/*
 * Harmony postfixes that register the mod's items, boss, altar piece, raid and wild spawn with the
 * game, and forward hits and attacks to a WandererVisualBinder. The two ObjectDB postfixes
 * register the items and the boss weapon in the item database. The ZNetScene postfix adds the same
 * prefabs to the scene's prefab registry, registers the boss, and then attaches the raid and wild
 * spawns. All registration postfixes share one hidden container from GetPrefabContainer and apply
 * translations first. Each registration postfix logs its exceptions instead of letting them reach
 * the caller.
 */
using System;
using HarmonyLib;
using UnityEngine;
using TheHeadlessWanderer.Items;
using TheHeadlessWanderer.Boss;

namespace TheHeadlessWanderer.Patches
{
    public static class GamePatches
    {
        /// <summary>
        /// Shared container for every registered prefab. It stays null until the first
        /// GetPrefabContainer call, and each patch then gets the same object.
        /// </summary>
        public static GameObject PrefabContainer;

        /// <summary>
        /// Provides a dormant, inactive game object instance to clone our custom prefabs.
        /// </summary>
        public static GameObject GetPrefabContainer()
        {
            // Unity's overloaded == also returns true for a destroyed object, so a destroyed
            // container is replaced here as well as a missing one.
            if (PrefabContainer == null)
            {
                PrefabContainer = new GameObject("TheHeadlessWanderer_PrefabContainer");
                // Objects parented under an inactive parent are inactive in the hierarchy, so
                // templates kept here do not run their behaviours.
                PrefabContainer.SetActive(false);
                // Keeps the container, and anything under it, alive across scene loads, so
                // registered prefabs keep pointing at a live object.
                UnityEngine.Object.DontDestroyOnLoad(PrefabContainer);
            }
            return PrefabContainer;
        }
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
    public static class ObjectDBAwakePatch
    {
        public static void Postfix(ObjectDB __instance)
        {
            // Skips an ObjectDB whose item list is null or empty. Registration waits for a
            // populated database.
            if (__instance == null || __instance.m_items == null || __instance.m_items.Count == 0)
                return;

            try
            {
                GameObject container = GamePatches.GetPrefabContainer();

                // Translations are applied before items are registered, and only once the game's
                // Localization singleton exists. Otherwise this step is skipped.
                if (global::Localization.instance != null)
                {
                    TheHeadlessWanderer.Localization.LocalizationManager.ApplyTranslations(global::Localization.instance);
                }

                // Register custom armor and items to ObjectDB
                PumpkinHelmetItem.RegisterItem(__instance, container);
                HorsemannAxeItem.RegisterItem(__instance, container);
                SpookyCandyItem.RegisterItem(__instance, container);
                SpectralSoulItem.RegisterItem(__instance, container);
                // Only the boss weapon goes into ObjectDB here. The boss character itself is
                // registered in the ZNetScene postfix.
                HorsemannBossPrefab.RegisterBossWeaponToObjectDB(__instance);

                // Register Altar Piece prefab
                if (ZNetScene.instance != null)
                {
                    // The altar piece needs both ZNetScene and ObjectDB. The ZNetScene postfix
                    // makes the same call when ObjectDB exists, so whichever of the two wakes
                    // second completes the registration.
                    TheHeadlessWanderer.Altar.AltarPiecePrefab.RegisterPiece(ZNetScene.instance, __instance, container);
                }
            }
            catch (Exception ex)
            {
                Plugin.LogError($"Error in ObjectDB.Awake patch: {ex}");
            }
        }
    }

    /// <summary>
    /// Repeats the Awake registration for an ObjectDB after it has copied another database. Its
    /// guard and its error handling are the same.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    public static class ObjectDBCopyOtherDBPatch
    {
        public static void Postfix(ObjectDB __instance)
        {
            if (__instance == null || __instance.m_items == null || __instance.m_items.Count == 0)
                return;

            try
            {
                GameObject container = GamePatches.GetPrefabContainer();

                if (global::Localization.instance != null)
                {
                    TheHeadlessWanderer.Localization.LocalizationManager.ApplyTranslations(global::Localization.instance);
                }

                PumpkinHelmetItem.RegisterItem(__instance, container);
                HorsemannAxeItem.RegisterItem(__instance, container);
                SpookyCandyItem.RegisterItem(__instance, container);
                SpectralSoulItem.RegisterItem(__instance, container);
                HorsemannBossPrefab.RegisterBossWeaponToObjectDB(__instance);

                // Register Altar Piece prefab
                if (ZNetScene.instance != null)
                {
                    TheHeadlessWanderer.Altar.AltarPiecePrefab.RegisterPiece(ZNetScene.instance, __instance, container);
                }
            }
            catch (Exception ex)
            {
                Plugin.LogError($"Error in ObjectDB.CopyOtherDB patch: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    public static class ZNetSceneAwakePatch
    {
        public static void Postfix(ZNetScene __instance)
        {
            if (__instance == null) return;

            try
            {
                GameObject container = GamePatches.GetPrefabContainer();

                if (global::Localization.instance != null)
                {
                    TheHeadlessWanderer.Localization.LocalizationManager.ApplyTranslations(global::Localization.instance);
                }

                // 1. Register custom armor and items to ZNetScene
                RegisterItemToZNetScene(__instance, PumpkinHelmetItem.ItemPrefab, PumpkinHelmetItem.LegacyPrefabName);
                RegisterItemToZNetScene(__instance, HorsemannAxeItem.ItemPrefab, HorsemannAxeItem.LegacyPrefabName);
                // SpookyCandyItem has no legacy name, so it is registered under its current name
                // hash only.
                RegisterItemToZNetScene(__instance, SpookyCandyItem.ItemPrefab);
                RegisterItemToZNetScene(__instance, SpectralSoulItem.ItemPrefab, SpectralSoulItem.LegacyPrefabName);

                // 2. Register the Boss NPC character
                HorsemannBossPrefab.RegisterPrefab(__instance, container);
                // Runs after the boss is registered. If BossWeaponPrefab is still null,
                // RegisterItemToZNetScene returns without changing anything.
                RegisterItemToZNetScene(__instance, HorsemannBossPrefab.BossWeaponPrefab, HorsemannBossPrefab.LegacyBossWeaponName);

                // Register Altar Piece prefab (for netScene and objectDb if missed)
                if (ObjectDB.instance != null)
                {
                    TheHeadlessWanderer.Altar.AltarPiecePrefab.RegisterPiece(__instance, ObjectDB.instance, container);
                }

                // RegisterRaid also runs from the RandEventSystem.Awake postfix. Calling it here
                // lets the raid bind the boss prefab once that prefab has been registered.
                if (RandEventSystem.instance != null)
                {
                    TheHeadlessWanderer.Raids.RaidManager.RegisterRaid(RandEventSystem.instance);
                }

                // Each live SpawnSystem receives the wild spawn entry. RegisterWildSpawn returns
                // early while the boss prefab is missing.
                foreach (SpawnSystem spawnSystem in SpawnSystem.m_instances)
                {
                    if (spawnSystem != null)
                    {
                        TheHeadlessWanderer.Spawns.WildSpawnManager.RegisterWildSpawn(spawnSystem);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.LogError($"Error in ZNetScene.Awake patch: {ex}");
            }
        }

        /// <summary>
        /// Makes the prefab findable by its name hash, and by its legacy name hash if one is given,
        /// then adds it once to the prefab list. An existing hash entry is never overwritten, so a
        /// prefab already registered under that name keeps the slot. Repeated calls add nothing
        /// new.
        /// </summary>
        public static void RegisterItemToZNetScene(ZNetScene netScene, GameObject itemPrefab, string legacyName = null)
        {
            if (itemPrefab == null) return;

            // m_namedPrefabs is keyed by this hash of the object name, so the prefab must already
            // carry its final name here.
            int hash = itemPrefab.name.GetStableHashCode();
            if (!netScene.m_namedPrefabs.ContainsKey(hash))
            {
                netScene.m_namedPrefabs[hash] = itemPrefab;
            }

            // A null or empty legacy name adds no second key. Otherwise a lookup by the legacy
            // name's hash returns the current prefab.
            if (!string.IsNullOrEmpty(legacyName))
            {
                int legacyHash = legacyName.GetStableHashCode();
                if (!netScene.m_namedPrefabs.ContainsKey(legacyHash))
                {
                    netScene.m_namedPrefabs[legacyHash] = itemPrefab;
                }
            }

            // List.Contains compares by reference, so the same prefab object is added at most
            // once.
            if (!netScene.m_prefabs.Contains(itemPrefab))
            {
                netScene.m_prefabs.Add(itemPrefab);
            }
        }
    }

    /// <summary>
    /// Dynamically sets custom ItemDrop.m_dropPrefab on items that lack a valid m_itemData.m_dropPrefab.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
    public static class ItemDropAwakePatch
    {
        /// <summary>
        /// Fills a missing m_dropPrefab by matching the object's prefab name, normalised by
        /// Utils.GetPrefabName, against each item's current and legacy names. The first matching
        /// branch wins, and an unmatched name is left alone.
        /// </summary>
        public static void Postfix(ItemDrop __instance)
        {
            if (__instance == null || __instance.m_itemData == null) return;

            if (__instance.m_itemData.m_dropPrefab == null)
            {
                string prefabName = Utils.GetPrefabName(__instance.gameObject.name);

                if (prefabName == HorsemannBossPrefab.BossWeaponName || prefabName == HorsemannBossPrefab.LegacyBossWeaponName)
                {
                    // The boss weapon falls back to the axe prefab when BossWeaponPrefab is null.
                    // If both are null, m_dropPrefab stays null.
                    __instance.m_itemData.m_dropPrefab = HorsemannBossPrefab.BossWeaponPrefab ?? HorsemannAxeItem.ItemPrefab;
                }
                else if (prefabName == HorsemannAxeItem.PrefabName || prefabName == HorsemannAxeItem.LegacyPrefabName)
                {
                    __instance.m_itemData.m_dropPrefab = HorsemannAxeItem.ItemPrefab;
                }
                else if (prefabName == PumpkinHelmetItem.PrefabName || prefabName == PumpkinHelmetItem.LegacyPrefabName)
                {
                    __instance.m_itemData.m_dropPrefab = PumpkinHelmetItem.ItemPrefab;
                }
                else if (prefabName == SpookyCandyItem.PrefabName)
                {
                    __instance.m_itemData.m_dropPrefab = SpookyCandyItem.ItemPrefab;
                }
                else if (prefabName == SpectralSoulItem.PrefabName || prefabName == SpectralSoulItem.LegacyPrefabName)
                {
                    __instance.m_itemData.m_dropPrefab = SpectralSoulItem.ItemPrefab;
                }
            }
        }
    }

    /// <summary>
    /// Forwards damage taken by a character with a WandererVisualBinder to that binder.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    public static class CharacterDamagePatch
    {
        public static void Postfix(Character __instance, HitData hit)
        {
            if (__instance == null || __instance.IsDead()) return;
            // Hits totalling 0.1 or less are ignored. For example, a 0.05 hit never reaches the
            // binder, while a 0.2 hit does.
            if (hit == null || hit.GetTotalDamage() <= 0.1f) return;

            var binder = __instance.GetComponent<WandererVisualBinder>();
            if (binder != null)
            {
                // The binder receives the summed damage of all damage types in the hit.
                binder.OnTakeDamage(hit.GetTotalDamage());
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    public static class HumanoidStartAttackPatch
    {
        public static void Postfix(Humanoid __instance, bool __result)
        {
            // __result is the original StartAttack return value. The binder is told only about
            // attacks that actually started, on a living humanoid.
            if (!__result || __instance == null || __instance.IsDead()) return;

            var binder = __instance.GetComponent<WandererVisualBinder>();
            if (binder != null)
            {
                binder.TriggerAttack(-1);
            }
        }
    }
}
