/*
 * These xUnit tests run the plugin the way the game does. Each test points the loader's config
 * path at a new temp folder and captures console output, then may write a config file before it
 * creates and wakes the plugin. It then builds RunManagers, whose Awake and level picks pass
 * through the plugin's patches. The assertions read the saved "Key = value" lines and the captured
 * log. Dispose unpatches the plugin and deletes the folder, so every test must call Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Xunit;

// The config's state and the patches last for the whole process, as in the game: tests run one at
// a time, each with level names of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoMapBanMod.Tests
{
    public class MapBanTests : IDisposable
    {
        private const string Guid = "Dornevia.RepoMapBanMod";
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter _log = new StringWriter();
        private RepoMapBanMod _plugin;

        public MapBanTests()
        {
            // This must be set before Start, because the plugin's base constructor builds its
            // config file path from it.
            Paths.ConfigPath = _dir;
            // The stub log source writes to the console, so everything it logs lands in _log for
            // the Contains checks.
            Console.SetOut(_log);
        }

        public void Dispose()
        {
            _plugin.Unpatch();
            Directory.Delete(_dir, true);
        }

        private string ConfigPath => Path.Combine(_dir, Guid + ".cfg");

        /// <summary>
        /// Keeps only setting lines, in file order, and drops section headers, blank lines and "##"
        /// descriptions.
        /// </summary>
        private string[] Settings => File.ReadAllLines(ConfigPath).Where(line => line.Contains(" = ")).ToArray();

        // The loader creates the plugin and Unity wakes it, as the game does.
        private void Start(string config = null)
        {
            // The file is written before the plugin exists because the plugin's base constructor
            // reads it.
            if (config != null) File.WriteAllText(ConfigPath, config);
            _plugin = new RepoMapBanMod();
            Wake(_plugin);
        }

        private static RunManager Run(params Level[] levels)
        {
            var runManager = new RunManager { levels = levels.ToList() };
            Wake(runManager);
            return runManager;
        }

        private static Level Level(string name, string narrativeName = null) => new Level { name = name, NarrativeName = narrativeName };

        private static void Wake(object component) =>
            component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, null);

        [Fact]
        public void LoadPatchesRunManagerAndUnpatchRemovesThePatches()
        {
            Start();

            Assert.True(Harmony.HasAnyPatches(Guid));
            Assert.Contains("[Info   :RepoMapBanMod] Dornevia.RepoMapBanMod v1.1.0 has loaded!", _log.ToString());
            // With no old value the deprecated [Maps] entry is dropped at once.
            Assert.DoesNotContain("[Maps]", File.ReadAllText(ConfigPath));

            // Dispose calls Unpatch again, so a second call must not throw.
            _plugin.Unpatch();
            Assert.False(Harmony.HasAnyPatches(Guid));
        }

        [Fact]
        public void SyncedLevelsGetOneToggleEachKeyedByDisplayName()
        {
            Start();
            var runManager = Run(
                Level("Level - Manor", "Headman Manor"), Level("Level - Wizard"), Level("Level - Arctic", "Headman Manor"),
                Level("Level - Museum", "[Museum]"), Level("Level - Bare", "=[]"), null);

            // The expected names take the narrative name when it has one and otherwise the name
            // after "Level - ". A clash gets the internal name in brackets, "[Museum]" loses its
            // brackets, and "=[]" falls back to "Bare". The null level gets no toggle.
            var expected = new[] { "Headman Manor = false", "Wizard = false", "Headman Manor (Arctic) = false", "Museum = false", "Bare = false" };
            Assert.Equal(expected, Settings);
            Assert.Contains("(internal name: Arctic)\nHeadman Manor (Arctic) = false", File.ReadAllText(ConfigPath));

            // Picking a level must neither add toggles nor change their values.
            runManager.ChangeLevel(true, false);
            Assert.Equal(expected, Settings);
        }

        [Fact]
        public void SetRunLevelNeverPicksABannedLevelUnlessAllAreBanned()
        {
            // Alpha and Beta are banned, which leaves Gamma as the only allowed pick.
            Start("[Banned Maps]\nAlpha = true\nBeta = true\nGamma = false\n");
            var levels = new[] { Level("Level - Alpha"), Level("Level - Beta"), Level("Level - Gamma") };
            var runManager = Run(levels);
            var pool = runManager.levels;

            for (int i = 0; i < 10; i++)
            {
                runManager.ChangeLevel(true, false);
                Assert.Same(levels[2], runManager.levelCurrent);
            }
            // The bans filter each pick without replacing or reordering the run's level list.
            Assert.Same(pool, runManager.levels);
            Assert.Equal(levels, runManager.levels);

            var allBanned = Run(levels[0], levels[1]);
            var picked = new HashSet<Level>();
            // If the fallback pick is uniform, missing one of the two levels in 20 tries has a
            // chance of about 2 in 2^20.
            for (int i = 0; i < 20; i++)
            {
                allBanned.SetRunLevel();
                picked.Add(allBanned.levelCurrent);
            }
            Assert.Contains("[Warning:RepoMapBanMod] [MapBan] All maps are banned. Ignoring bans for this pick.", _log.ToString());
            Assert.Equal(2, picked.Count);
        }

        [Fact]
        public void OldBannedMapsListTurnsTogglesOnAndGoesOnceEmpty()
        {
            // "harbor" and "Level - Harbor" both map to Harbor, and the blank item is dropped.
            // Only "Nowhere" matches no synced level and stays.
            Start("[Maps]\nBannedMaps = harbor, Level - Harbor, Level - Quarry, , Nowhere\n");
            Run(Level("Level - Harbor"), Level("Level - Quarry"), Level("Level - Mill"));

            Assert.Equal(new[] { "BannedMaps = Nowhere", "Harbor = true", "Quarry = true", "Mill = false" }, Settings);
            Assert.Contains("[Info   :RepoMapBanMod] [MapBan] Migrated old setting: Harbor is banned.", _log.ToString());

            // Syncing Nowhere empties the old list, so its section is removed and the toggle is
            // turned on.
            Run(Level("Level - Nowhere"));
            Assert.DoesNotContain("[Maps]", File.ReadAllText(ConfigPath));
            Assert.Contains("Nowhere = true", Settings);
        }
    }
}
