using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SlotLock.Tests
{
    public class TextesTests : Banc
    {
        // Job 20 : le livre peint à blanc chaque onglet, famille, étape et journal : aucun texte ne
        // manque (aucune clé nue) et aucun ne demande plus de valeurs que son appelant n'en donne.
        [Fact]
        public void Chaque_texte_du_livre_existe_et_se_formate()
        {
            var erreurs = Aide.ControlerTextes();
            Assert.DoesNotContain(erreurs, e => e.StartsWith("exception") || e == "aide absente");
            Assert.NotEmpty(Dessin.Mesures);
            Assert.DoesNotContain(Dessin.Mesures, m => Regex.IsMatch(m.quoi, "^[a-z0-9]+(_[a-z0-9]+)+$"));
        }

        // Les textes suivent la langue du jeu ; une langue sans traduction retombe sur l'anglais.
        [Fact]
        public void Une_langue_sans_traduction_retombe_sur_l_anglais()
        {
            Assert.Equal("Slot kept for Wood (mode 1)", Textes.Mode1("Wood"));
            Localization.instance.SetLanguage("French");
            Assert.Equal("French", Traductions.LangueDuJeu);
            Assert.Equal("Climat", Traductions.Texte("name"));
            Assert.Equal("Slot kept for Wood (mode 1)", Textes.Mode1("Wood"));
            Assert.Equal("Climate", Traductions.Texte("name", "Swedish"));
        }
    }
}
