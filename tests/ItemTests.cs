/*
 * Checks the plug-in's items after start. Each is a clone of a base-game item that carries its own
 * stats, icons and visuals while the source keeps its values. Older prefab names resolve to the
 * same objects, and repeated database setup adds no duplicates. Item drops and worn items created
 * under an old name get their drop prefab filled in.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class ItemTests
{
    /// <summary>
    /// These are the names the plug-in adds to ObjectDB. The duplicate test removes them to build a
    /// database with only base-game items.
    /// </summary>
    private static readonly string[] ModItems = { "HelmetHeadlessWanderer", "AxeHeadlessWanderer", "SpookyCandy", "TrophyHeadlessWanderer", "AxeHeadlessWanderer_Boss" };

    [Fact]
    public void PumpkinHelmetIsClonedFromTheIronHelmetWithItsOwnArmorAndLook()
    {
        using var host = GameHost.Started("[4 - Transmog]\nPumpkinHelmetArmor = 30\nPumpkinHelmetLightRange = 7\n");

        ItemDrop.ItemData.SharedData shared = GameHost.Shared("HelmetHeadlessWanderer");
        Assert.Equal(30f, shared.m_armor);
        // The iron helmet's armor is not 30, so the value was set on the clone's own shared data
        // and not on the item it was cloned from.
        Assert.NotEqual(30f, GameHost.Shared("HelmetIron").m_armor);
        Assert.Equal(ItemDrop.ItemData.HelmetHairType.Hidden, shared.m_helmetHideHair);
        Assert.Equal(ItemDrop.ItemData.HelmetHairType.Hidden, shared.m_helmetHideBeard);
        Assert.Equal("icon_pumpkin_helmet", shared.m_icons[0].name);

        GameObject helmet = ObjectDB.instance.GetItemPrefab("HelmetHeadlessWanderer");
        // ZNetScene returns the same prefab for the old name, so the old name works as an alias of
        // the renamed item.
        Assert.Same(helmet, GameHost.Prefab("HelmetHorsemannPumpkin"));
        Transform visual = helmet.transform.Find("attach_skin/PumpkinHelmet_Visual");
        // With no offsets in the config, the visual sits at (0, -0.2, -0.045). PlayerTests checks
        // that changing the offset settings moves it.
        Assert.Equal(new Vector3(0f, -0.2f, -0.045f), visual.localPosition);
        Assert.Equal("pumpkin_trophy", visual.GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal(7f, visual.Find("PumpkinCandleLight").GetComponent<Light>().range);
        Assert.Equal("pumpkin_helmet_glow", TheHeadlessWanderer.Visuals.PumpkinVisuals.GetPumpkinMaterial().GetTexture("_EmissionMap")?.name);
        // No skinned renderer under attach_skin may stay enabled, so none of the inherited helmet
        // meshes show next to the pumpkin mesh.
        Assert.DoesNotContain(helmet.transform.Find("attach_skin").GetComponentsInChildren<SkinnedMeshRenderer>(true), r => r.enabled);
        Assert.NotNull(helmet.GetComponent<Rigidbody>());
        Assert.NotNull(helmet.GetComponent<Floating>());
    }

    [Fact]
    public void AxeIsClonedFromTheBaseAxeWithItsStatsBurningAndNoLightning()
    {
        using var host = GameHost.Started();

        ItemDrop.ItemData.SharedData shared = GameHost.Shared("AxeHeadlessWanderer");
        Assert.Equal(115f, shared.m_damages.m_slash);
        Assert.Equal(0f, shared.m_damages.m_lightning);
        Assert.Equal(ItemDrop.ItemData.ItemType.TwoHandedWeapon, shared.m_itemType);
        Assert.Equal("Burning", shared.m_attackStatusEffect.name);
        Assert.Equal(0.25f, shared.m_attackStatusEffectChance);
        Assert.Equal("icon_horsemann_axe", shared.m_icons[0].name);
        Assert.DoesNotContain(shared.m_attack.m_hitEffect.m_effectPrefabs, e => e.m_prefab.name.Contains("lightning"));
        // The crystal battleaxe still has its lightning hit effect, so the lightning was removed
        // from the clone's effect list only.
        Assert.Contains(GameHost.Shared("BattleaxeCrystal").m_attack.m_hitEffect.m_effectPrefabs, e => e.m_prefab.name.Contains("lightning"));

        GameObject axe = ObjectDB.instance.GetItemPrefab("AxeHeadlessWanderer");
        Assert.Same(axe, GameHost.Prefab("AxeHorsemann"));
        Assert.NotNull(axe.transform.Find("attach/Halsskera_Visual"));
        Assert.Null(axe.transform.Find("attach/Lightning"));
        Assert.Null(axe.GetComponent<Floating>());
    }

    [Fact]
    public void CandyAndTrophyAreClonedWithTheirValuesAndEffect()
    {
        using var host = GameHost.Started();

        ItemDrop.ItemData.SharedData candy = GameHost.Shared("SpookyCandy");
        Assert.Equal((40f, 70f, 45f, 900f, 3f), (candy.m_food, candy.m_foodStamina, candy.m_foodEitr, candy.m_foodBurnTime, candy.m_foodRegen));
        Assert.Equal("SE_SugarRush", candy.m_consumeStatusEffect.name);
        Assert.Equal(900f, candy.m_consumeStatusEffect.m_ttl);
        // The same status effect instance must be registered in ObjectDB under the stable hash of
        // its name, so a lookup by that hash finds it.
        Assert.Same(candy.m_consumeStatusEffect, ObjectDB.instance.GetStatusEffect("SE_SugarRush".GetStableHashCode()));
        Assert.NotEqual(40f, GameHost.Shared("Honey").m_food);

        ItemDrop.ItemData.SharedData trophy = GameHost.Shared("TrophyHeadlessWanderer");
        Assert.Equal(ItemDrop.ItemData.ItemType.Trophy, trophy.m_itemType);
        Assert.Equal("$item_trophy_horsemann", trophy.m_name);
        Assert.Same(ObjectDB.instance.GetItemPrefab("TrophyHeadlessWanderer"), GameHost.Prefab("TrophyHorsemann"));
        Assert.NotNull(ObjectDB.instance.GetItemPrefab("TrophyHeadlessWanderer").transform.Find("attach/WandererTrophy_Visual"));
    }

    [Fact]
    public void SecondAwakeOrCopyOtherDBAddsNothingTwice()
    {
        using var host = GameHost.Started();
        ObjectDB db = ObjectDB.instance;

        // The holder is made inactive before AddComponent, so Unity does not run this second
        // ObjectDB's Awake.
        var vanillaHolder = new GameObject("VanillaObjectDB");
        vanillaHolder.SetActive(false);
        ObjectDB vanilla = vanillaHolder.AddComponent<ObjectDB>();
        // Copies the live lists without the mod's items, which gives a database holding only
        // base-game entries.
        vanilla.m_items = db.m_items.Where(i => !ModItems.Contains(i.name)).ToList();
        vanilla.m_StatusEffects = db.m_StatusEffects.ToList();

        // Copying from the base-only database, running Awake again and copying the database onto
        // itself must each leave every mod item, and HelmetIron, present exactly once.
        db.CopyOtherDB(vanilla);
        db.Awake();
        db.CopyOtherDB(db);

        foreach (string item in ModItems)
        {
            Assert.Single(db.m_items, i => i.name == item);
        }
        Assert.Single(db.m_items, i => i.name == "HelmetIron");
    }

    [Fact]
    public void MissingDropPrefabsOfTheModsItemsAreFilledByTheirOldNames()
    {
        using var host = GameHost.Started();

        foreach ((string oldName, string item) in new[] { ("AxeHorsemann", "AxeHeadlessWanderer"), ("HelmetHorsemannPumpkin", "HelmetHeadlessWanderer"), ("TrophyHorsemann", "TrophyHeadlessWanderer") })
        {
            // The (Clone) suffix matches how Unity names instantiated objects, so each object
            // looks like a drop spawned from the old prefab.
            var dropped = new GameObject(oldName + "(Clone)");
            // The object stays inactive until m_itemData is set, so ItemDrop's Awake runs at
            // SetActive(true) with the item's shared data present and no drop prefab.
            dropped.SetActive(false);
            ItemDrop drop = dropped.AddComponent<ItemDrop>();
            drop.m_itemData = new ItemDrop.ItemData { m_shared = GameHost.Shared(item) };
            dropped.SetActive(true);
            Assert.Same(ObjectDB.instance.GetItemPrefab(item), drop.m_itemData.m_dropPrefab);
        }

        Player player = Player.m_localPlayer;
        player.m_helmetItem = new ItemDrop.ItemData { m_shared = GameHost.Shared("HelmetHeadlessWanderer") };
        // An item the plug-in does not own must keep a null drop prefab. The helmet gets its
        // prefab, and the helmet hash is that of the new name.
        player.m_chestItem = new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_unknown" } };
        player.SetupVisEquipment(player.m_visEquipment, false);
        Assert.Same(ObjectDB.instance.GetItemPrefab("HelmetHeadlessWanderer"), player.m_helmetItem.m_dropPrefab);
        Assert.Null(player.m_chestItem.m_dropPrefab);
        Assert.Equal("HelmetHeadlessWanderer".GetStableHashCode(), player.m_visEquipment.m_currentHelmetItemHash);
    }
}
