// Stand-in for BepInEx's ConfigDefinition, ConfigDescription, ConfigEntryBase and ConfigEntry<T> (BepInEx.Configuration): plain replacement written for this mod's host; not BepInEx's code.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Only null is rejected; BepInEx also throws for section or key names with characters such
        /// as '=' or brackets, or with whitespace at either end.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description ?? "";
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; }

        public string GetSerializedValue() => ValueConverter.Serialize(BoxedValue, SettingType);

        /// <summary>Takes a value read from the file, as if set in code; an unreadable one is ignored.</summary>
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                ConfigFile.OnEntryChanged(this);
                // Handlers get EventArgs.Empty, whereas BepInEx passes SettingChangedEventArgs
                // naming the changed entry.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue => _value;

        /// <summary>
        /// An unreadable value is dropped silently here; BepInEx drops it too but logs a warning.
        /// </summary>
        public override void SetSerializedValue(string value)
        {
            if (ValueConverter.TryDeserialize(value, typeof(T), out object parsed))
            {
                Value = (T)parsed;
            }
        }

        internal void SetLoadedValue(string serialized)
        {
            _value = ValueConverter.TryDeserialize(serialized, typeof(T), out object parsed) ? (T)parsed : (T)DefaultValue;
        }
    }
}
