using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace SlotLock;

internal static class Regles
{
    // Clé des réglages du joueur. Coffres : `CleCoffre` ci-dessous.
    internal const string CleJoueur = "SlotLock_PlayerGrid";

    // Ancienne clé du joueur. Les anciennes sauvegardes y logent encore ; elle ne reste que pour les y retrouver.
    private const string CleAncienne = "SlotLock";
    internal const string CleCoffre = "SlotLock_Grid";

    /// <summary>
    /// Hashed once, because the chest's ZDO stores and looks up its string under this hash.
    /// </summary>
    private static readonly int HashCoffre = StringExtensionMethods.GetStableHashCode(CleCoffre);
    /// <summary>
    /// The slot (-1,-1) holds the rule that applies to the whole grid, and it is honoured only on
    /// chests.
    /// </summary>
    internal static readonly Vector2i Tout = new(-1, -1);

    /// <summary>
    /// This empty dictionary is shared by every lookup that finds nothing, so callers copy it
    /// before they change anything.
    /// </summary>
    internal static readonly Dictionary<Vector2i, Regle> Aucune = new();
    private static readonly ConditionalWeakTable<Inventory, Container> Coffres = new();
    private static readonly AccessTools.FieldRef<Container, ZNetView> Vue =
        AccessTools.FieldRefAccess<Container, ZNetView>("m_nview");

    // L'analyse n'est pas refaite à chaque trame : seulement quand le texte ou la taille changent.
    private sealed class Lecture
    {
        internal string Texte;
        internal int Largeur, Hauteur;
        internal Regle Global;
        internal Dictionary<Vector2i, Regle> Propres = Aucune, Regles = Aucune;
    }

    private static readonly ConditionalWeakTable<Inventory, Lecture> Lectures = new();

    // Inventaire de simulation : ses régles restent en mémoire, rien n'est enregistré.
    private sealed class Simulation
    {
        internal bool Coffre;
        internal readonly Dictionary<Vector2i, Regle> Regles = new();
    }

    private static readonly ConditionalWeakTable<Inventory, Simulation> Simulees = new();

    // Repart d'une simulation vide pour cet inventaire.
    internal static void Simuler(Inventory inv, bool coffre)
    {
        // The Remove comes first because ConditionalWeakTable.Add throws when the key already
        // exists.
        Simulees.Remove(inv);
        Simulees.Add(inv, new Simulation { Coffre = coffre });
    }

    internal static bool EstSimulee(Inventory inv) => inv != null && Simulees.TryGetValue(inv, out _);

    // L'inventaire du joueur local, ou une simulation qui n'est pas un coffre.
    internal static bool EstJoueur(Inventory inv) =>
        Plugin.EstMonInventaire(inv) || (inv != null && Simulees.TryGetValue(inv, out var s) && !s.Coffre);

    // Jamais nulle.
    internal static Dictionary<Vector2i, Regle> De(Inventory inv) =>
        inv != null && Simulees.TryGetValue(inv, out var s) ? s.Regles : Lecture1(inv)?.Regles ?? Aucune;

    // Régle par slot, sans celle qui vaut partout : c'est cette vue-là qu'on enregistre, pour ne pas
    // recopier la « tout » dans chacun des slots.
    internal static Dictionary<Vector2i, Regle> Propres(Inventory inv) =>
        inv != null && Simulees.TryGetValue(inv, out var s) ? s.Regles : Lecture1(inv)?.Propres ?? Aucune;

    // La régle « tout » d'un coffre.
    internal static Regle Global(Inventory inv) =>
        inv != null && Simulees.TryGetValue(inv, out _) ? null : Lecture1(inv)?.Global;

    // Lit les régles enregistrées, gardées en cache tant que rien ne change.
    private static Lecture Lecture1(Inventory inv)
    {
        if (inv == null || Plugin.Enabled == null || !Plugin.Enabled.Value) return null;

        string texte = Texte(inv);
        if (string.IsNullOrEmpty(texte)) return null;

        var l = Lectures.GetOrCreateValue(inv);
        int largeur = inv.GetWidth(), hauteur = inv.GetHeight();
        // The cache is keyed on the text and the grid size: a resize has to re-spread the « tout »
        // rule over the new slots.
        if (l.Texte != texte || l.Largeur != largeur || l.Hauteur != hauteur)
        {
            l.Texte = texte;
            l.Largeur = largeur;
            l.Hauteur = hauteur;
            var lues = Lire(texte);
            // On a player inventory a stored (-1,-1) entry is dropped, so it never becomes a
            // global rule there.
            l.Global = lues.TryGetValue(Tout, out var g) && EstCoffre(inv) ? g : null;
            lues.Remove(Tout);
            l.Propres = lues;
            // With no global rule, Regles and Propres are the same dictionary instance.
            if (l.Global == null) l.Regles = lues;
            else
            {
                // La « tout » remplit les slots qui n'ont pas de régle propre.
                var d = new Dictionary<Vector2i, Regle>(lues);
                // For example, an 8x4 chest with 2 own rules ends up with 32 entries, 30 of them
                // pointing at the same global Regle.
                for (int y = 0; y < hauteur; y++)
                    for (int x = 0; x < largeur; x++)
                        d.TryAdd(new Vector2i(x, y), l.Global);
                l.Regles = d;
            }
        }

        return l;
    }

