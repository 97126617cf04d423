/*
 * Builds the trophy item by cloning the first stock trophy found, restating its item data and
 * replacing its model with the TrophyVisuals mesh. The clone is then registered in the ObjectDB.
 * Like the weapon and helmet, it is cached in ItemPrefab, and later calls only re-add it to a
 * database that lacks it.
 */
using UnityEngine;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Items
{
    public static class SpectralSoulItem
    {
        public const string PrefabName = "TrophyHeadlessWanderer";
        public const string LegacyPrefabName = "TrophyHorsemann";

        public static GameObject ItemPrefab;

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

            // The first of the three base trophies that resolves wins. If none is found, nothing
            // is built and ItemPrefab stays null, so a later call tries again.
            GameObject baseTrophy = db.GetItemPrefab("TrophyDraugrElite") ?? db.GetItemPrefab("TrophyWraith") ?? db.GetItemPrefab("TrophySkeleton");

            if (baseTrophy == null)
            {
                Plugin.LogWarning("Base trophy prefab not found in ObjectDB.");
                return;
            }

            ItemPrefab = UnityEngine.Object.Instantiate(baseTrophy, container.transform);
            ItemPrefab.name = PrefabName;
            ItemPrefab.SetActive(true);

            ItemDrop drop = ItemPrefab.GetComponent<ItemDrop>();
            if (drop != null)
            {
                drop.m_itemData.m_dropPrefab = ItemPrefab;
                var shared = drop.m_itemData.m_shared;
                shared.m_name = "$item_trophy_horsemann";
                shared.m_description = "$item_trophy_horsemann_desc";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
                // Trophies stack up to 20 per slot at weight 1 each.
                shared.m_maxStackSize = 20;
                shared.m_weight = 1f;
                shared.m_icons = new[] { TextureLoader.LoadSprite("icon_spectral_soul") ?? shared.m_icons[0] };

                Transform attach = ItemPrefab.transform.Find("attach") ?? ItemPrefab.transform.Find("attach_skin");
                if (attach != null)
                {
                    // Unlike the weapon and helmet, the attach point itself is reset to the
                    // clone's origin. The new visual therefore sits at the root, not at the base
                    // trophy's offset.
                    attach.localPosition = Vector3.zero;
                    attach.localRotation = Quaternion.identity;

                    foreach (var mr in attach.GetComponentsInChildren<MeshRenderer>(true))
                        mr.enabled = false;
                    foreach (var smr in attach.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                        smr.enabled = false;

                    GameObject customVisual = TrophyVisuals.CreateTrophyVisualInstance(0.9f, baseTrophy);
                    customVisual.transform.SetParent(attach, false);
                    customVisual.transform.localPosition = Vector3.zero;
                    customVisual.transform.localRotation = Quaternion.identity;
                }

                // Same 0.5 × 0.455 × 0.5 box as the helmet but with no offset, mass 1, and the
                // item floats.
                ItemPhysicsHelper.SetupItemPhysics(
                    ItemPrefab,
                    new Vector3(0f, 0.228f, 0f),
                    new Vector3(0.5f, 0.455f, 0.5f),
                    1f,
                    true
                );
            }

            // Reached even without an ItemDrop, in which case the base trophy's data is registered
            // under the new name.
            if (!db.m_items.Contains(ItemPrefab))
            {
                db.m_items.Add(ItemPrefab);
                db.UpdateRegisters();
            }
            Plugin.LogInfo("Registered trophy item: " + PrefabName);
        }
    }
}
