using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SlotLock.Tests.Gestes;

namespace SlotLock.Tests
{
    public class MenusTests : Banc
    {
        private static string Donnees => Joueur.m_customData.TryGetValue(Regles.CleJoueur, out var t) ? t : null;

        private static void OuvrirSelecteur(InventoryGrid g, int x, int y, bool coffre = false)
        {
            Survoler(g, x, y);
            if (coffre) Moteur.Presser(KeyCode.K, KeyCode.LeftShift);
            else Moteur.Presser(KeyCode.K);
            Moteur.Image();
        }

        // Job 4 : la touche sur une case vide et libre ouvre le menu des objets connus et des
        // familles ; la recherche garde ce qui correspond ; clic gauche mode 1, clic droit mode 2 ;
        // Échap ou Fermer ferment sans rien changer.
        [Fact]
        public void Le_menu_de_choix_pose_le_mode_de_la_case()
        {
            int journal = Debug.Journal.Count;
            Fenetre.Show(null);
            OuvrirSelecteur(Fenetre.m_playerGrid, 6, 0);
            Assert.True(Selecteur.Actif);
            Assert.True(Affiche("Choose an item for this slot"));
            Assert.True(Affiche("Coal") && !Affiche("Obsidian"));
            Moteur.Taper("BOIS");
            Moteur.Image();
            Assert.True(Affiche("Known items (0)") && Affiche("Nothing matches your search."));
            Moteur.Taper("\b\b\b\bcoal");
            Moteur.Image();
            Cliquer("Coal");
            Assert.False(Selecteur.Actif);
            Assert.Equal("6,0,1,Coal", Donnees);
            Assert.Equal("Slot kept for Coal (mode 1)", MessageHud.instance.Messages.Last());

            OuvrirSelecteur(Fenetre.m_playerGrid, 7, 0);
            Moteur.Taper("resin");
            Moteur.Image();
            Cliquer("Resin", 1);
            Assert.Equal("6,0,1,Coal;7,0,2,Resin", Donnees);

            OuvrirSelecteur(Fenetre.m_playerGrid, 7, 1);
            Moteur.Presser(KeyCode.Escape);
            Assert.False(Selecteur.Actif);
            OuvrirSelecteur(Fenetre.m_playerGrid, 7, 1);
            Cliquer("Close");
            Assert.False(Selecteur.Actif);
            Assert.Equal("6,0,1,Coal;7,0,2,Resin", Donnees);
            // Ouvrir le menu et taper ne changent pas les listes entre Layout et Repaint.
            Assert.DoesNotContain(Debug.Journal.Skip(journal), l => l.StartsWith("error"));
        }

        // La recherche : accents, casse, tirets et apostrophes pliés ; chaque mot doit y être.
        [Fact]
        public void La_recherche_plie_les_accents_et_veut_chaque_mot()
        {
            Assert.Equal("coeur dours", Selecteur.Simplifier("Cœur-d'Ours"));
            Assert.Equal("bois fin", Selecteur.Simplifier("BOIS_FIN"));
            Assert.Equal("ecorce ancienne strasse", Selecteur.Simplifier("Écorce ancienne Straße"));
            Assert.True(Selecteur.Correspond("bois fin finewood", new[] { "fin", "bois" }));
            Assert.False(Selecteur.Correspond("bois fin finewood", new[] { "bois", "chene" }));
        }

        // Job 5 : Maj+K sur une case du coffre ouvert choisit pour tout le coffre ; la case à cocher
        // revient au choix de la case ; la règle posée est nommée et le bouton Retirer l'enlève ;
        // sur le sac, Maj+K n'ouvre rien.
        [Fact]
        public void Le_menu_du_coffre_entier()
        {
            Fenetre.Show(Monde.Coffre);
            OuvrirSelecteur(Fenetre.m_playerGrid, 6, 0, true);
            Assert.False(Selecteur.Actif);

            OuvrirSelecteur(Fenetre.ContainerGrid, 0, 0, true);
            Assert.True(Affiche("Choose what this chest takes"));
            Cliquer("Coal", 1);
            Assert.Equal("-1,-1,2,Coal", Regles(Monde.Coffre));
            Assert.Equal("This chest now only takes Coal", MessageHud.instance.Messages.Last());

            OuvrirSelecteur(Fenetre.ContainerGrid, 3, 1, true);
            Assert.True(Affiche("Now: Coal"));
            Cliquer("Whole chest");
            Assert.True(Affiche("Choose an item for this slot"));
            Moteur.Taper("resin");
            Moteur.Image();
            Cliquer("Resin");
            Assert.Equal("-1,-1,2,Coal;3,1,1,Resin", Regles(Monde.Coffre));

            OuvrirSelecteur(Fenetre.ContainerGrid, 3, 1, true);
            Cliquer("Remove");
            Assert.Equal("3,1,1,Resin", Regles(Monde.Coffre));
            Assert.Equal("This chest takes anything again", MessageHud.instance.Messages.Last());
        }

