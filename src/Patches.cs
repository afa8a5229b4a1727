/*
 * Draws markers on the slots of the player's grid and the open container grid, turns a key press
 * on the hovered slot into a rule change, and finds which slot lies under the pointer. After each
 * grid redraw, the Harmony postfix on UpdateGui reads the rules for that grid's inventory. It
 * gives each slot either its own rule or the whole-inventory rule, then adds, shows or hides named
 * child images on the slot. Key presses go through Commandes, which asks Survol for the hovered
 * element and its grid, then either cycles that slot's rule or opens the chooser. The m_elements
 * accessor is shared by the postfix and the hover lookup, and sprites are built once and cached in
 * static fields.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SlotLock
{
    // Marques des cases de l'inventaire du joueur et du coffre ouvert. Les « fils » dessinés par
    // ce mod sont retrouvés par leur nom.
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    internal static class Marques
    {
        /// <summary>
        /// Built once by Cadre, then reused by every frame child of every slot.
        /// </summary>
        private static Sprite cadre;
        /// <summary>
        /// Embedded sprites keyed by resource name; an entry whose sprite Unity has destroyed is
        /// loaded again on the next request.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Images = new Dictionary<string, Sprite>();

        /// <summary>
        /// Reads the grid's private element list; Survol also uses it to tell which grid owns a
        /// hovered element.
        /// </summary>
        internal static readonly AccessTools.FieldRef<InventoryGrid, List<InventoryElement>> Elements =
            AccessTools.FieldRefAccess<InventoryGrid, List<InventoryElement>>("m_elements");

        private static void Postfix(InventoryGrid __instance)
        {
            InventoryGui gui = InventoryGui.instance;
            // Only the player's grid and the open container grid get markers; any other grid
            // redraw is left untouched.
            if (gui == null || (__instance != gui.m_playerGrid && __instance != gui.ContainerGrid))
            {
                return;
            }
            Inventory inv = __instance.GetInventory();
            Dictionary<Vector2i, Regle> propres = Regles.Propres(inv);
            Regle global = Regles.Global(inv);
            // The width turns a position into a flat index (y * width + x); with no inventory it
            // falls back to 1, only so that the product stays defined.
            int largeur = inv != null ? inv.GetWidth() : 1;
            foreach (InventoryElement e in Elements(__instance))
            {
                if (e == null)
                {
                    continue;
                }
                // A slot's own rule wins over the whole-inventory rule, and the flag passed next
                // is true only when the shown rule came from the whole inventory.
                Regle propre = propres.TryGetValue(e.Position, out Regle r) ? r : null;
                // Flat index example: width 8 and position (3,2) give 2*8+3 = 19.
                Habiller(e, propre ?? global, inv, propre == null && global != null, e.Position.y * largeur + e.Position.x);
            }
        }

        /// <summary>
        /// All four children are requested on every redraw, so Fils hides any child that is no
        /// longer wanted instead of leaving it from an earlier state.
        /// </summary>
        private static void Habiller(InventoryElement e, Regle r, Inventory inv, bool coffreEntier, int rang)
        {
            // A slot counts as filled only when it has a rule and an item lies at its position;
            // the inventory is read only when a rule is present.
            bool remplie = r != null && inv.GetItemAt(e.Position.x, e.Position.y) != null;
            // The mode's integer value, 0 without a rule, picks the embedded emblem and badge
            // images by name.
            int mode = r != null ? (int)r.Mode : 0;
            // The ghost of the expected item shows only in an empty ruled slot, inset to 10–90% of
            // the slot and placed behind the item icon.
            Image fantome = Fils(e, "SlotLock_Fantome", r != null && !remplie, 0.10f, 0.9f, true);
            if (fantome != null)
            {
                // For a category, the slot's flat index times 1.4 is passed along, e.g. index 19
                // gives 26.6; for an item, the item's own icon is used.
                Sprite sprite = r.Categorie ? Categories.Icone(r.Objet, rang * 1.4f) : Objets.Icone(r.Objet);
                if (fantome.sprite != sprite)
                {
                    fantome.sprite = sprite;
                }
                // With no sprite the ghost is disabled, since an Image with a null sprite would
                // draw a plain white square.
                fantome.enabled = sprite != null;
                // The configured opacity is clamped to 0..1 and cut to 80% for a whole-inventory
                // rule: 0.35 becomes 0.28.
                fantome.color = new Color(1f, 1f, 1f,
                    Mathf.Clamp01(Plugin.GhostOpacity.Value) * (coffreEntier ? 0.8f : 1f));
            }
            // The emblem shows only on an empty slot that has its own rule.
            Image embl = Fils(e, "SlotLock_Embleme", r != null && !remplie && !coffreEntier, 0.17f, 0.83f);
            if (embl != null)
            {
                embl.sprite = Embarquee("embleme_" + mode);
            }
            // The badge sits in the slot's upper-right area and shows only on a filled slot that
            // has its own rule.
            Image badge = Fils(e, "SlotLock_Badge", remplie && !coffreEntier, 0.58f, 0.98f);
            if (badge != null)
            {
                badge.sprite = Embarquee("badge_" + mode);
            }
            // The frame marks every ruled slot, whether the rule is the slot's own or the whole
            // inventory's.
            Image c = Fils(e, "SlotLock_Cadre", r != null, 0f, 1f);
            if (c != null)
            {
                // A null sprite means Fils has just created this frame, so the sliced setup and
                // the one-pixel inset happen only once.
                if (c.sprite == null)
                {
                    c.sprite = Cadre();
                    // Sliced drawing with Cadre's 4-pixel borders keeps the border the same
                    // thickness whatever the slot size.
                    c.type = Image.Type.Sliced;
                    RectTransform rt = (RectTransform)c.transform;
                    rt.offsetMin = new Vector2(1f, 1f);
                    rt.offsetMax = new Vector2(-1f, -1f);
                }
                Color teinte = r.Couleur;
                if (coffreEntier)
                {
                    // Whole-inventory frames are dimmed: an alpha of 0.95 becomes 0.57.
                    teinte.a *= 0.6f;
                }
                c.color = teinte;
            }
        }

        // Fils du même nom : créé la première fois, désactivé s'il ne servira plus.
        private static Image Fils(InventoryElement e, string nom, bool voulu,
            float min, float max, bool derriereIcone = false)
        {
            // The lookup goes by child name only, so each name passed in must be unique among the
            // slot's children.
            Transform t = e.transform.Find(nom);
            if (!voulu)
            {
                // Hiding rather than destroying keeps the child and its setup for the next time it
                // is wanted.
                if (t != null && t.gameObject.activeSelf)
                {
                    t.gameObject.SetActive(false);
                }
                return null;
            }
            if (t == null)
            {
                GameObject go = new GameObject(nom, typeof(RectTransform), typeof(Image));
                RectTransform rt = (RectTransform)go.transform;
                rt.SetParent(e.transform, false);
                // The same min and max on both axes give a centred square inset; with zero
                // offsets, 0.1 to 0.9 leaves a tenth of the slot on each side.
                rt.anchorMin = new Vector2(min, min);
                rt.anchorMax = new Vector2(max, max);
                rt.offsetMin = rt.offsetMax = Vector2.zero;
                Image image = go.GetComponent<Image>();
                // Not a raycast target, so clicks and the hover raycast still reach the slot
                // underneath.
                image.raycastTarget = false;
                image.preserveAspect = true;
                if (derriereIcone && e.m_icon != null)
                {
                    // Taking the icon's current sibling index puts the new child just before the
                    // icon, so the icon draws on top of it.
                    rt.SetSiblingIndex(e.m_icon.transform.GetSiblingIndex());
                }
                t = go.transform;
            }
            if (!t.gameObject.activeSelf)
            {
                t.gameObject.SetActive(true);
            }
            return t.GetComponent<Image>();
        }

        // Image embarquée dans le mod (ressource SlotLock.Ressources.<nom>.png), sans fichier à
        // installer à côté.
        internal static Sprite Embarquee(string nom)
        {
            // A cached sprite that Unity has destroyed compares equal to null and falls through to
            // a fresh load.
            if (Images.TryGetValue(nom, out Sprite deja) && deja != null)
            {
                return deja;
            }
            using (System.IO.Stream flux = typeof(Marques).Assembly
                .GetManifestResourceStream("SlotLock.Ressources." + nom + ".png"))
            {
                // A missing resource returns null and is not cached, so it is looked up again on
                // the next call.
                if (flux == null)
                {
                    return null;
                }
                byte[] octets = new byte[flux.Length];
                int lus = 0;
                // Read may return fewer bytes than asked, hence the loop; it stops early if the
                // stream ends.
                while (lus < octets.Length)
                {
                    int n = flux.Read(octets, lus, octets.Length - lus);
                    if (n <= 0)
                    {
                        break;
                    }
                    lus += n;
                }
                // LoadImage replaces the 2x2 size given here with the PNG's own dimensions.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                {
                    name = "SlotLock_" + nom,
                    filterMode = FilterMode.Bilinear
                };
                tex.LoadImage(octets);
                // The rect spans the whole loaded texture, with the pivot at the centre and 100
                // pixels per unit.
                Sprite sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                Images[nom] = sprite;
                return sprite;
            }
        }

        private static Sprite Cadre()
        {
            if (cadre != null)
            {
                return cadre;
            }
            // A 32x32 texture with an opaque white border 3 pixels wide and a transparent centre;
            // the Image colour tints it per rule.
            int n = 32;
            Texture2D tex = new Texture2D(n, n, TextureFormat.RGBA32, false)
            {
                name = "SlotLock_Frame",
                filterMode = FilterMode.Bilinear
            };
            Color blanc = Color.white;
            Color vide = new Color(1f, 1f, 1f, 0f);
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // With n = 32, x from 0 to 2 or from 29 to 31 is border, and x from 3 to 28 is
                    // inside.
                    bool bordure = x < 3 || y < 3 || x >= n - 3 || y >= n - 3;
                    tex.SetPixel(x, y, bordure ? blanc : vide);
                }
            }
            tex.Apply();
            // The 4-pixel slice borders enclose the 3-pixel border, so stretching affects only the
            // transparent centre.
            cadre = Sprite.Create(tex,
                new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(4, 4, 4, 4));
            return cadre;
        }
    }

    // Les touches agissent sur la case SURVOLÉE (l'inventaire du joueur ou le coffre ouvert).
    internal static class Commandes
    {
        // Touche « case » : cycle de la case survolée. Touche « coffre entier » : le menu de choix
        // pour tout le coffre ouvert.
        internal static void Touche(bool coffreEntier)
        {
            // The grid comes back with the element, so the key acts on whichever inventory owns
            // the hovered slot.
            InventoryElement e = Survol.Element(out InventoryGrid grille);
            if (e == null)
            {
                return;
            }
            Inventory inv = grille.GetInventory();
            if (!coffreEntier)
            {
                Basculer(inv, e.Position);
                return;
            }
            // The whole-chest menu needs a container inventory with chest modes turned on;
            // otherwise the key does nothing.
            if (Regles.EstCoffre(inv) && Plugin.ContainerSlots.Value)
            {
                Selecteur.Ouvrir(inv, e.Position, true);
            }
        }

        // Case libre et remplie : mode 1 sur son objet, puis mode 2, puis libre. Case vide et
        // libre : le menu des objets connus. Un inventaire simulé ne montre aucun message.
        internal static void Basculer(Inventory inv, Vector2i pos)
        {
            if (inv == null)
            {
                return;
            }
            // A simulated inventory bypasses the setting and ownership checks below and shows no
            // message.
            bool simule = Regles.EstSimulee(inv);
            if (!simule && Regles.EstCoffre(inv) && !Plugin.ContainerSlots.Value)
            {
                return;
            }
            // Outside simulation, an inventory that is not a container must be the local player's
            // own.
            if (!simule && !Regles.EstCoffre(inv) && !Plugin.EstMonInventaire(inv))
            {
                return;
            }
            // A slot with its own rule moves from Garde to Exclusif, and any other mode clears the
            // rule, which closes the cycle.
            if (Regles.Propres(inv).TryGetValue(pos, out Regle r))
            {
                if (r.Mode == Mode.Garde)
                {
                    Regles.Changer(inv, pos, Mode.Exclusif, r.Objet);
                    if (!simule)
                    {
                        Textes.Annoncer(Textes.Mode2(r.Objet));
                    }
                }
                else
                {
                    Regles.Changer(inv, pos, Mode.Libre, null);
                    if (!simule)
                    {
                        Textes.Annoncer(Textes.Libre());
                    }
                }
                return;
            }
            // A slot without a rule: if it is filled, it gets Garde on its item's prefab name; if
            // it is empty, the chooser opens for that slot alone.
            ItemDrop.ItemData occupant = inv.GetItemAt(pos.x, pos.y);
            if (occupant != null)
            {
                string objet = Objets.NomPrefab(occupant);
                Regles.Changer(inv, pos, Mode.Garde, objet);
                if (!simule)
                {
                    Textes.Annoncer(Textes.Mode1(objet));
                }
            }
            else
            {
                Selecteur.Ouvrir(inv, pos, false);
            }
        }
    }

    // La case sous la souris, dans le coffre ouvert ou dans l'inventaire du joueur : par raycast
    // de l'EventSystem, sinon par la position de chaque case (en tenant compte des masques).
    internal static class Survol
    {
        /// <summary>
        /// A reused result buffer, cleared before each raycast.
        /// </summary>
        private static readonly List<RaycastResult> Touches = new List<RaycastResult>();

        internal static InventoryElement Element(out InventoryGrid grille)
        {
            grille = null;
            InventoryGui gui = InventoryGui.instance;
            if (gui == null)
            {
                return null;
            }
            // The container grid is checked first, so in the position scan a chest slot is found
            // before a player slot at the same point.
            InventoryGrid[] grilles = { gui.ContainerGrid, gui.m_playerGrid };
            Vector2 point = ZInput.pointerPosition;
            EventSystem systeme = EventSystem.current;
            if (systeme != null)
            {
                Touches.Clear();
                // Raycast hits come nearest first; the first hit under an InventoryElement that
                // belongs to an active grid wins.
                systeme.RaycastAll(new PointerEventData(systeme) { position = point }, Touches);
                foreach (RaycastResult touche in Touches)
                {
                    InventoryElement e = touche.gameObject != null
                        ? touche.gameObject.GetComponentInParent<InventoryElement>() : null;
                    if (e == null)
                    {
                        continue;
                    }
                    foreach (InventoryGrid g in grilles)
                    {
                        if (g != null && g.gameObject.activeInHierarchy && Marques.Elements(g).Contains(e))
                        {
                            grille = g;
                            return e;
                        }
                    }
                }
                // When an EventSystem exists, no matching hit means no slot; the position scan
                // below runs only when there is no EventSystem.
                return null;
            }
            foreach (InventoryGrid g in grilles)
            {
                if (g == null || !g.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (InventoryElement e in Marques.Elements(g))
                {
                    if (e != null && Visible(e, point))
                    {
                        grille = g;
                        return e;
                    }
                }
            }
            return null;
        }

        // La case contient le point, et aucun masque parent ne le cache.
        internal static bool Visible(InventoryElement e, Vector2 point)
        {
            // The element must be active and contain the point, and so must every enabled Mask or
            // RectMask2D above it, so slots clipped out of view are not picked.
            if (!e.gameObject.activeInHierarchy || !Dedans((RectTransform)e.transform, point))
            {
                return false;
            }
            for (Transform t = e.transform.parent; t != null; t = t.parent)
            {
                if ((t.TryGetComponent(out RectMask2D rectMasque) && rectMasque.isActiveAndEnabled)
                    || (t.TryGetComponent(out Mask masque) && masque.isActiveAndEnabled))
                {
                    if (!Dedans((RectTransform)t, point))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool Dedans(RectTransform rt, Vector2 point)
        {
            // The point is moved into the rect's local space and tested against its rect; a null
            // rect counts as not containing it.
            return rt != null && rt.rect.Contains(rt.InverseTransformPoint(point));
        }
    }
}
