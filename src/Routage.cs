using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SlotLock;

internal static class Routage
{
    // Liste interne des objets d'un inventaire.
    internal static readonly AccessTools.FieldRef<Inventory, List<ItemDrop.ItemData>> Liste = AccessTools.FieldRefAccess<Inventory, List<ItemDrop.ItemData>>("m_inventory");

    // Notification de changement de l'inventaire.
    private static readonly MethodInfo Changement = AccessTools.Method(typeof(Inventory), "Changed", new Type[] { typeof(bool), typeof(bool) });

    // Profondeur des ramassages et rangements automatiques en cours.
    internal static int Automatique;

    // Objet dont l'ajout est en cours: oriente la recherche de pile et de place.
    internal static ItemDrop.ItemData Ajout;

    // Profondeur des deplacements manuels d'un coffre a l'autre.
    internal static int Deplacement;

    internal static void Changed(Inventory inv)
    {
        Changement?.Invoke(inv, new object[] { false, false });
    }

    internal static bool Empilable(ItemDrop.ItemData pile, ItemDrop.ItemData item)
    {
        // A full pile is never stackable, so callers can add up to max minus stack without a
        // separate check.
        return pile?.m_shared != null && item?.m_shared != null && pile.m_shared.m_name == item.m_shared.m_name && pile.m_quality == item.m_quality && pile.m_worldLevel == item.m_worldLevel && pile.m_stack < pile.m_shared.m_maxStackSize;
    }

    // Une case reservee a un autre objet refuse l'ajout d'un objet different.
    internal static bool ReserveeAutre(Dictionary<Vector2i, Regle> regles, Vector2i pos, ItemDrop.ItemData item)
    {
        return regles.TryGetValue(pos, out Regle r) && !Objets.Meme(item, r.Objet);
    }

    // Groupes des regles retenant cet objet, par priorite decroissante; chaque
    // groupe est trie par ligne puis par colonne.
    private static IEnumerable<List<Vector2i>> Groupes(Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item)
    {
        // Order sets priority: item rules before category rules, and exclusive before kept within
        // each.
        foreach (bool categorie in new[] { false, true })
            foreach (Mode mode in new[] { Mode.Exclusif, Mode.Garde })
            {
                List<Vector2i> g = regles.Where(kv => kv.Value.Mode == mode && kv.Value.Categorie == categorie && Objets.Meme(item, kv.Value.Objet)).Select(kv => kv.Key).OrderBy(p => p.y).ThenBy(p => p.x).ToList();
                if (g.Count > 0)
                    yield return g;
            }
    }

    // Cases reservees par les regles retenant cet objet, par priorite decroissante
    internal static IEnumerable<Vector2i> Attendues(Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item)
    {
        return Groupes(regles, item).SelectMany(g => g);
    }

    // Hors ramassage automatique, tout objet passe aux cases libres; sinon un
    // coffre n'y admet qu'un objet garde ou deja present hors reservation, et
    // un inventaire y refuse un objet exclusif qui n'est ni garde ni eparpille.
    internal static bool Porte(Inventory inv, Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item)
    {
        // Outside automatic pickup or stacking, every item may use free slots.
        if (Automatique <= 0 || item == null)
            return true;
        bool globale = false, exclusive = false;
        foreach (Regle r in regles.Values)
            if (Objets.Meme(item, r.Objet))
            {
                globale |= r.Mode == Mode.Garde;
                exclusive |= r.Mode == Mode.Exclusif;
            }
        // The match is on name alone, so quality and world level do not matter for counting an
        // item as already present.
        bool eparpille = Liste(inv).Any(i => i?.m_shared != null && i.m_shared.m_name == item.m_shared.m_name && !regles.ContainsKey(i.m_gridPos));
        // A chest accepts only a kept item or one already lying outside reservations; the player's
        // inventory refuses only exclusive items that are neither kept nor already scattered.
        return Regles.EstCoffre(inv) ? globale || eparpille : !exclusive || globale || eparpille;
    }

    // Case non reservee et, dans mon inventaire, case normale
    internal static bool CaseLibre(Inventory inv, Dictionary<Vector2i, Regle> regles, Vector2i pos)
    {
        return !regles.ContainsKey(pos) && (!Plugin.EstMonInventaire(inv) || InventorySlots.CaseNormale(inv, Player.m_localPlayer, pos));
    }

