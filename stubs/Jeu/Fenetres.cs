// Stand-in des types du jeu : la fenêtre d'inventaire (grilles du joueur et du coffre ouvert,
// panneau du joueur et son bouton « tout prendre »), les messages, les bulles, la traduction et les
// entrées du jeu.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    public Vector2i Position;
    public Image m_icon;
    public TMP_Text m_amount;
}

public class InventoryGrid : MonoBehaviour
{
    public const float Pas = 70f, Cote = 64f;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;
    public void SetInventory(Inventory inventory) => m_inventory = inventory;

    // Une case par emplacement, à une place connue ; l'icône et le nombre de chaque objet.
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int w = m_inventory?.GetWidth() ?? 0, h = m_inventory?.GetHeight() ?? 0;
        if (m_elements.Count != w * h)
        {
            foreach (var e in m_elements) Destroy(e.gameObject);
            m_elements.Clear();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var go = new GameObject("Element", typeof(RectTransform));
                    var rt = (RectTransform)go.transform;
                    rt.SetParent(transform, false);
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
                    rt.anchoredPosition = new Vector2(10 + x * Pas, -(10 + y * Pas));
                    rt.sizeDelta = new Vector2(Cote, Cote);
                    var e = go.AddComponent<InventoryElement>();
                    e.Position = new Vector2i(x, y);
                    var icone = new GameObject("icon", typeof(RectTransform), typeof(Image));
                    icone.transform.SetParent(rt, false);
                    e.m_icon = icone.GetComponent<Image>();
                    var nombre = new GameObject("amount", typeof(RectTransform), typeof(TextMeshProUGUI));
                    nombre.transform.SetParent(rt, false);
                    e.m_amount = nombre.GetComponent<TMP_Text>();
                    m_elements.Add(e);
                }
        }
        foreach (var e in m_elements)
        {
            var item = m_inventory.GetItemAt(e.Position.x, e.Position.y);
            e.m_icon.sprite = item?.m_shared.m_icons.FirstOrDefault();
            e.m_icon.enabled = item != null;
            e.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack.ToString() : "";
        }
    }

    public InventoryElement GetElement(int x, int y) => m_elements.FirstOrDefault(e => e.Position.x == x && e.Position.y == y);

    // La case sous le pointeur.
    public InventoryElement GetHoveredElement()
    {
        if (!gameObject.activeInHierarchy) return null;
        var p = ZInput.pointerPosition;
        return m_elements.FirstOrDefault(e => ((RectTransform)e.transform).RectEcran.Contains(p));
    }

    // Un objet lâché sur une case : dans la même grille, déplacé, empilé ou échangé ; venu d'un
    // autre inventaire, confié à MoveItemToThis.
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        if (fromInventory != m_inventory)
        {
            m_inventory.MoveItemToThis(fromInventory, item, amount, pos.x, pos.y);
            return true;
        }
        var ici = m_inventory.GetItemAt(pos.x, pos.y);
        if (ici == item) return true;
        if (ici == null) item.m_gridPos = pos;
        else if (ici.m_shared.m_name == item.m_shared.m_name && ici.m_stack + item.m_stack <= ici.m_shared.m_maxStackSize)
        {
            ici.m_stack += item.m_stack;
            m_inventory.GetAllItems().Remove(item);
        }
        else
        {
            ici.m_gridPos = item.m_gridPos;
            item.m_gridPos = pos;
        }
        m_inventory.Changed();
        return true;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public InventoryGrid m_playerGrid;
    public Transform m_player;
    public Transform m_container;
    public Button m_takeAllButton;
    private InventoryGrid m_containerGrid;
    private Container m_currentContainer;
    private bool m_visible;

    public InventoryGrid ContainerGrid => m_containerGrid;
    public Container GetContainer() => m_currentContainer;
    public static bool IsVisible() => instance != null && instance.m_visible;

    private static RectTransform Panneau(string nom, Transform pere, Vector2 position, Vector2 taille)
    {
        var rt = (RectTransform)new GameObject(nom, typeof(RectTransform)).transform;
        rt.SetParent(pere, false);
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = position;
        rt.sizeDelta = taille;
        return rt;
    }

    // Le panneau du joueur et sa grille, le panneau du coffre, sa grille et son bouton « tout prendre ».
    private void Awake()
    {
        instance = this;
        m_player = Panneau("Player", transform, new Vector2(100, -150), new Vector2(8 * InventoryGrid.Pas + 20, 4 * InventoryGrid.Pas + 20));
        // Le fond de bois du panneau : une image vide à la place de l'art du jeu.
        m_player.gameObject.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(8, 8) { name = "woodpanel_playerinventory" }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
        m_playerGrid = Panneau("PlayerGrid", m_player, Vector2.zero, ((RectTransform)m_player).sizeDelta).gameObject.AddComponent<InventoryGrid>();
        m_container = Panneau("Container", transform, new Vector2(100, -600), new Vector2(8 * InventoryGrid.Pas + 20, 4 * InventoryGrid.Pas + 20));
        m_containerGrid = Panneau("ContainerGrid", m_container, Vector2.zero, ((RectTransform)m_container).sizeDelta).gameObject.AddComponent<InventoryGrid>();
        m_container.gameObject.SetActive(false);

        var bouton = Panneau("TakeAll", m_container, new Vector2(0, 40), new Vector2(150, 30)).gameObject;
        bouton.AddComponent<Image>();
        m_takeAllButton = bouton.AddComponent<Button>();
        var bulle = bouton.AddComponent<UITooltip>();
        bulle.m_text = "$inventory_takeall";
        bulle.m_tooltipPrefab = new GameObject("InventoryTooltip");
        var indice = new GameObject("KeyHint", typeof(RectTransform));
        indice.transform.SetParent(bouton.transform, false);
        bouton.AddComponent<UIGamePad>().m_hint = indice;
        var texte = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Localize));
        texte.transform.SetParent(bouton.transform, false);
        texte.GetComponent<TMP_Text>().text = Localization.instance?.Localize("$inventory_takeall") ?? "$inventory_takeall";
        m_takeAllButton.onClick.AddListener(() => { if (m_currentContainer != null) Player.m_localPlayer.GetInventory().MoveAll(m_currentContainer.GetInventory()); });
    }

    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        m_containerGrid.SetInventory(container?.GetInventory());
        m_container.gameObject.SetActive(container != null);
        m_playerGrid.SetInventory(Player.m_localPlayer?.GetInventory());
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_containerGrid.SetInventory(null);
        m_container.gameObject.SetActive(false);
    }

    // La fenêtre redessine ses grilles à chaque image tant qu'elle est ouverte ; son bouton
    // (« Inventory ») ou Échap, lus par ZInput, la ferment.
    private void Update()
    {
        if (!m_visible) return;
        if (ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            return;
        }
        m_playerGrid.UpdateGui(Player.m_localPlayer, null);
        if (m_currentContainer != null) m_containerGrid.UpdateGui(Player.m_localPlayer, null);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly List<string> Messages = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        // Only TopLeft messages are kept, translated, in Messages. A Center message is dropped
        // here, whereas the game shows it in the middle of the screen.
        if (type == MessageType.TopLeft) Messages.Add(Localization.instance != null ? Localization.instance.Localize(text) : text);
    }
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";
}

