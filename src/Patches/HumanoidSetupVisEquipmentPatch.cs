using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using TheHeadlessWanderer.Boss;
using TheHeadlessWanderer.Items;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Patches
{
    /// <summary>
    /// Runs before the game builds the visible equipment, so every equipped slot has a drop prefab
    /// when the visuals are set up.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
    [UsedImplicitly]
    public static class HumanoidSetupVisEquipmentPatch
    {
        public static void Prefix(Humanoid __instance)
        {
            if (__instance == null) return;

            FixDropPrefab(__instance.m_rightItem);
            FixDropPrefab(__instance.m_leftItem);
            FixDropPrefab(__instance.m_chestItem);
            FixDropPrefab(__instance.m_legItem);
            FixDropPrefab(__instance.m_helmetItem);
            FixDropPrefab(__instance.m_shoulderItem);
            FixDropPrefab(__instance.m_utilityItem);
            FixDropPrefab(__instance.m_trinketItem);
            FixDropPrefab(__instance.m_hiddenRightItem);
            FixDropPrefab(__instance.m_hiddenLeftItem);
        }

        private static void FixDropPrefab(ItemDrop.ItemData item)
        {
            // Items that already have a drop prefab are left untouched; only a null prefab is
            // filled in.
            if (item == null || item.m_dropPrefab != null) return;

            if (ObjectDB.instance != null)
            {
                if (item.m_shared != null)
                    item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(item.m_shared);

                // When the shared data matches no registered item, the slot falls back to the boss
                // cleaver, so any equipment lacking a drop object ends up with an axe prefab.
                if (item.m_dropPrefab == null)
                    item.m_dropPrefab = HorsemannBossPrefab.BossWeaponPrefab ??
                                        HorsemannAxeItem.ItemPrefab ??
                                        ObjectDB.instance.GetItemPrefab("AxeHeadlessWanderer") ??
                                        ObjectDB.instance.GetItemPrefab("BattleaxeGold_BloodLightning") ??
                                        ObjectDB.instance.GetItemPrefab("BattleaxeCrystal");
            }

            // Second chance through ZNetScene covers the case where ObjectDB is not ready yet or
            // returned nothing.
            if (item.m_dropPrefab == null && ZNetScene.instance != null)
            {
                item.m_dropPrefab = HorsemannBossPrefab.BossWeaponPrefab ??
                                    HorsemannAxeItem.ItemPrefab ??
                                    ZNetScene.instance.GetPrefab("AxeHeadlessWanderer_Boss") ??
                                    ZNetScene.instance.GetPrefab("AxeHeadlessWanderer");
            }
        }
    }
}
