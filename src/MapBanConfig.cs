/*
 * Keeps one Boolean ban toggle per level in the BepInEx config and answers whether a level is
 * banned. Init must run first: it stores the config file and collects names left in the deprecated
 * comma-separated setting. SyncLevels then binds a toggle for each level not yet seen. It turns
 * the toggle on when the level matches a leftover old name, and drops the old setting once no
 * names are left pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoMapBanMod
{
    /// <summary>
    /// Builds a [Banned Maps] config section with one Boolean toggle per Level.
    /// Levels are added lazily the first time they are synced, so community
    /// modded levels show up automatically once a level pool is populated.
    /// </summary>
    internal static class MapBanConfig
    {
        private const string Section = "Banned Maps";
        private const string LegacySection = "Maps";
        private const string LegacyKey = "BannedMaps";

        private static ConfigFile _config;
        /// <summary>
        /// Keyed by the level's full name rather than the config key, so each level is bound at
        /// most once per session.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<bool>> _toggles = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// Old names still waiting for a matching level. They are compared case-insensitively
        /// against both the full and the short level name.
        /// </summary>
        private static readonly HashSet<string> _pendingLegacyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static ConfigEntry<string> _legacyEntry;

        internal static void Init(ConfigFile config)
        {
            _config = config;

            // Deprecated entry, recreated under [Maps] so that a leftover value
            // is recognized and migrated after an upgrade.
            _legacyEntry = config.Bind(
                LegacySection, LegacyKey, "",
                new ConfigDescription(
                    "[Deprecated] Migrated automatically to the [Banned Maps] toggles.",
                    null,
                    "HideFromREPOConfig"));

            foreach (var name in SplitNames(_legacyEntry.Value))
                _pendingLegacyNames.Add(name);
            // With nothing to migrate, the old setting is deleted at once and the file is saved.
            if (_pendingLegacyNames.Count == 0)
                RemoveLegacyEntry();
        }

        internal static void SyncLevels(IEnumerable<Level> levels)
        {
            if (levels == null) return;

            bool created = false;
            foreach (var level in levels)
            {
                // The implicit Unity bool check skips null or destroyed levels; levels that
                // already have a toggle are skipped too.
                if (!level || _toggles.ContainsKey(level.name)) continue;

                string shortName = ShortName(level.name);
                var entry = _config.Bind(
                    Section,
                    MakeKey(level),
                    false,
                    new ConfigDescription($"Exclude this map from the random map pool. (internal name: {shortName})"));

                _toggles[level.name] = entry;
                created = true;
                MigrateLegacy(level, entry);
            }

            // Only checked when this pass bound a new toggle, since only then could migration have
            // emptied the pending set.
            if (created && _pendingLegacyNames.Count == 0)
                RemoveLegacyEntry();
        }

        /// <summary>True when the toggle exists for this level and is enabled.</summary>
        internal static bool IsBanned(Level level)
        {
            // A level that has no toggle yet counts as not banned.
            return _toggles.TryGetValue(level.name, out var entry) && entry.Value;
        }

        private static void MigrateLegacy(Level level, ConfigEntry<bool> entry)
        {
            if (_pendingLegacyNames.Count == 0) return;

            string shortName = ShortName(level.name);
            // Uses & rather than && so both Remove calls always run, clearing the full and short
            // forms together. It returns only when neither form was pending.
            if (!_pendingLegacyNames.Remove(level.name) & !_pendingLegacyNames.Remove(shortName))
                return;

            entry.Value = true;
            RepoMapBanMod.Logger.LogInfo($"[MapBan] Migrated old setting: {shortName} is banned.");

            // Writes back the names still unmatched, e.g. "A, B" becomes "B" once A has been
            // migrated.
            if (_legacyEntry != null)
                _legacyEntry.Value = string.Join(", ", _pendingLegacyNames);
        }

        private static void RemoveLegacyEntry()
        {
            if (_legacyEntry == null) return;
            _config.Remove(_legacyEntry.Definition);
            _legacyEntry = null;
            _config.Save();
        }

        private static string ShortName(string levelName)
        {
            const string prefix = "Level - ";
            // Strips the prefix case-insensitively, so "Level - Foo" gives "Foo"; a name without
            // the prefix is returned unchanged.
            return levelName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? levelName.Substring(prefix.Length)
                : levelName;
        }

        private static string MakeKey(Level level)
        {
            string shortName = ShortName(level.name);
            // The trimmed NarrativeName is preferred as the visible key; a blank one falls back to
            // the short name.
            string basis = string.IsNullOrWhiteSpace(level.NarrativeName) ? shortName : level.NarrativeName.Trim();

            // BepInEx forbids [ ] = newline and a few other characters in keys.
            string key = Regex.Replace(basis, @"[=\n\t\\""'\[\]]", "").Trim();
            // If stripping leaves nothing, the stripped short name is used instead.
            if (key.Length == 0) key = Regex.Replace(shortName, @"[=\n\t\\""'\[\]]", "").Trim();

            // Two levels sharing a display name would collide on one entry.
            if (_toggles.Values.Any(e => e.Definition.Key == key))
                key = $"{key} ({shortName})";

            // Only keys already in _toggles are compared, so a second level whose display name is
            // Foo and short name is Bar gets "Foo (Bar)".
            return key;
        }

        private static IEnumerable<string> SplitNames(string raw)
        {
            // Null yields no names, and " A, ,B " yields A and B with blank pieces dropped.
            return (raw ?? "")
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0);
        }
    }
}
