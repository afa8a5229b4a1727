/*
 * Small value and record types that describe item moves: a Lieu names a cell of an inventory or,
 * with no inventory, a rank on the ground stored in Pos.x; a Mouvement records one move that was
 * decided or refused; an Effet groups such moves with a titled log of coloured lines.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SlotLock
{
    internal readonly struct Lieu : IEquatable<Lieu>
    {
        internal readonly Inventory Inv;
        internal readonly Vector2i Pos;

        internal Lieu(Inventory inv, Vector2i pos) { Inv = inv; Pos = pos; }

        internal static Lieu AuSol(int rang) => new Lieu(null, new Vector2i(rang, 0));

        internal bool Sol => Inv == null;

        /// <summary>
        /// Inventories compare by reference, so two separate Inventory objects are different places
        /// even at the same coordinates.
        /// </summary>
        public bool Equals(Lieu o) => ReferenceEquals(o.Inv, Inv) && o.Pos.x == Pos.x && o.Pos.y == Pos.y;
        public override bool Equals(object o) => o is Lieu a && Equals(a);
        public override int GetHashCode() => unchecked((Inv != null ? Inv.GetHashCode() : 0) * 397 ^ (Pos.x * 31 + Pos.y));
    }

    /// <summary>Un déplacement décidé, ou refusé.</summary>
    internal sealed class Mouvement
    {
        internal Lieu De, Vers;
        internal string Objet;
        internal int Nombre;
        internal Arrivee Genre;
        internal bool Refus;
    }

    internal sealed class Ligne
    {
        internal string Place;
        internal Color CouleurPlace;
        internal string Texte;
        internal Color Couleur;
    }

    internal sealed class Effet
    {
        internal string Titre;
        internal readonly List<Mouvement> Mouvements = new List<Mouvement>();
        internal readonly List<Ligne> Journal = new List<Ligne>();
    }
}
