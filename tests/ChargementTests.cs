using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using Xunit;

namespace SlotLock.Tests
{
    public class ChargementTests : Banc
    {
        // Job 1 : le chargeur crée le plug-in ; chaque classe de patch est posée (ou écartée par
        // son propre Prepare), et le menu de choix et le livre d'aide sont sur son GameObject.
        [Fact]
        public void Le_chargement_pose_chaque_patch_et_les_deux_menus()
        {
            var plugin = (Plugin)Chainloader.PluginInfos[Plugin.PluginGUID].Instance;
            Assert.NotNull(plugin.GetComponent<Selecteur>());
            Assert.NotNull(plugin.GetComponent<Aide>());

            var poses = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Finalizers))
                .Where(p => p.owner == Plugin.PluginGUID).Select(p => p.PatchMethod.DeclaringType).ToHashSet();
            var classes = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes<HarmonyPatch>().Any()).ToList();
            Assert.True(classes.Count >= 25);
            Assert.DoesNotContain(UnityEngine.Debug.Journal, l => l.StartsWith("error"));
            foreach (var t in classes)
            {
                var prepare = t.GetMethod("Prepare", BindingFlags.Static | BindingFlags.NonPublic);
                bool ecartee = prepare != null && !(bool)prepare.Invoke(null, null);
                Assert.True(ecartee || poses.Contains(t), t.Name);
            }
        }
    }
}
