using System;
using System.Collections.Generic;
using HarmonyLib;

namespace RepoMapBanMod
{
    [HarmonyPatch(typeof(RunManager))]
    internal static class MapBanPatch
    {
        /// <summary>
        /// Run once the game has finished populating its level pool, which is
        /// also when modded levels become visible.
        /// </summary>
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Awake_Postfix(RunManager __instance)
        {
            MapBanConfig.SyncLevels(__instance.levels);
        }

        [HarmonyPatch(nameof(RunManager.ChangeLevel))]
        [HarmonyPostfix]
        private static void ChangeLevel_Postfix(RunManager __instance)
        {
            MapBanConfig.SyncLevels(__instance.levels);
        }

        /// <summary>
        /// Temporarily swaps in a filtered level list so the game's own
        /// selection logic never picks a banned map, then restores the
        /// original list.
        /// </summary>
        [HarmonyPatch(nameof(RunManager.SetRunLevel))]
        [HarmonyPrefix]
        private static void SetRunLevel_Prefix(RunManager __instance, out List<Level> __state)
        {
            __state = null;
            var original = __instance.levels;
            if (original == null || original.Count == 0) return;

            // Syncing here ensures levels added after Awake have toggles before filtering.
            MapBanConfig.SyncLevels(original);

            var allowed = original.FindAll(level => level && !MapBanConfig.IsBanned(level));
            if (allowed.Count == original.Count) return; // Nothing banned.

            // When every map is banned the unfiltered list is used rather than leaving the game
            // with no pool.
            if (allowed.Count == 0)
            {
                RepoMapBanMod.Logger.LogWarning("[MapBan] All maps are banned. Ignoring bans for this pick.");
                return;
            }

            // __state stays null unless the list was swapped, which tells the finalizer whether to
            // restore.
            __state = original;
            __instance.levels = allowed;
        }

        [HarmonyPatch(nameof(RunManager.SetRunLevel))]
        [HarmonyFinalizer]
        private static Exception SetRunLevel_Finalizer(RunManager __instance, List<Level> __state, Exception __exception)
        {
            // Runs even when SetRunLevel throws, so the original list is always put back after a
            // swap.
            if (__state != null)
            {
                __instance.levels = __state;
                RepoMapBanMod.Logger.LogInfo($"[MapBan] Picked {(__instance.levelCurrent ? __instance.levelCurrent.name : "none")} (bans applied).");
            }
            // Returning the exception unchanged keeps it propagating.
            return __exception;
        }
    }
}
