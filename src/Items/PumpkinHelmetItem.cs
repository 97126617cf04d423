/*
 * Builds the pumpkin helmet by cloning a stock iron or leather helmet, rewriting its item data and
 * replacing its model with the pumpkin visual. The result is registered in the ObjectDB and cached
 * in ItemPrefab. The configured Y and Z offsets place both the visual and the collider at build
 * time. After the first build, changing either offset calls UpdateHelmetOffset, which moves the
 * cached visual and has the local player's helmet set up again.
 */
using UnityEngine;
using TheHeadlessWanderer.Configuration;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Items
{
    public static class PumpkinHelmetItem
    {
        public const string PrefabName = "HelmetHeadlessWanderer";
        public const string LegacyPrefabName = "HelmetHorsemannPumpkin";

        public static GameObject ItemPrefab;
        /// <summary>
        /// Guards the subscription below so the offset handlers are attached at most once.
        /// </summary>
        private static bool _subscribedToConfig;

        public static void RegisterItem(ObjectDB db, GameObject container)
        {
            if (db == null || db.m_items == null) return;

            if (ItemPrefab != null)
            {
                if (!db.m_items.Contains(ItemPrefab))
                {
                    db.m_items.Add(ItemPrefab);
                    db.UpdateRegisters();
                }
                return;
            }

            GameObject baseHelm = db.GetItemPrefab("HelmetIron") ?? db.GetItemPrefab("HelmetLeather");

            if (baseHelm == null)
            {
                Plugin.LogWarning("Base helmet prefab not found in ObjectDB.");
                return;
            }

            ItemPrefab = UnityEngine.Object.Instantiate(baseHelm, container.transform);
            ItemPrefab.name = PrefabName;
            ItemPrefab.SetActive(true);

            ItemDrop drop = ItemPrefab.GetComponent<ItemDrop>();
            if (drop != null)
            {
                drop.m_itemData.m_dropPrefab = ItemPrefab;
                var shared = drop.m_itemData.m_shared;
                shared.m_name = "$item_helmet_horsemann_pumpkin";
                shared.m_description = "$item_helmet_horsemann_pumpkin_desc";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Helmet;
                // Hair and beard are hidden. Armor is read from config once, when the prefab is
                // built.
                shared.m_helmetHideHair = ItemDrop.ItemData.HelmetHairType.Hidden;
                shared.m_helmetHideBeard = ItemDrop.ItemData.HelmetHairType.Hidden;
                shared.m_armor = ModConfig.PumpkinHelmetArmor.Value;
                shared.m_armorPerLevel = 2f;
                shared.m_maxQuality = 4;
                shared.m_weight = 1.5f;
                shared.m_maxDurability = 1000f;
                shared.m_durabilityPerLevel = 200f;
                shared.m_icons = new[] { TextureLoader.LoadSprite("icon_pumpkin_helmet") ?? shared.m_icons[0] };

                // Looks for 'attach_skin' before 'attach', the same order UpdateHelmetOffset uses
                // to find the visual again.
                var attach = ItemPrefab.transform.Find("attach_skin") ?? ItemPrefab.transform.Find("attach");
                if (attach != null)
                {
                    foreach (var mr in attach.GetComponentsInChildren<MeshRenderer>(true))
                        mr.enabled = false;
                    foreach (var smr in attach.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                        smr.enabled = false;

                    GameObject customVisual = PumpkinVisuals.CreatePumpkinVisualInstance(false, baseHelm);
                    // UpdateHelmetOffset finds the visual by this name, so the two must match.
                    customVisual.name = "PumpkinHelmet_Visual";
                    customVisual.transform.SetParent(attach, false);
                    customVisual.transform.localPosition = new Vector3(0f, ModConfig.PumpkinHelmetYOffset.Value, ModConfig.PumpkinHelmetZOffset.Value);
                    customVisual.transform.localRotation = Quaternion.identity;
                }

                ItemPhysicsHelper.SetupItemPhysics(
                    ItemPrefab,
                    new Vector3(0f, 0.228f + ModConfig.PumpkinHelmetYOffset.Value, ModConfig.PumpkinHelmetZOffset.Value),
                    new Vector3(0.5f, 0.455f, 0.5f),
                    1.5f,
                    true
                );
            }

            if (!_subscribedToConfig)
            {
                _subscribedToConfig = true;
                ModConfig.PumpkinHelmetYOffset.SettingChanged += (_, _) => UpdateHelmetOffset();
                ModConfig.PumpkinHelmetZOffset.SettingChanged += (_, _) => UpdateHelmetOffset();
            }

            if (!db.m_items.Contains(ItemPrefab))
            {
                db.m_items.Add(ItemPrefab);
                db.UpdateRegisters();
            }
            Plugin.LogInfo("Registered item prefab: " + PrefabName);
        }

        /// <summary>
        /// Moves the cached visual to the current offsets. It then clears the local player's stored
        /// helmet hash and calls SetupVisEquipment, so the worn helmet is set up again and the old
        /// one is not reused. Other players' helmets are not touched here.
        /// </summary>
        public static void UpdateHelmetOffset()
        {
            if (PumpkinHelmetItem.ItemPrefab != null)
            {
                Transform attach = PumpkinHelmetItem.ItemPrefab.transform.Find("attach_skin") ?? PumpkinHelmetItem.ItemPrefab.transform.Find("attach");
                if (attach != null)
                {
                    Transform visualObj = attach.Find("PumpkinHelmet_Visual");
                    if (visualObj != null)
                    {
                        visualObj.localPosition = new Vector3(0f, ModConfig.PumpkinHelmetYOffset.Value, ModConfig.PumpkinHelmetZOffset.Value);
                    }
                }
            }

            if (Player.m_localPlayer != null && Player.m_localPlayer.m_visEquipment != null)
            {
                Player.m_localPlayer.m_visEquipment.m_currentHelmetItemHash = 0;
                Player.m_localPlayer.SetupVisEquipment(Player.m_localPlayer.m_visEquipment, false);
            }
        }
    }
}
