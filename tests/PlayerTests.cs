/*
 * Drives the transmog and Sugar Rush through the local player and spawned players by equipping
 * items, pressing keys one frame at a time and changing settings. It then reads back
 * VisEquipment's current item hashes, the boolean the plug-in keeps in each player's ZDO, HUD
 * messages and the player's rate getters.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class PlayerTests
{
    /// <summary>
    /// VisEquipment stores its current items as stable hashes of their names, so these are compared
    /// against its helmet hash.
    /// </summary>
    private static readonly int Pumpkin = "HelmetHeadlessWanderer".GetStableHashCode();
    private static readonly int IronHelmet = "HelmetIron".GetStableHashCode();

    private static void Wear(Player player, string item)
    {
        player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), 1);
        // Equips the last inventory item, which assumes that the item just added is the last one.
        player.EquipItem(player.GetInventory().GetAllItems().Last());
    }

    private static void Press(GameHost host, KeyCode key)
    {
        // Running one frame after the press lets the plug-in's frame update read the key before
        // the assertions run.
        Engine.PressKey(key);
        host.Frames(1);
    }

    /// <summary>
    /// The toggle is stored on the player's ZDO and defaults to false. That value decides the
    /// helmet shown for players other than the local one.
    /// </summary>
    private static bool TransmogFlag(Player player) => player.m_nview.GetZDO().GetBool("HW_PumpkinTransmog", false);

    [Fact]
    public void ToggleKeyFlipsThePumpkinTransmogForTheLocalPlayer()
    {
        using var host = GameHost.Started();
        Player player = Player.m_localPlayer;
        VisEquipment vis = player.m_visEquipment;
        Wear(player, "HelmetIron");
        Assert.Equal(IronHelmet, vis.m_currentHelmetItemHash);

        Press(host, KeyCode.F8);
        Assert.Equal("Pumpkin Transmog: Active", MessageHud.instance.m_shown.Last().text);
        // While the pumpkin shows, the hair and beard hashes are 0, so both are hidden.
        Assert.Equal((Pumpkin, 0, 0), (vis.m_currentHelmetItemHash, vis.m_currentHairItemHash, vis.m_currentBeardItemHash));
        Assert.True(TransmogFlag(player));

        Press(host, KeyCode.F8);
        Assert.Equal("Pumpkin Transmog: Disabled", MessageHud.instance.m_shown.Last().text);
        // Turning the transmog off restores the iron helmet and the player's own Hair1 and Beard1.
        Assert.Equal((IronHelmet, "Hair1".GetStableHashCode(), "Beard1".GetStableHashCode()),
            (vis.m_currentHelmetItemHash, vis.m_currentHairItemHash, vis.m_currentBeardItemHash));
        Assert.False(TransmogFlag(player));
    }

    [Fact]
    public void ToggleWaitsWhileChatHasFocusAndSpeaksTheGameLanguage()
    {
        using var host = GameHost.Started(language: "German");
        Player player = Player.m_localPlayer;
        Wear(player, "HelmetIron");

        // While chat has focus, the key press is ignored: the helmet does not change and the ZDO
        // flag is not set.
        Chat.instance.m_focused = true;
        Press(host, KeyCode.F8);
        Assert.Equal(IronHelmet, player.m_visEquipment.m_currentHelmetItemHash);
        Assert.False(TransmogFlag(player));

        Chat.instance.m_focused = false;
        Press(host, KeyCode.F8);
        // The message is shown in the game language that was set before start.
        Assert.Equal("Kürbis-Transmog: Aktiviert", MessageHud.instance.m_shown.Last().text);
        Assert.Equal(Pumpkin, player.m_visEquipment.m_currentHelmetItemHash);
    }

    [Fact]
    public void ToggleKeyFromTheConfigFileIsTheOneThatToggles()
    {
        using var host = GameHost.Started("[4 - Transmog]\nTransmogToggleKey = F9\n");
        Player player = Player.m_localPlayer;
        Wear(player, "HelmetIron");

        // F8 is the default, but the config names F9, so only F9 toggles.
        Press(host, KeyCode.F8);
        Assert.False(TransmogFlag(player));
        Press(host, KeyCode.F9);
        Assert.True(TransmogFlag(player));
    }

    [Fact]
    public void OtherPlayersShowThePumpkinOnlyWhenTheirZdoSaysSo()
    {
        using var host = GameHost.Started();
        Player flagged = World.SpawnPlayer(new Vector3(3f, 0f, 0f), false);
        Player plain = World.SpawnPlayer(new Vector3(6f, 0f, 0f), false);
        // The flag is set before equipping and no key is pressed for these players, so their
        // helmets depend only on their ZDO.
        flagged.m_nview.GetZDO().Set("HW_PumpkinTransmog", true);

        Wear(flagged, "HelmetIron");
        Wear(plain, "HelmetIron");

        Assert.Equal(Pumpkin, flagged.m_visEquipment.m_currentHelmetItemHash);
        Assert.Equal(IronHelmet, plain.m_visEquipment.m_currentHelmetItemHash);
    }

    [Fact]
    public void AlwaysActiveAppliesAtOnceWithoutAKey()
    {
        using var host = GameHost.Started();
        Player player = Player.m_localPlayer;
        Wear(player, "HelmetIron");

        // No frame runs after this call, so the setting change alone must swap the helmet and set
        // the flag.
        GameHost.SetSetting("4 - Transmog", "TransmogAlwaysActive", true);

        Assert.Equal(Pumpkin, player.m_visEquipment.m_currentHelmetItemHash);
        Assert.True(TransmogFlag(player));
    }

    [Fact]
    public void WornPumpkinHelmetHidesHairAndBeardAndFollowsItsOffsets()
    {
        using var host = GameHost.Started();
        Player player = Player.m_localPlayer;
        VisEquipment vis = player.m_visEquipment;
        Wear(player, "HelmetHeadlessWanderer");
        Assert.Equal((Pumpkin, 0, 0), (vis.m_currentHelmetItemHash, vis.m_currentHairItemHash, vis.m_currentBeardItemHash));
        // Kept to check that the worn instance is replaced after the offsets change.
        GameObject before = vis.m_helmetItemInstance;

        GameHost.SetSetting("4 - Transmog", "PumpkinHelmetYOffset", 0.1f);
        GameHost.SetSetting("4 - Transmog", "PumpkinHelmetZOffset", 0.02f);
        host.Frames(1);

        Transform template = ObjectDB.instance.GetItemPrefab("HelmetHeadlessWanderer").transform.Find("attach_skin/PumpkinHelmet_Visual");
        Assert.Equal(new Vector3(0f, 0.1f, 0.02f), template.localPosition);
        // Unity's overloaded equality makes a destroyed object compare equal to null, which
        // Assert.Null would not detect.
        Assert.True(before == null);
        Assert.Equal(new Vector3(0f, 0.1f, 0.02f), vis.m_helmetItemInstance.transform.Find("PumpkinHelmet_Visual").localPosition);
    }

    [Fact]
    public void SugarRushChangesThePlayersRatesUntilItWearsOff()
    {
        using var host = GameHost.Started();
        Player player = Player.m_localPlayer;
        float run = player.GetRunSpeed(), stamina = player.GetStaminaRegen(), eitr = player.GetEitrRegen();
        float drain = player.GetRunStaminaDrain(), health = player.GetHealthRegenMultiplier();

        player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SpookyCandy"), 1);
        Assert.True(player.EatFood(player.GetInventory().GetAllItems().Last()));
        Assert.Equal(40f, player.m_foods.Single().m_health);
        // Sugar Rush multiplies run speed by 1.2, stamina and eitr regen by 1.5, run stamina drain
        // by 0.8 and health regen by 1.25. Each value is compared to three decimals.
        Assert.Equal(run * 1.2f, player.GetRunSpeed(), 3);
        Assert.Equal(stamina * 1.5f, player.GetStaminaRegen(), 3);
        Assert.Equal(eitr * 1.5f, player.GetEitrRegen(), 3);
        Assert.Equal(drain * 0.8f, player.GetRunStaminaDrain(), 3);
        Assert.Equal(health * 1.25f, player.GetHealthRegenMultiplier(), 3);

        // Ten frames of 91 seconds add up to 910 seconds, which is past the 900-second effect
        // time, so the rates return to their starting values.
        host.Frames(10, 91f);
        Assert.Equal(run, player.GetRunSpeed(), 3);
        Assert.Equal(health, player.GetHealthRegenMultiplier(), 3);
    }
}
