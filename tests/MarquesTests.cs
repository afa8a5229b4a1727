using UnityEngine;
using Xunit;
using static SlotLock.Tests.Gestes;

namespace SlotLock.Tests
{
    public class MarquesTests : Banc
    {
        // Job 6 : cadre à la couleur du mode, fantôme et emblème sur une case vide réglée, badge sur
        // une case pleine ; rien ne reste quand la règle s'en va.
        [Fact]
        public void Les_cases_reglees_du_sac_portent_leurs_marques()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,1,Wood;5,0,2,Resin";
            Plugin.GhostOpacity.Value = 0.5f;
            Fenetre.Show(null);
            Moteur.Attendre(2);
            var g = Fenetre.m_playerGrid;
            Assert.Equal(Plugin.Mode1Color.Value, Marque(g, 0, 0, "SlotLock_Cadre").color);
            Assert.Equal("SlotLock_badge_1", Marque(g, 0, 0, "SlotLock_Badge").sprite.name);
            Assert.Null(Marque(g, 0, 0, "SlotLock_Fantome"));
            Assert.Equal(Plugin.Mode2Color.Value, Marque(g, 5, 0, "SlotLock_Cadre").color);
            Assert.Equal("Resin", Marque(g, 5, 0, "SlotLock_Fantome").sprite.name);
            Assert.Equal(0.5f, Marque(g, 5, 0, "SlotLock_Fantome").color.a);
            Assert.Equal("SlotLock_embleme_2", Marque(g, 5, 0, "SlotLock_Embleme").sprite.name);
            Assert.Null(Marque(g, 5, 0, "SlotLock_Badge"));

            Joueur.m_customData.Remove(Regles.CleJoueur);
            Moteur.Image();
            Assert.Null(Marque(g, 0, 0, "SlotLock_Cadre"));
            Assert.Null(Marque(g, 5, 0, "SlotLock_Fantome"));
        }

        // La règle du coffre entier : un cadre et un fantôme plus pâles sur chaque case libre, sans
        // emblème ni badge ; la règle propre d'une case l'emporte.
        [Fact]
        public void La_regle_du_coffre_entier_marque_chaque_case_libre()
        {
            Zdo(Monde.Coffre).Set("SlotLock_Grid", "-1,-1,2,Wood;4,1,1,Resin");
            Fenetre.Show(Monde.Coffre);
            Moteur.Attendre(2);
            var g = Fenetre.ContainerGrid;
            var couleur = Plugin.Mode2Color.Value;
            Assert.Equal(couleur.a * 0.6f, Marque(g, 0, 0, "SlotLock_Cadre").color.a, 3);
            Assert.Null(Marque(g, 0, 0, "SlotLock_Badge"));
            Assert.Equal(Plugin.GhostOpacity.Value * 0.8f, Marque(g, 2, 1, "SlotLock_Fantome").color.a, 3);
            Assert.Null(Marque(g, 2, 1, "SlotLock_Embleme"));
            Assert.Equal("SlotLock_embleme_1", Marque(g, 4, 1, "SlotLock_Embleme").sprite.name);
            Assert.Null(Marque(Fenetre.m_playerGrid, 0, 0, "SlotLock_Cadre"));
        }

        // Job 11 : l'info-bulle d'un objet d'une case réglée finit par la ligne de son mode, dans
        // le sac comme dans le coffre ouvert ; la règle du coffre entier a sa propre ligne.
        [Fact]
        public void L_info_bulle_dit_le_mode_de_la_case()
        {
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood";
            Zdo(Monde.Coffre).Set("SlotLock_Grid", "-1,-1,2,TinOre;0,0,1,Stone");
            Fenetre.Show(Monde.Coffre);
            string Bulle(ItemDrop.ItemData i) => ItemDrop.ItemData.GetTooltip(i, 1, false, 0, -1, false);
            Assert.EndsWith(Textes.Bulle(new Regle(Mode.Exclusif, "Wood"), false) + "</color>", Bulle(Sac.GetItemAt(0, 0)));
            Assert.Contains(Textes.Bulle(new Regle(Mode.Garde, "Stone"), false), Bulle(Monde.Coffre.GetInventory().GetItemAt(0, 0)));
            Assert.Contains(Textes.Bulle(new Regle(Mode.Exclusif, "TinOre"), true), Bulle(Monde.Coffre.GetInventory().GetItemAt(1, 0)));
            Assert.DoesNotContain("\n<color", Bulle(Sac.GetItemAt(1, 0)));
            Assert.DoesNotContain("\n<color", ItemDrop.ItemData.GetTooltip(Sac.GetItemAt(0, 0), 1, true, 0, -1, false));
        }

        // Job 21 : plug-in coupé, aucune règle n'est lue, marquée ni appliquée, et la touche ne fait rien.
        [Fact]
        public void Plug_in_coupe_rien_n_est_lu_ni_applique()
        {
            Joueur.m_customData[Regles.CleJoueur] = "1,0,2,Wood";
            Plugin.Enabled.Value = false;
            Fenetre.Show(null);
            Survoler(Fenetre.m_playerGrid, 0, 0);
            Moteur.Presser(KeyCode.K);
            Assert.Equal("1,0,2,Wood", Joueur.m_customData[Regles.CleJoueur]);
            Assert.Empty(Regles.De(Sac));
            Assert.Null(Marque(Fenetre.m_playerGrid, 1, 0, "SlotLock_Cadre"));
            Sac.AddItem(Monde.Objet("Stone", 80));
            Assert.Equal(100, Sac.GetItemAt(1, 0).m_stack);
            Assert.Empty(MessageHud.instance.Messages);
        }
    }
}
