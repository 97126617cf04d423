using HarmonyLib;
using JetBrains.Annotations;
using TheHeadlessWanderer.Boss;
using TheHeadlessWanderer.Items;

namespace TheHeadlessWanderer.Patches
{
    /// <summary>
    /// Runs before the game builds the visible equipment, so every equipped slot whose item is
    /// registered has a drop prefab when the visuals are set up.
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
            // Only the mod's cleaver falls back to the axe prefabs below; any other item keeps no
            // prefab when its shared data matches no registered item.
            bool isWandererAxe = item.m_shared != null && item.m_shared.m_name == "$item_axe_horsemann";

            if (ObjectDB.instance != null)
            {
                if (item.m_shared != null)
                    item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(item.m_shared);

                // When the cleaver's shared data matches no registered item, it falls back to the
                // boss cleaver.
                if (item.m_dropPrefab == null && isWandererAxe)
                    item.m_dropPrefab = HorsemannBossPrefab.BossWeaponPrefab ??
                                        HorsemannAxeItem.ItemPrefab ??
                                        ObjectDB.instance.GetItemPrefab(HorsemannAxeItem.PrefabName) ??
                                        ObjectDB.instance.GetItemPrefab("BattleaxeGold_BloodLightning") ??
                                        ObjectDB.instance.GetItemPrefab("BattleaxeCrystal");
            }

            // Second chance through ZNetScene covers the case where ObjectDB is not ready yet or
            // returned nothing.
            if (item.m_dropPrefab == null && isWandererAxe && ZNetScene.instance != null)
            {
                item.m_dropPrefab = HorsemannBossPrefab.BossWeaponPrefab ??
                                    HorsemannAxeItem.ItemPrefab ??
                                    ZNetScene.instance.GetPrefab(HorsemannBossPrefab.BossWeaponName) ??
                                    ZNetScene.instance.GetPrefab(HorsemannAxeItem.PrefabName);
            }
        }
    }
}
