// Plays the host's part: the loader creates the plugin and Unity wakes it, then the game syncs
// its levels and picks one after each completed level.
// Usage: dotnet run --project example -- "Level - Manor=Headman Manor" "Level - Wizard"
using System;
using System.Linq;
using System.Reflection;

var plugin = new RepoMapBanMod.RepoMapBanMod();
Wake(plugin);

var runManager = new RunManager();
runManager.levels = args.Select(arg => arg.Split('=', 2))
    .Select(parts => new Level { name = parts[0], NarrativeName = parts.ElementAtOrDefault(1) })
    .ToList();
Wake(runManager);

for (int i = 0; i < 5; i++)
{
    runManager.ChangeLevel(true, false);
    Console.WriteLine($"Picked {runManager.levelCurrent.name}");
}

// Unity calls the private Awake of each new component.
static void Wake(object component) =>
    component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, null);