/// <summary>
/// This stub component does nothing, which is why the take-all label is set by hand in Awake. The
/// game's Localize component translates its text itself.
/// </summary>
public class Localize : MonoBehaviour { }

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

public class Localization
{
    public static Localization instance;
    // La table du jeu ; nulle tant qu'aucune langue n'est chargée.
    private static Dictionary<string, string> m_translations;
    private string m_language = "English";

    public Localization(string langue, Dictionary<string, string> table)
    {
        m_language = langue;
        m_translations = table;
        instance = this;
    }

    public string GetSelectedLanguage() => m_language;
    /// <summary>
    /// Only the language name changes here and the translation table stays as loaded. The game
    /// loads the new language's texts when the language is set.
    /// </summary>
    public void SetLanguage(string langue) => m_language = langue;
    public void RemoveTextFromCache(TMP_Text text) { }

    // Chaque jeton « $... » connu est remplacé par son texte ; un jeton inconnu reste tel quel.
    public string Localize(string text) =>
        System.Text.RegularExpressions.Regex.Replace(text ?? "", @"\$[A-Za-z0-9_]+",
            m => m_translations != null && m_translations.TryGetValue(m.Value.Substring(1), out var t) ? t : m.Value);
}

public class ZInput
{
    public static ZInput instance = new ZInput();
    /// <summary>
    /// Only these three buttons are bound in this stub, so any other button name is never reported
    /// as pressed.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> Boutons = new Dictionary<string, KeyCode>
    {
        ["Use"] = KeyCode.E, ["Inventory"] = KeyCode.Tab, ["JoyButtonA"] = KeyCode.Space,
    };

    public static Vector2 pointerPosition => Input.mousePosition;
    public string GetBoundKeyString(string name, bool emptyNoneKey = false) => Boutons.TryGetValue(name, out var k) ? k.ToString() : "";
    public static bool GetButtonDown(string name) => Boutons.TryGetValue(name, out var k) && Input.GetKeyDown(k);
    public static bool GetButton(string name) => Boutons.TryGetValue(name, out var k) && Input.GetKey(k);
    /// <summary>
    /// Always false in this stub, so no button release is ever seen. The game reports the frame in
    /// which a bound button is released.
    /// </summary>
    public static bool GetButtonUp(string name) => false;
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;
    private void Awake() => instance = this;
    public bool HasFocus() => m_focus;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}
