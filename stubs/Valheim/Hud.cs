// Stands in for the game's Localization, MessageHud, Chat, Console, TextInput, Hoverable and Interactable (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Holds nine keys each for English and German, and any other language falls back to English,
/// unlike the game, which loads full translation tables for many languages.
/// </summary>
public class Localization
{
    private static Localization m_instance;

    private static readonly Dictionary<string, Dictionary<string, string>> GameWords = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
    {
        ["English"] = new Dictionary<string, string>
        {
            ["KEY_Use"] = "E",
            ["enemy_draugr"] = "Draugr",
            ["item_trophy_goblin"] = "Fuling trophy",
            ["item_trophy_draugrelite"] = "Draugr Elite trophy",
            ["item_helmet_iron"] = "Iron helmet",
            ["item_honey"] = "Honey",
            ["item_hammer"] = "Hammer",
            ["item_battleaxe_crystal"] = "Crystal battleaxe",
            ["piece_workbench"] = "Workbench"
        },
        ["German"] = new Dictionary<string, string>
        {
            ["KEY_Use"] = "E",
            ["enemy_draugr"] = "Draugr",
            ["item_trophy_goblin"] = "Goblin-Trophäe",
            ["item_trophy_draugrelite"] = "Draugr-Elite-Trophäe",
            ["item_helmet_iron"] = "Eisenhelm",
            ["item_honey"] = "Honig",
            ["item_hammer"] = "Hammer",
            ["item_battleaxe_crystal"] = "Kristall-Streitaxt",
            ["piece_workbench"] = "Werkbank"
        }
    };

    private static readonly Regex WordPattern = new Regex(@"\$([A-Za-z0-9_]+)");

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Localization();
                m_instance.SetupLanguage(PlayerPrefs.GetString("language", "English"));
            }
            return m_instance;
        }
    }

    internal static void ResetInstance() => m_instance = null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        m_words.Clear();
        if (!GameWords.TryGetValue(language, out Dictionary<string, string> words)) words = GameWords["English"];
        foreach (KeyValuePair<string, string> word in words) AddWord(word.Key, word.Value);
    }

    public void AddWord(string key, string value) => m_words[key] = value;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return WordPattern.Replace(text, m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;

    [NonSerialized] public List<(MessageType type, string text)> m_shown = new List<(MessageType type, string text)>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Records only the type and localized text in m_shown and ignores amount and icon, unlike the
    /// game, which shows the message on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_shown.Add((type, Localization.instance.Localize(text)));
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    [NonSerialized] public bool m_focused;

    private void Awake()
    {
        instance = this;
    }

    public bool HasFocus() => m_focused;
}

public static class Console
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
