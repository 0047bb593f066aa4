/*
 * Enlarges the shop and strengthens stamina while a run is in the shop, through Harmony patches on
 * game methods. After the shop manager gathers its items, BoostShopItemsPatch raises the four
 * spawn targets to configured floors and refills every candidate pool by repeating the unlocked
 * items. A transpiler can make the secret attic roll always pick the same outcome, and a
 * PlayerController postfix keeps sprint energy topped up. LevelChangeStaminaSyncPatch owns the RPC
 * that sends a stamina amount to remote players, and its prefix undoes a boost that Plugin
 * recorded in RemoteStaminaBoostApplied before the level changes.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;

namespace MegaShop
{
    // Post-fix ShopManager.GetAllItemsFromStatsManager to guarantee large, high-capacity shop pools
    [HarmonyPatch(typeof(ShopManager), "GetAllItemsFromStatsManager")]
    [HarmonyPriority(Priority.Last)]
    public static class BoostShopItemsPatch
    {
        /// <summary>
        /// Runs after the game has filled its own pools, so the lists cleared below replace the
        /// game's choices. Each target takes the larger of its config value and a fixed floor: a
        /// configured 50 upgrades becomes 80, and a configured 100 stays 100.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ShopManager __instance)
        {
            if (!SemiFunc.RunIsShop())
                return;

            // Boost target totals
            __instance.itemSpawnTargetAmount = Mathf.Max(Plugin.ConfigItemTargetAmount.Value, 75);
            __instance.itemUpgradesAmount = Mathf.Max(Plugin.ConfigUpgradesAmount.Value, 80);
            __instance.itemConsumablesAmount = Mathf.Max(Plugin.ConfigConsumablesAmount.Value, 35);
            __instance.itemHealthPacksAmount = Mathf.Max(Plugin.ConfigHealthPacksAmount.Value, 20);

            // Returning here leaves the raised targets in place but the game's own pools
            // untouched.
            if (StatsManager.instance == null || StatsManager.instance.itemDictionary == null)
                return;

            // Gather all unlocked items from dictionary
            List<Item> allUnlocked = StatsManager.instance.itemDictionary.Values.Where(i => i != null).ToList();

            // 1. REGULAR/UPGRADE POOL STOCK
            // Find upgrades (item and player upgrades, items in the upgrade volume)
            List<Item> allUpgrades = allUnlocked.Where(item => 
                item.itemType == SemiFunc.itemType.item_upgrade || 
                item.itemType == SemiFunc.itemType.player_upgrade || 
                item.itemVolume == SemiFunc.itemVolume.upgrade ||
                item.name.IndexOf("upgrade", StringComparison.OrdinalIgnoreCase) >= 0
            ).ToList();

            // An item can match more than one category (a name holding both "health" and
            // "upgrade"), and it then goes into each matching pool.
            if (allUpgrades.Count > 0)
            {
                __instance.potentialItemUpgrades.Clear();
                // Whole copies of the category are appended until the count reaches 120, so the
                // pool can overshoot: 7 upgrades need 18 rounds and give 126 entries. The Count >
                // 0 check is what lets this loop end.
                while (__instance.potentialItemUpgrades.Count < 120)
                {
                    __instance.potentialItemUpgrades.AddRange(allUpgrades);
                }
                __instance.potentialItemUpgrades.Shuffle();
                Plugin.Logger.LogInfo($"[MegaShop] Upgrades pool stocked with {__instance.potentialItemUpgrades.Count} items.");
            }

            // Find consumables (crystals, grenades, mines)
            List<Item> allConsumables = allUnlocked.Where(item =>
                item.itemType == SemiFunc.itemType.power_crystal || 
                item.itemType == SemiFunc.itemType.grenade || 
                item.itemType == SemiFunc.itemType.mine || 
                item.itemVolume == SemiFunc.itemVolume.power_crystal ||
                item.name.IndexOf("grenade", StringComparison.OrdinalIgnoreCase) >= 0 ||
                item.name.IndexOf("crystal", StringComparison.OrdinalIgnoreCase) >= 0
            ).ToList();

            if (allConsumables.Count > 0)
            {
                __instance.potentialItemConsumables.Clear();
                // Same refill rule with a floor of 70: 3 consumables give 24 rounds and 72
                // entries.
                while (__instance.potentialItemConsumables.Count < 70)
                {
                    __instance.potentialItemConsumables.AddRange(allConsumables);
                }
                __instance.potentialItemConsumables.Shuffle();
                Plugin.Logger.LogInfo($"[MegaShop] Consumables pool stocked with {__instance.potentialItemConsumables.Count} items.");
            }

            // Find health packs
            List<Item> allHealth = allUnlocked.Where(item =>
                item.itemType == SemiFunc.itemType.healthPack || 
                item.itemVolume == SemiFunc.itemVolume.healthPack ||
                item.name.IndexOf("health", StringComparison.OrdinalIgnoreCase) >= 0
            ).ToList();

            if (allHealth.Count > 0)
            {
                __instance.potentialItemHealthPacks.Clear();
                // Floor of 40: 6 health items give 7 rounds and 42 entries.
                while (__instance.potentialItemHealthPacks.Count < 40)
                {
                    __instance.potentialItemHealthPacks.AddRange(allHealth);
                }
                __instance.potentialItemHealthPacks.Shuffle();
                Plugin.Logger.LogInfo($"[MegaShop] Health packs pool stocked with {__instance.potentialItemHealthPacks.Count} items.");
            }

            // Combine all shop-stockable items (excluding secret shop items)
            List<Item> allStockable = allUnlocked.Where(item => 
                !allUpgrades.Contains(item) && 
                !allConsumables.Contains(item) && 
                !allHealth.Contains(item) && 
                item.itemSecretShopType == SemiFunc.itemSecretShopType.none
            ).ToList();

            // The regular pool holds only items matched by none of the three categories above and
            // not marked for any secret shop.
            if (allStockable.Count > 0)
            {
                __instance.potentialItems.Clear();
                // Floor of 150, filled by whole copies as above.
                while (__instance.potentialItems.Count < 150)
                {
                    __instance.potentialItems.AddRange(allStockable);
                }
                __instance.potentialItems.Shuffle();
                Plugin.Logger.LogInfo($"[MegaShop] Regular items pool stocked with {__instance.potentialItems.Count} items.");
            }

            // 2. SECRET ATTIC POOL STOCK (With Upgrades + Random items)
            SemiFunc.itemSecretShopType atticType = SemiFunc.itemSecretShopType.shop_attic;
            // The attic key is created when absent, so the indexer below cannot throw for a
            // missing key.
            if (!__instance.potentialSecretItems.ContainsKey(atticType))
            {
                __instance.potentialSecretItems[atticType] = new List<Item>();
            }
            var secretPool = __instance.potentialSecretItems[atticType];
            secretPool.Clear();

            // Upgrades and regular items both feed the attic. Consumables and health packs are
            // left out.
            var combinedForSecret = allUpgrades.Concat(allStockable).ToList();
            combinedForSecret.Shuffle();

            // Take 35 items for the attic pool
            while (secretPool.Count < 35 && combinedForSecret.Count > 0)
            {
                // Each pass takes at most the remaining shortfall from the front of the same
                // shuffled list. With 10 candidates the passes add 10, 10, 10, then 5, giving 35
                // entries in which the first five repeat four times. With 50 candidates one pass
                // takes 35. With none, the pool stays empty.
                secretPool.AddRange(combinedForSecret.Take(35 - secretPool.Count));
            }
            secretPool.Shuffle();
            Plugin.Logger.LogInfo($"[MegaShop] Secret attic pool stocked with {secretPool.Count} items.");

            // Recalculate TOTAL
            int newTotal = __instance.itemSpawnTargetAmount + __instance.itemUpgradesAmount + __instance.itemConsumablesAmount + __instance.itemHealthPacksAmount;
            // newTotal is only logged and is not written back to the manager.
            Plugin.Logger.LogInfo($"[MegaShop] Stocking complete: Regular={__instance.itemSpawnTargetAmount}, Upgrades={__instance.itemUpgradesAmount}, Consumables={__instance.itemConsumablesAmount}, Health={__instance.itemHealthPacksAmount} (TOTAL TARGET: {newTotal})");
        }
    }

    // Transpiler to make Secret Attic spawn 100% of the time
    [HarmonyPatch]
    public static class GuaranteeSecretAtticItemsTranspiler
    {
        // With GuaranteeSecretShelves off Harmony skips this class, and the game's chance stays.
        public static bool Prepare() => Plugin.ConfigGuaranteeSecretShelves.Value;

        /// <summary>
        /// Picks the first declared PunManager method named ShopPopulateItemVolumes that takes one
        /// parameter, so an overload with another parameter count is never patched.
        /// </summary>
        [HarmonyTargetMethod]
        public static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.GetDeclaredMethods(typeof(PunManager))
                .FirstOrDefault(m => m.Name == "ShopPopulateItemVolumes" && m.GetParameters().Length == 1);
        }

        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var codes = new List<CodeInstruction>(instructions);
            bool patched = false;
            // The loop stops one short of the end so that codes[i + 1] is always a valid index.
            for (int i = 0; i < codes.Count - 1; i++)
            {
                // Look for Ldc_I4_3 (loading 3) immediately followed by a call to UnityEngine.Random.Range
                if (codes[i].opcode == OpCodes.Ldc_I4_3 && codes[i + 1].opcode == OpCodes.Call)
                {
                    var methodInfo = codes[i + 1].operand as System.Reflection.MethodInfo;
                    // Only a call to UnityEngine.Random.Range counts, so a constant 3 used
                    // elsewhere is left alone.
                    if (methodInfo != null && methodInfo.Name == "Range" && methodInfo.DeclaringType == typeof(UnityEngine.Random))
                    {
                        // Change 3 to 1 so Random.Range(0, 1) always returns 0
                        codes[i].opcode = OpCodes.Ldc_I4_1;
                        // Only the first match is rewritten. Any later Random.Range(…, 3) in the
                        // method keeps its original range.
                        patched = true;
                        Plugin.Logger.LogInfo("[MegaShop] Successfully patched secret attic spawn rate to 100%!");
                        break;
                    }
                }
            }

            // When nothing matched, the unchanged instruction list is returned and the method
            // behaves as the game wrote it.
            if (!patched)
            {
                Plugin.Logger.LogWarning("[MegaShop] Could not locate Random.Range(0, 3) in ShopPopulateItemVolumes. Vanilla secret rate might be used.");
            }

            return codes;
        }
    }

    // Infinite Sprint in the shop
    [HarmonyPatch(typeof(PlayerController), "Update")]
    public static class InfiniteShopSprintPatch
    {
        [HarmonyPostfix]
        public static void Postfix(PlayerController __instance)
        {
            // Runs on every PlayerController Update. Energy is raised to at least EnergyStart and
            // never lowered, so energy above the starting value is kept.
            if (Plugin.ConfigInfiniteSprint.Value && SemiFunc.RunIsShop())
            {
                // Keep sprint at max value
                __instance.EnergyCurrent = Mathf.Max(__instance.EnergyCurrent, __instance.EnergyStart);
                __instance.EnergySprintDrain = 0f;
            }
        }
    }

    // Clean up remote player stamina boost when leaving the shop
    [HarmonyPatch(typeof(RunManager), "ChangeLevel")]
    public static class LevelChangeStaminaSyncPatch
    {
        [HarmonyPrefix]
        public static void Prefix(RunManager __instance)
        {
            // Removing 500 undoes the +500 sent by UpdateStaminaBoost. Clearing the flag lets a
            // later hold in the next shop apply the boost again.
            if (Plugin.RemoteStaminaBoostApplied && SemiFunc.IsMasterClientOrSingleplayer())
            {
                SyncRemotePlayersStamina(-500);
                Plugin.RemoteStaminaBoostApplied = false;
            }
        }

        /// <summary>
        /// Sends one RPC per remote player, each carrying that player's Steam ID, to every other
        /// client. Any exception is caught and only its message is logged, so a failed sync never
        /// reaches the caller.
        /// </summary>
        public static void SyncRemotePlayersStamina(int amount)
        {
            try
            {
                if (PunManager.instance == null)
                    return;

                PhotonView pv = PunManager.instance.GetComponent<PhotonView>();
                if (pv == null)
                    return;

                // Only send RPC if in a multiplayer online session
                if (!SemiFunc.IsMultiplayer())
                    return;

                var players = SemiFunc.PlayerGetList();
                if (players == null)
                    return;

                var localPlayer = SemiFunc.PlayerGetLocal();
                foreach (var p in players)
                {
                    // The local player is skipped by reference, so the sender never targets its
                    // own Steam ID.
                    if (p == null || p == localPlayer)
                        continue;

                    string steamId = SemiFunc.PlayerGetSteamID(p);
                    if (!string.IsNullOrEmpty(steamId))
                    {
                        // Photon resolves the RPC by method name on the PunManager's PhotonView.
                        // Players without a Steam ID are silently skipped.
                        pv.RPC("TesterUpgradeCommandRPC", RpcTarget.Others, steamId, "Stamina", amount);
                        Plugin.Logger.LogInfo($"[MegaShop] Synced Host-Only stamina ({amount}) to remote player {p.name} ({steamId})");
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogWarning("[MegaShop] Remote stamina sync warning: " + ex.Message);
            }
        }
    }
}
