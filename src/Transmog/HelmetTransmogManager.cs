/*
 * Shows the pumpkin helmet model in place of a player's equipped helmet, and hides the hair and
 * beard under it, when transmog is on for that player. The local player's state comes from a
 * config flag ORed with a keybind toggle. That state is written to the player's ZDO as a bool, so
 * other clients read it for remote players. Prefixes on SetHelmetEquipped and SetBeardEquipped
 * rewrite the incoming hashes. Toggling or changing the config zeroes the cached visual hashes and
 * calls SetupVisEquipment so the new state is applied. On spawn, the local player subscribes to
 * config changes once and syncs its ZDO.
 */
using HarmonyLib;
using UnityEngine;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Transmog
{
    /// <summary>
    /// Holds the transmog flags, backing ZDO key, and helper routines.
    /// </summary>
    public static class HelmetTransmogManager
    {
        /// <summary>
        /// ZDO bool key shared by the writer, SyncLocalPlayerZdo, and the reader, ShouldTransmog.
        /// </summary>
        public const string ZdoTransmogKey = "HW_PumpkinTransmog";
        /// <summary>
        /// Session-only toggle for the local player. It starts false and is not saved by this code.
        /// </summary>
        public static bool IsTransmogActive = false;
        /// <summary>
        /// Cached hash of the pumpkin prefab name, where 0 means not yet computed.
        /// </summary>
        private static int _pumpkinHash = 0;
        private static bool _subscribedToConfig = false;

        public static int PumpkinPrefabHash
        {
            get
            {
                // Computed on first use. Because 0 is the unset marker, a hash equal to 0 would be
                // recomputed on every call.
                if (_pumpkinHash == 0) _pumpkinHash = Items.PumpkinHelmetItem.PrefabName.GetStableHashCode();
                return _pumpkinHash;
            }
        }

        public static void SubscribeConfig()
        {
            // The flag is set before subscribing, so later spawns never attach a second handler.
            if (_subscribedToConfig) return;
            _subscribedToConfig = true;
            if (ModConfig.TransmogAlwaysActive != null)
            {
                // On a config change, this resyncs the ZDO, then zeroes the cached helmet, hair
                // and beard hashes before SetupVisEquipment. This way the current items no longer
                // match the cache and are applied again.
                ModConfig.TransmogAlwaysActive.SettingChanged += (_, _) =>
                {
                    if (Player.m_localPlayer != null && Player.m_localPlayer.m_visEquipment != null)
                    {
                        SyncLocalPlayerZdo(Player.m_localPlayer);
                        Player.m_localPlayer.m_visEquipment.m_currentHelmetItemHash = 0;
                        Player.m_localPlayer.m_visEquipment.m_currentHairItemHash = 0;
                        Player.m_localPlayer.m_visEquipment.m_currentBeardItemHash = 0;
                        Player.m_localPlayer.SetupVisEquipment(Player.m_localPlayer.m_visEquipment, false);
                    }
                };
            }
        }

        /// <summary>
        /// Matches the local player first, by VisEquipment reference or shared GameObject.
        /// Otherwise it looks for a Player on the same object, then on a parent, and returns null
        /// if neither exists.
        /// </summary>
        public static Player GetPlayer(VisEquipment visEquipment)
        {
            if (visEquipment == null) return null;

            if (Player.m_localPlayer != null)
            {
                if (Player.m_localPlayer.m_visEquipment == visEquipment || 
                    visEquipment.gameObject == Player.m_localPlayer.gameObject)
                {
                    return Player.m_localPlayer;
                }
            }

            return visEquipment.GetComponent<Player>() ?? visEquipment.GetComponentInParent<Player>();
        }

        /// <summary>
        /// For the local player, the result is the config flag ORed with the toggle. For a remote
        /// player it is the ZDO bool, defaulting to false. A player without a network view or ZDO
        /// gets false.
        /// </summary>
        public static bool ShouldTransmog(VisEquipment visEquipment)
        {
            if (visEquipment == null) return false;

            Player player = GetPlayer(visEquipment);
            if (player == null) return false;

            if (Player.m_localPlayer != null && player == Player.m_localPlayer)
            {
                return ModConfig.TransmogAlwaysActive.Value || IsTransmogActive;
            }
            else if (player.m_nview != null && player.m_nview.GetZDO() != null)
            {
                return player.m_nview.GetZDO().GetBool(ZdoTransmogKey, false);
            }

            return false;
        }

        public static void SyncLocalPlayerZdo(Player player)
        {
            if (player == null || player.m_nview == null || player.m_nview.GetZDO() == null) return;
            // Only the ZDO owner writes the flag, so other clients never overwrite a player's
            // value.
            if (!player.m_nview.IsOwner()) return;

            bool shouldSync = ModConfig.TransmogAlwaysActive.Value || IsTransmogActive;
            player.m_nview.GetZDO().Set(ZdoTransmogKey, shouldSync);
        }

        public static void ToggleTransmog(Player player)
        {
            if (player == null) return;
            // The flip happens before the sync, so the ZDO receives the new state.
            IsTransmogActive = !IsTransmogActive;
            SyncLocalPlayerZdo(player);

            string msgKey = IsTransmogActive ? "$msg_transmog_toggled_on" : "$msg_transmog_toggled_off";
            player.Message(MessageHud.MessageType.Center, global::Localization.instance.Localize(msgKey));

            if (player.m_visEquipment != null)
            {
                // Zeroing the cached hashes makes SetupVisEquipment apply the helmet, hair and
                // beard again under the new setting.
                player.m_visEquipment.m_currentHelmetItemHash = 0;
                player.m_visEquipment.m_currentHairItemHash = 0;
                player.m_visEquipment.m_currentBeardItemHash = 0;
                player.SetupVisEquipment(player.m_visEquipment, false);
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    public static class PlayerTransmogKeybindPatch
    {
        public static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            // The hotkey is ignored while chat, the console or a text input has focus, so typing
            // the key does not toggle transmog.
            if (Chat.instance != null && Chat.instance.HasFocus()) return;
            if (Console.IsVisible() || TextInput.IsVisible()) return;

            if (Input.GetKeyDown(ModConfig.TransmogToggleKey.Value))
            {
                HelmetTransmogManager.ToggleTransmog(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    public static class PlayerOnSpawnedTransmogPatch
    {
        public static void Postfix(Player __instance)
        {
            if (__instance == Player.m_localPlayer)
            {
                HelmetTransmogManager.SubscribeConfig();
                // Sync on spawn publishes the config flag to the new ZDO even if the player never
                // presses the toggle.
                HelmetTransmogManager.SyncLocalPlayerZdo(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetHelmetEquipped))]
    public static class VisEquipmentHelmetTransmogPatch
    {
        public static void Prefix(VisEquipment __instance, ref int hash, ref int hairHash)
        {
            // A hash of 0 means no helmet is equipped, so transmog only replaces a helmet that is
            // actually worn.
            if (hash == 0) return;

            if (HelmetTransmogManager.ShouldTransmog(__instance))
            {
                // The swap happens only when the pumpkin prefab is registered in ZNetScene.
                // Otherwise the original helmet is shown.
                if (ZNetScene.instance != null && ZNetScene.instance.GetPrefab(HelmetTransmogManager.PumpkinPrefabHash) != null)
                {
                    hash = HelmetTransmogManager.PumpkinPrefabHash;
                    hairHash = 0; // Hide hair underneath pumpkin
                }
            }
        }
    }

    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetBeardEquipped))]
    public static class VisEquipmentBeardTransmogPatch
    {
        public static void Prefix(VisEquipment __instance, ref int hash)
        {
            if (hash == 0) return;

            if (HelmetTransmogManager.ShouldTransmog(__instance))
            {
                // The beard is hidden only while a helmet hash is currently shown. With no helmet,
                // the beard stays visible even with transmog on.
                if (__instance.m_currentHelmetItemHash != 0)
                {
                    hash = 0; // Hide beard underneath pumpkin helmet
                }
            }
        }
    }
}
