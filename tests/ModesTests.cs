using System.Linq;
using UnityEngine;
using Xunit;
using static SlotLock.Tests.Gestes;

namespace SlotLock.Tests
{
    public class ModesTests : Banc
    {
        private static string Donnees => Joueur.m_customData.TryGetValue(Regles.CleJoueur, out var t) ? t : null;

        // Job 2 : sur une case du sac qui tient du bois, la touche fait mode 1, mode 2, puis libre.
        [Fact]
        public void La_touche_fait_tourner_les_modes_d_une_case_du_sac()
        {
            Fenetre.Show(null);
            Survoler(Fenetre.m_playerGrid, 0, 0);
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,1,Wood", Donnees);
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,2,Wood", Donnees);
            Moteur.Presser(KeyCode.K);
            Assert.Null(Donnees);
            Assert.Equal(new[] { Textes.Mode1("Wood"), Textes.Mode2("Wood"), Textes.Libre() }, MessageHud.instance.Messages);
        }

        // Une ancienne entrée « x,y=nom » devient une règle de mode 1, une seule fois, et son
        // ancienne clé disparaît ; une règle déjà posée sur la même case l'emporte.
        [Fact]
        public void Une_ancienne_entree_est_migree_une_fois()
        {
            Joueur.m_customData["SlotLock"] = "2,1=$item_resin;0,0=Stone;bad;3,0=";
            Joueur.m_customData[Regles.CleJoueur] = "0,0,2,Wood";
            var regles = Regles.De(Sac);
            Assert.False(Joueur.m_customData.ContainsKey("SlotLock"));
            Assert.Equal("0,0,2,Wood;2,1,1,Resin", Donnees);
            Assert.Equal(Mode.Garde, regles[new Vector2i(2, 1)].Mode);
        }

        // Job 3 : le même cycle sur le coffre de ce pair, rangé dans sa ZDO ; sur celui d'un autre
        // pair, par RPC chez le propriétaire ; rien quand les modes des coffres sont coupés.
        [Fact]
        public void La_touche_regle_les_cases_des_coffres()
        {
            Fenetre.Show(Monde.Coffre);
            Survoler(Fenetre.ContainerGrid, 0, 0);
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,1,Stone", Regles(Monde.Coffre));
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,2,Stone", Regles(Monde.Coffre));

            Fenetre.Show(Monde.CoffreDistant);
            Survoler(Fenetre.ContainerGrid, 0, 0);
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,1,Wood", Regles(Monde.CoffreDistant));

            Plugin.ContainerSlots.Value = false;
            Moteur.Presser(KeyCode.K);
            Assert.Equal("0,0,1,Wood", Regles(Monde.CoffreDistant));
        }

        // Le changement d'un coffre d'autrui ne s'écrit que chez son propriétaire : sans
        // propriétaire qui l'entende, il n'arrive nulle part.
        [Fact]
        public void Un_coffre_d_autrui_ne_change_que_chez_son_proprietaire()
        {
            var zdo = Zdo(Monde.CoffreDistant);
            zdo.m_owner = 3;
            Regles.Changer(Monde.CoffreDistant.GetInventory(), new Vector2i(1, 1), Mode.Garde, "Wood");
            Assert.Equal("", zdo.GetString("SlotLock_Grid"));
            zdo.m_owner = Monde.AutrePair;
            Regles.Changer(Monde.CoffreDistant.GetInventory(), new Vector2i(1, 1), Mode.Garde, "Wood");
            Assert.Equal("1,1,1,Wood", zdo.GetString("SlotLock_Grid"));
        }

        // Lire écarte les entrées mal formées, les modes autres que 1 et 2, les objets vides ; une
        // case répétée garde la dernière ; une virgule dans le nom survit ; Ecrire trie par ligne.
        [Fact]
        public void Lire_et_ecrire_les_regles()
        {
            var lues = Regles.Lire("3,1,1,Wood;x,0,1,Stone;1,0,3,Flint;2,0,2,;0,0;1,1,1,Resin;1,1,2,Coal;0,1,2,A,b,c;-1,-1,2,#bois");
            Assert.Equal(new[] { new Vector2i(3, 1), new Vector2i(1, 1), new Vector2i(0, 1), new Vector2i(-1, -1) }, lues.Keys);
            Assert.Equal(Mode.Exclusif, lues[new Vector2i(1, 1)].Mode);
            Assert.Equal("A,b,c", lues[new Vector2i(0, 1)].Objet);
            Assert.Equal("-1,-1,2,#bois;0,1,2,A,b,c;1,1,2,Coal;3,1,1,Wood", Regles.Ecrire(lues));
        }
    }
}
