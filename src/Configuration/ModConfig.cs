/*
 * Declares every tunable setting of the mod as a BepInEx config entry and ties each one to
 * ServerSync. Init must run once, with the ConfigSync instance, before any field is read. It
 * stores the sync object first, then binds each entry through BindSynced or BindLocal. Synced
 * entries take the server's values on connected clients, with ServerConfigLocked acting as the
 * lock entry, while local ones such as debug logging and the transmog look stay per machine. Until
 * Init runs, every public field is null.
 */
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace TheHeadlessWanderer.Configuration
{
    public static class ModConfig
    {
        /// <summary>
        /// Shared by both Bind helpers, which dereference it, so Init assigns it before the first
        /// bind.
        /// </summary>
        private static ConfigSync _configSync;

        // General
        public static ConfigEntry<bool> ServerConfigLocked;
        public static ConfigEntry<bool> EnableDebugLogging;

        // Raid Settings
        public static ConfigEntry<bool> EnableRaid;
        /// <summary>
        /// Raid length in seconds; the default of 180 is three minutes.
        /// </summary>
        public static ConfigEntry<float> RaidDurationSeconds;
        public static ConfigEntry<bool> RaidRequiresBase;
        /// <summary>
        /// This class stores only the raw comma-separated text and does no splitting or name
        /// checking.
        /// </summary>
        public static ConfigEntry<string> RaidBiomes;
        public static ConfigEntry<int> RaidMinDay;
        /// <summary>
        /// No acceptable-value range is attached, so the described 0.5 to 2.0 span is not enforced
        /// by this binding.
        /// </summary>
        public static ConfigEntry<float> RaidFogIntensity;
        public static ConfigEntry<string> RaidStartMessage;
        public static ConfigEntry<string> RaidEndMessage;

        // Boss Settings
        public static ConfigEntry<float> BossHealth;
        public static ConfigEntry<float> BossDamageMultiplier;
        public static ConfigEntry<float> BossScale;
        public static ConfigEntry<float> BossStaggerDamage;
        public static ConfigEntry<bool> UseCustomHorsemanModel;
        public static ConfigEntry<float> CustomModelScale;

        // Pumpkin Transmog Settings
        public static ConfigEntry<bool> TransmogAlwaysActive;
        /// <summary>
        /// Stored in the file as the enum member name, for example F8.
        /// </summary>
        public static ConfigEntry<KeyCode> TransmogToggleKey;
        public static ConfigEntry<float> PumpkinHelmetYOffset;
        public static ConfigEntry<float> PumpkinHelmetZOffset;
        public static ConfigEntry<bool> PumpkinHelmetLight;
        public static ConfigEntry<float> PumpkinHelmetLightRange;
        /// <summary>
        /// Unlike the rest of the transmog section, armor is bound as synced, so the server's value
        /// applies to every client.
        /// </summary>
        public static ConfigEntry<float> PumpkinHelmetArmor;

        // Drop Rates
        public static ConfigEntry<float> DropRatePumpkinHelmet;
        public static ConfigEntry<float> DropRateAxe;
        public static ConfigEntry<int> DropRateCandyMin;
        public static ConfigEntry<int> DropRateCandyMax;
        public static ConfigEntry<float> DropRateSpectralSoul;

        // Natural Roaming Settings
        public static ConfigEntry<bool> EnableWildSpawn;
        public static ConfigEntry<string> WildSpawnBiomes;
        public static ConfigEntry<float> WildSpawnChance;
        public static ConfigEntry<float> WildSpawnInterval;
        public static ConfigEntry<bool> WildSpawnRequireFog;
        public static ConfigEntry<bool> WildSpawnRequireNight;

        // Altar / Summoning
        public static ConfigEntry<bool> EnableAltar;
        public static ConfigEntry<bool> AltarRequireNight;
        /// <summary>
        /// Counts the Fuling trophies a summon needs; the Altar cost entries below are build costs
        /// for the piece, not summoning costs.
        /// </summary>
        public static ConfigEntry<int> AltarTrophyRequirement;
        public static ConfigEntry<int> AltarWoodCost;
        public static ConfigEntry<int> AltarCoreWoodCost;
        public static ConfigEntry<int> AltarTurnipCost;
        public static ConfigEntry<int> AltarBlackMetalCost;
        public static ConfigEntry<int> AltarTarCost;
        public static ConfigEntry<int> AltarBoneCost;

        /// <summary>
        /// Expects a non-null ConfigSync, since the first bind already uses it. The numeric
        /// prefixes on section names make the sections sort in this order by name.
        /// </summary>
        public static void Init(ConfigFile config, ConfigSync configSync)
        {
            _configSync = configSync;

            ServerConfigLocked = BindSynced(config, "1 - General", "ServerConfigLocked", true, "If true, only server admins can modify configuration settings.");
            // ServerSync uses this as the locking entry: while it is true, clients without admin
            // rights cannot change synced values, and the entry is itself synced so the server
            // decides it.
            _configSync.AddLockingConfigEntry(ServerConfigLocked);
            // Local, so each machine keeps its own logging choice.
            EnableDebugLogging = BindLocal(config, "1 - General", "EnableDebugLogging", false, "Enable verbose diagnostic logging in player console and BepInEx log.");

            EnableRaid = BindSynced(config, "2 - Raid Event", "EnableRaid", true, "Enables or disables the Horsemann base raid event.");
            RaidDurationSeconds = BindSynced(config, "2 - Raid Event", "RaidDurationSeconds", 180f, "Duration of the Horsemann raid event in seconds.");
            RaidRequiresBase = BindSynced(config, "2 - Raid Event", "RaidRequiresBase", true, "Whether the raid event only targets settlements near player bases (beds/workbenches).");
            // The default lists six biome names, against three for WildSpawnBiomes; the two lists
            // are independent settings.
            RaidBiomes = BindSynced(config, "2 - Raid Event", "RaidBiomes", "Meadows,BlackForest,Swamp,Plains,Mistlands,Ashlands", "Comma-separated list of biomes where the raid can trigger.");
            RaidMinDay = BindSynced(config, "2 - Raid Event", "RaidMinDay", 1, "Minimum in-game day required for the raid to trigger.");
            RaidFogIntensity = BindSynced(config, "2 - Raid Event", "RaidFogIntensity", 1.0f, "Density multiplier for the eerie fog weather during the raid (0.5 to 2.0).");
            RaidStartMessage = BindSynced(config, "2 - Raid Event", "RaidStartMessage", "The Headless Wanderer stalks the mist...", "Notification message displayed when the Wanderer raid begins.");
            RaidEndMessage = BindSynced(config, "2 - Raid Event", "RaidEndMessage", "The Headless Wanderer vanishes back into the mist...", "Notification message displayed when the Wanderer raid ends.");

            BossHealth = BindSynced(config, "3 - Boss Stats", "BossHealth", 1800f, "Maximum health points of the Horseless Headless Horsemann (balanced as a mini-boss like Brenna/Geirrhafa).");
            BossDamageMultiplier = BindSynced(config, "3 - Boss Stats", "BossDamageMultiplier", 1.0f, "Multiplier for all damage dealt by the Horsemann.");
            // With the described 2.4 m height at the 1.20 default, the unscaled boss works out to
            // about 2.0 m.
            BossScale = BindSynced(config, "3 - Boss Stats", "BossScale", 1.20f, "Visual and physics scale factor of the mini-boss (defaults to 1.20 for 2.4m height, approx. 1.25x player height).");
            // The default of 500 is a little over a quarter of the default 1800 health.
            BossStaggerDamage = BindSynced(config, "3 - Boss Stats", "BossStaggerDamage", 500f, "Damage required within a short duration to stagger the Horsemann.");

            UseCustomHorsemanModel = BindSynced(config, "3 - Boss Stats", "UseCustomHorsemanModel", true, "Whether to use the custom animated 3D Horsemann model (true) or the hybrid Draugr executioner with glowing pumpkin head (false).");
            CustomModelScale = BindSynced(config, "3 - Boss Stats", "CustomModelScale", 1.0f, "Fine-tuning scale multiplier for the custom 3D Horsemann model (defaults to 1.0 for balanced 2.4m mini-boss height).");

            TransmogAlwaysActive = BindLocal(config, "4 - Transmog", "TransmogAlwaysActive", false, "When true, any helmet you wear will automatically display the glowing Horsemann Pumpkin.");
            TransmogToggleKey = BindLocal(config, "4 - Transmog", "TransmogToggleKey", KeyCode.F8, "Keyboard key to toggle helmet transmog on or off.");
            // Bound locally, so each machine's own file value is used even when connected to a
            // server.
            PumpkinHelmetYOffset = BindLocal(config, "4 - Transmog", "PumpkinHelmetYOffset", -0.20f, "Vertical position offset for the pumpkin helmet / transmog on the player's head (default -0.20).");
            PumpkinHelmetZOffset = BindLocal(config, "4 - Transmog", "PumpkinHelmetZOffset", -0.045f, "Forward/backward position offset for the pumpkin helmet / transmog on the player's head (negative = moved back, default -0.045).");
            PumpkinHelmetLight = BindLocal(config, "4 - Transmog", "PumpkinHelmetLight", true, "Enables flickering candle lantern illumination on the pumpkin helmet.");
            PumpkinHelmetLightRange = BindLocal(config, "4 - Transmog", "PumpkinHelmetLightRange", 10f, "Range of the candle lantern light in meters.");
            PumpkinHelmetArmor = BindSynced(config, "4 - Transmog", "PumpkinHelmetArmor", 24f, "Base armor rating when wearing the Horsemann's Jack-o'-Lantern as a real helmet.");

            // The 1f literal makes T float, so the call returns ConfigEntry<float>; writing 1
            // would make T int and no longer match the field's type.
            DropRatePumpkinHelmet = BindSynced(config, "5 - Drops", "DropRatePumpkinHelmet", 1f, "Drop chance for the Horsemann's Jack-o'-Lantern (1.0 = 100%).");
            DropRateAxe = BindSynced(config, "5 - Drops", "DropRateAxe", 0.6f, "Drop chance for the Horsemann's Wicked Cleaver (0.6 = 60%).");
            DropRateCandyMin = BindSynced(config, "5 - Drops", "DropRateCandyMin", 3, "Minimum amount of Spooky Candy dropped upon defeat.");
            DropRateCandyMax = BindSynced(config, "5 - Drops", "DropRateCandyMax", 6, "Maximum amount of Spooky Candy dropped upon defeat.");
            DropRateSpectralSoul = BindSynced(config, "5 - Drops", "DropRateSpectralSoul", 1f, "Drop chance for the Spectral Soul Core trophy (1.0 = 100%).");

            EnableWildSpawn = BindSynced(config, "6 - Wild Roaming", "EnableWildSpawn", true, "Enables or disables natural wild roaming encounters in high-tier zones.");
            WildSpawnBiomes = BindSynced(config, "6 - Wild Roaming", "WildSpawnBiomes", "Plains,Mistlands,Ashlands", "Comma-separated list of biomes where The Headless Wanderer can roam naturally.");
            // For example, with the defaults, if each 120-second interval makes one 15 percent
            // roll, a spawn comes on average once per 800 seconds of eligible time.
            WildSpawnChance = BindSynced(config, "6 - Wild Roaming", "WildSpawnChance", 15f, "Percentage chance (0 to 100) per spawn check interval to spawn in eligible biomes.");
            WildSpawnInterval = BindSynced(config, "6 - Wild Roaming", "WildSpawnInterval", 120f, "Spawn check interval in seconds for wild roaming encounters.");
            WildSpawnRequireFog = BindSynced(config, "6 - Wild Roaming", "WildSpawnRequireFog", true, "Whether wild spawns strictly require foggy or misty weather.");
            WildSpawnRequireNight = BindSynced(config, "6 - Wild Roaming", "WildSpawnRequireNight", true, "Whether wild spawns strictly require night-time.");

            EnableAltar = BindSynced(config, "7 - Altar & Summoning", "EnableAltar", true, "Enables the craftable Altar of the Wanderer hammer piece.");
            AltarRequireNight = BindSynced(config, "7 - Altar & Summoning", "AltarRequireNight", true, "Whether the altar can only be activated at night.");
            AltarTrophyRequirement = BindSynced(config, "7 - Altar & Summoning", "AltarTrophyRequirement", 3, "Number of Fuling Trophies required to summon the Wanderer.");
            AltarWoodCost = BindSynced(config, "7 - Altar & Summoning", "AltarWoodCost", 10, "Wood cost to build the Altar.");
            AltarCoreWoodCost = BindSynced(config, "7 - Altar & Summoning", "AltarCoreWoodCost", 4, "Core Wood (RoundLog) cost to build the Altar.");
            AltarTurnipCost = BindSynced(config, "7 - Altar & Summoning", "AltarTurnipCost", 1, "Turnip cost to build the Altar.");
            AltarBlackMetalCost = BindSynced(config, "7 - Altar & Summoning", "AltarBlackMetalCost", 2, "Black Metal ingot cost to build the Altar (requires smelted Black Metal ingots from a Blast Furnace, not raw scrap).");
            AltarTarCost = BindSynced(config, "7 - Altar & Summoning", "AltarTarCost", 2, "Tar cost to build the Altar (requires Plains tar pits).");
            AltarBoneCost = BindSynced(config, "7 - Altar & Summoning", "AltarBoneCost", 4, "Bone Fragments cost to build the Altar.");
        }

        /// <summary>
        /// Binds the entry and marks it synchronized, so on a connected client the server's value
        /// replaces the local file value.
        /// </summary>
        private static ConfigEntry<T> BindSynced<T>(ConfigFile config, string section, string key, T defaultValue, string description)
        {
            // Bind keys on section plus key, so renaming either leaves any existing value in the
            // file unused and falls back to the default.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            var sync = _configSync.AddConfigEntry(entry);
            sync.SynchronizedConfig = true;
            return entry;
        }

        /// <summary>
        /// Also registered with ServerSync, but with synchronization off, so the value read on each
        /// machine stays its own file's value.
        /// </summary>
        private static ConfigEntry<T> BindLocal<T>(ConfigFile config, string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            var sync = _configSync.AddConfigEntry(entry);
            sync.SynchronizedConfig = false;
            return entry;
        }
    }
}
