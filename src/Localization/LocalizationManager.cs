/*
 * Holds the mod's display text for each language and adds it to the game's Localization after the
 * game sets up a language. LocalizationPatch is a Harmony postfix on SetupLanguage that calls
 * ApplyTranslations. ApplyTranslations picks the saved language's table, adds its words, then
 * fills any key that table lacks from English. Keys are stored without the leading '$' that the
 * item data uses in its names.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace TheHeadlessWanderer.Localization
{
    public static class LocalizationManager
    {
        /// <summary>
        /// The outer lookup ignores case, so 'german' finds the German table. Keys inside each
        /// table are matched by exact case, so a key must be spelled exactly as the item data uses
        /// it. Adding a language means adding one more inner table. Any key it omits is filled from
        /// English.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["English"] = new Dictionary<string, string>
            {
                ["enemy_horsemann"] = "The Headless Wanderer",
                ["enemy_horsemann_desc"] = "A terrifying spectral figure wandering through the dark mist, wielding the molten cleaver Hálsskera.",
                ["event_horsemann"] = "The Wanderer's Mist",
                ["event_horsemann_start"] = "The Headless Wanderer stalks the mist...",
                ["event_horsemann_end"] = "The Headless Wanderer vanishes back into the mist...",
                ["item_helmet_horsemann_pumpkin"] = "The Wanderer's Jack-o'-Lantern",
                ["item_helmet_horsemann_pumpkin_desc"] = "A sinister carved pumpkin head worn by The Headless Wanderer. Emits a flickering candle glow and protects the bearer from dark spirits.",
                ["item_axe_horsemann"] = "Hálsskera",
                ["item_axe_horsemann_desc"] = "A brutal executioner's cleaver forged from cursed iron and living embers, pried from the cold grip of The Headless Wanderer.",
                ["item_spooky_candy"] = "Spooky Candy",
                ["item_spooky_candy_desc"] = "A sweet Halloween confection. Grants an intense Sugar Rush boosting speed, stamina, and eitr.",
                ["se_sugar_rush"] = "Sugar Rush",
                ["se_sugar_rush_tooltip"] = "+20% Movement speed, +50 Max Stamina, +50 Max Eitr, and accelerated recovery.",
                ["item_trophy_horsemann"] = "Trophy: The Headless Wanderer",
                ["item_trophy_horsemann_desc"] = "The severed essence of The Headless Wanderer. Radiates an unearthly chill.",
                ["msg_transmog_toggled_on"] = "Pumpkin Transmog: Active",
                ["msg_transmog_toggled_off"] = "Pumpkin Transmog: Disabled",
                ["piece_altar_wanderer_name"] = "Altar of the Wanderer",
                ["piece_altar_wanderer_desc"] = "An ancient executioner's stump etched with glowing runes. Place 3 Fuling Trophies in the bucket under cover of night to summon The Headless Wanderer.",
                ["piece_altar_wanderer_offer"] = "Offer Fuling Trophy",
                ["piece_altar_wanderer_useitem"] = "Offer Selected Trophy",
                ["piece_altar_slumbers_day"] = "Slumbers until nightfall",
                ["msg_altar_night_only"] = "The spirits slumber; the Wanderer only answers at night.",
                ["msg_altar_need_trophy"] = "You need Fuling Trophies to place into the executioner's bucket.",
                ["msg_altar_wrong_item"] = "The altar only accepts Fuling Trophies.",
                ["msg_altar_offering_placed"] = "Fuling Trophy placed into the bucket"
            },
            ["German"] = new Dictionary<string, string>
            {
                ["enemy_horsemann"] = "Der kopflose Wanderer",
                ["enemy_horsemann_desc"] = "Eine furchterregende spektrale Gestalt, die durch den dunklen Nebel wandert und Hálsskera führt.",
                ["event_horsemann"] = "Der Nebel des Wanderers",
                ["event_horsemann_start"] = "Der kopflose Wanderer pirscht durch den Nebel...",
                ["event_horsemann_end"] = "Der kopflose Wanderer verschwindet im Nebel...",
                ["item_helmet_horsemann_pumpkin"] = "Kürbishelm des Wanderers",
                ["item_helmet_horsemann_pumpkin_desc"] = "Ein unheimlicher geschnitzter Kürbiskopf mit flackerndem Kerzenschein.",
                ["item_axe_horsemann"] = "Hálsskera",
                ["item_axe_horsemann_desc"] = "Eine brutale Henkersaxt aus verfluchtem Eisen und glühender Asche.",
                ["item_spooky_candy"] = "Gruselige Süßigkeit",
                ["item_spooky_candy_desc"] = "Verleiht einen Zuckerschock mit erhöhter Geschwindigkeit und Ausdauer.",
                ["se_sugar_rush"] = "Zuckerrausch",
                ["se_sugar_rush_tooltip"] = "+20% Tempo, +50 Ausdauer, +50 Eitr.",
                ["item_trophy_horsemann"] = "Trophäe: Der kopflose Wanderer",
                ["item_trophy_horsemann_desc"] = "Die ruhelose Essenz des kopflosen Wanderers.",
                ["msg_transmog_toggled_on"] = "Kürbis-Transmog: Aktiviert",
                ["msg_transmog_toggled_off"] = "Kürbis-Transmog: Deaktiviert",
                ["piece_altar_wanderer_name"] = "Altar des Wanderers",
                ["piece_altar_wanderer_desc"] = "Ein alter Henkerstumpf mit leuchtenden Runen. Lege 3 Kobold-Trophäen bei Nacht in den Eimer, um den Wanderer zu rufen.",
                ["piece_altar_wanderer_offer"] = "Kobold-Trophäe darbringen",
                ["piece_altar_wanderer_useitem"] = "Ausgewählte Trophäe darbringen",
                ["piece_altar_slumbers_day"] = "Schlummert bis zum Einbruch der Nacht",
                ["msg_altar_night_only"] = "Die Geister schlafen; der Wanderer antwortet nur bei Nacht.",
                ["msg_altar_need_trophy"] = "Du benötigst Kobold-Trophäen für den Henkereimer.",
                ["msg_altar_wrong_item"] = "Der Altar nimmt nur Kobold-Trophäen an.",
                ["msg_altar_offering_placed"] = "Kobold-Trophäe in den Eimer gelegt"
            }
        };

        public static void ApplyTranslations(global::Localization localization)
        {
            if (localization == null) return;

            // The language comes from the saved 'language' preference, not from the Localization
            // instance, and defaults to English. A language with no table, such as French, gets
            // the English words.
            string currentLanguage = PlayerPrefs.GetString("language", "English");
            if (!Translations.TryGetValue(currentLanguage, out var dict))
            {
                // Both this line and the second pass index the English table directly, so that
                // table must always exist or the lookup throws.
                dict = Translations["English"];
            }

            foreach (var pair in dict)
            {
                localization.AddWord(pair.Key, pair.Value);
            }

            // Runs only for non-English languages and adds each English entry whose key the chosen
            // table lacks. With German listing every English key, this adds nothing. When the
            // language had no table, dict is already the English table, so it adds nothing either.
            if (!currentLanguage.Equals("English", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var pair in Translations["English"])
                {
                    if (!dict.ContainsKey(pair.Key))
                    {
                        localization.AddWord(pair.Key, pair.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A postfix runs after the original SetupLanguage. These words are therefore added every time
    /// the game sets up a language, after the words it loaded itself.
    /// </summary>
    [HarmonyPatch(typeof(global::Localization), nameof(global::Localization.SetupLanguage))]
    [UsedImplicitly]
    public static class LocalizationPatch
    {
        /// <summary>
        /// Harmony passes the patched Localization instance in as __instance.
        /// </summary>
        public static void Postfix(global::Localization __instance)
        {
            LocalizationManager.ApplyTranslations(__instance);
        }
    }
}
