// Stand-in for the BepInEx loader's config file: reads and writes `[Section]` headers,
// `Key = value` lines and `#` comments, and keeps values that nothing has bound yet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Unlike BepInEx, this stub ignores the acceptable values and tags, so it never clamps or
    /// checks a value.
    /// </summary>
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags)
            => Description = description;

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File;

        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        internal abstract string Text { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(T value) => _value = value;

        public T Value
        {
            get => _value;
            // Every set saves the file and raises no SettingChanged event in this stub. BepInEx
            // instead returns early when the value is unchanged and fires SettingChanged.
            set
            {
                _value = value;
                File.Save();
            }
        }

        internal override string Text
        {
            get => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);
            set => _value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file that no entry is bound to yet, saved back as they were.
        private readonly Dictionary<(string Section, string Key), string> _unbound = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!System.IO.File.Exists(path)) return;

            string section = "";
            foreach (var raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _unbound[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var bound = Find(section, key);
            if (bound != null) return (ConfigEntry<T>)bound;

            var entry = new ConfigEntry<T>(defaultValue) { File = this, Definition = new ConfigDefinition(section, key), Description = configDescription };
            if (_unbound.TryGetValue((section, key), out var text)) entry.Text = text;
            _unbound.Remove((section, key));
            _entries.Add(entry);
            Save();
            return entry;
        }

        public bool Remove(ConfigDefinition key) => _entries.Remove(Find(key.Section, key.Key));

        /// <summary>
        /// BepInEx also writes a file header and "# Setting type" and "# Default value" lines under
        /// each description; this stub writes only the "##" description.
        /// </summary>
        public void Save()
        {
            var lines = new List<string>();
            var entries = _entries.Select(e => (e.Definition.Section, e.Definition.Key, Description: e.Description?.Description, Text: e.Text))
                .Concat(_unbound.Select(u => (u.Key.Section, u.Key.Key, Description: (string)null, Text: u.Value)));
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var e in section)
                {
                    lines.Add("");
                    if (e.Description != null) lines.Add($"## {e.Description}");
                    lines.Add($"{e.Key} = {e.Text}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            System.IO.File.WriteAllLines(_path, lines);
        }

        private ConfigEntryBase Find(string section, string key)
            => _entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);
    }
}
