/*
 * Six scripted demonstrations stored as data, each a Situation whose Preparer resets a Simulateur
 * and lays out items, followed by three Etape steps run in order. A step can highlight places
 * through Montrer, change state through Action (which yields an Effet), or do both. Every lambda
 * takes the Simulateur as its argument, so the definitions keep no state of their own and can be
 * replayed against any simulator instance. Slot places are built by the small L helper from an
 * inventory and x, y coordinates.
 */
using System;
using UnityEngine;

namespace SlotLock
{
    /// <summary>
    /// One demonstration; its steps' Texte values are formed from this Cle plus a step number, for
    /// example sit_cuivre gives sit_cuivre_1 to sit_cuivre_3.
    /// </summary>
    internal sealed class Situation
    {
        internal string Cle;
        internal string Icone;
        /// <summary>
        /// Every Preparer shown calls Vider before posing anything, so running a situation twice
        /// starts from the same layout rather than piling onto what the last run left.
        /// </summary>
        internal Action<Simulateur> Preparer;
        internal Etape[] Etapes;
        internal bool Otto;
    }

    /// <summary>
    /// A step with only Montrer highlights, one with only Action changes state, and one with both
    /// does the two; a field left unset stays null.
    /// </summary>
    internal sealed class Etape
    {
        internal string Texte;
        internal Func<Simulateur, Lieu[]> Montrer;
        internal Func<Simulateur, Effet> Action;
        /// <summary>
        /// Set on two steps of sit_resine and sit_aspi, independently of the Situation-level flag.
        /// </summary>
        internal bool Otto;
    }

