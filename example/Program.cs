// L'hôte : charge le plug-in comme le chargeur de mods, crée le petit monde, puis change chaque
// commande lue sur l'entrée standard (une par ligne) en ce que fait un joueur, et écrit ce que le
// jeu montrerait.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;

public static class Programme
{
    /// <summary>
    /// Every number in a command is parsed with this culture, so "0.5" reads the same on any
    /// machine and alpha values print with a dot.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static void Ecrire(string s) => System.Console.WriteLine(s);

    /// <summary>
    /// The command line only decides whether the two other mods are loaded; SlotLock is always
    /// added. Charger still creates a dependency before what depends on it, whatever the order of
    /// this list.
    /// </summary>
    public static void Main(string[] args)
    {
        var assemblages = new List<string>();
        if (args.Contains("--mods")) assemblages.AddRange(new[] { "InventorySlots", "OttoStash" });
        assemblages.Add("SlotLock");
        Chainloader.Charger(assemblages.ToArray());
        Ecrire("loaded: " + string.Join(", ", Chainloader.PluginInfos.Keys));
        // This lookup is outside the command loop's try. If SlotLock is not in PluginInfos, the
        // KeyNotFoundException ends the run here.
        var plugin = Chainloader.PluginInfos[SlotLock.Plugin.PluginGUID].Instance;
        Ecrire($"patched methods: {HarmonyLib.Harmony.GetAllPatchedMethods().Count()}; on the plug-in's object: "
            + string.Join(", ", plugin.gameObject.GetComponentsInChildren<MonoBehaviour>().Select(c => c.GetType().Name)));
        Monde.Creer();
        Moteur.Image();
        string ligne;
        // Reads until standard input ends. Blank lines and lines starting with # are skipped
        // without echo. An exception from any command becomes a "!" line, so later commands still
        // run.
        while ((ligne = System.Console.ReadLine()) != null)
        {
            ligne = ligne.Trim();
            if (ligne.Length == 0 || ligne.StartsWith("#")) continue;
            Ecrire("> " + ligne);
            try { Executer(ligne); }
            catch (Exception e) { Ecrire("! " + e.Message); }
        }
    }

    /// <summary>
    /// Maps the inventory names used in commands; any other name throws, and the loop prints the
    /// message.
    /// </summary>
    private static Inventory InventaireDe(string nom) => nom switch
    {
        "player" => Player.m_localPlayer.GetInventory(),
        "chest" => Monde.Coffre.GetInventory(),
        "remote" => Monde.CoffreDistant.GetInventory(),
        _ => throw new ArgumentException("player, chest or remote: " + nom),
    };

    /// <summary>
    /// Any name other than "player", even a misspelt one, picks the container grid.
    /// </summary>
    private static InventoryGrid GrilleDe(string nom) => nom == "player" ? InventoryGui.instance.m_playerGrid : InventoryGui.instance.ContainerGrid;

    /// <summary>
    /// The four short names give the left-hand modifier keys and Escape. Anything else is parsed as
    /// a KeyCode name ignoring case, and an unknown name throws.
    /// </summary>
    private static KeyCode Touche(string nom) => nom.ToLowerInvariant() switch
    {
        "shift" => KeyCode.LeftShift, "ctrl" => KeyCode.LeftControl, "alt" => KeyCode.LeftAlt,
        "esc" => KeyCode.Escape, _ => (KeyCode)Enum.Parse(typeof(KeyCode), nom, true),
    };