    // Nombre d'objets que les cases reservees peuvent recevoir, piles d'abord
    // puis cases vides; le detail (case, pile, nombre) est note dans places.
    private static int Reservees(Inventory inv, Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item, int quantite, List<Place> places)
    {
        int restant = quantite, max = item.m_shared.m_maxStackSize;
        HashSet<Vector2i> vues = new HashSet<Vector2i>();
        foreach (List<Vector2i> groupe in Groupes(regles, item))
            for (int phase = 0; phase < 2; phase++)
                foreach (Vector2i pos in groupe)
                {
                    if (restant <= 0)
                        return quantite;
                    ItemDrop.ItemData pile = inv.GetItemAt(pos.x, pos.y);
                    // Phase 0 tops up matching piles in reserved slots, phase 1 fills empty ones.
                    // The set stops a slot listed in two groups from being given twice. Example:
                    // 250 wood, max 100, reserved piles at 80 and 50 take 20 and 50, then empty
                    // slots take 100 and 80.
                    int part = phase == 0 ? (pile != null && Empilable(pile, item) ? Math.Min(restant, pile.m_shared.m_maxStackSize - pile.m_stack) : 0) : (pile == null && vues.Add(pos) ? Math.Min(restant, max) : 0);
                    if (part <= 0)
                        continue;
                    places?.Add(new Place { Pos = pos, Pile = phase == 0 ? pile : null, Nombre = part });
                    restant -= part;
                }
        return quantite - restant;
    }

    // Capacite hors reservations: piles non reservees puis cases libres
    private static int Libres(Inventory inv, Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item, int quantite)
    {
        int restant = quantite;
        // Pass one tops up unreserved piles; pass two counts empty free slots at a full stack
        // each.
        foreach (ItemDrop.ItemData i in Liste(inv))
            if (restant > 0 && !regles.ContainsKey(i.m_gridPos) && Empilable(i, item))
                restant -= Math.Min(restant, i.m_shared.m_maxStackSize - i.m_stack);
        for (int y = 0; y < inv.GetHeight() && restant > 0; y++)
            for (int x = 0; x < inv.GetWidth() && restant > 0; x++)
                if (inv.GetItemAt(x, y) == null && CaseLibre(inv, regles, new Vector2i(x, y)))
                    restant -= Math.Min(restant, item.m_shared.m_maxStackSize);
        return quantite - restant;
    }

    internal static int Capacite(Inventory inv, Dictionary<Vector2i, Regle> regles, ItemDrop.ItemData item, int quantite)
    {
        int place = Reservees(inv, regles, item, quantite, null);
        // Free slots are counted only when reserved capacity falls short and the item is allowed
        // outside its reservations.
        if (place < quantite && Porte(inv, regles, item))
            place += Libres(inv, regles, item, quantite - place);
        return place;
    }

    // Premiere case vide et libre, depuis le haut ou depuis le bas
    internal static Vector2i ChercherLibre(Inventory inv, Dictionary<Vector2i, Regle> regles, bool topFirst)
    {
        int largeur = inv.GetWidth(), hauteur = inv.GetHeight();
        for (int i = 0; i < hauteur; i++)
        {
            int y = topFirst ? i : hauteur - 1 - i;
            for (int x = 0; x < largeur; x++)
                if (inv.GetItemAt(x, y) == null && CaseLibre(inv, regles, new Vector2i(x, y)))
                    return new Vector2i(x, y);
        }
        // (-1, -1) means no slot; callers check x >= 0.
        return new Vector2i(-1, -1);
    }

    // Retire a la source ce que la cible a effectivement recu; renvoie le nombre
    internal static int Transferer(Inventory source, Inventory cible, ItemDrop.ItemData item)
    {
        if (source == null || cible == null || item?.m_shared == null || item.m_stack <= 0)
            return 0;
        int voulu = item.m_stack;
        ItemDrop.ItemData clone = item.Clone();
        clone.m_stack = voulu;
        // When AddItem fails, the clone's remaining stack shows what went in; removing only that
        // amount keeps partial moves from losing or duplicating items.
        int entre = cible.AddItem(clone) ? voulu : voulu - clone.m_stack;
        if (entre > 0)
            source.RemoveItem(item, entre);
        return entre;
    }

    // Detail d'une capacite: la pile ou la case visee et combien y entrent
    private struct Place
    {
        internal Vector2i Pos;
        internal ItemDrop.ItemData Pile;
        internal int Nombre;
    }

