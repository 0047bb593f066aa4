/*
 * Tests the shop's stock after ShopSetup with the plugin loaded: raised targets, pools repeated to
 * their floors, cloned volumes beside each shelf and filled attic shelves. The game's setup must
 * stay unchanged outside a shop or with a setting off.
 */
using System.Linq;
using HarmonyLib;
using Xunit;
using Secret = SemiFunc.itemSecretShopType;
using Size = SemiFunc.itemVolume;

namespace MegaShop.Tests
{
    public class ShopStockTests
    {
        [Fact]
        public void ShopSetupRaisesTargetsAndFillsPoolsByCategory()
        {
            var host = Session.InShop();
            var shop = host.Shop;

            shop.ShopSetup();

            Assert.Equal(new[] { 75, 80, 35, 20 },
                new[] { shop.itemSpawnTargetAmount, shop.itemUpgradesAmount, shop.itemConsumablesAmount, shop.itemHealthPacksAmount });
            // 2 regular, 2 upgrade, 3 consumable and 1 health item, repeated to their floors
            Assert.Equal(new[] { 150, 120, 72, 40 },
                new[] { shop.potentialItems.Count, shop.potentialItemUpgrades.Count, shop.potentialItemConsumables.Count, shop.potentialItemHealthPacks.Count });
            Assert.All(shop.potentialItemHealthPacks, item => Assert.Equal(SemiFunc.itemType.healthPack, item.itemType));
            Assert.DoesNotContain(shop.potentialItems, item => item.itemSecretShopType != Secret.none);
            var attic = shop.potentialSecretItems[Secret.shop_attic];
            Assert.Equal(35, attic.Count);
            // Each of the 35 attic items must also be in the upgrade or regular pool.
            Assert.All(attic, item => Assert.True(shop.potentialItemUpgrades.Contains(item) || shop.potentialItems.Contains(item)));
            // The stub's own targets sum to 8 + 3 + 4 + 3 = 18 placements, so more than that shows
            // the raised targets reached PunManager.
            Assert.True(host.Pun.Placed.Count > 8 + 3 + 4 + 3);
        }

        [Fact]
        public void SettingsAboveTheirFloorsStandAndThoseBelowAreRaised()
        {
            var host = Session.InShop("[Items]\nItemTargetAmount = 100\nUpgradesAmount = 10\n");

            host.Shop.ShopSetup();

            // 100 is above the floor of 75 and stands; 10 is below the floor of 80 and is raised
            // to it.
            Assert.Equal(100, host.Shop.itemSpawnTargetAmount);
            Assert.Equal(80, host.Shop.itemUpgradesAmount);
        }

        [Fact]
        public void AnEmptyCategoryLeavesItsPoolAsTheGameBuiltIt()
        {
            var host = Session.InShop();
            host.Stats.itemDictionary.Remove("Item Health Pack Small");

            host.Shop.ShopSetup();

            // Removing the only health-pack item leaves that pool empty, while the upgrade pool
            // still grows to 120.
            Assert.Empty(host.Shop.potentialItemHealthPacks);
            Assert.Equal(120, host.Shop.potentialItemUpgrades.Count);
        }

        [Fact]
        public void EveryShelfGetsClonesBesideItAndPhonesNone()
        {
            var host = Session.InShop();

            host.Shop.ShopSetup();

            var volumes = host.Shop.itemVolumes;
            // 13 shelves, plus four clones for each of the twelve that are not the phone: 13 + 48
            // = 61.
            Assert.Equal(13 + 12 * 4, volumes.Count);
            // "Shelf 0" is the first medium shelf found, at x 0 facing +x
            var clones = volumes.Where(v => v.name.StartsWith("Shelf 0_")).ToDictionary(v => v.name.Substring(8));
            // Right clones sit at +0.22 and +0.44 along x and left clones at the negatives. Three
            // are of upgrade size, and the outer left is of power-crystal size.
            Assert.Equal(new[] { 0.22f, -0.22f, 0.44f, -0.44f }, new[] { "SlotR1", "SlotL1", "SlotR2", "SlotL2" }.Select(n => clones[n].transform.position.x));
            Assert.Equal(new[] { Size.upgrade, Size.upgrade, Size.upgrade, Size.power_crystal },
                new[] { "SlotR1", "SlotL1", "SlotR2", "SlotL2" }.Select(n => clones[n].itemVolume));
            Assert.DoesNotContain(volumes, v => v.name.StartsWith("Shelf 12_"));  // the phone

            var atticShelves = host.Shop.secretItemVolumes[Secret.shop_attic];
            // The three attic shelves become nine secret volumes with their clones. The SecL clone
            // keeps medium size and the attic type, so it joins the secret list.
            Assert.Equal(3 * 3, atticShelves.Count);
            var atticClone = atticShelves.Single(v => v.name == "Shelf 13_SecL");
            // an attic shelf is turned 90 degrees, so its right axis is -z
            Assert.Equal(26f, atticClone.transform.position.x, 3);
            Assert.Equal(0.25f, atticClone.transform.position.z, 3);
            Assert.Equal((Size.medium, Secret.shop_attic), (atticClone.itemVolume, atticClone.itemSecretShopType));
        }

        [Fact]
        public void EveryAtticShelfGetsAnItem()
        {
            var host = Session.InShop();

            host.Shop.ShopSetup();

            // All nine attic volumes hold an item, where the stub's PunManager fills each one only
            // at a one-in-three chance.
            Assert.Equal(9, host.AtticItemsPlaced);
        }

        [Fact]
        public void WithGuaranteeSecretShelvesOffTheAtticTranspilerIsNotApplied()
        {
            Session.InShop("[Attic]\nGuaranteeSecretShelves = false\n");

            var populate = AccessTools.Method(typeof(PunManager), "ShopPopulateItemVolumes");
            var patches = Harmony.GetPatchInfo(populate);
            // Harmony.GetPatchInfo gives null for a method with no patches at all, so both
            // outcomes mean no transpiler.
            Assert.True(patches == null || patches.Transpilers.Count == 0);
        }

        [Fact]
        public void OutsideAShopTheSetupStaysAsTheGameHasIt()
        {
            var host = Session.Start();

            host.Shop.ShopSetup();

            // Outside a shop, the tests expect the stub's own targets, the two upgrade items
            // without repeats, and the 13 plain and 3 attic volumes without clones.
            Assert.Equal(new[] { 8, 3, 4, 3 },
                new[] { host.Shop.itemSpawnTargetAmount, host.Shop.itemUpgradesAmount, host.Shop.itemConsumablesAmount, host.Shop.itemHealthPacksAmount });
            Assert.Equal(2, host.Shop.potentialItemUpgrades.Count);
            Assert.Equal(13, host.Shop.itemVolumes.Count);
            Assert.Equal(3, host.Shop.secretItemVolumes[Secret.shop_attic].Count);
        }
    }
}
