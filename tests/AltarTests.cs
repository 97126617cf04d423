/*
 * Drives the altar through the test host. Each test starts a world, optionally from config text,
 * places the altar and checks its recipe, messages, hover text, the offering counter kept on the
 * altar's network object, and whether a boss appears. PlaceAltar sets the time of day before
 * spawning. The helpers then read results back from the message HUD, the stored counter and the
 * live Humanoids in the scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class AltarTests
{
    private const string Trophy = "$item_trophy_goblin";

    /// <summary>
    /// Reads only the newest message, so it must be checked right after the action that shows it.
    /// </summary>
    private static string LastMessage => MessageHud.instance.m_shown.Last().text;

    private static (Player, GameObject, Interactable) PlaceAltar(int trophies, bool night)
    {
        // These tests use a day fraction of 0.9 for night and 0.5 for day.
        EnvMan.instance.m_dayFraction = night ? 0.9f : 0.5f;
        Player player = Player.m_localPlayer;
        // With zero trophies the inventory is left untouched.
        if (trophies > 0) player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("TrophyGoblin"), trophies);
        GameObject altar = World.Spawn("AltarHeadlessWanderer", new Vector3(5f, 0f, 0f));
        return (player, altar, altar.GetComponent<Interactable>());
    }

    /// <summary>
    /// A missing key reads as 0, so a fresh altar reports no offerings.
    /// </summary>
    private static int Offerings(GameObject altar) => altar.GetComponent<ZNetView>().GetZDO().GetInt("HW_AltarOfferings", 0);

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, so only Humanoids active in the scene
    /// whose names start with HeadlessWanderer are counted.
    /// </summary>
    private static int LiveBosses() =>
        Resources.FindObjectsOfTypeAll<Humanoid>().Count(h => h.gameObject.activeInHierarchy && h.name.StartsWith("HeadlessWanderer"));

    [Fact]
    public void AltarJoinsTheHammerWithTheConfiguredCosts()
    {
        using var host = GameHost.Started("[7 - Altar & Summoning]\nAltarWoodCost = 12\nAltarTarCost = 0\n");

        GameObject altar = GameHost.Shared("Hammer").m_buildPieces.m_pieces.Single(p => p.name == "AltarHeadlessWanderer");
        Assert.Same(altar, GameHost.Prefab("AltarHeadlessWanderer"));
        Piece piece = altar.GetComponent<Piece>();
        Assert.Equal(Piece.PieceCategory.Misc, piece.m_category);
        Assert.Same(GameHost.Prefab("piece_workbench").GetComponent<CraftingStation>(), piece.m_craftingStation);
        // Tar is absent because AltarTarCost = 0 drops that requirement. Wood takes the configured
        // 12, and the other amounts are defaults.
        Assert.Equal(new[] { ("Wood", 12), ("RoundLog", 4), ("Turnip", 1), ("BlackMetal", 2), ("BoneFragments", 4) },
            piece.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        Assert.Equal(LayerMask.NameToLayer("piece"), altar.layer);
        Assert.NotNull(altar.GetComponent<Interactable>());
        Assert.Equal("Altar of the Wanderer", GameHost.Localize(piece.m_name));
    }

    [Fact]
    public void ThreeTrophiesOfferedAtNightSummonTheBossAndTheCountStartsAgain()
    {
        using var host = GameHost.Started();
        (Player player, GameObject altar, Interactable interactable) = PlaceAltar(3, night: true);

        // Each offering at night takes one trophy and raises the counter by one, which the hover
        // text shows as (1/3).
        Assert.True(interactable.Interact(player, false, false));
        Assert.Equal("Fuling Trophy placed into the bucket", LastMessage);
        Assert.Equal(1, Offerings(altar));
        Assert.Contains("(1/3)", ((Hoverable)interactable).GetHoverText());
        Assert.True(interactable.Interact(player, false, false));
        Assert.Equal(0, LiveBosses());
        // The third offering reaches three, so it summons the boss, resets the counter to 0 and
        // leaves no trophies behind.
        Assert.True(interactable.Interact(player, false, false));

        Assert.Equal(1, LiveBosses());
        Assert.Equal(0, Offerings(altar));
        Assert.Equal(0, player.GetInventory().CountItems(Trophy));
    }

    [Fact]
    public void AltarRefusesByDayWrongItemsAndEmptyHands()
    {
        using var host = GameHost.Started();
        (Player player, GameObject altar, Interactable interactable) = PlaceAltar(1, night: false);

        // By day the altar refuses and the trophy stays in the inventory.
        Assert.False(interactable.Interact(player, false, false));
        Assert.Equal("The spirits slumber; the Wanderer only answers at night.", LastMessage);
        Assert.Equal(1, player.GetInventory().CountItems(Trophy));
        Assert.Contains("Slumbers until nightfall", ((Hoverable)interactable).GetHoverText());

        EnvMan.instance.m_dayFraction = 0.9f;
        player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Honey"), 1);
        ItemDrop.ItemData honey = player.GetInventory().GetAllItems().First(i => i.m_shared.m_name != Trophy);
        // Honey is the first item that is not a trophy, and the altar refuses it without changing
        // the count.
        interactable.UseItem(player, honey);
        Assert.Equal("The altar only accepts Fuling Trophies.", LastMessage);
        Assert.Equal(0, Offerings(altar));

        ItemDrop.ItemData trophy = player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == Trophy);
        Assert.True(interactable.UseItem(player, trophy));
        Assert.Equal(1, Offerings(altar));

        // The only trophy has already been offered, so plain interaction finds nothing to take and
        // the count stays at 1.
        Assert.False(interactable.Interact(player, false, false));
        Assert.Equal("You need Fuling Trophies to place into the executioner's bucket.", LastMessage);
        Assert.Equal(1, Offerings(altar));
    }
}
