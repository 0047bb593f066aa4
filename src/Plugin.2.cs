using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MegaShop
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance { get; private set; }
        public static ManualLogSource Logger { get; private set; }
        
        public static ConfigEntry<int> ConfigItemTargetAmount { get; private set; }
        public static ConfigEntry<int> ConfigUpgradesAmount { get; private set; }
        public static ConfigEntry<int> ConfigConsumablesAmount { get; private set; }
        public static ConfigEntry<int> ConfigHealthPacksAmount { get; private set; }
        public static ConfigEntry<bool> ConfigInfiniteSprint { get; private set; }
        public static ConfigEntry<Key> ConfigStaminaBoostKey { get; private set; }

        /// <summary>
        /// These flags are static, so they survive across frames and scenes until code resets them.
        /// </summary>
        public static bool RemoteStaminaBoostApplied = false;
        public static bool StaminaKeyCurrentlyHeld = false;
        public static int StaminaTimer = 0;

        private Harmony harmony;

        private void Awake()
        {
            Instance = this;
            Logger = base.Logger;
            
            // 1. Setup Config
            ConfigItemTargetAmount = Config.Bind("Shop Amounts", "RegularItemsTarget", 75, "Target number of regular items to stock in the shop (vanilla base is 20).");
            ConfigUpgradesAmount = Config.Bind("Shop Amounts", "UpgradesTarget", 80, "Target number of character upgrades to stock in the shop (vanilla base is 37).");
            ConfigConsumablesAmount = Config.Bind("Shop Amounts", "ConsumablesTarget", 35, "Target number of consumables (drones, grenades, crystals) to stock in the shop (vanilla base is 17).");
            ConfigHealthPacksAmount = Config.Bind("Shop Amounts", "HealthPacksTarget", 20, "Target number of health packs to stock in the shop (vanilla base is 10).");
            
            ConfigInfiniteSprint = Config.Bind("General", "InfiniteSprint", true, "If true, infinite stamina sprint is granted in the shop (independent of visited upgrade chests); if false, keeps vanilla run-scaled sprint.");
            ConfigStaminaBoostKey = Config.Bind("General", "StaminaBoostKey", Key.R, "Key to hold in the shop for Quick Temporary Shop Upgrades menu.");

            // 2. Apply Harmony patches
            harmony = new Harmony(PluginInfo.PLUGIN_GUID);
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the attic
            // transpiler.
            harmony.PatchAll();

            Logger.LogInfo($"[MegaShop] {PluginInfo.PLUGIN_NAME} v{PluginInfo.PLUGIN_VERSION} fully loaded and patched successfully!");
        }

        private void Update()
        {
            // Key handling and the sprint refresh run only in a multiplayer shop.
            if (SemiFunc.RunIsShop() && SemiFunc.IsMultiplayer())
            {
                // Periodically ensure player speed is active and HUD cleared
                UpdateLocalPlayerSpeed();

                // Handle hold key timer for stamina boost
                bool keyHeld = false;
                try
                {
                    // Keyboard.current is null when no keyboard is present. Any exception from the
                    // key lookup is treated as not held.
                    if (Keyboard.current != null && Keyboard.current[ConfigStaminaBoostKey.Value].isPressed)
                    {
                        keyHeld = true;
                    }
                }
                catch { }

                if (keyHeld)
                {
                    StaminaTimer++;
                    // The timer counts frames, not seconds. 120 frames is 2 s at 60 fps, but under
                    // 1 s at 144 fps.
                    if (StaminaTimer >= 120) // 2.0 seconds hold
                    {
                        // StaminaKeyCurrentlyHeld makes one continuous hold fire at most once.
                        if (!StaminaKeyCurrentlyHeld)
                        {
                            StaminaKeyCurrentlyHeld = true;
                            // RemoteStaminaBoostApplied stops repeated holds from stacking boosts
                            // before the level changes.
                            if (!RemoteStaminaBoostApplied)
                            {
                                LevelChangeStaminaSyncPatch.SyncRemotePlayersStamina(500);
                                RemoteStaminaBoostApplied = true;
                                Logger.LogInfo("[MegaShop] Quick Temporary Shop Upgrade Activated: Remote players stamina boosted for shop duration.");
                            }
                        }
                    }
                }
                else
                {
                    // Releasing the key restarts the 120-frame count and re-arms the hold.
                    StaminaTimer = 0;
                    StaminaKeyCurrentlyHeld = false;
                }
            }
        }

        private void UpdateLocalPlayerSpeed()
        {
            try
            {
                PlayerController pc = PlayerController.instance;
                if (pc != null)
                {
                    // This repeats the PlayerController patch from Plugin's own Update, and acts
                    // only on the local player.
                    if (ConfigInfiniteSprint.Value)
                    {
                        // Unaffected by visited upgrade chests!
                        pc.EnergyCurrent = Mathf.Max(pc.EnergyCurrent, pc.EnergyStart);
                        pc.EnergySprintDrain = 0f;
                    }
                }
            }
            catch { }
        }
    }
}
