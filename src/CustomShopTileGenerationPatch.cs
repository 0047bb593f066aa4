/*
 * Replaces the shop's level generation with a fixed layout and adds more item slots to its
 * shelves, all through Harmony patches on the game's LevelGenerator and ShopManager. The
 * TileGeneration prefix swaps in a coroutine that builds a 5-by-3 tile grid by hand and writes it
 * into the generator's private fields. The PlanModule prefix records the tile being planned in
 * static fields, and the PickModule prefix reads them to force named modules onto chosen tiles, so
 * it relies on PlanModule running before PickModule for the same tile. A SpawnBlockObject prefix
 * leaves one doorway open, and a postfix on GetAllItemVolumesInScene adds extra item slots beside
 * each existing one.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MegaShop
{
    // Use reflection to access private fields inside TileGeneration context
    [HarmonyPatch(typeof(LevelGenerator), "TileGeneration")]
    public static class CustomShopTileGenerationPatch
    {
        /// <summary>
        /// Each field is looked up once, when the class is initialised. AccessTools.Field returns
        /// null if the member is not found, and every write below uses ?., so a missing field is
        /// skipped without an exception.
        /// </summary>
        private static readonly FieldInfo WaitingForSubCoroutineField = AccessTools.Field(typeof(LevelGenerator), "waitingForSubCoroutine");
        private static readonly FieldInfo LevelGridField = AccessTools.Field(typeof(LevelGenerator), "LevelGrid");
        private static readonly FieldInfo ExtractionAmountField = AccessTools.Field(typeof(LevelGenerator), "ExtractionAmount");
        private static readonly FieldInfo SpecialAmountField = AccessTools.Field(typeof(LevelGenerator), "SpecialAmount");
        private static readonly FieldInfo DeadEndAmountField = AccessTools.Field(typeof(LevelGenerator), "DeadEndAmount");
        private static readonly FieldInfo MegaTilesField = AccessTools.Field(typeof(LevelGenerator), "MegaTiles");

        /// <summary>
        /// Returning false with __result set makes the caller receive the custom enumerator instead
        /// of the original coroutine. Any non-shop level, or a null Level, falls through to the
        /// original.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(LevelGenerator __instance, ref IEnumerator __result)
        {
            // Only intercept for shop levels
            if (__instance.Level != null && SemiFunc.IsLevelShop(__instance.Level))
            {
                Plugin.Logger.LogInfo("[MegaShop] Applying Flat Footprint Grid Generator (6 connected rooms + Outdoor Patio Range)...");
                __result = CustomShopTileGenerationCoroutine(__instance);
                return false; // Skip original
            }

            return true; // Continue original for other levels
        }

        /// <summary>
        /// Runs as the replacement TileGeneration coroutine. It raises the waiting flag, fills the
        /// grid and the count fields synchronously, yields one frame, then clears the flag, so the
        /// layout is fully written before the flag drops.
        /// </summary>
        private static IEnumerator CustomShopTileGenerationCoroutine(LevelGenerator lg)
        {
            WaitingForSubCoroutineField?.SetValue(lg, true);
            lg.State = LevelGenerator.LevelState.TileGeneration;

            // Custom 5x3 grid dimensions
            int w = 5;
            int h = 3;
            // The public width and height are kept equal to the dimensions of the array written
            // into LevelGrid below.
            lg.LevelWidth = w;
            lg.LevelHeight = h;

            // Initialize LevelGrid (5x3)
            LevelGenerator.Tile[,] grid = new LevelGenerator.Tile[w, h];
            for (int x = 0; x < w; x++)
            {
                // Every cell starts inactive and Normal. Only the cells switched on below become
                // rooms, which gives a full middle row at y = 1 plus one tile below and one tile
                // above its centre at x = 2.
                for (int y = 0; y < h; y++)
                {
                    grid[x, y] = new LevelGenerator.Tile
                    {
                        x = x,
                        y = y,
                        active = false,
                        type = Module.Type.Normal
                    };
                }
            }

            // 1. Entrance / Truck Tile (2, 0)
            grid[2, 0].active = true;
            // This cell is the only tile given the first flag.
            grid[2, 0].first = true;
            grid[2, 0].type = Module.Type.Normal;

            // 2. Left Wing (0, 1)
            grid[0, 1].active = true;
            grid[0, 1].type = Module.Type.DeadEnd;

            // 3. Main Middle Row (1, 1), (2, 1), (3, 1)
            grid[1, 1].active = true;
            grid[1, 1].type = Module.Type.Normal;

            grid[2, 1].active = true;
            grid[2, 1].type = Module.Type.Normal;

            grid[3, 1].active = true;
            grid[3, 1].type = Module.Type.Normal;

            // 4. Right Wing (Cosmetic) (4, 1)
            grid[4, 1].active = true;
            grid[4, 1].type = Module.Type.DeadEnd;

            // 5. Back Tile (Attic Above Diner - vertical stairs) (2, 2)
            grid[2, 2].active = true;
            grid[2, 2].type = Module.Type.DeadEnd; // Back dead-end to trigger Attic Above Diner

            // Inject our grid back into Reflection
            LevelGridField?.SetValue(lg, grid);

            // Skip original module counts (Extraction, Special, DeadEnd)
            ExtractionAmountField?.SetValue(lg, 0);
            // The extraction, special and dead-end counts are zeroed, so these fields request none
            // beyond the hand-placed tiles.
            SpecialAmountField?.SetValue(lg, 0);
            DeadEndAmountField?.SetValue(lg, 0);
            // A new empty list is stored rather than null, so readers of MegaTiles get zero
            // entries.
            MegaTilesField?.SetValue(lg, new List<LevelGenerator.MegaTile>());

            // Close passages
            if (lg.Level != null)
            {
                lg.Level.PassageMaxAmount = 0;
            }

            // Yielding one frame lets the caller resume once before the waiting flag is cleared on
            // the next step.
            yield return null;

            WaitingForSubCoroutineField?.SetValue(lg, false);
            Plugin.Logger.LogInfo("[MegaShop] Flat 5x3 Grid generated! 6 rooms + Open doorway to Outdoor Range.");
        }
    }

    // Track which grid slot is being planned so the modules can be forced
    [HarmonyPatch(typeof(LevelGenerator), "PlanModule")]
    public static class PlanModulePatch
    {
        /// <summary>
        /// Coordinates of the most recent PlanModule call, shared with GuaranteeModulesPatch. They
        /// start at -1, so before any planning no tile branch in PickModule matches. They are
        /// static and are only ever assigned in Prefix, so they carry over into later levels.
        /// </summary>
        public static int CurrentPlanningX = -1;
        public static int CurrentPlanningY = -1;
        public static Module.Type CurrentPlanningType = Module.Type.Normal;

        /// <summary>
        /// Because this prefix returns void, it only records the arguments and never stops the
        /// original PlanModule from running.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(int _x, int _y, Module.Type _type)
        {
            CurrentPlanningX = _x;
            CurrentPlanningY = _y;
            CurrentPlanningType = _type;
        }
    }

    /// <summary>
    /// Forces specific modules onto specific tiles of the shop layout by choosing PickModule's
    /// result before the original runs. Tiles without a branch, or with no matching module, fall
    /// back to the original pick.
    /// </summary>
    [HarmonyPatch(typeof(LevelGenerator), "PickModule")]
    public static class GuaranteeModulesPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(LevelGenerator __instance, List<PrefabRef> _list1, ref PrefabRef __result)
        {
            // Outside a shop run, or with a null or empty candidate list, the original picker runs
            // unchanged.
            if (!SemiFunc.RunIsShop() || _list1 == null || _list1.Count == 0)
                return true;

            // Remove Center Extract and Car Service (Mini Truck) from ALL lists to prevent duplicates/extra modules
            _list1.RemoveAll(p => p != null && ((p.ResourcePath != null && p.ResourcePath.IndexOf("Center Extract", System.StringComparison.OrdinalIgnoreCase) >= 0) || 
                                                (p.Prefab != null && p.Prefab.name.IndexOf("Center Extract", System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                (p.ResourcePath != null && p.ResourcePath.IndexOf("Car Service", System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                (p.Prefab != null && p.Prefab.name.IndexOf("Car Service", System.StringComparison.OrdinalIgnoreCase) >= 0)));

            // Before this point, RemoveAll edits _list1 in place, so the removed prefabs stay out
            // of that list for later picks too. If every entry matches, the list ends up empty and
            // the branches below find nothing in it. x and y come from the PlanModule prefix.
            int x = PlanModulePatch.CurrentPlanningX;
            int y = PlanModulePatch.CurrentPlanningY;

            // Tile (2, 0): Entrance - Middle Stands
            if (x == 2 && y == 0)
            {
                // Searches the offered list first, then the level's ModulesNormal1. With a null
                // Level, ?. passes null and FindModule returns null.
                var match = FindModule(_list1, "Middle Stands");
                if (match == null) match = FindModule(__instance.Level?.ModulesNormal1, "Middle Stands");
                if (match != null)
                {
                    __result = match;
                    Plugin.Logger.LogInfo($"[MegaShop] Entrance tile ({x}, {y}) set to Middle Stands.");
                    return false;
                }
            }

            // Tile (2, 2): Back Tile - Attic Above Diner (vertical stairs)
            if (Plugin.ConfigGuaranteeAttic.Value && x == 2 && y == 2)
            {
                // Four lookups run in order: the full name in the offered list, the full name in
                // ModulesDeadEnd1, then the looser 'attic' in each of the two. The first non-null
                // result wins. The whole branch is skipped when GuaranteeAttic is off.
                var match = FindModule(_list1, "Attic above diner") 
                         ?? FindModule(__instance.Level?.ModulesDeadEnd1, "Attic above diner")
                         ?? FindModule(_list1, "attic")
                         ?? FindModule(__instance.Level?.ModulesDeadEnd1, "attic");

                if (match != null)
                {
                    __result = match;
                    Plugin.Logger.LogInfo($"[MegaShop] Back tile ({x}, {y}) set to Attic above diner.");
                    return false;
                }
            }

            // Tile (4, 1): Right Wing - Cosmetic Machine / Storage
            if (x == 4 && y == 1)
            {
                // Unlike the other branches, this one searches ModulesSpecial before the offered
                // list, so a cosmetic machine module can land on this tile even when the offered
                // list lacks one.
                var match = FindModule(__instance.Level?.ModulesSpecial, "Cosmetic Machine") 
                         ?? FindModule(_list1, "Cosmetic Machine") 
                         ?? FindModule(_list1, "Storage");
                if (match != null)
                {
                    __result = match;
                    Plugin.Logger.LogInfo($"[MegaShop] Right wing tile ({x}, {y}) set to {match.ResourcePath ?? match.Prefab?.name}.");
                    return false;
                }
            }

            // Tile (0, 1): Left Wing - Storage / Bunker
            if (x == 0 && y == 1)
            {
                // The fallbacks are Storage, Bunker, Drink Machines, then Middle Stands, all
                // searched in the offered list only. For example, a list holding only a Bunker and
                // a Middle Stands module yields the Bunker.
                var match = FindModule(_list1, "Storage") 
                         ?? FindModule(_list1, "Bunker") 
                         ?? FindModule(_list1, "Drink Machines")
                         ?? FindModule(_list1, "Middle Stands");
                if (match != null)
                {
                    __result = match;
                    Plugin.Logger.LogInfo($"[MegaShop] Left wing tile ({x}, {y}) set to {match.ResourcePath ?? match.Prefab?.name}.");
                    return false;
                }
            }

            // Tiles (1, 1), (2, 1) and (3, 1) have no branch, so their modules come from the
            // original PickModule.
            return true;
        }

        /// <summary>
        /// Returns the first non-null entry whose ResourcePath or prefab name contains the
        /// substring, ignoring case, or null when the list is null or nothing matches. Because
        /// matching is by substring, 'attic' also matches 'Attic above diner'.
        /// </summary>
        private static PrefabRef FindModule(List<PrefabRef> list, string substring)
        {
            if (list == null) return null;
            return list.FirstOrDefault(p => p != null && 
                ((p.ResourcePath != null && p.ResourcePath.IndexOf(substring, System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                 (p.Prefab != null && p.Prefab.name.IndexOf(substring, System.StringComparison.OrdinalIgnoreCase) >= 0)));
        }
    }

    // Suppress door creation at the doorway to the Outdoor tile
    [HarmonyPatch(typeof(LevelGenerator), "SpawnBlockObject")]
    public static class OpenOutdoorDoorwayPatch
    {
        /// <summary>
        /// Blocks the spawn of any block object within 1.5 units of x = -22.5 and 3 units of z =
        /// 22.5, only in a shop run with dummies enabled; y and rotation are ignored. For example,
        /// (-23, 0, 20) is 0.5 and 2.5 away and is skipped, while (-24.5, 0, 22.5) is 2 away in x
        /// and spawns.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(Vector3 position, Vector3 rotation)
        {
            // Open the door to the Outdoor Shooting Range at X = -22.5, Z = 22.5
            if (Plugin.ConfigEnableDummies.Value && SemiFunc.RunIsShop() && Mathf.Abs(position.x - (-22.5f)) < 1.5f && Mathf.Abs(position.z - 22.5f) < 3f)
            {
                Plugin.Logger.LogInfo($"[MegaShop] Kept doorway at {position} OPEN to the Outdoor Shooting Range!");
                return false; // Skip original so no door spawns
            }

            return true;
        }
    }

    // Multiply shelf capacity by cloning all existing slots
    [HarmonyPatch(typeof(ShopManager), "GetAllItemVolumesInScene")]
    public static class MultiplyItemVolumesPatch
    {
        /// <summary>
        /// As a postfix, this runs after the game has gathered the scene's item volumes, so it only
        /// adds to and reorders the lists the original produced.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ShopManager __instance)
        {
            if (!SemiFunc.RunIsShop())
                return;

            // ── Multiply normal shelf slots (no secret shop type) ────────
            var originalNormalSlots = new List<ItemVolume>(__instance.itemVolumes);
            int addedNormal = 0;
            // clonedNormalSlots counts the originals that were fully cloned and drives the size
            // rotation of the outer slots. addedNormal counts every new volume.
            int clonedNormalSlots = 0;
            // The loop walks a copy because clones are added to itemVolumes inside it, and
            // changing a List during a foreach over that same list throws.
            foreach (var vol in originalNormalSlots)
            {
                if (vol == null || vol.transform == null)
                    continue;

                // Only slots with no secret shop type are cloned here; secret slots are handled
                // further down.
                if (vol.itemSecretShopType != SemiFunc.itemSecretShopType.none)
                    continue;

                // Do NOT clone phone volumes (itemVolume == 9)
                if (vol.itemVolume == SemiFunc.itemVolume.Phone)
                    continue;

                try
                {
                    // Each clone gets the original's parent and rotation and is offset along the
                    // original's right axis. The four new slots therefore sit in a row at -0.44,
                    // -0.22, +0.22 and +0.44 from it.
                    var parent = vol.transform.parent;
                    var pos = vol.transform.position;
                    var right = vol.transform.right;
                    var rot = vol.transform.rotation;

                    // ── Shelf 1: Clone to the Right ──────────────────────────
                    var clone1R = new GameObject(vol.name + "_SlotR1");
                    clone1R.transform.SetParent(parent);
                    clone1R.transform.position = pos + right * 0.22f;
                    clone1R.transform.rotation = rot;
                    var newVol1R = clone1R.AddComponent<ItemVolume>();
                    // Both inner clones are always upgrade slots, whatever the original's size.
                    newVol1R.itemVolume = SemiFunc.itemVolume.upgrade;
                    newVol1R.itemSecretShopType = SemiFunc.itemSecretShopType.none;
                    __instance.itemVolumes.Add(newVol1R);
                    addedNormal++;

                    // ── Shelf 1: Clone to the Left ───────────────────────────
                    var clone1L = new GameObject(vol.name + "_SlotL1");
                    clone1L.transform.SetParent(parent);
                    clone1L.transform.position = pos - right * 0.22f;
                    clone1L.transform.rotation = rot;
                    var newVol1L = clone1L.AddComponent<ItemVolume>();
                    newVol1L.itemVolume = SemiFunc.itemVolume.upgrade;
                    newVol1L.itemSecretShopType = SemiFunc.itemSecretShopType.none;
                    __instance.itemVolumes.Add(newVol1L);
                    addedNormal++;

                    // ── Shelf 2: Clone to the Right (further out) ────────────
                    var clone2R = new GameObject(vol.name + "_SlotR2");
                    clone2R.transform.SetParent(parent);
                    clone2R.transform.position = pos + right * 0.44f;
                    clone2R.transform.rotation = rot;
                    // The outer right slot alternates with clonedNormalSlots: even counts give
                    // upgrade, odd counts give medium.
                    var newVol2R = clone2R.AddComponent<ItemVolume>();
                    // Alternate slot sizes for variety
                    newVol2R.itemVolume = (clonedNormalSlots % 2 == 0) ? SemiFunc.itemVolume.upgrade : SemiFunc.itemVolume.medium;
                    newVol2R.itemSecretShopType = SemiFunc.itemSecretShopType.none;
                    __instance.itemVolumes.Add(newVol2R);
                    addedNormal++;

                    // ── Shelf 2: Clone to the Left (further out) ─────────────
                    var clone2L = new GameObject(vol.name + "_SlotL2");
                    clone2L.transform.SetParent(parent);
                    clone2L.transform.position = pos - right * 0.44f;
                    clone2L.transform.rotation = rot;
                    var newVol2L = clone2L.AddComponent<ItemVolume>();
                    // Rotate slot sizes for variety
                    int sizeSelector = clonedNormalSlots % 3;
                    // This cycles with period three: for clonedNormalSlots 0, 1, 2, 3 the outer
                    // left slot is power_crystal, healthPack, small, then power_crystal again.
                    // Combined with the right slot's two-step cycle, the pair of outer sizes
                    // repeats every six originals.
                    newVol2L.itemVolume = sizeSelector == 0 ? SemiFunc.itemVolume.power_crystal : (sizeSelector == 1 ? SemiFunc.itemVolume.healthPack : SemiFunc.itemVolume.small);
                    newVol2L.itemSecretShopType = SemiFunc.itemSecretShopType.none;
                    __instance.itemVolumes.Add(newVol2L);
                    addedNormal++;

                    // Reached only when all four clones succeed. For example, four eligible
                    // originals add 16 volumes.
                    clonedNormalSlots++;
                }
                catch (System.Exception ex)
                {
                    // Clones added before the exception stay in itemVolumes and are already
                    // counted, but clonedNormalSlots does not advance.
                    Plugin.Logger.LogWarning($"[MegaShop] Failed to clone shelf slot: {ex.Message}");
                }
            }

            // ── Multiply secret attic slots ──
            int addedSecret = 0;
            // Secret volumes are grouped by secret shop type, and each list is copied before
            // iterating for the same reason as the normal list.
            if (__instance.secretItemVolumes != null)
            {
                foreach (var kvp in __instance.secretItemVolumes)
                {
                    var secretList = kvp.Value;
                    if (secretList != null)
                    {
                        var originalSecretSlots = new List<ItemVolume>(secretList);
                        foreach (var secretVol in originalSecretSlots)
                        {
                            if (secretVol == null || secretVol.transform == null)
                                continue;

                            try
                            {
                                // Each original gets two clones at ±0.25 along its right axis.
                                // They copy its size and take the dictionary key as their secret
                                // type, so a list of n usable slots grows to 3n.
                                var parent = secretVol.transform.parent;
                                var pos = secretVol.transform.position;
                                var right = secretVol.transform.right;
                                var rot = secretVol.transform.rotation;

                                // Clone Right
                                var clonedSecretR = new GameObject(secretVol.name + "_SecR");
                                clonedSecretR.transform.SetParent(parent);
                                clonedSecretR.transform.position = pos + right * 0.25f;
                                clonedSecretR.transform.rotation = rot;
                                var newSecretVolR = clonedSecretR.AddComponent<ItemVolume>();
                                newSecretVolR.itemVolume = secretVol.itemVolume;
                                newSecretVolR.itemSecretShopType = kvp.Key;
                                secretList.Add(newSecretVolR);
                                addedSecret++;

                                // Clone Left
                                var clonedSecretL = new GameObject(secretVol.name + "_SecL");
                                clonedSecretL.transform.SetParent(parent);
                                clonedSecretL.transform.position = pos - right * 0.25f;
                                clonedSecretL.transform.rotation = rot;
                                var newSecretVolL = clonedSecretL.AddComponent<ItemVolume>();
                                newSecretVolL.itemVolume = secretVol.itemVolume;
                                newSecretVolL.itemSecretShopType = kvp.Key;
                                secretList.Add(newSecretVolL);
                                addedSecret++;
                            }
                            catch (System.Exception ex)
                            {
                                Plugin.Logger.LogWarning($"[MegaShop] Failed to clone secret shelf slot: {ex.Message}");
                            }
                        }
                        // Shuffle so secret items spread randomly across all shelves
                        secretList.Shuffle();
                    }
                }
            }

            // The combined normal list, originals plus clones, is shuffled once after all cloning
            // so the added slots are not grouped at the end.
            __instance.itemVolumes.Shuffle();
            Plugin.Logger.LogInfo($"[MegaShop] Multiplied shelf capacity! Added {addedNormal} normal slots and {addedSecret} secret slots. Total normal shelves now: {__instance.itemVolumes.Count}");
        }
    }
}
