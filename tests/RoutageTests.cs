using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static SlotLock.Tests.Gestes;

namespace SlotLock.Tests
{
    public class RoutageTests : Banc
    {
        private static Inventory Coffre => Monde.Coffre.GetInventory();
        private static int Nombre(Inventory inv, int x, int y) => inv.GetItemAt(x, y)?.m_stack ?? 0;
        private static string Objet(Inventory inv, int x, int y) => Objets.NomPrefab(inv.GetItemAt(x, y));

        // Job 7 : au ramassage, le bois complète ses piles réservées, puis remplit ses cases
        // réservées vides ; ni la pile libre posée sur une case réglée pour la résine, ni les cases
        // libres ne le prennent : le reste ne tient pas, et reste au sol.
        [Fact]
        public void Le_ramassage_remplit_les_cases_reservees_d_abord()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood;6,0,2,Wood;7,0,1,Resin";
            Monde.Poser(Sac, "Wood", 10, 7, 0);
            var sol = Monde.Jeter("Wood", 250);
            Joueur.AutoPickup(0.1f);
            Assert.Equal(100, Nombre(Sac, 0, 0));
            Assert.Equal(100, Nombre(Sac, 6, 0));
            Assert.Equal(10, Nombre(Sac, 7, 0));
            Assert.Null(Sac.GetItemAt(5, 0));
            Assert.Equal(80, sol.m_itemData.m_stack);
            Assert.Contains(sol, ItemDrop.AuSol);

            // Un bois déjà éparpillé dans une case libre ouvre les cases libres.
            Monde.Poser(Sac, "Wood", 5, 5, 0);
            Joueur.AutoPickup(0.1f);
            Assert.Equal(85, Nombre(Sac, 5, 0));
            Assert.Empty(ItemDrop.AuSol);
        }

