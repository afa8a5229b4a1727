using System.Linq;
using UnityEngine;
using Xunit;
using static SlotLock.Tests.Gestes;
using Cases = global::InventorySlots.InventorySlotsPlugin;
using Favoris = global::OttoStash.Patches.Favoriting.UserConfig;

namespace SlotLock.Tests
{
    public class ModsTests : Banc
    {
        private static Inventory Coffre => Monde.Coffre.GetInventory();
        private static string Donnees => Joueur.m_customData.TryGetValue(Regles.CleJoueur, out var t) ? t : null;
        private static Favoris Config => Favoris.GetPlayerConfig(Joueur.GetPlayerID());

        public ModsTests()
        {
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 4; y++)
                    if (Config.IsSlotFavorited(new Vector2i(x, y))) Config.ToggleSlotFavoriting(new Vector2i(x, y));
        }

        // Job 18 : la barre rapide du mod fait tourner les deux premières rangées ; les règles
        // suivent leurs objets, sauf sur ses cases spéciales, et les autres rangées ne bougent pas.
        [Fact]
        public void Les_regles_suivent_la_barre_rapide()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood;7,0,1,Coal;0,1,1,Flint;3,2,1,Resin";
            Cases.HandleHotbarSwitch(Joueur);
            Assert.Equal("Flint", Objets.NomPrefab(Sac.GetItemAt(0, 0)));
            Assert.Equal("0,0,1,Flint;7,0,1,Coal;0,1,2,Wood;3,2,1,Resin", Donnees);
        }

        // Le tri remet d'abord les objets sur leurs cases réglées vides, puis laisse ces cases ;
        // elles ne sont pas des cases d'action du mod, et leurs objets comptent comme protégés.
        [Fact]
        public void Le_tri_et_les_cases_du_mod_respectent_les_regles()
        {
            Joueur.m_customData[Regles.CleJoueur] = "6,2,1,Stone;4,0,2,Raspberry";
            var cases = Cases.GetPlayerActionSlots(Sac, true);
            Assert.DoesNotContain(new Vector2i(6, 2), cases);
            Assert.Contains(new Vector2i(5, 2), cases);
            Cases.SortInventoryInternal(Sac, cases, null);
            Assert.Equal("Stone", Objets.NomPrefab(Sac.GetItemAt(6, 2)));
            Assert.Equal("Raspberry", Objets.NomPrefab(Sac.GetItemAt(4, 0)));
            Assert.Equal("CopperOre", Objets.NomPrefab(Sac.GetItemAt(0, 0)));
            Assert.True(Cases.IsFavoriteProtected(Sac, Sac.GetItemAt(4, 0)));
            Assert.False(Cases.IsFavoriteProtected(Sac, Sac.GetItemAt(0, 0)));
        }

        // Vers un coffre réglé, le déplacement du mod passe par le routage de ce plug-in (ni objet
        // équipé, ni déplacement dans un même inventaire) ; son rangement rapide, depuis ses cases
        // d'action, laisse les cases réglées du sac et y envoie aussi ce que les règles du coffre
        // veulent et qu'il ne tient pas encore.
        [Fact]
        public void Les_deplacements_du_mod_vers_un_coffre_regle()
        {
            Zdo(Monde.Coffre).Set("SlotLock_Grid", "4,1,1,Resin;3,1,2,CopperOre");
            Assert.Equal(0, Cases.MoveItemToContainerTopFirst(Joueur, Coffre, Coffre, Coffre.GetItemAt(0, 0)));
            Sac.GetItemAt(4, 0).m_equipped = true;
            Assert.Equal(0, Cases.MoveItemToContainerTopFirst(Joueur, Sac, Coffre, Sac.GetItemAt(4, 0)));
            Assert.Equal(10, Cases.MoveItemToContainerTopFirst(Joueur, Sac, Coffre, Sac.GetItemAt(2, 0)));
            Assert.Equal("Resin", Objets.NomPrefab(Coffre.GetItemAt(4, 1)));

            Regles.Changer(Sac, new Vector2i(1, 0), Mode.Garde, "Stone");
            Monde.Poser(Sac, "Stone", 5, 5, 2);
            var cases = Cases.GetPlayerActionSlots(Sac, true);
            Assert.Equal(2, Cases.QuickStackItemsIntoContainer(Joueur, Sac, Coffre, Sac.GetAllItems().Where(i => cases.Contains(i.m_gridPos)).ToList()));
            Assert.Equal(15, Coffre.GetItemAt(3, 1).m_stack);
            Assert.Equal(45, Coffre.GetItemAt(0, 0).m_stack);
            Assert.Equal(20, Sac.GetItemAt(1, 0).m_stack);
        }

        // Job 19 : une case du sac en mode 1 ou 2 est favorite pour le mod de rangement, libre elle
        // ne l'est plus ; seulement quand ils diffèrent ; rien quand la synchronisation est coupée.
        [Fact]
        public void Les_cases_reglees_sont_ses_favoris()
        {
            Fenetre.Show(null);
            Survoler(Fenetre.m_playerGrid, 0, 0);
            Moteur.Presser(KeyCode.K);
            Assert.True(Config.IsSlotFavorited(new Vector2i(0, 0)));
            Moteur.Presser(KeyCode.K);
            Assert.True(Config.IsSlotFavorited(new Vector2i(0, 0)));
            Moteur.Presser(KeyCode.K);
            Assert.False(Config.IsSlotFavorited(new Vector2i(0, 0)));

            Config.ToggleSlotFavoriting(new Vector2i(1, 0));
            Regles.Changer(Sac, new Vector2i(1, 0), Mode.Garde, "Stone");
            Assert.True(Config.IsSlotFavorited(new Vector2i(1, 0)));

            Plugin.SyncOttoStash.Value = false;
            Moteur.Presser(KeyCode.K);
            Assert.False(Config.IsSlotFavorited(new Vector2i(0, 0)));
        }

        // Sa ligne de favori quitte l'info-bulle d'une case réglée et celle d'un objet hors du sac ;
        // son rangement compte comme automatique pour le routage.
        [Fact]
        public void La_ligne_de_favori_et_le_rangement()
        {
            Fenetre.Show(Monde.Coffre);
            Regles.Changer(Sac, new Vector2i(0, 0), Mode.Garde, "Wood");
            Config.ToggleSlotFavoriting(new Vector2i(1, 0));
            string Bulle(ItemDrop.ItemData i) => ItemDrop.ItemData.GetTooltip(i, 1, false, 0, -1, false);
            Assert.DoesNotContain("Favorite slot", Bulle(Sac.GetItemAt(0, 0)));
            Assert.Contains("Favorite slot", Bulle(Sac.GetItemAt(1, 0)));
            Assert.DoesNotContain("Favorite slot", Bulle(Coffre.GetItemAt(1, 0)));

            Zdo(Monde.Coffre).Set("SlotLock_Grid", "4,1,1,Resin");
            global::OttoStash.OttoStashPlugin.MustHaveExistingItemToPull.Value = global::OttoStash.Toggle.Off;
            global::OttoStash.OttoStashPlugin.StoreAll(Joueur, Coffre);
            Assert.Equal("Resin", Objets.NomPrefab(Coffre.GetItemAt(4, 1)));
            Assert.Equal("Wood", Objets.NomPrefab(Sac.GetItemAt(0, 0)));
            Assert.Equal(20, Sac.GetItemAt(1, 0).m_stack);
            Assert.Equal("Raspberry", Objets.NomPrefab(Sac.GetItemAt(4, 0)));
            Assert.Null(Sac.GetItemAt(2, 0));
        }

        // Avec le mod de rangement, les trois boutons du simulateur jouent ses gestes, et l'aide lit
        // ses raccourcis et son réglage « objet déjà présent ».
        [Fact]
        public void Le_simulateur_joue_les_gestes_du_mod_de_rangement()
        {
            global::OttoStash.OttoStashPlugin.StoreShortcut.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.L);
            OuvrirLivre();
            Cliquer("Simulator", apres: 10);
            Cliquer("Reset");
            Assert.True(Affiche("OttoStash installed"));
            Cliquer("Store all (L)", apres: 30);
            Assert.True(Affiche("· OttoStash · Store all"));
            Cliquer("Vacuum", apres: 30);
            Assert.True(Affiche("· OttoStash · Vacuum"));
            Cliquer("Raspberry", 2, apres: 30);
            Assert.True(Affiche("· OttoStash · Store one stack"));

            Assert.True(Simulateur.OttoExigeObjet);
            global::OttoStash.OttoStashPlugin.MustHaveExistingItemToPull.Value = global::OttoStash.Toggle.Off;
            Assert.False(Simulateur.OttoExigeObjet);
        }
    }
}
