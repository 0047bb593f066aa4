/*
 * Tests the player features through Host: sprint energy in and out of the shop, the R hold that
 * sends stamina boosts to remote players and reverses them on a level change, and the Numpad
 * hotkeys, each with its settings on and off.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine.InputSystem;
using Xunit;

namespace MegaShop.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Sprints for ten frames. At the default drain of 1 per frame, an undisturbed drain ends
        /// at 40 - 10 = 30, while energy kept in the shop stays at 40.
        /// </summary>
        private static float EnergyAfterSprinting(Host host)
        {
            host.Player.sprinting = true;
            host.Frames(10);
            return host.Player.EnergyCurrent;
        }

        [Fact]
        public void SprintingInTheShopKeepsEnergyAtItsStart()
        {
            Assert.Equal(40f, EnergyAfterSprinting(Session.InShop()));
        }

        [Fact]
        public void SprintingOutsideTheShopOrWithTheSettingOffDrainsEnergy()
        {
            Assert.Equal(30f, EnergyAfterSprinting(Session.Start()));
            Assert.Equal(30f, EnergyAfterSprinting(Session.InShop("[Features]\nInfiniteSprintInShop = false\n")));
        }

        [Fact]
        public void HoldingRBoostsEachRemotePlayerOnceUntilTheLevelChanges()
        {
            var host = Session.InShop();

            host.Hold(Key.R, 121);
            host.Hold(Key.R, 121);
            var boost = host.View.Sent.ToList();
            host.Run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            host.Tap(Key.Numpad1);
            host.Hold(Key.R, 121);

            Assert.Equal(new object[] { "76561190000000002", "Stamina", 500 }, boost[0].parameters);
            Assert.Equal(new[] { "76561190000000002", "76561190000000003" }, boost.Select(rpc => rpc.parameters[0]));
            Assert.All(host.View.Sent, rpc => Assert.Equal(("TesterUpgradeCommandRPC", RpcTarget.Others), (rpc.method, rpc.target)));
            // Full sequence: the second hold in the same level adds nothing, so boost holds one
            // +500 per remote player. Leaving the shop sends -500 to each, and warping back and
            // holding R sends +500 again.
            Assert.Equal(new[] { 500, 500, -500, -500, 500, 500 }, host.View.Sent.Select(rpc => (int)rpc.parameters[2]));
        }

        [Fact]
        public void ReleasingRBeforeTwoSecondsRestartsTheCount()
        {
            var host = Session.InShop();

            host.Hold(Key.R, 119);
            // Each 119-frame hold at 60 fps lasts about 1.98 s; if the count carried over between
            // holds, the second one would cross two seconds.
            host.Hold(Key.R, 119);
            // At 144 fps, 121 frames last only about 0.84 s, so nothing is sent; the later 289
            // frames last about 2.007 s and boost both players.
            UnityEngine.Time.deltaTime = 1f / 144f;
            host.Hold(Key.R, 121);
            Assert.Empty(host.View.Sent);

            host.Hold(Key.R, 289);
            Assert.Equal(2, host.View.Sent.Count);
        }

        [Fact]
        public void Numpad1WarpsIntoTheShop()
        {
            var host = Session.Start();

            host.Tap(Key.Numpad1);

            Assert.True(SemiFunc.RunIsShop());
        }

        [Fact]
        public void AClientOrAGameWithoutARunOnlyWarns()
        {
            var host = Session.Start();
            PhotonNetwork.IsMasterClient = false;
            host.Tap(Key.Numpad1);
            Assert.Equal("Level - Manor", host.Run.levelCurrent.name);

            // With no RunManager the tap must not throw; the test asserts nothing further.
            RunManager.instance = null;
            host.Tap(Key.Numpad1);
        }

        [Fact]
        public void Numpad2AddsTenThousandToTheRunsCurrency()
        {
            var host = Session.Start();
            SemiFunc.StatSetRunCurrency(250);

            host.Tap(Key.Numpad2);

            Assert.Equal(10250, SemiFunc.StatGetRunCurrency());
        }

        [Theory]
        [InlineData("[Testing]\nEnableTestingHotkeys = false\n")]
        [InlineData("[Testing]\nWarpToShopKey = None\nAddMoneyKey = None\n")]
        public void TheHotkeysCanBeTurnedOff(string config)
        {
            var host = Session.Start(config);

            host.Tap(Key.Numpad1);
            host.Tap(Key.Numpad2);

            Assert.False(SemiFunc.RunIsShop());
            Assert.Equal(0, SemiFunc.StatGetRunCurrency());
        }
    }
}
