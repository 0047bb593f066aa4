using System.IO;
using HarmonyLib;
using MegaShop;
using UnityEngine.InputSystem;
using Xunit;

// The plug-in's patches and the game's singletons are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MegaShop.Tests
{
    /// <summary>Starts a test's session as the example does: a new scene, then the plug-in loaded.</summary>
    internal static class Session
    {
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PLUGIN_GUID + ".cfg");

        /// <summary>
        /// The settings file holds the given lines (none: every default). The earlier session's
        /// patches and the plug-in's static state go first, as in a new game process.
        /// </summary>
        public static Host Start(string config = "")
        {
            new Harmony(Plugin.PLUGIN_GUID).UnpatchAll(Plugin.PLUGIN_GUID);
            Plugin.RemoteStaminaBoostApplied = Plugin.StaminaHoldFired = false;
            Plugin.StaminaTimer = 0;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
            var host = new Host();
            host.LoadPlugin();
            return host;
        }

        /// <summary>A session warped into the shop with the Numpad 1 hotkey.</summary>
        public static Host InShop(string config = "")
        {
            var host = Start(config);
            host.Tap(Key.Numpad1);
            return host;
        }
    }
}
