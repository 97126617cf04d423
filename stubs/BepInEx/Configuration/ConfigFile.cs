// Stand-in for BepInEx's ConfigFile (BepInEx.Configuration): plain replacement written for this mod's host; not BepInEx's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly List<KeyValuePair<ConfigDefinition, string>> _orphans = new List<KeyValuePair<ConfigDefinition, string>>();
        private readonly BepInPlugin _owner;

        /// <summary>
        /// Unlike BepInEx, which takes a saveOnInit flag and can write a missing file here, this
        /// stub writes nothing until the first Bind.
        /// </summary>
        public ConfigFile(string configPath, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!ValueConverter.IsSupported(typeof(T)))
            {
                throw new ArgumentException("Config type not supported: " + typeof(T).FullName);
            }
            var definition = new ConfigDefinition(section, key);
            ConfigEntryBase existing = _entries.FirstOrDefault(e => e.Definition.Equals(definition));
            if (existing != null)
            {
                // A key bound again with another type throws InvalidOperationException here, where
                // BepInEx's cast throws InvalidCastException.
                return existing as ConfigEntry<T>
                    ?? throw new InvalidOperationException($"{definition} is already bound as {existing.SettingType.Name}");
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, new ConfigDescription(description));
            int orphan = _orphans.FindIndex(o => o.Key.Equals(definition));
            if (orphan >= 0)
            {
                entry.SetLoadedValue(_orphans[orphan].Value);
                _orphans.RemoveAt(orphan);
            }
            _entries.Add(entry);
            // Saves on every new binding; BepInEx saves here only while SaveOnConfigSet is true,
            // which this stub lacks.
            Save();
            return entry;
        }

        /// <summary>Reads the file again: bound entries take the values found there, other keys are kept as orphans.</summary>
        public void Reload()
        {
            List<KeyValuePair<ConfigDefinition, string>> pairs = ReadFile(ConfigFilePath).ToList();
            _orphans.Clear();
            foreach (KeyValuePair<ConfigDefinition, string> pair in pairs.Where(p => !_entries.Any(e => e.Definition.Equals(p.Key))))
            {
                _orphans.RemoveAll(o => o.Key.Equals(pair.Key));
                _orphans.Add(pair);
            }
            foreach (KeyValuePair<ConfigDefinition, string> pair in pairs)
            {
                _entries.FirstOrDefault(e => e.Definition.Equals(pair.Key))?.SetSerializedValue(pair.Value);
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                text.AppendLine($"## Plugin GUID: {_owner.GUID}");
                text.AppendLine();
            }
            IEnumerable<string> sections = _entries.Select(e => e.Definition.Section)
                .Concat(_orphans.Select(o => o.Key.Section)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(e => e.Definition.Section == section))
                {
                    if (entry.Description.Description.Length > 0)
                    {
                        foreach (string line in entry.Description.Description.Split('\n'))
                        {
                            text.AppendLine("## " + line.TrimEnd('\r'));
                        }
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ValueConverter.Serialize(entry.DefaultValue, entry.SettingType));
                    text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                    text.AppendLine();
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in _orphans.Where(o => o.Key.Section == section))
                {
                    text.AppendLine($"{orphan.Key.Key} = {orphan.Value}");
                    text.AppendLine();
                }
            }
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        /// <summary>
        /// Every value change rewrites the file and no file-level SettingChanged event is raised,
        /// unlike BepInEx, which honours SaveOnConfigSet and raises that event.
        /// </summary>
        internal void OnEntryChanged(ConfigEntryBase entry) => Save();

        private static IEnumerable<KeyValuePair<ConfigDefinition, string>> ReadFile(string path)
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                yield return new KeyValuePair<ConfigDefinition, string>(
                    new ConfigDefinition(section, line.Substring(0, equals).Trim()), line.Substring(equals + 1).Trim());
            }
        }
    }
}
