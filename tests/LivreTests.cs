using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;
using static SlotLock.Tests.Gestes;

namespace SlotLock.Tests
{
    public class LivreTests : Banc
    {
        // Le texte du journal, ligne à ligne, sans sa pastille de lieu.
        private static bool Journal(string texte) => GUI.Traces.Any(t => t.Texte.Contains(texte) && t.Place.y > 700);

        // Job 14 : le livre s'ouvre sur les modes ; chaque onglet s'ouvre d'un clic ; un clic sur
        // une famille montre ses membres connus ; Échap, Fermer ou la fermeture de l'inventaire le
        // ferment.
        [Fact]
        public void Le_livre_montre_chaque_onglet_et_se_ferme()
        {
            OuvrirLivre();
            Cliquer("Modes", apres: 10);
            Assert.True(Affiche("Mode 1: kept slot"));
            Cliquer("Families", apres: 10);
            Cliquer("Ores", apres: 2);
            Assert.True(Affiche("Copper ore") && Affiche("Tin ore") && !Affiche("Scrap iron"));
            Cliquer("Simulator", apres: 10);
            Assert.True(Affiche("Journal"));
            Cliquer("Situations", apres: 10);
            Assert.True(Affiche("A chest waiting for copper"));
            Cliquer("Keys", apres: 10);
            Assert.True(Affiche("Over an empty free slot: the picker of known items and families."));

            Moteur.Presser(KeyCode.Escape);
            Assert.False(Aide.Active);
            OuvrirLivre();
            Cliquer("Close");
            Assert.False(Aide.Active);
            OuvrirLivre();
            Fenetre.Hide();
            Moteur.Image();
            Assert.False(Aide.Active);
        }

        // Job 15 : chaque bouton du simulateur joue son geste et le journal dit ce qui a bougé ;
        // sans le mod de rangement ses boutons sont grisés et le disent ; la touche de mode sur une
        // case du sac simulé change son mode, ou ouvre le menu sur une case vide et libre.
        [Fact]
        public void Le_simulateur_joue_chaque_geste()
        {
            OuvrirLivre();
            Cliquer("Simulator", apres: 10);
            Cliquer("Reset");
            Assert.True(Affiche("Run an action, or press K over a slot, to see what moves where."));
            Cliquer("Auto pickup", apres: 30);
            Assert.True(Journal("Wood left on the ground: its reserved slots are full"));
            Assert.True(Journal("Stone onto a stack") && Journal("Resin into a kept slot"));

            Cliquer("Reset", apres: 10);
            Cliquer("Place stacks", apres: 30);
            Assert.True(Journal("Copper ore into a kept slot") && Affiche("· Place stacks · Storehouse"));
            Cliquer("Place stacks", 0, 1, apres: 30);
            Assert.True(Journal("Wood stay: their bag slot is ruled"));
            Cliquer("Take all", 0, 1, apres: 30);
            Assert.True(Affiche("· Take all · Workshop"));

            Cliquer("Reset", apres: 10);
            Cliquer("LeatherScraps", apres: 30);
            Assert.True(Affiche("· Picked up by hand") && Journal("Leather scraps into a free slot"));

            // Sans le mod de rangement, ses boutons sont grisés et disent qu'il manque.
            var rangement = Chainloader.PluginInfos["potto007.OttoStash"];
            Chainloader.PluginInfos.Remove("potto007.OttoStash");
            try
            {
                Moteur.Attendre(2);
                Cliquer("Store all (.)");
                Assert.True(Affiche("· Picked up by hand") && Affiche("OttoStash is not installed: this needs it."));
                Assert.True(Affiche("OttoStash not installed"));
            }
            finally { Chainloader.PluginInfos["potto007.OttoStash"] = rangement; }

            var flint = GUI.Traces.First(t => t.Texte == "Flint");
            Moteur.Souris = flint.Place.center;
            Moteur.Attendre(2);
            Moteur.Presser(KeyCode.K);
            Moteur.Attendre(10);
            Assert.True(Affiche("· Mode key") && Journal("Slot kept for Flint (mode 1)"));

            Moteur.Souris = new Vector2(flint.Place.center.x + 2 * 78, flint.Place.center.y + 78);
            Moteur.Attendre(2);
            Moteur.Presser(KeyCode.K);
            Moteur.Image();
            Assert.True(Selecteur.Actif && Affiche("Choose an item for this slot"));
            Moteur.Presser(KeyCode.Escape);
            Assert.True(Aide.Active);
        }

        // Job 16 : chacune des six situations s'ouvre de sa carte ; suivante, précédente, rejouer et
        // quitter vont d'étape en étape, et l'action de chaque étape paraît au journal.
        [Fact]
        public void Les_situations_vont_d_etape_en_etape()
        {
            OuvrirLivre();
            for (int i = 0; i < Situations.Toutes.Length; i++)
            {
                Cliquer("Situations", apres: 10);
                Cliquer("Show", 0, i);
                Assert.True(Affiche("Step 1 of 3"));
                Assert.True(Affiche(Traductions.Texte(Situations.Toutes[i].Cle + "_titre")));
                Cliquer("Back to the sandbox");
                Assert.True(Affiche("How to use it"));
            }

            Cliquer("Situations", apres: 10);
            Cliquer("Show");
            Cliquer("Next", apres: 40);
            Assert.True(Affiche("Step 2 of 3") && Affiche("· Place stacks · Storehouse"));
            Assert.True(Journal("Copper ore into a kept slot"));
            Cliquer("Previous");
            Assert.True(Affiche("Step 1 of 3"));
            Cliquer("Next");
            Cliquer("Next");
            Assert.True(Affiche("Step 3 of 3"));
            Cliquer("Replay");
            Assert.True(Affiche("Step 1 of 3"));
        }
    }
}
