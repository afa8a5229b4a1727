// Stand-in du mod des cases d'inventaire : seulement ce que le plug-in appelle ou patche, sous
// ces noms, chacun faisant son petit travail pour de vrai. Le mod tient deux cases spéciales (la
// dernière colonne des deux premières rangées), que sa barre rapide ne fait pas tourner.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace InventorySlots
{
    [BepInPlugin("sighsorry.InventorySlots", "InventorySlots", "1.0.0")]
    public class InventorySlotsPlugin : BaseUnityPlugin
    {
        // Les objets que le mod protège lui-même (ses favoris).
        public static readonly HashSet<ItemDrop.ItemData> Proteges = new HashSet<ItemDrop.ItemData>();

        public static bool TryGetSlotAtGridPos(Inventory inventory, Vector2i pos, out string slot)
        {
            slot = pos.x == inventory.GetWidth() - 1 && pos.y >= 0 && pos.y < 2 ? "utility" + pos.y : null;
            return slot != null;
        }

        public static int GetUsableRegularRows(Player player) => player.GetInventory().GetHeight();

        public static bool IsUsableRegularCell(Inventory inventory, Player player, Vector2i pos) => !TryGetSlotAtGridPos(inventory, pos, out _);

        // La barre rapide : les deux premières rangées échangent leurs objets, cases spéciales à part.
        public static void HandleHotbarSwitch(Player player)
        {
            var inv = player.GetInventory();
            foreach (var item in inv.GetAllItems())
                if (item.m_gridPos.y < 2 && !TryGetSlotAtGridPos(inv, item.m_gridPos, out _))
                    item.m_gridPos = new Vector2i(item.m_gridPos.x, 1 - item.m_gridPos.y);
            inv.Changed();
        }

        // Les cases où ses actions (tri, rangement) agissent : toutes les cases ordinaires.
        public static List<Vector2i> GetPlayerActionSlots(Inventory inventory, bool includeHotbar)
        {
            var cases = new List<Vector2i>();
            for (int y = includeHotbar ? 0 : 1; y < inventory.GetHeight(); y++)
                for (int x = 0; x < inventory.GetWidth(); x++)
                    if (!TryGetSlotAtGridPos(inventory, new Vector2i(x, y), out _)) cases.Add(new Vector2i(x, y));
            return cases;
        }

        // Le tri : les objets à trier des cases permises, par nom puis par pile, reposés dans l'ordre
        // de ces cases.
        public static void SortInventoryInternal(Inventory inventory, List<Vector2i> allowedSlots, Func<ItemDrop.ItemData, bool> shouldSort)
        {
            var items = inventory.GetAllItems().Where(i => allowedSlots.Contains(i.m_gridPos) && (shouldSort == null || shouldSort(i)))
                .OrderBy(i => i.m_shared.m_name).ThenByDescending(i => i.m_stack).ToList();
            var libres = allowedSlots.Where(p => !inventory.GetAllItems().Any(i => i.m_gridPos == p && !items.Contains(i))).ToList();
            for (int k = 0; k < items.Count && k < libres.Count; k++) items[k].m_gridPos = libres[k];
            inventory.Changed();
        }

        public static bool IsFavoriteProtected(Inventory inventory, ItemDrop.ItemData item) => Proteges.Contains(item);

        // Une pile vers un coffre, dans sa première case vide depuis le haut ; le nombre déplacé.
        public static int MoveItemToContainerTopFirst(Player player, Inventory sourceInventory, Inventory targetInventory, ItemDrop.ItemData source)
        {
            if (source == null || player.IsItemEquiped(source)) return 0;
            var pos = targetInventory.FindEmptySlot(true);
            if (pos.x < 0 || !targetInventory.AddItem(source, source.m_stack, pos.x, pos.y, false)) return 0;
            int n = source.m_stack;
            sourceInventory.RemoveItem(source);
            return n;
        }

        // Le rangement rapide : chaque candidat non protégé que le coffre tient déjà y est ajouté ; le
        // nombre de piles déplacées.
        public static int QuickStackItemsIntoContainer(Player player, Inventory playerInventory, Inventory containerInventory, List<ItemDrop.ItemData> candidates)
        {
            int n = 0;
            foreach (var item in candidates.ToList())
            {
                if (!player.IsItemEquiped(item) && !IsFavoriteProtected(playerInventory, item)
                    && containerInventory.GetAllItems().Any(i => i.m_shared.m_name == item.m_shared.m_name)
                    && containerInventory.Prendre(playerInventory, item, item.m_stack) > 0) n++;
            }
            return n;
        }
    }
}
