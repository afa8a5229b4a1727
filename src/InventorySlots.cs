using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SlotLock;

// Optional cooperation with the InventorySlots mod, without depending on it: every member
// used is resolved at run time; if one is missing or the call fails, its behavior is unchanged.
/// <summary>
/// The InventorySlots API, resolved at run time, one method at a time.
/// </summary>
internal static class InventorySlots
{
    /// <summary>
    /// Null when the other mod is not loaded; every member below is then null too, and each patch's
    /// Prepare skips it.
    /// </summary>
    internal static readonly System.Type Type = AccessTools.TypeByName("InventorySlots.InventorySlotsPlugin");

    internal static readonly MethodInfo CasesDuTri = M("GetPlayerActionSlots");
    internal static readonly MethodInfo Protege = M("IsFavoriteProtected");
    internal static readonly MethodInfo Tri = M("SortInventoryInternal");
    internal static readonly MethodInfo RangementRapide = M("QuickStackItemsIntoContainer");
    internal static readonly MethodInfo VersCoffre = M("MoveItemToContainerTopFirst");
    internal static readonly MethodInfo Barre = M("HandleHotbarSwitch");
    /// <summary>
    /// Looked up with its exact parameter list so that an overload with other parameters is never
    /// picked.
    /// </summary>
    internal static readonly MethodInfo LignesUtiles = Type != null ? AccessTools.Method(Type, "GetUsableRegularRows", new[] { typeof(Player) }) : null;
    internal static readonly MethodInfo CaseSpeciale = M("TryGetSlotAtGridPos");
    private static readonly MethodInfo CaseUtilisable = Type != null ? AccessTools.Method(Type, "IsUsableRegularCell", new[] { typeof(Inventory), typeof(Player), typeof(Vector2i) }) : null;

    private static MethodInfo M(string nom) => Type == null ? null : AccessTools.Method(Type, nom);

    /// <summary>
    /// True unless the other mod says otherwise: with no lookup, no player or a failed call, the
    /// cell counts as a normal one.
    /// </summary>
    internal static bool CaseNormale(Inventory inv, Player p, Vector2i pos)
    {
        if (CaseUtilisable == null || p == null) return true;
        try { return (bool)CaseUtilisable.Invoke(null, new object[] { inv, p, pos }); }
        catch { return true; }
    }

    // Each empty ruled cell gets back the biggest matching stack from the cells being sorted.
    internal static void RemettreEnPlace(Inventory inv, Dictionary<Vector2i, Regle> regles, ICollection<Vector2i> triees)
    {
        // Changed is raised once at most, and only if some item really moved.
        bool move = false;
        foreach (var r in regles)
        {
            // An occupied ruled cell keeps its item, even a different one.
            if (inv.GetItemAt(r.Key.x, r.Key.y) != null) continue;
            // Only items on cells being sorted and not on another ruled cell are taken, so one
            // rule never empties another ruled cell.
            var item = Routage.Liste(inv)
                .Where(i => i?.m_shared != null && Objets.Meme(i, r.Value.Objet)
                         && !regles.ContainsKey(i.m_gridPos) && triees.Contains(i.m_gridPos))
                .OrderByDescending(i => i.m_stack)
                .FirstOrDefault();
            if (item == null) continue;
            // The item is claimed here, so the next rule no longer finds it among the free
            // candidates.
            item.m_gridPos = r.Key;
            move = true;
        }
        if (move) Routage.Changed(inv);
    }
}

/// <summary>
/// Keeps the slot rules on their items when <c>HandleHotbarSwitch</c> rotates the rows:
/// once the switch has changed the inventory and nothing threw, the same rotation is
/// applied to the rules.
/// </summary>
[HarmonyPatch]
internal static class InventorySlots_Barre
{
    private static bool Prepare() => InventorySlots.Barre != null;
    private static MethodBase TargetMethod() => InventorySlots.Barre;

    private static bool enCours;
    private static bool tourne;

    /// <summary>
    /// Both flags are reset at each call, so a change seen during an earlier switch cannot leak
    /// into this one.
    /// </summary>
    private static void Prefix()
    {
        enCours = true;
        tourne = false;
    }