    [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(ItemDrop.ItemData) })]
    internal static class Ajout_Patch
    {
        [HarmonyPriority(Priority.First)]
        private static void Prefix(Inventory __instance, ItemDrop.ItemData item, out ItemDrop.ItemData __state)
        {
            // The previous value is saved so nested AddItem calls restore the outer item rather
            // than null.
            __state = Ajout;
            Ajout = item;
            if (item?.m_shared == null || item.m_shared.m_maxStackSize <= 1 || item.m_stack <= 0)
                return;
            Dictionary<Vector2i, Regle> regles = Regles.De(__instance);
            if (regles.Count == 0)
                return;
            // Les places sont calculees avant de modifier l'inventaire.
            List<Place> places = new List<Place>();
            // Places are computed from a snapshot before any pile or list is touched; filling
            // piles while computing would change GetItemAt results and could assign the same slot
            // twice.
            Reservees(__instance, regles, item, item.m_stack, places);
            foreach (Place place in places)
            {
                if (place.Pile != null)
                {
                    place.Pile.m_stack += place.Nombre;
                    if (item.m_cheated && !PlayerProfile.s_bypassCheatChecks)
                        place.Pile.m_cheated = true;
                }
                else
                {
                    ItemDrop.ItemData ajout = item.Clone();
                    ajout.m_stack = place.Nombre;
                    ajout.m_gridPos = place.Pos;
                    // The clone goes straight into the internal list, so Changed is not raised for
                    // it here.
                    Liste(__instance).Add(ajout);
                }
                // The game's own AddItem then places only the remainder; if everything went to
                // reserved slots the stack reaches zero here.
                item.m_stack -= place.Nombre;
            }
        }

        // La remise du contexte n'attend pas que le jeu ait accepte l'objet
        private static Exception Finalizer(Exception __exception, ItemDrop.ItemData __state)
        {
            // Restored in a finalizer so an exception in AddItem cannot leave a stale item
            // steering later searches.
            Ajout = __state;
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Inventory), "FindFreeStackItem")]
    internal static class Pile_Patch
    {
        private static void Postfix(Inventory __instance, string name, int quality, float worldLevel, ref ItemDrop.ItemData __result)
        {
            if (__result == null)
                return;
            Dictionary<Vector2i, Regle> regles = Regles.De(__instance);
            if (regles.Count == 0)
                return;
            bool Accepte(ItemDrop.ItemData pile)
            {
                // A reserved pile is accepted only for its own object; an unreserved pile needs
                // the item being added to pass the gate, or no item in progress.
                return regles.TryGetValue(pile.m_gridPos, out Regle r) ? Objets.Meme(pile, r.Objet) : Ajout == null || Porte(__instance, regles, Ajout);
            }
            bool QuantitePouvue(ItemDrop.ItemData p)
            {
                return p?.m_shared != null && p.m_shared.m_name == name && p.m_quality == quality && p.m_worldLevel == worldLevel && p.m_stack < p.m_shared.m_maxStackSize && Accepte(p);
            }
            // Une pile refusee cede la place a la premiere pile acceptable de meme objet.
            if (Accepte(__result))
                return;
            // FirstOrDefault may return null, which makes the game put the item in an empty slot
            // instead.
            __result = Liste(__instance).FirstOrDefault(QuantitePouvue);
        }
    }

    // Auto-tri, Quick Stack et cie. interrogent la premiere case libre: un
    // objet reserve vise d'abord une case vide de son propre groupe, les
    // autres la premiere case vide qui leur est ouverte.
    [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
    internal static class CaseVide_Patch
    {
        private static void Postfix(Inventory __instance, bool topFirst, ref Vector2i __result)
        {
            Dictionary<Vector2i, Regle> regles = Regles.De(__instance);
            if (regles.Count == 0)
                return;
            ItemDrop.ItemData item = Ajout;
            // An empty slot in the item's own reserved groups is preferred over the game's choice.
            if (item?.m_shared != null)
                foreach (Vector2i pos in Attendues(regles, item))
                    if (__instance.GetItemAt(pos.x, pos.y) == null)
                    {
                        __result = pos;
                        return;
                    }
            if (item != null && !Porte(__instance, regles, item))
            {
                // Returning no slot makes the game give up on this item during an automatic pass.
                __result = new Vector2i(-1, -1);
                return;
            }
            // The game's choice is kept unless it lies on a reserved slot.
            if (__result.x >= 0 && !regles.ContainsKey(__result))
                return;
            __result = ChercherLibre(__instance, regles, topFirst);
        }
    }

    // Le jeu teste la capacite avant d'ajouter; les reservations la limitent.
    [HarmonyPatch(typeof(Inventory), "CanAddItem", new Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
    internal static class Place_Patch
    {
        private static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
        {
            if (!__result || item?.m_shared == null)
                return;
            Dictionary<Vector2i, Regle> regles = Regles.De(__instance);
            if (regles.Count == 0)
                return;
            // A stack of zero or less means the whole stack of the item.
            int quantite = stack <= 0 ? item.m_stack : stack;
            __result = Capacite(__instance, regles, item, quantite) >= quantite;
        }
    }

    // Pendant un deplacement manuel, une case reservee a un autre objet refuse l'ajout.
    [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) })]
    internal static class CasePrecise_Patch
    {
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int x, int y, ref bool __result)
        {
            // Only during a manual chest-to-chest move is the targeted slot refused outright;
            // elsewhere the positional AddItem is redirected instead.
            if (Deplacement <= 0 || item == null || !ReserveeAutre(Regles.De(__instance), new Vector2i(x, y), item))
                return true;
            __result = false;
            // Skipping the original leaves __result false, so the caller sees the add as failed.
            return false;
        }
    }

    // Memorise le deplacement manuel d'un coffre a l'autre
    [HarmonyPatch]
    internal static class Deplacement_Patch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Inventory), "MoveAll", new Type[] { typeof(Inventory) });
            yield return AccessTools.Method(typeof(Inventory), "MoveItemToThis", new Type[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int) });
        }

        private static void Prefix()
        {
            Deplacement++;
        }

        private static Exception Finalizer(Exception __exception)
        {
            // The counter is clamped at zero so an unbalanced finalizer cannot drive it negative.
            Deplacement = Math.Max(0, Deplacement - 1);
            return __exception;
        }
    }

    // Un ajout a une case reservee a un autre objet est redirige vers une case
    // reservee vide de l'objet, sinon vers une case libre.
    [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(ItemDrop.ItemData), typeof(Vector2i) })]
    internal static class AjoutA_Patch
    {
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref Vector2i pos, ref bool __result)
        {
            Dictionary<Vector2i, Regle> regles = Regles.De(__instance);
            if (item == null || !ReserveeAutre(regles, pos, item))
                return true;
            foreach (Vector2i attendue in Attendues(regles, item))
                if (__instance.GetItemAt(attendue.x, attendue.y) == null)
                {
                    pos = attendue;
                    return true;
                }
            Vector2i libre = ChercherLibre(__instance, regles, true);
            // If nothing is free, pos stays on the reserved slot and the game's own AddItem
            // decides.
            if (libre.x >= 0)
                pos = libre;
            return true;
        }
    }

    // Un coffre passe pour contenir l'objet de sa regle globale ou de ses
    // propres regles.
    [HarmonyPatch]
    internal static class Contient_Patch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Inventory), "ContainsItemByName", new Type[] { typeof(string) });
            yield return AccessTools.Method(typeof(Inventory), "HaveItem", new Type[] { typeof(string), typeof(bool) });
        }

        private static void Postfix(Inventory __instance, string name, ref bool __result)
        {
            // Only missed lookups in chests are widened; a true result is never changed.
            if (__result || !Regles.EstCoffre(__instance))
                return;
            Regle global = Regles.Global(__instance);
            if (global != null && Objets.MemeNom(name, global.Objet))
            {
                __result = true;
                return;
            }
            foreach (Regle r in Regles.Propres(__instance).Values)
                if (Objets.MemeNom(name, r.Objet))
                {
                    __result = true;
                    return;
                }
        }
    }

    // Memorise le ramassage automatique, l'empilement global et les rangements
    // rapides d'autres plugins s'ils sont presents.
    [HarmonyPatch]
    internal static class Automatique_Patch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Player), "AutoPickup");
            yield return AccessTools.Method(typeof(Inventory), "StackAll", new Type[] { typeof(Inventory), typeof(bool) });
            // The lookup returns null when that plugin is absent, so it is patched only if found.
            MethodInfo ottoMove = AccessTools.Method("OttoStash.Util.InventoryMove:MoveStackChunked");
            if (ottoMove != null)
                yield return ottoMove;
            if (InventorySlots.RangementRapide is { } otto)
                yield return otto;
        }

        private static void Prefix()
        {
            // A counter rather than a flag, because automatic passes can nest.
            Automatique++;
        }

        private static Exception Finalizer(Exception __exception)
        {
            Automatique = Math.Max(0, Automatique - 1);
            return __exception;
        }
    }
}
