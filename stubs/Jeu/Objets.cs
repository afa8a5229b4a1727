// Stand-in des types du jeu : les objets (ItemDrop et ses données), les recettes, les pièces et les
// stations que le plug-in lit pour former ses familles, et les réglages globaux qu'il consulte.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    // Les piles posées au sol, que le ramassage automatique prend.
    public static readonly List<ItemDrop> AuSol = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Trophy, Tool, Fish, Misc }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Material;
            public float m_food, m_foodStamina, m_foodEitr;
            public bool m_teleportable = true;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;
        public bool m_cheated;
        public bool m_equipped;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        // L'info-bulle d'un objet : son nom traduit, sa description et sa pile.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            var loc = Localization.instance;
            string nom = loc != null ? loc.Localize(item.m_shared.m_name) : item.m_shared.m_name;
            string texte = nom + "\n" + (loc != null ? loc.Localize(item.m_shared.m_description) : item.m_shared.m_description);
            if (!crafting && item.m_shared.m_maxStackSize > 1)
                texte += "\n" + (stackOverride >= 0 ? stackOverride : item.m_stack) + "/" + item.m_shared.m_maxStackSize;
            return texte;
        }
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_upgraderResource;
    }

    public string m_name = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : Object
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(g => g != null && g.name == name);
}

public class DropTable
{
    public class DropData
    {
        public GameObject m_item;
    }

    public List<DropData> m_drops = new List<DropData>();
}

public class TreeLog : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class Plant : MonoBehaviour { }

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public bool m_useFuel;
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public class Fermenter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
}

public class Beehive : MonoBehaviour
{
    public ItemDrop m_honeyItem;
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient, Grausten }

    public MaterialType m_materialType;
}

public static class Game
{
    public static int m_worldLevel;
}

public static class PlayerProfile
{
    public static bool s_bypassCheatChecks;
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => x * 7919 + y;
    public override string ToString() => "(" + x + "," + y + ")";
}

public static class StringExtensionMethods
{
    // Un hachage qui ne change pas d'une exécution à l'autre.
    public static int GetStableHashCode(this string s)
    {
        unchecked
        {
            int h = 5381;
            foreach (char c in s) h = h * 33 ^ c;
            return h;
        }
    }
}
