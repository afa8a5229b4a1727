// Stand-in des types du jeu : l'inventaire et le joueur. Chaque geste passe par les méthodes
// publiques que le plug-in patche (AddItem, FindFreeStackItem, FindEmptySlot, CanAddItem,
// ContainsItemByName, Changed...), pour que ses règles s'y appliquent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool ContainsItemByName(string name) => m_inventory.Any(i => i.m_shared.m_name == name);
    public bool HaveItem(string name, bool matchWorldLevel = true) => m_inventory.Any(i => i.m_shared.m_name == name);

    public void Changed(bool a = false, bool b = false) => m_onChanged?.Invoke();

    // Une pile du même objet qui a encore de la place.
    public ItemDrop.ItemData FindFreeStackItem(string name, int quality, float worldLevel) =>
        m_inventory.FirstOrDefault(i => i.m_shared.m_name == name && i.m_quality == quality && i.m_worldLevel == worldLevel
            && i.m_stack < i.m_shared.m_maxStackSize);

    // La première case vide, depuis le haut ou depuis le bas ; (-1, -1) s'il n'y en a pas.
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int i = 0; i < m_height; i++)
        {
            int y = topFirst ? i : m_height - 1 - i;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    // La place : les piles du même objet qui ne sont pas pleines, puis les cases vides.
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int max = item.m_shared.m_maxStackSize;
        int place = m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality)
            .Sum(i => Math.Max(0, max - i.m_stack));
        int vides = m_width * m_height - m_inventory.Count;
        return place + vides * max >= stack;
    }

    // Comme le jeu : une pile libre du même objet d'abord, puis une case vide. Ce qui ne tient pas
    // reste sur l'objet (m_stack), et l'ajout répond faux.
    public bool AddItem(ItemDrop.ItemData item)
    {
        int max = item.m_shared.m_maxStackSize;
        while (item.m_stack > 0 && max > 1)
        {
            var pile = FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
            if (pile == null) break;
            int n = Math.Min(item.m_stack, max - pile.m_stack);
            pile.m_stack += n;
            item.m_stack -= n;
        }
        while (item.m_stack > 0)
        {
            var pos = FindEmptySlot(true);
            if (pos.x < 0)
            {
                Changed();
                return false;
            }
            if (item.m_stack <= max)
            {
                // Le reste entre tel quel : c'est l'objet lui-même qui est posé.
                item.m_gridPos = pos;
                m_inventory.Add(item);
                break;
            }
            var part = item.Clone();
            part.m_stack = max;
            part.m_gridPos = pos;
            m_inventory.Add(part);
            item.m_stack -= max;
        }
        Changed();
        return true;
    }

    // À une case donnée : vide, ou une pile du même objet qui a la place de tout ; sinon rien.
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos) => AddItem(item, item.m_stack, pos.x, pos.y, false);

    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool isWorldLevelIgnored = false)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height || amount <= 0 || amount > item.m_shared.m_maxStackSize) return false;
        var ici = GetItemAt(x, y);
        if (ici == null)
        {
            var copie = item.Clone();
            copie.m_stack = amount;
            copie.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copie);
            Changed();
            return true;
        }
        if (ici.m_shared.m_name != item.m_shared.m_name || ici.m_quality != item.m_quality || ici.m_stack + amount > ici.m_shared.m_maxStackSize)
            return false;
        ici.m_stack += amount;
        Changed();
        return true;
    }

    // Une part d'un objet d'un autre inventaire, ajoutée comme le jeu ajoute : ce qui est entré
    // quitte l'inventaire d'origine. Le nombre entré.
    public int Prendre(Inventory depuis, ItemDrop.ItemData item, int nombre)
    {
        var part = item.Clone();
        part.m_stack = nombre;
        int entres = AddItem(part) ? nombre : nombre - part.m_stack;
        if (entres > 0) depuis.RemoveItem(item, entres);
        return entres;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool ok = m_inventory.Remove(item);
        Changed();
        return ok;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    // « Placer les piles » : ce coffre prend, de l'inventaire donné, les objets qu'il contient déjà.
    public void StackAll(Inventory fromInventory, bool message)
    {
        int n = 0;
        foreach (var item in fromInventory.GetAllItems().ToList())
        {
            if (!item.m_equipped && ContainsItemByName(item.m_shared.m_name) && Prendre(fromInventory, item, item.m_stack) > 0) n++;
        }
        if (message && n > 0) MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$msg_stackall " + n);
        Changed();
        fromInventory.Changed();
    }

    // « Tout prendre » : chaque objet à sa place d'abord, puis n'importe où.
    public void MoveAll(Inventory fromInventory)
    {
        foreach (var item in fromInventory.GetAllItems().ToList())
            if (AddItem(item, item.m_stack, item.m_gridPos.x, item.m_gridPos.y, false)) fromInventory.RemoveItem(item);
        foreach (var item in fromInventory.GetAllItems().ToList()) Prendre(fromInventory, item, item.m_stack);
        Changed();
        fromInventory.Changed();
    }

    // Un objet d'un autre inventaire posé à une case : ajouté, empilé, ou échangé avec l'occupant.
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || !fromInventory.ContainsItem(item)) return;
        amount = Math.Min(amount, item.m_stack);
        var ici = GetItemAt(x, y);
        if (ici != null && ici.m_shared.m_name != item.m_shared.m_name && amount == item.m_stack)
        {
            // Échange : l'occupant part à la case d'origine de l'objet.
            var origine = item.m_gridPos;
            m_inventory.Remove(ici);
            fromInventory.RemoveItem(item);
            ici.m_gridPos = origine;
            fromInventory.GetAllItems().Add(ici);
            AddItem(item, amount, x, y, false);
        }
        else if (AddItem(item, amount, x, y, false)) fromInventory.RemoveItem(item, amount);
        Changed();
        fromInventory.Changed();
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public HashSet<string> m_knownMaterial = new HashSet<string>();
    public long m_playerID = 1;
    public bool m_dead;
    private Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_localPlayer = this;
    }

    public Inventory GetInventory() => m_inventory;
    public long GetPlayerID() => m_playerID;
    public bool IsDead() => m_dead;
    public bool IsMaterialKnown(string name) => m_knownMaterial.Contains(name);
    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && item.m_equipped;

    // Le ramassage automatique : chaque pile au sol dont une part au moins tient est ajoutée ; ce
    // qui ne tient pas reste au sol.
    public void AutoPickup(float dt)
    {
        foreach (var drop in ItemDrop.AuSol.ToList())
        {
            var item = drop.m_itemData;
            if (!m_inventory.CanAddItem(item, 1)) continue;
            m_inventory.AddItem(item);
            if (item.m_stack <= 0 || m_inventory.ContainsItem(item))
            {
                ItemDrop.AuSol.Remove(drop);
                Destroy(drop.gameObject);
            }
        }
    }
}
