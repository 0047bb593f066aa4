/*
 * Tests the shop level: the warp's pick by theme, the fixed grid laid for a shop against the
 * game's grid elsewhere, the modules the shop tiles get, and where doors spawn with
 * target-practice dummies on. Private generator fields are read through Harmony's Traverse.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace MegaShop.Tests
{
    public class ShopLevelTests
    {
        private static string ModuleAt(LevelGenerator generator, int x, int y) =>
            generator.Modules.Single(m => m.x == x && m.y == y).module.ResourcePath;

        [Fact]
        public void TheWarpTakesTheShopLevelOfTheConfiguredTheme()
        {
            var host = Session.InShop("[General]\nShopTheme = wasteland\n");

            Assert.Equal("Level - Shop Wasteland", host.Run.levelCurrent.name);
            // The warp also records the level as previousShopLevel, as SetShopLevel does, so a
            // later random pick avoids it.
            Assert.Same(host.Run.levelCurrent, Traverse.Create(host.Run).Field("previousShopLevel").GetValue());
        }

        [Fact]
        public void AThemeNoLevelHoldsFallsBackToSuburbThenToTheFirst()
        {
            Assert.Equal("Level - Shop Suburb", Session.InShop("[General]\nShopTheme = Volcano\n").Run.levelCurrent.name);

            var host = Session.Start("[General]\nShopTheme = Volcano\n");
            // The first check found Suburb and Harbor is expected after this removal, so index 0
            // holds Suburb and Harbor becomes the first level.
            host.Run.levelShop.RemoveAt(0);
            host.Tap(UnityEngine.InputSystem.Key.Numpad1);
            Assert.Equal("Level - Shop Harbor", host.Run.levelCurrent.name);
        }

        [Fact]
        public void AShopLevelIsLaidAsTheFixedSevenTileGrid()
        {
            var generator = Session.InShop().Generate();

            var grid = Traverse.Create(generator).Field<LevelGenerator.Tile[,]>("LevelGrid").Value;
            // The grid is 5 by 3, with the whole middle row plus (2, 0) and (2, 2) active. That
            // makes a cross of seven tiles entered at (2, 0), with its three arm ends as dead
            // ends.
            Assert.Equal((5, 3), (grid.GetLength(0), grid.GetLength(1)));
            var active = grid.Cast<LevelGenerator.Tile>().Where(t => t.active).ToList();
            Assert.Equal(new[] { (0, 1), (1, 1), (2, 0), (2, 1), (2, 2), (3, 1), (4, 1) }, active.Select(t => (t.x, t.y)));
            Assert.Equal((2, 0), active.Where(t => t.first).Select(t => (t.x, t.y)).Single());
            Assert.Equal(new[] { (0, 1), (2, 2), (4, 1) }, active.Where(t => t.type == Module.Type.DeadEnd).Select(t => (t.x, t.y)));
            // The extra-pick amounts, mega tiles and passage maximum must all be zero or empty.
            foreach (var amount in new[] { "ExtractionAmount", "SpecialAmount", "DeadEndAmount" })
                Assert.Equal(0, Traverse.Create(generator).Field<int>(amount).Value);
            Assert.Empty(Traverse.Create(generator).Field<List<LevelGenerator.MegaTile>>("MegaTiles").Value);
            Assert.Equal(0, generator.Level.PassageMaxAmount);
        }

        [Fact]
        public void AnotherLevelKeepsTheGamesGridAndPicks()
        {
            var host = Session.Start();

            var generator = host.Generate();

            // Outside the shop, the game's 3 by 3 grid, one extraction and a passage maximum of 2
            // are left as they are.
            Assert.Equal(3 * 3, generator.Modules.Count);
            Assert.Equal(1, Traverse.Create(generator).Field<int>("ExtractionAmount").Value);
            Assert.Equal(2, generator.Level.PassageMaxAmount);
        }

        [Fact]
        public void TheShopsTilesGetTheirModulesWithoutExtractOrCarService()
        {
            var generator = Session.InShop().Generate();

            Assert.Equal("Module - Middle Stands", ModuleAt(generator, 2, 0));
            Assert.Equal("Module - Attic above diner", ModuleAt(generator, 2, 2));
            Assert.Equal("Module - Cosmetic Machine", ModuleAt(generator, 4, 1));
            Assert.Equal("Module - Storage", ModuleAt(generator, 0, 1));
            var level = generator.Level;
            Assert.DoesNotContain(level.ModulesNormal1.Concat(level.ModulesDeadEnd1).Concat(generator.Modules.Select(m => m.module)),
                p => p.ResourcePath.Contains("Center Extract") || p.ResourcePath.Contains("Car Service"));
        }

        [Fact]
        public void TheBackTileTakesTheAtticAboveTheDinerFirstAndOnlyWithGuaranteeAttic()
        {
            var host = Session.InShop();
            // Another attic module placed first in the dead-end list must not take the back tile.
            host.Run.levelCurrent.ModulesDeadEnd1.Insert(0, new PrefabRef { ResourcePath = "Module - Attic Loft" });
            Assert.Equal("Module - Attic above diner", ModuleAt(host.Generate(), 2, 2));

            var off = Session.InShop("[Attic]\nGuaranteeAttic = false\n");
            var generator = off.Generate();
            // The prefixes are called by hand for a dead end at (2, 2). With GuaranteeAttic off,
            // the pick prefix returns true, which in Harmony lets the original method run, and it
            // leaves the pick null.
            PlanModulePatch.Prefix(2, 2, Module.Type.DeadEnd);
            PrefabRef pick = null;
            Assert.True(GuaranteeModulesPatch.Prefix(generator, off.Run.levelCurrent.ModulesDeadEnd1, ref pick));
            Assert.Null(pick);
        }

        [Fact]
        public void WithoutACosmeticMachineTheRightWingTakesStorage()
        {
            var host = Session.InShop();
            // With the cosmetic machine gone from ModulesSpecial, the right wing falls back to the
            // same Storage module as the left.
            host.Run.levelCurrent.ModulesSpecial.Clear();

            Assert.Equal("Module - Storage", ModuleAt(host.Generate(), 4, 1));
        }

        [Fact]
        public void WithDummiesOnNoDoorSpawnsInTheOutdoorDoorway()
        {
            var generator = Session.InShop("[Features]\nTargetPracticeDummies = true\n").Generate();

            // Of two doors at x -22.5, the one at z 24 sits in the outdoor doorway and is dropped;
            // only the one at z 26 spawns.
            generator.SpawnBlockObject(new Vector3(-22.5f, 0f, 24f), new Vector3());
            generator.SpawnBlockObject(new Vector3(-22.5f, 0f, 26f), new Vector3());

            Assert.Equal(26f, generator.Doors.Single().z);
        }

        [Fact]
        public void WithDummiesOffOrOutsideTheShopDoorsSpawnInTheDoorway()
        {
            // With dummies off in the shop, or on outside it, the door at z 22.5 still spawns.
            foreach (var host in new[] { Session.InShop(), Session.Start("[Features]\nTargetPracticeDummies = true\n") })
            {
                var generator = host.Generate();
                generator.SpawnBlockObject(new Vector3(-22.5f, 0f, 22.5f), new Vector3());
                Assert.Single(generator.Doors);
            }
        }
    }
}