    // Vrai sur un coffre, comme sur une simulation de coffre.
    internal static bool EstCoffre(Inventory inv) =>
        inv != null && (Coffres.TryGetValue(inv, out var c) && c != null ||
                        Simulees.TryGetValue(inv, out var s) && s.Coffre);

    // Le coffre de cet inventaire, s'il en est un.
    internal static Container CoffreDe(Inventory inv) => inv != null && Coffres.TryGetValue(inv, out var c) ? c : null;

    private static string Texte(Inventory inv)
    {
        if (Coffres.TryGetValue(inv, out var coffre))
        {
            // A chest registered with a null container, or chest slots turned off, reads as having
            // no settings.
            if (coffre == null || !Plugin.ContainerSlots.Value) return null;
            return ZdoDe(coffre)?.GetString(HashCoffre);
        }

        // Réglages du joueur — Migrer les glisse d'abord de l'ancienne clé.
        var p = Player.m_localPlayer;
        if (p == null || p.GetInventory() != inv) return null;
        Migrer(p);
        return p.m_customData.TryGetValue(CleJoueur, out var t) ? t : null;
    }

    // Sans vue valide, le coffre n'a pas de ZDO.
    private static ZDO ZdoDe(Container coffre)
    {
        var vue = Vue(coffre);
        return vue != null && vue.IsValid() ? vue.GetZDO() : null;
    }

    internal static Dictionary<Vector2i, Regle> Lire(string texte)
    {
        var lues = new Dictionary<Vector2i, Regle>();
        // The format is "x,y,mode,object" entries joined by ';', for example
        // "2,0,1,Wood;-1,-1,2,Stone".
        foreach (string entree in (texte ?? "").Split(';'))
        {
            // A limit of 4 keeps any further commas inside the object name.
            string[] p = entree.Split(new[] { ',' }, 4);
            // Entries that are malformed, have a mode other than 1 or 2, or have an empty object
            // are skipped. A repeated slot keeps the last entry.
            if (p.Length == 4
                && int.TryParse(p[0], System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int x)
                && int.TryParse(p[1], System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int y)
                && int.TryParse(p[2], System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int mode)
                && mode is 1 or 2 && p[3].Length > 0)
            {
                lues[new Vector2i(x, y)] = new Regle((Mode)mode, p[3]);
            }
        }
        return lues;
    }

