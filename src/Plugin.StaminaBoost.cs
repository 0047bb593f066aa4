/*
 * Adds a hold-to-activate stamina boost for remote players and keeps the local player's sprint
 * full, running only in a multiplayer shop. Holding the configured key for two seconds calls
 * LevelChangeStaminaSyncPatch.SyncRemotePlayersStamina(500) and sets RemoteStaminaBoostApplied,
 * which stops a second boost until that patch's level-change prefix sends -500 and clears the
 * flag.
 */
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
    public partial class Plugin
    {
        public static ConfigEntry<Key> ConfigStaminaBoostKey { get; private set; }

        /// <summary>
        /// These two fields carry the hold state across frames.
        /// </summary>
        public static bool StaminaHoldFired = false;
        public static float StaminaTimer = 0f;

        private void UpdateStaminaBoost()
        {
            // Outside a multiplayer shop nothing runs, so StaminaTimer and StaminaHoldFired keep
            // whatever values they last had.
            if (SemiFunc.RunIsShop() && SemiFunc.IsMultiplayer())
            {
                // Keep the local player's sprint energy full
                UpdateLocalPlayerSprint();

                // Handle hold key timer for stamina boost
                bool keyHeld = false;
                try
                {
                    // Any exception while reading the key is swallowed and counts as the key not
                    // being held.
                    if (Keyboard.current != null && Keyboard.current[ConfigStaminaBoostKey.Value].isPressed)
                    {
                        keyHeld = true;
                    }
                }
                catch { }

                if (keyHeld)
                {
                    StaminaTimer += Time.deltaTime;
                    // Time.deltaTime adds up real frame time, so at 60 frames per second the boost
                    // fires after about 120 held frames.
                    if (StaminaTimer >= 2f) // 2.0 seconds hold
                    {
                        // StaminaHoldFired makes one continuous hold fire at most once.
                        if (!StaminaHoldFired)
                        {
                            StaminaHoldFired = true;
                            // This flag is separate from StaminaHoldFired: a fresh hold re-arms
                            // firing, but a second +500 is blocked until the flag is cleared on
                            // level change.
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
                    // Releasing the key restarts the two-second count and re-arms the hold.
                    StaminaTimer = 0;
                    StaminaHoldFired = false;
                }
            }
        }

        private void UpdateLocalPlayerSprint()
        {
            try
            {
                PlayerController pc = PlayerController.instance;
                if (pc != null)
                {
                    // Same top-up as InfiniteShopSprintPatch, applied to
                    // PlayerController.instance. Exceptions are swallowed.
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
