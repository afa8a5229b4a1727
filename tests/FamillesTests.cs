using System.Linq;
using UnityEngine;
using Xunit;

namespace SlotLock.Tests
{
    public class FamillesTests : Banc
    {
        private static string[] Membres(string id) => Categories.De("#" + id).Prefabs.OrderBy(p => p).ToArray();

        // Job 17 : les treize familles sont tirées des données du jeu, et une règle de famille
        // prend chacun de ses membres.
        [Fact]
        public void Les_familles_viennent_des_donnees_du_jeu()
        {
            Assert.Equal(new[] { "CopperOre", "IronScrap", "TinOre" }, Membres("minerais"));
            Assert.Equal(new[] { "Bronze", "Copper", "Iron", "Tin" }, Membres("lingots"));
            Assert.Equal(new[] { "DeerMeat", "FishRaw", "NeckTail", "RawMeat" }, Membres("viande"));
            Assert.Equal(new[] { "RoundLog", "Wood" }, Membres("bois"));
            Assert.Equal(new[] { "ElderBark", "FineWood", "YggdrasilWood" }, Membres("boisrares"));
            Assert.Equal(new[] { "DeerHide", "LeatherScraps", "TrollHide" }, Membres("peaux"));
            Assert.Equal(new[] { "Obsidian", "Sandstone", "Stone" }.Concat(new[] { "Flint" }).OrderBy(p => p), Membres("roches"));
            Assert.All(Categories.Toutes, c => Assert.NotEmpty(c.Membres));
            Assert.Equal(Traductions.Texte("cat_minerais"), Categories.Nom("#minerais"));

            Joueur.m_customData[Regles.CleJoueur] = "7,3,2,#minerais";
            Sac.AddItem(Monde.Objet("TinOre", 5));
            Assert.Equal("TinOre", Objets.NomPrefab(Sac.GetItemAt(7, 3)));
            Assert.True(Objets.Meme(Sac.GetItemAt(3, 0), "#minerais"));
        }

        // Un objet ne va que dans la première famille qui le retient : le bois, matériau principal
        // de deux pièces de pierre, reste aux bois ; les noms et le résumé ne montrent que le connu.
        [Fact]
        public void Une_famille_prend_ses_objets_avant_les_suivantes()
        {
            var toutes = Categories.Toutes.SelectMany(c => { Categories.De(c.Objet); return c.Prefabs; }).ToList();
            Assert.Equal(toutes.Count, toutes.Distinct().Count());
            Assert.DoesNotContain("Wood", Membres("roches"));
            Assert.DoesNotContain("BeechSeeds", Membres("bois"));

            var minerais = Categories.De("#minerais");
            Assert.Equal(new[] { "CopperOre", "TinOre" }, Categories.Connus(minerais).Select(d => d.name));
            Assert.DoesNotContain("Scrap iron", Categories.Resume(minerais));
            Assert.Contains("Copper ore", Categories.Resume(minerais));
        }
    }
}
