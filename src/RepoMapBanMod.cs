/*
 * BepInEx entry point: on Awake it records itself as Instance, keeps its game object alive across
 * scene loads, sets up the ban config and applies the assembly's Harmony patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace RepoMapBanMod
{
    [BepInPlugin("Dornevia.RepoMapBanMod", "RepoMapBanMod", "1.1.0")]
    public class RepoMapBanMod : BaseUnityPlugin
    {
        internal static RepoMapBanMod Instance { get; private set; } = null!;
        /// <summary>
        /// Reads through Instance, so it only works once Awake has set it.
        /// </summary>
        internal static new ManualLogSource Logger => Instance._logger;
        private ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }

        private void Awake()
        {
            Instance = this;
            gameObject.transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;

            // The config is initialized before patching so that patched methods find it ready.
            MapBanConfig.Init(Config);
            Patch();

            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
        }

        internal void Patch()
        {
            Harmony ??= new Harmony(Info.Metadata.GUID);
            Harmony.PatchAll();
        }

        internal void Unpatch()
        {
            Harmony?.UnpatchSelf();
        }
    }
}