    // Ne garde que les réglages utiles : avec un mode et un objet, triés par ligne puis colonne.
    internal static string Ecrire(Dictionary<Vector2i, Regle> regles) =>
        string.Join(";", regles
            .Where(kv => (int)kv.Value.Mode != 0 && kv.Value.Objet.Length > 0)
            .OrderBy(kv => kv.Key.y).ThenBy(kv => kv.Key.x)
            .Select(kv => string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0},{1},{2},{3}", kv.Key.x, kv.Key.y, (int)kv.Value.Mode, kv.Value.Objet)));

    // Une seule fois : l'ancienne clé est retirée ensuite.
    private static void Migrer(Player p)
    {
        if (!p.m_customData.TryGetValue(CleAncienne, out string ancien)) return;

        var apres = p.m_customData.TryGetValue(CleJoueur, out var lu) ? Lire(lu) : new Dictionary<Vector2i, Regle>();
        // On ramène l'objet au prefab au passage.
        foreach (string e in ancien.Split(';'))
        {
            // Old entries look like "x,y=name" and all become Mode.Garde rules.
            string[] cp = e.Split(new[] { '=' }, 2);
            string[] p2 = cp[0].Split(',');
            if (cp.Length == 2 && cp[1].Length > 0 && p2.Length == 2
                && int.TryParse(p2[0], out int x) && int.TryParse(p2[1], out int y)
                && !apres.ContainsKey(new Vector2i(x, y)))
            {
                // Objet inconnu : on garde le nom tel quel.
                apres[new Vector2i(x, y)] = new Regle(Mode.Garde, Objets.Prefab(cp[1]) ?? cp[1]);
            }
        }
        // The old key is removed even when nothing was converted, so the migration never runs
        // twice.
        p.m_customData.Remove(CleAncienne);
        // When there are no rules, the new key is not created.
        if (apres.Count > 0) p.m_customData[CleJoueur] = Ecrire(apres);
    }

    // Simulation : en mémoire ; coffre : chez son propriétaire, par RPC sinon ; joueur : dans ses données.
    internal static void Changer(Inventory inv, Vector2i pos, Mode mode, string objet)
    {
        if (inv == null) return;
        // The change uses the same "x,y,mode,object" layout as stored entries, so Poser can parse
        // it.
        string change = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{0},{1},{2},{3}", pos.x, pos.y, (int)mode, objet ?? "");

        if (Simulees.TryGetValue(inv, out var sim))
        {
            Poser(sim.Regles, change);
            return;
        }

        if (Coffres.TryGetValue(inv, out var coffre))
        {
            var vue = coffre != null ? Vue(coffre) : null;
            if (vue == null || !vue.IsValid()) return;
            // Only the owner writes the ZDO. Anyone else sends the change to the owner, who
            // applies it through the registered handler.
            if (vue.IsOwner()) Appliquer(coffre, change);
            else vue.InvokeRPC(Rpc, change);
            return;
        }

        var p = Player.m_localPlayer;
        if (p == null || p.GetInventory() != inv) return;
        // On ne touche qu'aux slots — jamais à la régle « tout » sous-jacente.
        var d = new Dictionary<Vector2i, Regle>(Propres(inv));
        Poser(d, change);
        Enregistrer(p, d);
        OttoStash.Synchroniser(p, pos, mode != Mode.Libre);
    }

    // Remplace le tout : ce qui était réglé et ne l'est plus tombe aussi.
    internal static void RemplacerJoueur(Player p, Dictionary<Vector2i, Regle> regles)
    {
        if (p == null) return;

        var avant = new HashSet<Vector2i>(Propres(p.GetInventory()).Keys);
        Enregistrer(p, regles);
        // The union also reaches slots that were set before and are gone now, and those are
        // synchronised as cleared.
        foreach (var pos in avant.Union(regles.Keys))
        {
            OttoStash.Synchroniser(p, pos, regles.ContainsKey(pos));
        }
    }

    // Changement demandé au propriétaire du coffre.
    private const string Rpc = "SlotLock_Regle";

    private static void Enregistrer(Player p, Dictionary<Vector2i, Regle> d)
    {
        string texte = Ecrire(d);
        // An empty result removes the key instead of storing an empty string.
        if (texte.Length == 0) p.m_customData.Remove(CleJoueur);
        else p.m_customData[CleJoueur] = texte;
    }

    // Une entrée illisible ne change rien ; un mode nul ou un objet vide efface le slot.
    private static void Poser(Dictionary<Vector2i, Regle> d, string changement)
    {
        string[] c = changement.Split(new[] { ',' }, 4);
        if (c.Length < 3
            || !int.TryParse(c[0], out int x) || !int.TryParse(c[1], out int y)
            || !int.TryParse(c[2], out int mode))
            return;

        var pos = new Vector2i(x, y);
        // A nonzero mode with no object part also clears the slot.
        if (mode == 0 || c.Length < 4 || c[3].Length == 0) d.Remove(pos);
        else d[pos] = new Regle((Mode)mode, c[3]);
    }

    private static void Appliquer(Container coffre, string changement)
    {
        ZDO zdo = ZdoDe(coffre);
        if (zdo == null) return;
        // This reads the latest stored text and not the cache, so changes arriving one after
        // another build on each other.
        var d = Lire(zdo.GetString(HashCoffre));
        Poser(d, changement);
        zdo.Set(HashCoffre, Ecrire(d));
    }

    // On retient le coffre de chaque inventaire et on enregistre le RPC.
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class Coffre_Awake_Patch
    {
        private static void Postfix(Container __instance)
        {
            var inv = __instance.GetInventory();
            if (inv == null) return;

            // Un inventaire déjà connu est rattaché au nouveau coffre.
            Coffres.Remove(inv);
            Coffres.Add(inv, __instance);

            var vue = Vue(__instance);
            // Without a ZDO no handler is registered, and RPCs for this chest are not applied
            // here.
            if (vue == null || vue.GetZDO() == null) return;

            var coffre = __instance;
            vue.Register<string>(Rpc, (_, changement) =>
            {
                var v = Vue(coffre);
                // Ownership is checked again when the call arrives, because it can move after
                // registration.
                if (v != null && v.IsOwner()) Appliquer(coffre, changement);
            });
        }
    }
}