    /// <summary>
    /// Les six démonstrations. Chacune est courte : un geste, ce que ça donne.
    /// </summary>
    internal static class Situations
    {
        /// <summary>
        /// The reference is readonly but the array and its objects are not, so code holding Toutes
        /// could still replace entries.
        /// </summary>
        internal static readonly Situation[] Toutes =
        {
            new Situation
            {
                Cle = "sit_cuivre", Icone = "CopperOre",
                Preparer = s =>
                {
                    s.Vider();
                    s.Poser(s.Sac, 0, 1, "CopperOre", 20, Mode.Libre);
                    s.Poser(s.Sac, 1, 1, "TinOre", 12, Mode.Libre);
                    s.Poser(s.Sac, 2, 1, "Wood", 35, Mode.Libre);
                    s.Poser(s.Sac, 3, 1, "Stone", 20, Mode.Libre);
                    // Count 0 with Mode.Garde: the slot exists and carries a mode while holding
                    // nothing, which the first and third steps highlight before and after
                    // PlacerLesPiles on Entrepot.
                    s.Poser(s.Entrepot, 0, 0, "CopperOre", 0, Mode.Garde);
                    s.Poser(s.Entrepot, 1, 0, "TinOre", 10, Mode.Libre);
                    // Filled to exactly Simulateur.Pile for Wood, while the bag holds 35 Wood in a
                    // Libre slot.
                    s.Poser(s.Atelier, 0, 0, "Wood", Simulateur.Pile("Wood"), Mode.Garde);
                    s.Poser(s.Atelier, 1, 0, "Resin", 20, Mode.Libre);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_cuivre_1", Montrer = s => new[] { L(s.Entrepot, 0, 0) } },
                    new Etape { Texte = "sit_cuivre_2", Action = s => s.PlacerLesPiles(s.Entrepot) },
                    new Etape { Texte = "sit_cuivre_3", Montrer = s => new[] { L(s.Entrepot, 0, 0) } },
                },
            },
            new Situation
            {
                Cle = "sit_silex", Icone = "Flint",
                Preparer = s =>
                {
                    s.Vider();
                    s.Poser(s.Sac, 0, 1, "Flint", Simulateur.Pile("Flint"), Mode.Libre);
                    s.Poser(s.Sac, 1, 1, "CopperOre", 10, Mode.Libre);
                    // The count is 18 below Simulateur.Pile for Flint, while the bag slot at (0,1)
                    // holds a full Pile of Flint.
                    s.Poser(s.Atelier, 0, 1, "Flint", Simulateur.Pile("Flint") - 18, Mode.Exclusif);
                    s.Poser(s.Atelier, 0, 0, "Resin", 20, Mode.Libre);
                    s.Poser(s.Entrepot, 1, 0, "TinOre", 10, Mode.Libre);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_silex_1", Montrer = s => new[] { L(s.Atelier, 0, 1) } },
                    new Etape { Texte = "sit_silex_2", Action = s => s.PlacerLesPiles(s.Atelier) },
                    new Etape
                    {
                        Texte = "sit_silex_3", Montrer = s => new[] { L(s.Atelier, 1, 1) },
                        Action = s =>
                        {
                            // The mode change must come before PlacerLesPiles so that placing
                            // already sees (1,1) as a Garde slot for Flint; this Atelier slot was
                            // not posed in Preparer.
                            Regles.Changer(s.Atelier, new Vector2i(1, 1), Mode.Garde, "Flint");
                            return s.PlacerLesPiles(s.Atelier);
                        },
                    },
                },
            },
            new Situation
            {
                Cle = "sit_bois", Icone = "Wood",
                Preparer = s =>
                {
                    s.Vider();
                    s.Poser(s.Sac, 0, 0, "Wood", Simulateur.Pile("Wood"), Mode.Exclusif);
                    s.Poser(s.Sac, 1, 0, "Wood", Simulateur.Pile("Wood"), Mode.Exclusif);
                    s.Poser(s.Sac, 2, 0, "Resin", 10, Mode.Garde);
                    // The first argument is a ground index; index 1 is the one the third step
                    // highlights with Lieu.AuSol(1) and picks up with Ramasser(1).
                    s.Jeter(1, "Wood", 20);
                    s.Jeter(3, "Stone", 12);
                    s.Jeter(5, "Flint", 5);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_bois_1", Montrer = s => new[] { L(s.Sac, 0, 0), L(s.Sac, 1, 0) } },
                    new Etape { Texte = "sit_bois_2", Action = s => s.RamassageAuto() },
                    new Etape { Texte = "sit_bois_3", Montrer = s => new[] { Lieu.AuSol(1) }, Action = s => s.Ramasser(1) },
                },
            },
            new Situation
            {
                Cle = "sit_resine", Icone = "Resin",
                Preparer = s =>
                {
                    s.Vider();
                    // Two Resin stacks in the bag, one Garde and one Libre, both highlighted by
                    // the first step; the warehouse holds a further 30.
                    s.Poser(s.Sac, 2, 0, "Resin", 18, Mode.Garde);
                    s.Poser(s.Sac, 4, 1, "Resin", 10, Mode.Libre);
                    s.Poser(s.Sac, 0, 1, "Stone", 25, Mode.Libre);
                    s.Poser(s.Entrepot, 1, 0, "Resin", 30, Mode.Libre);
                    s.Poser(s.Entrepot, 2, 0, "Stone", 20, Mode.Libre);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_resine_1", Montrer = s => new[] { L(s.Sac, 2, 0), L(s.Sac, 4, 1) } },
                    new Etape { Texte = "sit_resine_2", Action = s => s.PlacerLesPiles(s.Entrepot) },
                    new Etape { Texte = "sit_resine_3", Otto = true, Montrer = s => new[] { L(s.Sac, 2, 0) } },
                },
            },
            new Situation
            {
                Cle = "sit_partage", Icone = "piece_chest_wood",
                Preparer = s =>
                {
                    s.Vider();
                    s.Poser(s.Atelier, 0, 0, "Wood", 30, Mode.Garde);
                    s.Poser(s.Atelier, 0, 1, "Flint", 20, Mode.Exclusif);
                    // A zero-count Exclusif Flint slot beside the 20-count one at (0,1), both
                    // highlighted by the first step.
                    s.Poser(s.Atelier, 1, 1, "Flint", 0, Mode.Exclusif);
                    s.Poser(s.Atelier, 2, 0, "Stone", 15, Mode.Libre);
                    s.Poser(s.Sac, 0, 1, "Flint", 15, Mode.Libre);
                    s.Poser(s.Sac, 1, 1, "Wood", 25, Mode.Libre);
                    // Atelier (3,0) stays empty here; the second step sets it to Mode.Garde for
                    // Coal, the item the bag holds 8 of, before the third step runs
                    // PlacerLesPiles.
                    s.Poser(s.Sac, 2, 1, "Coal", 8, Mode.Libre);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_partage_1", Montrer = s => new[] { L(s.Atelier, 0, 0), L(s.Atelier, 0, 1), L(s.Atelier, 1, 1) } },
                    new Etape
                    {
                        Texte = "sit_partage_2", Montrer = s => new[] { L(s.Atelier, 3, 0) },
                        Action = s => s.Regler(s.Atelier, new Vector2i(3, 0), Mode.Garde, "Coal"),
                    },
                    new Etape { Texte = "sit_partage_3", Action = s => s.PlacerLesPiles(s.Atelier) },
                },
            },
            new Situation
            {
                Cle = "sit_aspi", Icone = "TinOre", Otto = true,
                Preparer = s =>
                {
                    s.Vider();
                    // Same Entrepot layout as sit_cuivre: an empty Garde copper slot and 10
                    // TinOre.
                    s.Poser(s.Entrepot, 0, 0, "CopperOre", 0, Mode.Garde);
                    s.Poser(s.Entrepot, 1, 0, "TinOre", 10, Mode.Libre);
                    // Set 5 below Simulateur.Pile for Flint, while 12 Flint lie on the ground at
                    // index 1.
                    s.Poser(s.Atelier, 0, 1, "Flint", Simulateur.Pile("Flint") - 5, Mode.Exclusif);
                    s.Poser(s.Atelier, 1, 0, "Resin", 20, Mode.Libre);
                    // Seven drops at ground indices 0 to 6; the last step highlights 3, 5 and 6,
                    // which hold Wood, Stone and Honey.
                    s.Jeter(0, "CopperOre", 8);
                    s.Jeter(1, "Flint", 12);
                    s.Jeter(2, "TinOre", 6);
                    s.Jeter(3, "Wood", 20);
                    s.Jeter(4, "Resin", 9);
                    s.Jeter(5, "Stone", 15);
                    s.Jeter(6, "Honey", 4);
                },
                Etapes = new[]
                {
                    new Etape { Texte = "sit_aspi_1", Otto = true, Montrer = s => new[] { L(s.Entrepot, 0, 0), L(s.Atelier, 0, 1) } },
                    new Etape { Texte = "sit_aspi_2", Otto = true, Action = s => s.OttoAspiration() },
                    new Etape { Texte = "sit_aspi_3", Montrer = s => new[] { Lieu.AuSol(3), Lieu.AuSol(5), Lieu.AuSol(6) } },
                },
            },
        };

        /// <summary>
        /// Shorthand that wraps x and y in a Vector2i so that step definitions stay on one line.
        /// </summary>
        private static Lieu L(Inventory inv, int x, int y) => new Lieu(inv, new Vector2i(x, y));
    }
}