    private static Exception Finalizer(Exception __exception, Player player)
    {
        // Rules rotate only if the switch really changed the player's inventory and did not throw;
        // an aborted switch leaves them where they were.
        bool faite = tourne && __exception == null;
        enCours = tourne = false;
        if (faite)
        {
            // A failure here is logged and swallowed so that the switch's own result and exception
            // are kept.
            try { Tourner(player); }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[SlotLock] Slot modes not moved with InventorySlots' hotbar switch: " + e.Message);
            }
        }
        // The original exception, if any, is rethrown unchanged.
        return __exception;
    }

    internal static void Tourner(Player p)
    {
        // Rules are rotated only for the local player, whose inventory the switch acts on.
        if (p == null || p != Player.m_localPlayer) return;
        var inv = p.GetInventory();
        var regles = Regles.Propres(inv);
        if (regles.Count == 0) return;
        // Without the other mod's row count, two usable rows are assumed.
        int usables = InventorySlots.LignesUtiles != null ? (int)InventorySlots.LignesUtiles.Invoke(null, new object[] { p }) : 2;
        // Two rows rotate, fewer if the bar has fewer usable rows.
        int n = UnityEngine.Mathf.Clamp(2, 1, usables);
        if (n < 2) return; // no switch to perform

        var propres = new Dictionary<Vector2i, Regle>();
        foreach (var r in regles)
        {
            // Worked example with n = 2: row 0 goes to row 1 and row 1 to row 0; rows from 2 up
            // keep their place.
            var pos = r.Key;
            // Same rotation as the switch; a special cell of the other mod does not move.
            if (pos.y >= 0 && pos.y < n && !Speciale(inv, pos))
                pos = new Vector2i(pos.x, pos.y == 0 ? n - 1 : pos.y - 1);
            // Every rule is written into a fresh map, so rules that swap rows do not overwrite
            // each other midway.
            propres[pos] = r.Value;
        }
        Regles.RemplacerJoueur(p, propres);
    }

    private static bool Speciale(Inventory inv, Vector2i pos)
    {
        if (InventorySlots.CaseSpeciale == null) return false;
        // Any failure of the lookup counts as an ordinary cell, which then rotates.
        try { return (bool)InventorySlots.CaseSpeciale.Invoke(null, new object[] { inv, pos, null }); }
        catch { return false; }
    }

    // Notes that the switch changed the player's inventory while it ran.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.Changed))]
    internal static class Changement_Patch
    {
        private static void Prefix(Inventory __instance)
        {
            // Only changes to this player's inventory during a switch count; other inventories
            // changing then are ignored.
            if (enCours && Plugin.EstMonInventaire(__instance)) tourne = true;
        }
    }
}

[HarmonyPatch]
internal static class InventorySlots_Tri
{
    private static bool Prepare() => InventorySlots.Tri != null;
    private static MethodBase TargetMethod() => InventorySlots.Tri;

    /// <summary>
    /// shouldSort is passed by ref so that the wrapped filter replaces the one the sort will use.
    /// </summary>
    private static void Prefix(Inventory inventory, List<Vector2i> allowedSlots, ref System.Func<ItemDrop.ItemData, bool> shouldSort)
    {
        var regles = Regles.Propres(inventory);
        // A null slot list means nothing here can be narrowed, so the sort runs unchanged.
        if (regles.Count == 0 || allowedSlots == null) return;
        try
        {
            // Ruled cells are refilled first, then left out of the sort with their items.
            InventorySlots.RemettreEnPlace(inventory, regles, new HashSet<Vector2i>(allowedSlots));
            // The cells must be refilled before they are removed, since the refill draws only from
            // the allowed cells.
            allowedSlots.RemoveAll(regles.ContainsKey);
            var avant = shouldSort;
            // The earlier filter is captured first and still applies; null items are never sorted.
            shouldSort = i => i != null && !regles.ContainsKey(i.m_gridPos) && (avant == null || avant(i));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("[SlotLock] Sort not adjusted: " + e.Message);
        }
    }
}

// Ruled cells are not among the other mod's action slots.
[HarmonyPatch]
internal static class InventorySlots_Cases
{
    private static bool Prepare() => InventorySlots.CasesDuTri != null;
    private static MethodBase TargetMethod() => InventorySlots.CasesDuTri;

    /// <summary>
    /// Only the player's own inventory has its action slots narrowed.
    /// </summary>
    private static void Postfix(Inventory inventory, List<Vector2i> __result)
    {
        var regles = Regles.De(inventory);
        if (__result != null && regles.Count > 0 && Plugin.EstMonInventaire(inventory))
            __result.RemoveAll(regles.ContainsKey);
    }
}

// An item on a ruled cell of the player's inventory counts as protected for the other mod.
[HarmonyPatch]
internal static class InventorySlots_Protege
{
    private static bool Prepare() => InventorySlots.Protege != null;
    private static MethodBase TargetMethod() => InventorySlots.Protege;

    private static void Postfix(Inventory inventory, ItemDrop.ItemData item, ref bool __result)
    {
        // Only ever turns false into true; an item the other mod already protects is never
        // unprotected.
        if (!__result && item != null && Plugin.EstMonInventaire(inventory) && Regles.De(inventory).ContainsKey(item.m_gridPos))
            __result = true;
    }
}

// Moving an item into a container that has rules goes through this mod's routing.
[HarmonyPatch]
internal static class InventorySlots_VersCoffre
{
    private static bool Prepare() => InventorySlots.VersCoffre != null;
    private static MethodBase TargetMethod() => InventorySlots.VersCoffre;

