// Le monde chargé une fois pour tous les tests (les patchs de Harmony valent pour tout le
// processus), comme l'hôte le charge ; chaque test repart de son état de départ.
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SlotLock.Tests
{
    public sealed class MondeCharge
    {
        public MondeCharge()
        {
            Chainloader.Charger("InventorySlots", "OttoStash", "SlotLock");
            Monde.Creer();
        }
    }

    [CollectionDefinition("Monde")]
    public sealed class CollectionMonde : ICollectionFixture<MondeCharge> { }

    [Collection("Monde")]
    public abstract class Banc
    {
        protected Banc()
        {
            if (Aide.Active) Aide.Fermer();
            if (Selecteur.Actif) Selecteur.Fermer();
            Monde.Remettre();
            Moteur.Attendre(3);
        }

        protected static Player Joueur => Player.m_localPlayer;
        protected static Inventory Sac => Joueur.GetInventory();
        protected static InventoryGui Fenetre => InventoryGui.instance;
    }
}

namespace SlotLock.Tests
{
    internal static class Gestes
    {
        internal static ZDO Zdo(Container c) => c.GetComponent<ZNetView>().GetZDO();
        internal static string Regles(Container c) => Zdo(c).GetString("SlotLock_Grid");

        // La souris sur une case affichée, puis une image.
        internal static void Survoler(InventoryGrid g, int x, int y)
        {
            Moteur.Image();
            Moteur.Survoler((RectTransform)g.GetElement(x, y).transform);
        }

        // L'inventaire ouvert, puis le livre d'aide, le temps qu'il paraisse.
        internal static void OuvrirLivre()
        {
            InventoryGui.instance.Show(null);
            Moteur.Image();
            Aide.Ouvrir();
            Moteur.Attendre(10);
        }

        internal static bool Affiche(string texte) => GUI.Traces.Any(t => t.Texte == texte);

        // Un clic sur le rang-ième tracé de ce texte (ou de cette icône) de la dernière image, puis
        // quelques images, le temps que l'effet se montre.
        internal static void Cliquer(string texte, int bouton = 0, int rang = 0, int apres = 5)
        {
            var t = GUI.Traces.Where(x => x.Texte == texte).ElementAtOrDefault(rang);
            Assert.True(t != null, "nothing drawn says " + texte);
            Moteur.Cliquer(t.Place.center, bouton);
            Moteur.Attendre(apres);
        }

        internal static Image Marque(InventoryGrid g, int x, int y, string nom)
        {
            var t = g.GetElement(x, y).transform.Find(nom);
            return t != null && t.gameObject.activeSelf ? t.GetComponent<Image>() : null;
        }
    }
}
