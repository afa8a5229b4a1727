/*
 * Declares shared value types: two enumerations of named states and a struct pairing a string with
 * an integer count.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using static InventoryGui;

namespace SlotLock
{
    internal enum Mode
    {
        Libre,
        Garde,
        Exclusif
    }

    /// <summary>
    /// Arrivee.Libre and Mode.Libre are distinct members of separate enums and do not convert into
    /// each other.
    /// </summary>
    internal enum Arrivee
    {
        Reservee,
        Gardee,
        Pile,
        Libre
    }

    internal struct Contenu
    {
        internal string Objet;
        internal int Nombre;
    }
}