        // Les deux phases de Reservees : 250 bois, piles réservées à 80 et 50, deux cases
        // réservées vides : 20 et 50, puis 100 et 80.
        [Fact]
        public void Les_piles_reservees_puis_les_cases_vides()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood;5,0,2,Wood;6,0,2,Wood;7,0,2,Wood";
            Monde.Poser(Sac, "Wood", 80, 0, 0);
            Monde.Poser(Sac, "Wood", 50, 7, 0);
            Assert.True(Sac.AddItem(Monde.Objet("Wood", 250)));
            Assert.Equal(new[] { 100, 100, 80, 100 }, new[] { 0, 5, 6, 7 }.Select(x => Nombre(Sac, x, 0)));
        }

        // Porte : hors passage automatique tout passe ; sinon le sac refuse un objet réservé qui
        // n'est ni gardé ni éparpillé, et un coffre n'admet qu'un objet gardé ou déjà là.
        [Fact]
        public void Porte_pour_le_sac_et_pour_le_coffre()
        {
            var regles = Regles.Lire("4,1,2,Wood;3,1,1,Resin;2,1,2,Stone");
            var bois = Monde.Objet("Wood", 1);
            Assert.True(Routage.Porte(Sac, regles, bois));
            Routage.Automatique++;
            try
            {
                Sac.GetAllItems().RemoveAll(i => Objets.NomPrefab(i) == "Wood");
                Assert.False(Routage.Porte(Sac, regles, bois));
                Monde.Poser(Sac, "Wood", 1, 6, 3);
                Assert.True(Routage.Porte(Sac, regles, bois));
                Assert.True(Routage.Porte(Sac, regles, Monde.Objet("Resin", 1)));
                Assert.True(Routage.Porte(Sac, regles, Monde.Objet("Coal", 1)));

                Assert.False(Routage.Porte(Coffre, regles, bois));
                Assert.True(Routage.Porte(Coffre, regles, Monde.Objet("Resin", 1)));
                Assert.True(Routage.Porte(Coffre, regles, Monde.Objet("TinOre", 1)));
                Assert.False(Routage.Porte(Coffre, regles, Monde.Objet("Coal", 1)));
                Assert.False(Routage.Porte(Coffre, Regles.Lire("0,0,2,Stone"), Monde.Objet("Stone", 1)));
            }
            finally { Routage.Automatique--; }
        }

        // CanAddItem ne compte que les places permises ; FindEmptySlot passe les cases réglées,
        // sauf pour l'objet qu'elles attendent.
        [Fact]
        public void Capacite_et_case_vide_suivent_les_regles()
        {
            Joueur.m_customData[Regles.CleJoueur] = "5,0,2,Resin";
            Assert.Equal(new Vector2i(6, 0), Sac.FindEmptySlot(true));
            Routage.Ajout = Monde.Objet("Resin", 1);
            try { Assert.Equal(new Vector2i(5, 0), Sac.FindEmptySlot(true)); }
            finally { Routage.Ajout = null; }

            Sac.GetAllItems().RemoveAll(i => Objets.NomPrefab(i) == "Resin");
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 4; y++)
                    if (Sac.GetItemAt(x, y) == null && (x, y) != (5, 0)) Monde.Poser(Sac, "Coal", 50, x, y);
            Assert.True(Sac.CanAddItem(Monde.Objet("Resin", 50)));
            Assert.False(Sac.CanAddItem(Monde.Objet("Stone", 81)));
            Assert.True(Sac.CanAddItem(Monde.Objet("Stone", 80)));
        }

        // Le compteur des passages automatiques s'emboîte et revient à zéro, même après une exception.
        [Fact]
        public void Les_passages_automatiques_s_emboitent_et_se_referment()
        {
            int pendant = -1;
            Coffre.m_onChanged = () => pendant = Math.Max(pendant, Routage.Automatique);
            try { Coffre.StackAll(Sac, false); }
            finally { Coffre.m_onChanged = null; }
            Assert.Equal(1, pendant);
            Assert.Equal(0, Routage.Automatique);

            Monde.Jeter("Wood", 5).m_itemData.m_shared = null;
            Assert.ThrowsAny<Exception>(() => Joueur.AutoPickup(0.1f));
            Assert.Equal(0, Routage.Automatique);
        }

        // Job 7 et 8 : un coffre réglé passe pour tenir les objets de ses règles ; il prend le
        // minerai de cuivre qu'il n'a pas encore, mais seulement dans sa case réservée.
        [Fact]
        public void Placer_les_piles_dans_un_coffre_regle()
        {
            Zdo(Monde.Coffre).Set("SlotLock_Grid", "2,0,2,CopperOre");
            Monde.Poser(Sac, "CopperOre", 30, 5, 0);
            Coffre.StackAll(Sac, true);
            Assert.Equal(30, Nombre(Coffre, 2, 0));
            Assert.Equal(15, Sac.GetAllItems().Where(i => Objets.NomPrefab(i) == "CopperOre").Sum(i => i.m_stack));
            Assert.Equal(60, Nombre(Coffre, 0, 0));
        }

        // Job 9 : « placer les piles » et « tout prendre » laissent les cases réglées du sac.
        [Fact]
        public void Les_transferts_laissent_les_cases_reglees_du_sac()
        {
            Joueur.m_customData[Regles.CleJoueur] = "1,0,1,Stone;7,3,2,Wood";
            Coffre.StackAll(Sac, false);
            Assert.Equal("Stone", Objet(Sac, 1, 0));
            Coffre.MoveAll(Sac);
            Assert.Equal(20, Nombre(Sac, 1, 0));
            Assert.Null(Sac.GetItemAt(0, 0));

            Coffre.GetAllItems().Clear();
            Monde.Poser(Coffre, "Stone", 40, 0, 0);
            Monde.Poser(Coffre, "Coal", 5, 2, 0);
            Sac.GetAllItems().Clear();
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood";
            Sac.MoveAll(Coffre);
            Assert.Null(Sac.GetItemAt(0, 0));
            Assert.Equal("Stone", Objet(Sac, 1, 0));
            Assert.Equal("Coal", Objet(Sac, 2, 0));
        }

        // Job 10 : un dépôt sur une case réglée pour un autre objet, ou un échange que la règle de
        // la case d'origine refuse, est refusé avec un message ; un ajout visant une case réservée
        // à un autre objet va à la case vide de l'objet, sinon à une case libre.
        [Fact]
        public void Les_gestes_manuels_suivent_les_regles()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,1,Wood;3,1,2,Wood";
            var grille = Fenetre.m_playerGrid;
            grille.SetInventory(Sac);
            Assert.False(grille.DropItem(Sac, Sac.GetItemAt(1, 0), 20, new Vector2i(3, 1)));
            Assert.False(grille.DropItem(Sac, Sac.GetItemAt(0, 0), 30, new Vector2i(1, 0)));
            Assert.Equal(new[] { Textes.Refus("Wood"), Textes.Refus("Wood") }, MessageHud.instance.Messages);
            Assert.Equal("Wood", Objet(Sac, 0, 0));
            Assert.True(grille.DropItem(Sac, Sac.GetItemAt(1, 0), 20, new Vector2i(7, 3)));
            Assert.Equal("Stone", Objet(Sac, 7, 3));

            Joueur.m_customData[Regles.CleJoueur] = "0,0,1,Wood;3,1,2,Wood;6,2,2,Coal";
            Sac.AddItem(Monde.Objet("Coal", 5), new Vector2i(3, 1));
            Assert.Equal("Coal", Objet(Sac, 6, 2));
            Sac.AddItem(Monde.Objet("Resin", 5), new Vector2i(3, 1));
            Assert.Null(Sac.GetItemAt(3, 1));
            Assert.Equal(15, Nombre(Sac, 2, 0) + Nombre(Sac, 1, 0));
        }
    }
}