        // Sonde : ce que le jeu lit de ses entrées pendant une image.
        private sealed class Sonde : MonoBehaviour
        {
            internal bool Utiliser, Touche;
            internal InventoryElement Survolee;
            private void Update()
            {
                Utiliser = ZInput.GetButtonDown("Use");
                Touche = ZInput.GetKey(KeyCode.E);
                Survolee = InventoryGui.instance.m_playerGrid.GetHoveredElement();
            }
        }

        private static Image Voile => Monde.Racine.transform.Find("SlotLock_Voile") is { } t && t.gameObject.activeSelf ? t.GetComponent<Image>() : null;

        // Job 12 : menu ou livre ouverts, le jeu ne lit plus ses touches, croit une saisie de texte
        // en cours, ne voit aucune case survolée, et un voile couvre l'écran ; la touche de mode ne
        // fait rien pendant que le chat a la main.
        [Fact]
        public void Un_menu_ouvert_garde_les_entrees_du_jeu()
        {
            var sonde = new GameObject("Sonde").AddComponent<Sonde>();
            try
            {
                Fenetre.Show(null);
                Survoler(Fenetre.m_playerGrid, 6, 0);
                Moteur.Presser(KeyCode.E);
                Assert.True(sonde.Utiliser && sonde.Touche && sonde.Survolee != null);
                Assert.False(TextInput.IsVisible());

                Moteur.Presser(KeyCode.K);
                Moteur.Presser(KeyCode.E);
                Assert.False(sonde.Utiliser || sonde.Touche);
                Assert.Null(sonde.Survolee);
                Assert.True(TextInput.IsVisible());
                Assert.Equal(0.35f, Voile.color.a);
                Moteur.Presser(KeyCode.Tab);
                Moteur.Presser(KeyCode.Escape);
                Moteur.Attendre(2);
                Assert.Null(Voile);
                Assert.True(InventoryGui.IsVisible());
                Assert.False(TextInput.IsVisible());

                Aide.Ouvrir();
                Moteur.Image();
                Assert.Equal(0.55f, Voile.color.a);
                Aide.Fermer();
                Moteur.Attendre(2);

                Chat.instance.m_focus = true;
                Survoler(Fenetre.m_playerGrid, 0, 0);
                Moteur.Presser(KeyCode.K);
                Assert.Null(Donnees);
            }
            finally
            {
                Chat.instance.m_focus = false;
                Object.Destroy(sonde.gameObject);
            }
        }

        // Job 13 : le bouton d'aide, copié du bouton « tout prendre », porte son libellé et sa
        // bulle, luit plus vite tant que l'aide n'a pas été ouverte, disparaît quand il est coupé,
        // et un clic ouvre le livre.
        [Fact]
        public void Le_bouton_d_aide_ouvre_le_livre()
        {
            Fenetre.Show(null);
            Moteur.Image();
            var bouton = Fenetre.m_player.Find(BoutonAide.Nom).GetComponent<Button>();
            Assert.Contains("Help", bouton.GetComponentsInChildren<TMPro.TMP_Text>(true).Single().text);
            Assert.Equal("Slot modes: how they work, a simulator and step-by-step examples.", bouton.GetComponent<UITooltip>().m_text);
            var lueur = bouton.transform.Find("SlotLock_Lueur").GetComponent<Image>();
            Assert.True(lueur.color.a >= 0.35f);

            Plugin.HelpButton.Value = false;
            Moteur.Image();
            Assert.Equal(0f, bouton.GetComponent<CanvasGroup>().alpha);
            Assert.False(bouton.Cliquer());
            Plugin.HelpButton.Value = true;
            Moteur.Image();
            Assert.True(bouton.Cliquer());
            Assert.True(Aide.Active);
            Assert.Equal("1", Joueur.m_customData[BoutonAide.CleVue]);
            Moteur.Image();
            Assert.True(lueur.color.a <= 0.26f);
        }
    }
}
