/*
 * Loads the plugin and requires that the types in its assembly with a HarmonyPatch attribute are
 * exactly the types owning a prefix, postfix or transpiler under Plugin.PLUGIN_GUID. It also
 * requires that there are ten such classes.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace MegaShop.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingThePluginAppliesEveryPatchClassToItsTarget()
        {
            Session.Start();

            var patchClasses = typeof(Plugin).Assembly.GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers))
                .Where(patch => patch.owner == Plugin.PLUGIN_GUID)
                .Select(patch => patch.PatchMethod.DeclaringType);
            Assert.Equal(patchClasses.OrderBy(t => t.Name), applied.Distinct().OrderBy(t => t.Name));
            Assert.Equal(10, patchClasses.Count());
        }
    }
}
