/*
 * Sets up the mod when BepInEx loads it. Awake binds configuration entries into static fields that
 * the patch classes read, then applies the Harmony patches. Each testing hotkey is detected
 * through the legacy Input API, with a new Input System fallback for its default key.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using BepInEx.Configuration;
using System;

namespace MegaShop
{
    /// <summary>
    /// BepInEx entry point. Awake binds every config entry and applies the Harmony patches, and
    /// Update polls the two testing hotkeys and the stamina boost hold once per frame.
    /// </summary>
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public partial class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "com.antigravity.megashop";
        public const string PLUGIN_NAME = "MegaShop";
        public const string PLUGIN_VERSION = "1.6.8";

        /// <summary>
        /// Static so that patch classes, which hold no plugin instance, can log. It is assigned
        /// from the instance logger in Awake and is null until then.
        /// </summary>
        public static BepInEx.Logging.ManualLogSource Logger;
        /// <summary>
        /// Every entry is read through .Value at the point of use, so the patches see the current
        /// setting rather than a copy taken at startup.
        /// </summary>
        public static ConfigEntry<string> ConfigShopTheme;
        public static ConfigEntry<int> ConfigItemTargetAmount;
        public static ConfigEntry<int> ConfigUpgradesAmount;
        public static ConfigEntry<int> ConfigConsumablesAmount;
        public static ConfigEntry<int> ConfigHealthPacksAmount;
        public static ConfigEntry<bool> ConfigGuaranteeAttic;
        public static ConfigEntry<bool> ConfigGuaranteeSecretShelves;
        public static ConfigEntry<bool> ConfigInfiniteSprint;
        public static ConfigEntry<bool> ConfigEnableDummies;
        public static ConfigEntry<bool> ConfigFloorArrows;
        public static ConfigEntry<bool> ConfigEnableTestingHotkeys;
        public static ConfigEntry<KeyCode> ConfigWarpKey;
        public static ConfigEntry<KeyCode> ConfigMoneyKey;

        public static bool RemoteStaminaBoostApplied = false;

        /// <summary>
        /// Set in Awake.
        /// </summary>
        public static Plugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Logger = base.Logger;

            // Setup Config Entries
            ConfigShopTheme = Config.Bind("General", "ShopTheme", "Suburb", 
                "Which shop theme to always generate (Suburb, Harbor, Wasteland, Forest, Dead Forest)");
            
            ConfigItemTargetAmount = Config.Bind("Items", "ItemTargetAmount", 75, 
                "Maximum regular items in shop (weapons, guns, melee, tools, drones, modded items). Vanilla is 8.");
            
            ConfigUpgradesAmount = Config.Bind("Items", "UpgradesAmount", 80, 
                "Maximum upgrades in shop. Vanilla is 3.");
            
            ConfigConsumablesAmount = Config.Bind("Items", "ConsumablesAmount", 35, 
                "Maximum consumables in shop (crystals, batteries, grenades, mines). Vanilla is 4-6.");
            
            ConfigHealthPacksAmount = Config.Bind("Items", "HealthPacksAmount", 20, 
                "Maximum health packs in shop. Vanilla is 3.");

            // Read by the PickModule prefix to force the attic module onto the back tile (2, 2).
            ConfigGuaranteeAttic = Config.Bind("Attic", "GuaranteeAttic", true, 
                "Always guarantee the attic module with the ceiling trapdoor / secret shop.");
            
            ConfigGuaranteeSecretShelves = Config.Bind("Attic", "GuaranteeSecretShelves", true, 
                "Guarantee 100% item spawn rate on all secret attic shelves (vanilla has 33% chance).");

            ConfigInfiniteSprint = Config.Bind("Features", "InfiniteSprintInShop", true, 
                "Infinite stamina / sprint while inside the Shop (never get tired while shopping). Works Host-Only!");

            // This setting also gates the doorway patch, so the outdoor doorway only stays open
            // while it is on.
            ConfigEnableDummies = Config.Bind("Features", "TargetPracticeDummies", false, 
                "Spawn immortal training dummy enemies on an outdoor patio to test weapon damage and spread (experimental). Default is false.");

            ConfigFloorArrows = Config.Bind("Features", "FloorGuidanceArrows", true, 
                "Glowing neon floor arrows pointing to the exit / truck so you never get lost in the MegaShop.");

            ConfigEnableTestingHotkeys = Config.Bind("Testing", "EnableTestingHotkeys", true, 
                "Enable cheat/testing hotkeys (Numpad 1 to warp, Numpad 2 for +$10,000). Set to false to disable completely.");
            
            // These hotkeys use KeyCode values for the legacy Input API, and None disables them.
            ConfigWarpKey = Config.Bind("Testing", "WarpToShopKey", KeyCode.Keypad1, 
                "Hotkey to immediately warp into the Shop. Default is Keypad1 (Numpad 1). Set to None to disable.");
            
            ConfigMoneyKey = Config.Bind("Testing", "AddMoneyKey", KeyCode.Keypad2, 
                "Hotkey to give yourself +$10,000 for shopping tests. Default is Keypad2 (Numpad 2). Set to None to disable.");

            // Unlike the other hotkeys, this one is typed as an Input System Key rather than a
            // KeyCode.
            ConfigStaminaBoostKey = Config.Bind("General", "StaminaBoostKey", Key.R, "Key to hold in the shop for Quick Temporary Shop Upgrades menu.");

            // Apply Harmony Patches
            var harmony = new Harmony(PLUGIN_GUID);
            // PatchAll applies the HarmonyPatch classes in this assembly. Any exception is logged
            // and Awake still finishes.
            try
            {
                harmony.PatchAll();
                Logger.LogInfo($"MegaShop v{PLUGIN_VERSION} Harmony patches applied successfully!");
            }
            catch (Exception ex)
            {
                Logger.LogError($"[MegaShop] Harmony patch error: {ex}");
            }

            Logger.LogInfo($"MegaShop v{PLUGIN_VERSION} loaded successfully! (Numpad 1 = Instant Shop, Numpad 2 = +$10,000)");
        }

        /// <summary>
        /// Polled every frame because GetKeyDown and wasPressedThisFrame report a press only on the
        /// frame the key goes down.
        /// </summary>
        private void Update()
        {
            // Testing Hotkey 1: Warp to Shop
            if (IsWarpHotkeyPressed())
            {
                // A Shop level change is only requested when a RunManager exists and this client
                // is the host or in singleplayer.
                if (RunManager.instance != null && SemiFunc.IsMasterClientOrSingleplayer())
                {
                    Logger.LogInfo("[MegaShop] Warp hotkey pressed! Teleporting straight to Shop...");
                    RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Shop);
                }
                else
                {
                    Logger.LogWarning("[MegaShop] Cannot warp: You must be in a game session (Host or Singleplayer) to warp to Shop!");
                }
            }

            // Testing Hotkey 2: Add $10,000
            if (IsMoneyHotkeyPressed())
            {
                // Reads the run currency, adds 10000 and writes it back; for example, 2500 becomes
                // 12500.
                int newBalance = SemiFunc.StatGetRunCurrency() + 10000;
                SemiFunc.StatSetRunCurrency(newBalance);
                Logger.LogInfo($"[MegaShop] Money hotkey pressed! Added $10,000. Balance: ${newBalance}");
            }

            UpdateStaminaBoost();
        }

        /// <summary>
        /// Returns true on the frame the warp key goes down. The legacy Input.GetKeyDown call is
        /// wrapped because it throws when only the new Input System is active; the exception is
        /// swallowed and the Keyboard.current check runs instead.
        /// </summary>
        private bool IsWarpHotkeyPressed()
        {
            if (!ConfigEnableTestingHotkeys.Value || ConfigWarpKey.Value == KeyCode.None)
                return false;

            try
            {
                if (Input.GetKeyDown(ConfigWarpKey.Value))
                    return true;
            }
            catch (Exception) { }

            try
            {
                var keyboard = Keyboard.current;
                // The Input System fallback covers only the default Keypad1 binding; any other
                // configured key is detected through legacy Input alone.
                if (keyboard != null && ConfigWarpKey.Value == KeyCode.Keypad1)
                {
                    if (keyboard.numpad1Key.wasPressedThisFrame)
                        return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Uses the same two-path check as the warp key, and Keypad2 is the only key the fallback
        /// covers.
        /// </summary>
        private bool IsMoneyHotkeyPressed()
        {
            if (!ConfigEnableTestingHotkeys.Value || ConfigMoneyKey.Value == KeyCode.None)
                return false;

            try
            {
                if (Input.GetKeyDown(ConfigMoneyKey.Value))
                    return true;
            }
            catch (Exception) { }

            try
            {
                var keyboard = Keyboard.current;
                if (keyboard != null && ConfigMoneyKey.Value == KeyCode.Keypad2)
                {
                    if (keyboard.numpad2Key.wasPressedThisFrame)
                        return true;
                }
            }
            catch (Exception) { }

            return false;
        }
    }
}