    private static bool Prefix(Player player, Inventory sourceInventory, Inventory targetInventory, ItemDrop.ItemData source, ref int __result)
    {
        // Containers without rules are left to the other mod's own move.
        if (Regles.De(targetInventory).Count == 0) return true;
        // Zero items moved is the answer whenever the move is refused below.
        __result = 0;
        // Refused for a null item, a move within one inventory, an item not in the source, or an
        // equipped item.
        if (source?.m_shared == null || sourceInventory == null || sourceInventory == targetInventory
            || !Routage.Liste(sourceInventory).Contains(source)
            || (player != null && player.IsItemEquiped(source)))
            return false;
        __result = Routage.Transferer(sourceInventory, targetInventory, source);
        // The original move is always skipped here, so an item is never moved twice.
        return false;
    }
}

// After quick stacking, items that a container rule wants and that have no stack
// there yet are moved in too.
[HarmonyPatch]
internal static class InventorySlots_RangementRapide
{
    private static bool Prepare() => InventorySlots.RangementRapide != null;
    private static MethodBase TargetMethod() => InventorySlots.RangementRapide;

    private static void Postfix(Player player, Inventory playerInventory, Inventory containerInventory, List<ItemDrop.ItemData> candidates, ref int __result)
    {
        var regles = Regles.De(containerInventory);
        if (regles.Count == 0 || candidates == null || playerInventory == null) return;

        int n = 0;
        // Iterates over a copy, since a transfer may change the candidate list.
        foreach (var item in candidates.ToList())
        {
            if (item?.m_shared == null || !Routage.Liste(playerInventory).Contains(item)
                || (player != null && player.IsItemEquiped(item))
                || Routage.Liste(containerInventory).Any(i => i?.m_shared != null && i.m_shared.m_name == item.m_shared.m_name)
                || !regles.Values.Any(r => Objets.Meme(item, r.Objet)))
                continue;
            if (Routage.Transferer(playerInventory, containerInventory, item) > 0) n++;
        }
        if (n <= 0) return;
        // Adds to the count the original call already returned.
        __result += n;
        Routage.Changed(containerInventory);
    }
}

// Inventory.StackAll and Inventory.MoveAll do not go through DropItem: items on ruled
// cells are set aside while they run and put back afterwards.
[HarmonyPatch]
internal static class Transferts
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Inventory), nameof(Inventory.StackAll), new[] { typeof(Inventory), typeof(bool) });
        yield return AccessTools.Method(typeof(Inventory), nameof(Inventory.MoveAll), new[] { typeof(Inventory) });
    }

    /// <summary>
    /// Null state means nothing was set aside, and the Finalizer then does nothing.
    /// </summary>
    private static void Prefix(Inventory fromInventory, out List<ItemDrop.ItemData> __state)
    {
        __state = null;
        if (!Plugin.EstMonInventaire(fromInventory)) return;
        var regles = Regles.De(fromInventory);
        if (regles.Count == 0) return;
        var liste = Routage.Liste(fromInventory);
        // Ruled items are taken out of the item list itself, so StackAll and MoveAll cannot see
        // them.
        __state = liste.Where(i => regles.ContainsKey(i.m_gridPos)).ToList();
        foreach (var i in __state) liste.Remove(i);
    }

    private static Exception Finalizer(Exception __exception, Inventory fromInventory, List<ItemDrop.ItemData> __state)
    {
        // Put back in a Finalizer, so the items come back even if the transfer throws.
        if (__state != null && __state.Count > 0) Routage.Liste(fromInventory).AddRange(__state);
        return __exception;
    }
}

// Dropping an item onto a cell ruled for another item, or swapping out an item whose
// cell is ruled for something else, is refused with a message.
[HarmonyPatch(typeof(InventoryGrid), "DropItem")]
internal static class Depot_Patch
{
    /// <summary>
    /// Runs first, so other patches of DropItem see only drops that pass the rules.
    /// </summary>
    [HarmonyPriority(Priority.First)]
    private static bool Prefix(InventoryGrid __instance, Inventory fromInventory, ItemDrop.ItemData item, Vector2i pos, ref bool __result)
    {
        var sac = __instance.GetInventory();
        if (sac == null || item == null) return true;
        var regles = Regles.De(sac);
        Regle causeCible = null;
        if (regles.TryGetValue(pos, out var cible) && !Objets.Meme(item, cible.Objet)) causeCible = cible;
        var destination = sac.GetItemAt(pos.x, pos.y);
        // Swap case: the item already on the target would go to the source cell, which must accept
        // it under the source inventory's rule.
        if (causeCible == null && destination != null && destination != item
            && fromInventory != null && Regles.De(fromInventory).TryGetValue(item.m_gridPos, out var causeSource)
            && !Objets.Meme(destination, causeSource.Objet)) causeCible = causeSource;
        // Refusal reports the rule that caused it, the target's before the source's.
        if (causeCible == null) return true; // not refused by a rule

        Textes.Annoncer(Textes.Refus(causeCible.Objet));
        // The drop is reported as failed and the original never runs.
        __result = false;
        return false;
    }
}
