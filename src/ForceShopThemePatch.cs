/*
 * Replaces RunManager.SetShopLevel so the shop always uses one chosen level. It takes the first
 * levelShop entry whose name contains the configured theme, ignoring case. If there is none, it
 * takes a name containing 'suburb', and failing that the first non-null entry. The choice goes
 * into levelCurrent and the private previousShopLevel, and the original is skipped. If levelShop
 * is null, empty or all null, the original runs.
 */
using HarmonyLib;
using UnityEngine;
using System.Linq;

namespace MegaShop
{
    [HarmonyPatch(typeof(RunManager), "SetShopLevel")]
    public static class ForceShopThemePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(RunManager __instance)
        {
            if (__instance.levelShop == null || __instance.levelShop.Count == 0)
                return true;

            // The setting is trimmed and lowercased, and level names are lowercased at comparison,
            // so ' HARBOR ' matches any name containing 'harbor'.
            string preferred = Plugin.ConfigShopTheme.Value.Trim().ToLower();

            // Try to find matching shop level
            Level targetLevel = __instance.levelShop.FirstOrDefault(l => l != null && l.name.ToLower().Contains(preferred));

            // Fallback to Suburb if not found
            if (targetLevel == null)
            {
                targetLevel = __instance.levelShop.FirstOrDefault(l => l != null && l.name.ToLower().Contains("suburb"));
            }

            // Final fallback to first available level
            if (targetLevel == null)
            {
                targetLevel = __instance.levelShop.FirstOrDefault(l => l != null);
            }

            if (targetLevel != null)
            {
                __instance.levelCurrent = targetLevel;

                // Private field 'previousShopLevel' synchronization
                var previousField = AccessTools.Field(typeof(RunManager), "previousShopLevel");
                if (previousField != null)
                {
                    previousField.SetValue(__instance, targetLevel);
                }

                Plugin.Logger.LogInfo($"[MegaShop] Forced shop theme to: {targetLevel.name}");
                return false; // Skip original randomization
            }

            return true;
        }
    }
}
