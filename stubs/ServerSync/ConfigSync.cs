// Stand-in for ServerSync's ConfigSync, OwnConfigEntryBase and SyncedConfigEntry<T>: plain replacement written for this mod's host; not ServerSync's code.
// No server exists here: it only records which entries are synchronized and which one is the lock, and sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ServerSync
{
    public abstract class OwnConfigEntryBase
    {
        public bool SynchronizedConfig = true;

        public abstract ConfigEntryBase BaseConfig { get; }
    }

    public sealed class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        internal SyncedConfigEntry(ConfigEntry<T> sourceConfig)
        {
            SourceConfig = sourceConfig;
        }

        public ConfigEntry<T> SourceConfig { get; }
        public override ConfigEntryBase BaseConfig => SourceConfig;
    }

    public sealed class ConfigSync
    {
        private static readonly List<ConfigSync> AllInstances = new List<ConfigSync>();
        private readonly List<OwnConfigEntryBase> _entries = new List<OwnConfigEntryBase>();

        public ConfigSync(string name)
        {
            Name = name;
            AllInstances.Add(this);
        }

        public static IReadOnlyList<ConfigSync> Instances => AllInstances;

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }

        public IReadOnlyList<ConfigEntryBase> SynchronizedEntries => _entries.Where(e => e.SynchronizedConfig).Select(e => e.BaseConfig).ToList();
        public OwnConfigEntryBase LockingEntry { get; private set; }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (configEntry == null)
            {
                throw new ArgumentNullException(nameof(configEntry));
            }
            if (_entries.FirstOrDefault(e => e.BaseConfig == configEntry) is SyncedConfigEntry<T> existing)
            {
                return existing;
            }
            var synced = new SyncedConfigEntry<T>(configEntry);
            _entries.Add(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            // A second call just replaces the lock here; ServerSync throws when a locking entry
            // was already set.
            SyncedConfigEntry<T> entry = AddConfigEntry(lockingConfig);
            LockingEntry = entry;
            return entry;
        }
    }
}