    private static void Executer(string ligne)
    {
        // m holds the words; reste keeps the rest of the line after the command word with its
        // inner spaces. For example, click "Take all" right gives reste "Take all" right for
        // Cliquer.
        var m = ligne.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string reste = ligne.Substring(m[0].Length).Trim();
        // A missing argument throws IndexOutOfRangeException and a non-number throws
        // FormatException; the loop prints both.
        int N(int i) => int.Parse(m[i], Inv);
        var gui = InventoryGui.instance;
        switch (m[0])
        {
            case "open":
                // "open" alone shows the player's inventory with no container, "open remote" shows
                // the distant chest, and any other word shows the near chest.
                gui.Show(m.Length > 1 ? (m[1] == "remote" ? Monde.CoffreDistant : Monde.Coffre) : null);
                Moteur.Image();
                break;
            case "close": gui.Hide(); Moteur.Image(); break;
            case "reset":
                Monde.Remettre();
                Moteur.Attendre(3);
                break;
            case "hover":
                {
                    // This is null when the grid has no element at that cell. Elements exist only
                    // after the window's Update has run UpdateGui for that grid.
                    var e = GrilleDe(m[1]).GetElement(N(2), N(3)) ?? throw new ArgumentException("no such slot on screen");
                    Moteur.Survoler((RectTransform)e.transform);
                    break;
                }
            case "key":
                {
                    // The last key is the main one and the others are held as modifiers:
                    // "ctrl+shift+K" presses K while LeftControl and LeftShift are held.
                    var touches = m[1].Split('+').Select(Touche).ToArray();
                    Moteur.Presser(touches[^1], touches[..^1]);
                    break;
                }
            case "wait": Moteur.Attendre(m.Length > 1 ? N(1) : 1); break;
            case "set": Regler(reste); Moteur.Image(); break;
            case "language": Localization.instance.SetLanguage(m[1]); Moteur.Image(); break;
            case "grids":
                if (!InventoryGui.IsVisible()) { Ecrire("inventory window: closed"); break; }
                Grille("player", gui.m_playerGrid);
                // The chest grid is listed only while a container is open.
                if (gui.GetContainer() != null) Grille("chest", gui.ContainerGrid);
                break;
            case "tooltip":
                {
                    var item = InventaireDe(m[1]).GetItemAt(N(2), N(3)) ?? throw new ArgumentException("empty slot");
                    Ecrire(ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, item.m_worldLevel, -1, false));
                    break;
                }
            case "messages":
                foreach (var s in MessageHud.instance.Messages) Ecrire("message: " + s);
                // Messages are cleared after printing, so each one is shown by a single messages
                // command.
                MessageHud.instance.Messages.Clear();
                break;
            case "data":
                foreach (var kv in Player.m_localPlayer.m_customData) Ecrire($"player {kv.Key} = {kv.Value}");
                // Both chests are read whatever is open, from the SlotLock_Grid string in each
                // one's ZDO.
                foreach (var (nom, c) in new[] { ("chest", Monde.Coffre), ("remote", Monde.CoffreDistant) })
                    Ecrire($"{nom} SlotLock_Grid = {c.GetComponent<ZNetView>().GetZDO().GetString("SlotLock_Grid")}");
                break;
            // The echo repeats the count as typed, not as parsed.
            case "drop": Monde.Jeter(m[1], N(2)); Ecrire($"on the ground: {m[1]} x{m[2]}"); break;
            case "pickup":
                Player.m_localPlayer.AutoPickup(Moteur.Pas);
                Moteur.Image();
                Ecrire("left on the ground: " + (ItemDrop.AuSol.Count == 0 ? "nothing" : string.Join(", ", ItemDrop.AuSol.Select(d => Nom(d.m_itemData) + " x" + d.m_itemData.m_stack))));
                break;
            // With no container open, GetContainer() is null and the loop prints the
            // NullReferenceException message.
            case "stackall": gui.GetContainer().GetInventory().StackAll(Player.m_localPlayer.GetInventory(), true); Moteur.Image(); break;
            case "takeall": gui.m_takeAllButton.Cliquer(); Moteur.Image(); break;
            case "drag":
                {
                    var source = InventaireDe(m[1]);
                    var item = source.GetItemAt(N(2), N(3)) ?? throw new ArgumentException("empty slot");
                    // m[1] to m[3] give the source inventory and cell, m[4] the target grid, and
                    // m[5] and m[6] its cell. The whole stack is dropped.
                    bool fait = GrilleDe(m[4]).DropItem(source, item, item.m_stack, new Vector2i(N(5), N(6)));
                    Ecrire(fait ? "dropped" : "refused");
                    Moteur.Image();
                    break;
                }
            case "add":
                {
                    var item = Monde.Objet(m[1], N(2));
                    bool fait = Player.m_localPlayer.GetInventory().AddItem(item, new Vector2i(N(3), N(4)));
                    Ecrire(fait ? "added" : "not added");
                    Moteur.Image();
                    break;
                }
            case "screen":
                // Un texte détouré est tracé plusieurs fois de suite : il n'est écrit qu'une fois.
                Trace avant = null;
                // Text traces are always kept, while texture traces whose name starts with
                // SlotLock_ are left out.
                foreach (var t in GUI.Traces.Where(t => !t.Texture || !t.Texte.StartsWith("SlotLock_")))
                {
                    // A trace is printed unless it repeats the previous trace's text within 4
                    // units of its centre. For example, the same label drawn at (100,200) and then
                    // (101,201), about 1.4 apart, prints once.
                    if (avant == null || avant.Texte != t.Texte || Vector2.Distance(avant.Place.center, t.Place.center) > 4f) Ecrire("  " + t);
                    avant = t;
                }
                // Le voile du plug-in, une image de l'interface retenue, tant qu'il est montré.
                if (Monde.Racine.transform.Find("SlotLock_Voile") is { } voile && voile.gameObject.activeSelf)
                    Ecrire("  overlay alpha " + voile.GetComponent<Image>().color.a.ToString("0.##", Inv));
                break;
            case "mouse": Moteur.Souris = new Vector2(float.Parse(m[1], Inv), float.Parse(m[2], Inv)); Moteur.Image(); break;
            case "click": Cliquer(reste); break;
            case "type": Moteur.Taper(reste); break;
            case "backspace": Moteur.Taper("\b"); break;
            case "wheel": Moteur.Molette(float.Parse(m[1], Inv)); break;
            case "helpbutton":
                {
                    // Transform.Find with a plain name only looks among the player panel's direct
                    // children. A missing button or a false result from Cliquer gives the second
                    // message.
                    var b = gui.m_player.Find("SlotLock_Aide")?.GetComponent<Button>();
                    Ecrire(b != null && b.Cliquer() ? "help button clicked" : "no help button to click");
                    Moteur.Image();
                    break;
                }
            // The whole word array is passed on, and Mods.Executer checks that the needed mod was
            // loaded.
            case "hotbar": case "sort": case "tocontainer": case "quickstack": case "store": Mods.Executer(m); Moteur.Image(); break;
            default: throw new ArgumentException("unknown command");
        }
    }

    private static string Nom(ItemDrop.ItemData item) => Localization.instance.Localize(item.m_shared.m_name);

    // « Section.Clé valeur », comme dans le fichier de réglages, pour n'importe quel plug-in chargé.
    private static void Regler(string texte)
    {
        // Goes through every loaded plug-in's entries and stops at the first "Section.Key value"
        // match. For example, set Sec.Key 5 hands "5" to SetSerializedValue and prints the value
        // as stored, after any range clamp.
        foreach (var info in Chainloader.PluginInfos.Values)
            foreach (var kv in info.Instance.Config)
            {
                string nom = kv.Key.Section + "." + kv.Key.Key;
                // The space after the name keeps A.B from matching a line meant for A.BC, and a
                // line with no value matches nothing.
                if (!texte.StartsWith(nom + " ")) continue;
                kv.Value.SetSerializedValue(texte.Substring(nom.Length + 1));
                Ecrire($"{nom} = {kv.Value.BoxedValue}");
                return;
            }
        // Reached only when no entry of any plug-in matched.
        throw new ArgumentException("no such setting");
    }

    // Un clic : à un point (« 100 200 »), sur un texte tracé (« "Close" ») ou sur une icône
    // d'objet (« icon Wood »), suivi au besoin de right ou middle.
    private static void Cliquer(string texte)
    {
        // 0 is the left button, 1 right and 2 middle. The suffix is cut off before the target is
        // read.
        int bouton = texte.EndsWith(" right") ? 1 : texte.EndsWith(" middle") ? 2 : 0;
        if (bouton > 0) texte = texte.Substring(0, texte.LastIndexOf(' '));
        Vector2 point;
        if (texte.StartsWith("\""))
        {
            string cherche = texte.Trim('"');
            // An exact text match wins over a partial one; among several matches, the last trace
            // in the list is used.
            var t = GUI.Traces.LastOrDefault(x => !x.Texture && x.Texte == cherche) ?? GUI.Traces.LastOrDefault(x => !x.Texture && x.Texte.Contains(cherche))
                ?? throw new ArgumentException("nothing drawn says " + cherche);
            point = t.Place.center;
        }
        else if (texte.StartsWith("icon "))
        {
            string cherche = texte.Substring(5);
            // Icons are matched by exact name only.
            var t = GUI.Traces.LastOrDefault(x => x.Texture && x.Texte == cherche) ?? throw new ArgumentException("no icon " + cherche);
            point = t.Place.center;
        }
        else
        {
            // Otherwise the target is two numbers separated by one space, parsed invariantly;
            // fewer than two throws.
            var p = texte.Split(' ');
            point = new Vector2(float.Parse(p[0], Inv), float.Parse(p[1], Inv));
        }
        Ecrire($"click at {point}");
        Moteur.Cliquer(point, bouton);
    }

    // Chaque case : son objet et son nombre, et les marques que le plug-in y a mises.
    private static void Grille(string nom, InventoryGrid grille)
    {
        var inv = grille.GetInventory();
        Ecrire($"{nom} ({inv.GetWidth()}x{inv.GetHeight()}):");
        // Cells go row by row, left to right. A cell with no item and no active mark prints
        // nothing.
        for (int y = 0; y < inv.GetHeight(); y++)
            for (int x = 0; x < inv.GetWidth(); x++)
            {
                var item = inv.GetItemAt(x, y);
                var marques = new List<string>();
                var e = grille.GetElement(x, y);
                // Each mark is a named child of the cell's element. A missing or inactive child
                // adds nothing, and a cell with no element has no marks.
                foreach (var (fils, mot) in new[] { ("SlotLock_Cadre", "frame"), ("SlotLock_Fantome", "ghost"), ("SlotLock_Embleme", "emblem"), ("SlotLock_Badge", "badge") })
                {
                    var t = e?.transform.Find(fils);
                    if (t == null || !t.gameObject.activeSelf) continue;
                    var image = t.GetComponent<Image>();
                    // The frame is reported by colour. The ghost is reported by sprite name, or
                    // "hidden" when its Image is disabled, followed by its alpha. The emblem and
                    // badge are reported by sprite name.
                    marques.Add(fils == "SlotLock_Cadre" ? $"frame {image.color}"
                        : fils == "SlotLock_Fantome" ? $"ghost {(image.enabled ? image.sprite?.name : "hidden")} alpha {image.color.a.ToString("0.##", Inv)}"
                        : $"{mot} {image.sprite?.name}");
                }
                if (item == null && marques.Count == 0) continue;
                // For example, "  (1,0) empty  [ghost hidden alpha 0.5]" is a cell holding only a
                // ghost mark.
                Ecrire($"  ({x},{y}) {(item == null ? "empty" : Nom(item) + " x" + item.m_stack)}{(marques.Count > 0 ? "  [" + string.Join("; ", marques) + "]" : "")}");
            }
    }
}
