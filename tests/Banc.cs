// Le monde chargé une fois pour tous les tests (les patchs de Harmony valent pour tout le
// processus), comme l'hôte le charge ; chaque test repart de son état de départ.
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SlotLock.Tests
{
    public sealed class MondeCharge
    {
        public MondeCharge()
        {
            Chainloader.Charger("SlotLock");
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
            foreach (var info in Chainloader.PluginInfos.Values)
                foreach (var kv in info.Instance.Config)
                    kv.Value.BoxedValue = kv.Value.DefaultValue;
            Monde.Remettre();
            Moteur.Attendre(3);
        }

        protected static Player Joueur => Player.m_localPlayer;
        protected static Inventory Sac => Joueur.GetInventory();
        protected static InventoryGui Fenetre => InventoryGui.instance;
    }
}
