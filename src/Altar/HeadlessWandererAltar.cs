using UnityEngine;
using TheHeadlessWanderer.Boss;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Altar;

/// <summary>
/// Takes Fuling trophies as offerings and summons The Headless Wanderer beside the altar once
/// enough have been placed. The count lives in the altar's ZDO, so it outlasts a reload.
/// </summary>
public class HeadlessWandererAltar : MonoBehaviour, Hoverable, Interactable
{
    public const string TrophyPrefabName = "TrophyGoblin";
    public const string ZdoOfferingsKey = "HW_AltarOfferings";

    private ZNetView _nview;

    private void Awake()
    {
        _nview = GetComponent<ZNetView>();
    }

    public string GetHoverName()
    {
        return "$piece_altar_wanderer_name";
    }

    public string GetHoverText()
    {
        if (IsSlumbering())
        {
            return global::Localization.instance.Localize("$piece_altar_wanderer_name\n$piece_altar_slumbers_day");
        }

        string text = $"$piece_altar_wanderer_name ({GetOfferings()}/{ModConfig.AltarTrophyRequirement.Value})\n" +
                      "[<color=yellow><b>$KEY_Use</b></color>] $piece_altar_wanderer_offer\n" +
                      "[<color=yellow><b>1-8</b></color>] $piece_altar_wanderer_useitem";
        return global::Localization.instance.Localize(text);
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Holding the use key would offer a trophy every frame, so only single presses count.
        if (hold || user == null) return false;
        return Offer(user, FindTrophy(user));
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (user == null) return false;
        if (!IsTrophy(item))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_altar_wrong_item");
            return true;
        }
        return Offer(user, item);
    }

    private bool Offer(Humanoid user, ItemDrop.ItemData trophy)
    {
        if (_nview == null || !_nview.IsValid()) return false;

        // By day nothing is taken from the player.
        if (IsSlumbering())
        {
            user.Message(MessageHud.MessageType.Center, "$msg_altar_night_only");
            return false;
        }

        if (trophy == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_altar_need_trophy");
            return false;
        }

        user.GetInventory().RemoveItem(trophy, 1);
        int offerings = GetOfferings() + 1;
        user.Message(MessageHud.MessageType.Center, "$msg_altar_offering_placed");

        // The count starts again only when the boss actually appeared.
        if (offerings >= ModConfig.AltarTrophyRequirement.Value && SummonBoss())
        {
            offerings = 0;
        }

        _nview.GetZDO().Set(ZdoOfferingsKey, offerings);
        return true;
    }

    private bool SummonBoss()
    {
        GameObject bossPrefab = HorsemannBossPrefab.BossPrefab ?? ZNetScene.instance?.GetPrefab(HorsemannBossPrefab.PrefabName);
        if (bossPrefab == null)
        {
            Plugin.LogWarning("Altar could not summon: boss prefab 'HeadlessWanderer' is not registered.");
            return false;
        }

        // Spawned a few metres in front of the altar, facing it.
        Vector3 spawnPos = transform.position + transform.forward * 3f;
        Instantiate(bossPrefab, spawnPos, Quaternion.LookRotation(-transform.forward));
        Plugin.LogInfo("The Headless Wanderer was summoned at the altar.");
        return true;
    }

    private int GetOfferings()
    {
        return _nview != null && _nview.IsValid() ? _nview.GetZDO().GetInt(ZdoOfferingsKey, 0) : 0;
    }

    private static bool IsSlumbering()
    {
        return ModConfig.AltarRequireNight.Value && !EnvMan.IsNight();
    }

    private static ItemDrop.ItemData FindTrophy(Humanoid user)
    {
        foreach (ItemDrop.ItemData item in user.GetInventory().GetAllItems())
        {
            if (IsTrophy(item)) return item;
        }
        return null;
    }

    /// <summary>
    /// Items match by their shared name, the way the game's inventory counts items.
    /// </summary>
    private static bool IsTrophy(ItemDrop.ItemData item)
    {
        if (item?.m_shared == null || ObjectDB.instance == null) return false;
        GameObject trophyPrefab = ObjectDB.instance.GetItemPrefab(TrophyPrefabName);
        ItemDrop trophyDrop = trophyPrefab != null ? trophyPrefab.GetComponent<ItemDrop>() : null;
        return trophyDrop != null && item.m_shared.m_name == trophyDrop.m_itemData.m_shared.m_name;
    }
}
