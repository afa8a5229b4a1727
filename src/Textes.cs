using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SlotLock
{
    // Une règle : le mode d'une case et l'objet ou la catégorie qu'elle retient.
    internal sealed class Regle
    {
        internal readonly Mode Mode;
        internal readonly string Objet;

        /// <summary>
        /// A null item name is stored as an empty string, so Objet is never null.
        /// </summary>
        internal Regle(Mode mode, string objet) { Mode = mode; Objet = objet ?? ""; }

        // La règle retient une catégorie (cf. Categories.cs), pas un objet.
        internal bool Categorie => Categories.Est(Objet);

        /// <summary>
        /// Category colours override the mode colours.
        /// </summary>
        internal Color Couleur => Categorie ? Categories.Couleur(Objet)
            : Mode == Mode.Exclusif ? Plugin.Mode2Color.Value : Plugin.Mode1Color.Value;
    }

    // Texts of the mod, read through Traductions.
    internal static class Textes
    {
        // Internal item name → display name: the category's own name, else the game's own
        // localization.
        internal static string NomAffiche(string objet)
        {
            if (Categories.Est(objet))
            {
                return Categories.Nom(objet);
            }
            // Shared name when one is known, else the internal name as the localization key.
            string cle = Objets.NomPartage(objet) ?? objet;
            return Localization.instance == null ? cle : Localization.instance.Localize(cle);
        }

        internal static string Mode1(string objet) => Traductions.Format("mode1", null, NomAffiche(objet));
        internal static string Mode2(string objet) => Traductions.Format("mode2", null, NomAffiche(objet));

        internal static string Libre() => Traductions.Texte("libre");
        internal static string Refus(string objet) => Traductions.Format("refus", null, NomAffiche(objet));

        internal static string Coffre(string objet) => Traductions.Format("coffre_regle", null, NomAffiche(objet));

        internal static string CoffreLibre() => Traductions.Texte("coffre_libre");

        // Bulle d'une règle : celle de la case, ou celle du coffre entier.
        internal static string Bulle(Regle r, bool coffreEntier) => Traductions.Format(
            coffreEntier ? "bulle_objet_coffre" : r.Mode == Mode.Exclusif ? "bulle_objet_m2" : "bulle_objet_m1",
            null, NomAffiche(r.Objet));

        // Accessors used by the other files.
        internal static string T(string cle) => Traductions.Texte(cle);
        internal static string T(string cle, object a) => Traductions.Format(cle, null, a);
        internal static string T(string cle, object a, object b) => Traductions.Format(cle, null, a, b);

        internal static void Annoncer(string texte)
        {
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, texte);
        }
    }

    // Item hover (tooltip): the line of the mode of its slot, in the player's inventory or the
    // open chest. Skipped by crafting tooltips and by comparisons (appending = true).
    // After OttoStash: its favorite-slot line is removed outside the player's inventory, or when
    // a mode of this mod stands in for it.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new System.Type[]
    {
        typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)
    })]
    [HarmonyAfter("potto007.OttoStash")]
    internal static class Bulle_Patch
    {
        private static void Postfix(ItemDrop.ItemData item, bool crafting, bool appending, ref string __result)
        {
            // Crafting tooltips, comparison tooltips and a disabled mod get no mode line.
            if (crafting || appending || item == null || __result == null || Plugin.Enabled == null || !Plugin.Enabled.Value)
            {
                return;
            }
            Player joueur = Player.m_localPlayer;
            if (joueur == null)
            {
                return;
            }
            Inventory inv = joueur.GetInventory();
            // The item is looked up in the player's inventory first, then in the open chest.
            if (inv == null || !inv.ContainsItem(item))
            {
                inv = InventoryGui.instance != null && InventoryGui.instance.ContainerGrid != null
                    ? InventoryGui.instance.ContainerGrid.GetInventory() : null;
                if (inv == null || !inv.ContainsItem(item))
                {
                    return;
                }
            }
            bool monInventaire = Plugin.EstMonInventaire(inv);
            // Regles.De may hold a whole-chest rule for this position as well as the slot's own.
            Regles.De(inv).TryGetValue(item.m_gridPos, out Regle r);
            string ligne = OttoStash.LigneCase();
            if (ligne != null)
            {
                // OttoStash's favorite line is dropped outside the player's inventory, or when a
                // mode here replaces it with sync on.
                if (!monInventaire || (r != null && Plugin.SyncOttoStash.Value))
                {
                    // Only the first occurrence is removed, matched ordinally.
                    int debut = __result.IndexOf(ligne, System.StringComparison.Ordinal);
                    if (debut >= 0)
                    {
                        __result = __result.Remove(debut, ligne.Length);
                    }
                }
            }
            if (r != null)
            {
                __result = __result + "\n" + Dessin.Teinte(
                    Textes.Bulle(r, !Regles.Propres(inv).ContainsKey(item.m_gridPos)),
                    r.Couleur);
            }
        }
    }

    // The overlay (black curtain behind the menus) shows on demand:
    // over the selector, or while the instant help is shown.
    internal static class Voile
    {
        private static GameObject voile;

        internal static void Actualiser()
        {
            Montrer(Selecteur.Actif || Aide.Active);
        }

        private static void Montrer(bool oui)
        {
            // Created lazily on first show, under the root canvas so it covers all of the game's
            // UI.
            if (oui && voile == null && InventoryGui.instance != null)
            {
                Canvas canvas = InventoryGui.instance.GetComponentInParent<Canvas>();
                if (canvas == null)
                {
                    return;
                }
                voile = new GameObject("SlotLock_Voile",
                    typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(Image));
                RectTransform rt = (RectTransform)voile.transform;
                rt.SetParent(canvas.rootCanvas.transform, false);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = rt.offsetMax = Vector2.zero;
                // Over the game's whole interface.
                Canvas c = voile.GetComponent<Canvas>();
                c.overrideSorting = true;
                // High sorting order keeps the curtain above the game's canvases; the menus must
                // sort higher to stay visible.
                c.sortingOrder = 30000;
                Image fond = voile.GetComponent<Image>();
                fond.color = new Color(0f, 0f, 0f, 0.35f);
                // Catches clicks so the inventory behind cannot be used while a menu is open.
                fond.raycastTarget = true;
            }
            if (voile != null && voile.activeSelf != oui)
            {
                voile.SetActive(oui);
            }
            // Plus sombre pendant l'aide instantanée.
            if (voile != null && oui)
            {
                voile.GetComponent<Image>().color = new Color(0f, 0f, 0f, Aide.Active ? 0.55f : 0.35f);
            }
        }
    }
}
