/*
 * Shows an in-game IMGUI picker over the inventory, where the player assigns an item, or a whole
 * item family, to one slot or to a whole chest. Ouvrir stores the target inventory and slot in
 * static fields and builds the lists of known items and families. OnGUI filters those lists by the
 * search text, draws them as grids, and turns a left or right click into a Regles.Changer call
 * through Choisir, which closes the menu first. Update closes the menu once the inventory view is
 * gone. Three Harmony patches read Ouvert to hide game input and hovering while this menu or the
 * help is open.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace SlotLock
{
    /// <summary>
    /// Menu d'assignation : on clique un std, on choisit un objet dans la liste de ceux
    /// déjà connus par le joueur.
    /// Rien dans les objets eux-mêmes : ce sont toujours de vrais ItemDrop, on peut donc
    /// jeter, transférer, mettre sur un point de fabrication comme tout le reste.
    /// </summary>
    public class Selecteur : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake; the static entry points Ouvrir and Choisir reach the per-instance lists
        /// and flags through it, so Ouvrir does nothing until a Selecteur component exists.
        /// </summary>
        private static Selecteur instance;
        /// <summary>
        /// Frame on which Fermer last ran. Starting at -10 keeps Ouvert false from the very first
        /// frame, since frameCount is never below zero.
        /// </summary>
        private static int fermeA = -10;

        /// <summary>
        /// Inventory being edited; null means the menu is closed. Update and OnGUI both return
        /// early while it is null.
        /// </summary>
        private static Inventory cible;
        private static Vector2i position;

        /// <summary>
        /// Stays true for the frame of Fermer and the frame after it. For example, closing on frame
        /// 500 keeps Ouvert true through frame 501, so the patches below keep swallowing input for
        /// one more frame even though Actif is already false.
        /// </summary>
        internal static bool Ouvert => cible != null || Time.frameCount <= fermeA + 1;
        internal static bool Actif => cible != null;

        /// <summary>
        /// connus and familles are the full lists built by Ouvrir; affiches and famillesAffichees
        /// are their filtered views, rebuilt only on a Layout event.
        /// </summary>
        private List<Entree> connus = new List<Entree>();
        private List<Entree> familles = new List<Entree>();
        private List<Entree> affiches = new List<Entree>();
        private List<Entree> famillesAffichees = new List<Entree>();
        private string recherche = "";
        /// <summary>
        /// The search text that affiches was last filtered with. Null forces a refilter, because it
        /// never equals the string in recherche.
        /// </summary>
        private string rechercheAffichee;
        /// <summary>
        /// Requests keyboard focus for the search field on the next Repaint, then is cleared.
        /// </summary>
        private bool focaliser;
        /// <summary>
        /// True only for a real chest, not a simulated one. toutLeCoffre can only take effect while
        /// this is also true.
        /// </summary>
        private bool coffre;
        private bool toutLeCoffre;
        private Vector2 defilement;
        /// <summary>
        /// Hover and rest styles per family, cached by category Id. Styles does not rebuild this
        /// cache when the language changes, since only colours are involved.
        /// </summary>
        private readonly Dictionary<string, (GUIStyle repos, GUIStyle survol)> stylesFamilles
            = new Dictionary<string, (GUIStyle, GUIStyle)>();

        /// <summary>
        /// Game language the styles were built for; Styles rebuilds every style when it changes.
        /// </summary>
        private string stylesLangue;
        private GUIStyle cadre;
        private GUIStyle titre;
        private GUIStyle texte;
        private GUIStyle petit;
        private GUIStyle entete;
        private GUIStyle interro;
        private GUIStyle bouton;
        private GUIStyle champ;
        private GUIStyle cellule;
        private GUIStyle celluleSurvol;
        private GUIStyle coche;
        private GUIStyle cocheVide;

        /// <summary>
        /// One cell of either grid. Categorie, and with it Contenu, is set only for family entries,
        /// while Icone is set only for item entries; Grille and the hover text choose their branch
        /// on Categorie.
        /// </summary>
        private class Entree
        {
            public string Objet;
            public string Nom;
            /// <summary>
            /// Lowercased, accent-free text that the search matches against, built by Simplifier
            /// from the display name plus the prefab name or family Id, so either one can be typed.
            /// </summary>
            public string NomSimple;
            public Sprite Icone;
            public Categories.Categorie Categorie;
            public string Contenu;
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Ouvre le menu pour un std, ou pour le coffre entier.
        /// </summary>
        internal static void Ouvrir(Inventory inv, Vector2i pos, bool coffreEntier)
        {
            // Without a local player there is no known-material list to build, so the call is
            // ignored and the menu stays closed.
            if (instance == null || inv == null || Player.m_localPlayer == null) return;
            cible = inv;
            position = pos;
            // A simulated inventory never counts as a chest, so the whole-chest option and its row
            // never appear for it.
            instance.coffre = Regles.EstCoffre(inv) && !Regles.EstSimulee(inv);
            instance.toutLeCoffre = coffreEntier && instance.coffre;
            instance.recherche = "";
            // Null rather than empty, so the next Layout pass refilters even though recherche is
            // also empty.
            instance.rechercheAffichee = null;
            instance.defilement = Vector2.zero;
            instance.focaliser = true;
            // Both lists are rebuilt on each opening, so items learned since the last opening show
            // up.
            instance.connus = Lister(Player.m_localPlayer);
            instance.familles = ListerFamilles();
            Voile.Actualiser();
        }

        internal static void Fermer()
        {
            cible = null;
            fermeA = Time.frameCount;
            Voile.Actualiser();
        }

        private void Update()
        {
            // Checks visibility every frame while the menu is open and closes it as soon as any
            // condition fails.
            if (cible == null) return;
            InventoryGui gui = InventoryGui.instance;
            Player joueur = Player.m_localPlayer;
            // The target must still be on screen: the player's own inventory, the container
            // currently shown, or a simulated inventory while the help is active. A dead or
            // missing player closes the menu in every case.
            bool visible = InventoryGui.IsVisible() && joueur != null && !joueur.IsDead()
                           && (Plugin.EstMonInventaire(cible)
                               || (gui != null && gui.ContainerGrid != null && gui.ContainerGrid.GetInventory() == cible)
                               || (Regles.EstSimulee(cible) && Aide.Active));
            if (!visible) Fermer();
        }

        /// <summary>Tout ce que le joueur a déjà ramassé au moins une fois.</summary>
        private static List<Entree> Lister(Player p)
        {
            // Returns an empty list, not null, when the game databases are not ready, so the grid
            // simply shows nothing.
            var resultat = new List<Entree>();
            if (p == null || ObjectDB.instance == null || Localization.instance == null) return resultat;
            var vus = new HashSet<string>();
            foreach (GameObject go in ObjectDB.instance.m_items)
            {
                // Skips objects without an ItemDrop or without an icon, since a cell cannot be
                // drawn without a sprite.
                if (go == null || !go.TryGetComponent(out ItemDrop dropType)) continue;
                ItemDrop.ItemData.SharedData shared = dropType.m_itemData?.m_shared;
                if (shared == null || shared.m_icons == null || shared.m_icons.Length == 0) continue;
                if (!p.IsMaterialKnown(shared.m_name)) continue;
                // Prefab names containing "attack", in any case, are left out of the list.
                if (go.name.IndexOf("attack", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                // Deduplicates on the shared name token, so several prefabs with one name give a
                // single entry, the first one in ObjectDB order.
                if (!vus.Add(shared.m_name)) continue;
                string nom = Localization.instance.Localize(shared.m_name);
                // A result that still begins with "$" means the token has no translation, and such
                // entries are dropped.
                if (string.IsNullOrEmpty(nom) || nom.StartsWith("$")) continue;
                resultat.Add(new Entree { Objet = go.name, Nom = nom,
                                          NomSimple = Simplifier(nom + " " + go.name), Icone = shared.m_icons[0] });
            }
            // Sorted by the translated name, using the current culture and ignoring case.
            return resultat.OrderBy(e => e.Nom, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Les familles qu'on peut poser d'un seul coup, avec leur contenu.</summary>
        private static List<Entree> ListerFamilles()
        {
            var resultat = new List<Entree>();
            foreach (Categories.Categorie c in Categories.Toutes)
            {
                // The return value of this call is not used; Membres is read right after it.
                Categories.De(c.Objet);
                // Families with no members are not offered.
                if (c.Membres.Count == 0) continue;
                string nom = Textes.NomAffiche(c.Objet);
                // Contenu holds the text from Categories.Resume with a limit of 7, and it is shown
                // under the grid when the cell is hovered.
                resultat.Add(new Entree { Objet = c.Objet, Nom = nom, NomSimple = Simplifier(nom + " " + c.Id), Categorie = c,
                                          Contenu = Categories.Resume(c, 7) });
            }
            return resultat;
        }

        /// <summary>
        /// Réduit pour la recherche : sans accents, sans séparateurs, et les lettres
        /// qui ne se décomposent pas par accent sont remplacées.
        /// </summary>
        internal static string Simplifier(string s)
        {
            // FormKD splits accented letters into a base letter plus combining marks, and
            // compatibility forms into plain ones; a null input is treated as empty.
            string decompose = (s ?? "").Normalize(System.Text.NormalizationForm.FormKD).ToLowerInvariant();
            var r = new System.Text.StringBuilder();
            foreach (char carac in decompose)
            {
                // Drops the combining marks left by the decomposition, so "Épée" becomes "epee".
                if (CharUnicodeInfo.GetUnicodeCategory(carac) == UnicodeCategory.NonSpacingMark) continue;
                switch (carac)
                {
                    // Apostrophes vanish without a trace, and dashes and underscores become
                    // spaces, so "Cœur d'ours" simplifies to "coeur dours" and a search for
                    // "dours" or "coeur" finds it.
                    case '\'': case '`': case '´': case 'ʼ': case '‘': case '’': break;
                    case 'œ': r.Append("oe"); break; // cœur d'ours
                    case 'æ': r.Append("ae"); break;
                    case '-': case '_': case '‐': case '‑': case '–': case '—': r.Append(' '); break;
                    case 'ø': r.Append('o'); break;
                    case 'ð': case 'đ': r.Append('d'); break;
                    case 'ß': r.Append("ss"); break;
                    case 'þ': r.Append("th"); break;
                    case 'ł': r.Append('l'); break;
                    case 'ı': r.Append('i'); break;
                    // Final sigma is folded into the ordinary sigma, so a Greek word matches at
                    // any position.
                    case 'ς': r.Append('σ'); break;
                    default: r.Append(carac); break;
                }
            }
            return r.ToString();
        }

        /// <summary>Chaque mot doit apparaître, dans n'importe quel ordre.</summary>
        internal static bool Correspond(string nomSimple, string[] mots)
        {
            // Substring test for each word; an empty word array matches everything.
            return mots.All(m => nomSimple.Contains(m));
        }

        private static void Choisir(string objet, Mode mode)
        {
            // Copies the target and slot first, because Fermer clears cible.
            Inventory i = cible;
            Vector2i p = position;
            // In whole-chest mode the rule is always Exclusif on Regles.Tout, whichever mouse
            // button was used.
            bool tout = instance.toutLeCoffre && instance.coffre;
            Fermer();
            if (tout)
            {
                Regles.Changer(i, Regles.Tout, Mode.Exclusif, objet);
                Textes.Annoncer(Textes.Coffre(objet));
                return;
            }
            Regles.Changer(i, p, mode, objet);
            // No message is announced for a simulated inventory.
            if (!Regles.EstSimulee(i))
                Textes.Annoncer(mode == Mode.Garde ? Textes.Mode1(objet) : Textes.Mode2(objet));
        }

        private static void RetirerRegleDuCoffre()
        {
            // Like Choisir, keeps the inventory before Fermer clears the static field.
            Inventory i = cible;
            Fermer();
            // Mode.Libre with a null object on Regles.Tout clears the chest-wide rule.
            Regles.Changer(i, Regles.Tout, Mode.Libre, null);
            Textes.Annoncer(Textes.CoffreLibre());
        }

        private void OnGUI()
        {
            if (cible == null) return;
            GUI.depth = 0;
            Event ev = Event.current;
            // Escape is consumed here, before any control can see it.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape) { Fermer(); ev.Use(); return; }

            // Filtering runs only on Layout, which comes before every other event, so the lists
            // stay the same between the Layout pass and the event that follows it; changing them
            // in between would break GUILayout.
            if (ev.type == EventType.Layout && rechercheAffichee != recherche)
            {
                // The search goes through the same Simplifier as the entries, then is split on
                // spaces, so each word is matched on its own.
                string[] mots = Simplifier(recherche).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                affiches = mots.Length == 0 ? connus
                                            : connus.Where(e => Correspond(e.NomSimple, mots)).ToList();
                famillesAffichees = mots.Length == 0 ? familles
                                                     : familles.Where(e => Correspond(e.NomSimple, mots)).ToList();
                rechercheAffichee = recherche;
            }

            Styles();
            // Scales a layout built for 1080 pixels of height, but never below 0.6. At 1440 pixels
            // the scale is 1.333, and on a 2560-wide screen the window is min(840, 1920 − 40) =
            // 840 by min(800, 1080 − 60) = 800, centred in scaled units.
            float echelle = Mathf.Max(0.6f, Screen.height / 1080f);
            // The previous matrix is restored at the end of OnGUI so other GUI code is not scaled.
            Matrix4x4 ancienne = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(echelle, echelle, 1f));
            float larg = Mathf.Min(840f, Screen.width / echelle - 40f);
            float haut = Mathf.Min(800f, Screen.height / echelle - 60f);
            var fenetre = new Rect((Screen.width / echelle - larg) / 2f, (Screen.height / echelle - haut) / 2f, larg, haut);
            GUI.Box(fenetre, GUIContent.none, cadre);

            GUILayout.BeginArea(new Rect(fenetre.x + 28f, fenetre.y + 20f, larg - 56f, haut - 40f));
            // Read again on each pass because the checkbox in LigneCoffre can flip toutLeCoffre.
            bool coffreEntier = toutLeCoffre && coffre;
            GUILayout.Label(Textes.T(coffreEntier ? "menu_titre_coffre" : "menu_titre"), titre);
            GUILayout.Label(Textes.T(coffreEntier ? "menu_coffre_aide1" : "menu_aide1"), petit);
            GUILayout.Label(Textes.T(coffreEntier ? "menu_coffre_aide2" : "menu_aide2"), petit);
            GUILayout.Space(6f);

            GUILayout.BeginHorizontal();
            string labelRecherche = Textes.T("menu_recherche");
            GUILayout.Label(labelRecherche, texte, GUILayout.Width(Largeur(texte, labelRecherche, 180f)), GUILayout.Height(40f));
            GUI.SetNextControlName("SlotLock_Recherche");
            // Limited to 40 characters.
            recherche = GUILayout.TextField(recherche, 40, champ, GUILayout.Height(38f));
            GUILayout.EndHorizontal();
            // The control has just been named on this pass, so the focus request can find it.
            if (focaliser && ev.type == EventType.Repaint) { GUI.FocusControl("SlotLock_Recherche"); focaliser = false; }
            if (coffre) LigneCoffre(ev);

            // A cell is 68 pixels plus 10 of spacing, so 78 per column, with a minimum of 4. With
            // larg = 840 the grid gets 758 pixels, and 758 / 78 gives 9 columns.
            float largGrille = larg - 56f - 26f; // barre de défilement comprise
            int colonnes = Mathf.Max(4, Mathf.FloorToInt(largGrille / 78f));
            // Filled by reference in both Grille calls, so the last cell under the mouse decides
            // the hover text below.
            Entree survolee = null;

            defilement = GUILayout.BeginScrollView(defilement, false, true, GUIStyle.none, GUI.skin.verticalScrollbar,
                                                   GUILayout.ExpandHeight(true));
            if (famillesAffichees.Count > 0)
            {
                GUILayout.Label(Textes.T("menu_categories"), entete);
                Grille(famillesAffichees, colonnes, ev, ref survolee);
            }
            GUILayout.Label(Textes.T("menu_connus", affiches.Count), entete);
            Grille(affiches, colonnes, ev, ref survolee);
            // A blank label keeps the layout the same whether or not the list is empty.
            GUILayout.Label(affiches.Count == 0 ? Textes.T("menu_vide") : " ", petit);
            GUILayout.EndScrollView();

            GUILayout.Label(survolee != null ? survolee.Nom : " ", texte);
            // A family shows its contents, an item shows a click hint, and nothing hovered keeps a
            // blank line of fixed height.
            GUILayout.Label(survolee == null ? " " : survolee.Categorie != null
                            ? survolee.Contenu
                            : Textes.T(coffreEntier ? "menu_survol_coffre" : "menu_survol"), petit, GUILayout.Height(46f));
            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            GUILayout.Label(Textes.T("menu_echap"), petit, GUILayout.Height(40f));
            GUILayout.FlexibleSpace();
            string labelFermer = Textes.T("menu_fermer");
            if (GUILayout.Button(labelFermer, bouton, GUILayout.Width(Largeur(bouton, labelFermer, 160f)), GUILayout.Height(40f))) Fermer();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            GUI.matrix = ancienne;
        }

        /// <summary>
        /// Une seule ligne, au-dessus de la liste : la case choisit le coffre entier,
        /// le bouton retire la règle déjà posée sur le coffre, s'il y en a une.
        /// </summary>
        private void LigneCoffre(Event ev)
        {
            // The checkbox is a rect drawn by hand, not a GUI.Toggle: it is painted on Repaint and
            // toggled on a left MouseDown inside it.
            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            string libelle = Textes.T("menu_tout_coffre");
            // Width is the label width from Largeur, which already adds 24, plus 44 for the box
            // and gap.
            Rect ligne = GUILayoutUtility.GetRect(Largeur(texte, libelle, 0f) + 44f, 36f,
                                                  GUILayout.Width(Largeur(texte, libelle, 0f) + 44f), GUILayout.Height(36f));
            if (ev.type == EventType.Repaint)
            {
                (toutLeCoffre ? coche : cocheVide).Draw(new Rect(ligne.x + 2f, ligne.y + 7f, 22f, 22f), false, false, false, false);
                texte.Draw(new Rect(ligne.x + 34f, ligne.y, ligne.width - 34f, ligne.height), libelle, false, false, false, false);
            }
            else if (ev.type == EventType.MouseDown && ev.button == 0 && ligne.Contains(ev.mousePosition))
            { toutLeCoffre = !toutLeCoffre; ev.Use(); }
            GUILayout.FlexibleSpace();
            // The remove button appears only while the chest already has a global rule, whose name
            // is shown in that rule's colour.
            Regle global = Regles.Global(cible);
            if (global != null)
            {
                GUILayout.Label(Textes.T("menu_coffre_actuel", Dessin.Teinte(Textes.NomAffiche(global.Objet), global.Couleur)), petit, GUILayout.Height(36f));
                string labelRetirer = Textes.T("menu_retirer");
                if (GUILayout.Button(labelRetirer, bouton, GUILayout.Width(Largeur(bouton, labelRetirer, 110f)), GUILayout.Height(34f)))
                    RetirerRegleDuCoffre();
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Un clic gauche pose la règle 1, un clic droit la règle 2.
        /// </summary>
        private void Grille(List<Entree> liste, int colonnes, Event ev, ref Entree survolee)
        {
            // Splits the list into rows of colonnes cells, the last row holding whatever remains.
            for (int ligne = 0; ligne < liste.Count; ligne += colonnes)
            {
                GUILayout.BeginHorizontal();
                for (int i = ligne; i < Math.Min(ligne + colonnes, liste.Count); i++)
                {
                    Entree e = liste[i];
                    Rect rect = GUILayoutUtility.GetRect(68f, 68f, GUILayout.Width(68f), GUILayout.Height(68f));
                    // Hover is tested on every event type, so survolee is also set during Layout
                    // and MouseDown.
                    bool dessus = rect.Contains(ev.mousePosition);
                    if (dessus) survolee = e;

                    if (ev.type == EventType.Repaint)
                    {
                        if (e.Categorie != null)
                        {
                            var famille = StyleFamille(e.Categorie);
                            (dessus ? famille.survol : famille.repos).Draw(rect, false, false, false, false);
                            // When no icon is found, a "?" tinted with the family colour is drawn
                            // instead.
                            Sprite icone = Categories.Icone(e.Objet, i * 0.7f);
                            if (icone != null) Dessin.Icone(new Rect(rect.x + 7f, rect.y + 7f, 54f, 54f), icone);
                            else Dessin.Ajuste(new Rect(rect.x, rect.y, rect.width, rect.height), "?", interro, e.Categorie.Couleur);
                        }
                        else
                        {
                            (dessus ? celluleSurvol : cellule).Draw(rect, false, false, false, false);
                            Dessin.Icone(new Rect(rect.x + 5f, rect.y + 5f, 58f, 58f), e.Icone);
                        }
                    }
                    else if (dessus && ev.type == EventType.MouseDown && (ev.button == 0 || ev.button == 1))
                    {
                        // Left click gives Mode.Garde and right click Mode.Exclusif; the event is
                        // consumed so nothing behind the menu reacts.
                        Choisir(e.Objet, ev.button == 0 ? Mode.Garde : Mode.Exclusif);
                        ev.Use();
                    }
                    GUILayout.Space(10f);
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(10f);
            }
        }

        /// <summary>Deux états d'une même cellule, teintés à la couleur de la famille.</summary>
        private (GUIStyle repos, GUIStyle survol) StyleFamille(Categories.Categorie c)
        {
            // Built once per family Id and reused on every frame.
            if (stylesFamilles.TryGetValue(c.Id, out var deja)) return deja;
            Color t = c.Couleur;
            // The rest state is a 10%-opaque fill of the family colour with an 85% border 2 pixels
            // wide. The hover state darkens the fill to 35% and lightens the 3-pixel border by
            // 0.15 per channel, capped at 1.
            var style = (repos: new GUIStyle { normal = { background = Cadre(new Color(t.r, t.g, t.b, 0.10f),
                                                                             new Color(t.r, t.g, t.b, 0.85f), 2) }, border = new RectOffset(3, 3, 3, 3) },
                         survol: new GUIStyle { normal = { background = Cadre(new Color(t.r * 0.35f, t.g * 0.35f, t.b * 0.35f, 1f),
                                                                              new Color(Mathf.Min(1f, t.r + 0.15f), Mathf.Min(1f, t.g + 0.15f),
                                                                                        Mathf.Min(1f, t.b + 0.15f), 1f), 3) }, border = new RectOffset(4, 4, 4, 4) });
            stylesFamilles[c.Id] = style;
            return style;
        }

        private void Styles()
        {
            // Les polices suivent la langue du jeu, pas la langue du mod.
            string langue = Traductions.LangueDuJeu;
            // Rebuilds only on the first call or after a change of game language, since the fonts
            // depend on it.
            if (stylesLangue == langue && cadre != null) return;
            stylesLangue = langue;

            Dessin.Polices(langue, out Font serif, out Font sans, out Font titrePolice, out bool italique);
            FontStyle styleTitre = italique ? FontStyle.Italic : FontStyle.Normal;
            Color or = new Color(0.86f, 0.69f, 0.3f);
            Color orClair = new Color(1f, 0.86f, 0.52f);
            Color encre = new Color(0.93f, 0.89f, 0.8f);
            Color bord = new Color(0.50f, 0.40f, 0.18f);

            cadre = new GUIStyle { normal = { background = Cadre(new Color(0.035f, 0.032f, 0.030f, 0.97f), or, 3) },
                                   border = new RectOffset(6, 6, 6, 6) };
            titre = new GUIStyle { font = titrePolice, fontSize = 40, fontStyle = styleTitre, alignment = TextAnchor.MiddleCenter,
                                   normal = { textColor = or }, margin = new RectOffset(0, 0, 0, 8) };
            texte = new GUIStyle { font = serif, fontSize = 22, alignment = TextAnchor.MiddleLeft,
                                   normal = { textColor = encre }, wordWrap = false, clipping = TextClipping.Clip, richText = true };
            petit = new GUIStyle { font = sans, fontSize = 17, alignment = TextAnchor.MiddleLeft,
                                   normal = { textColor = new Color(0.72f, 0.67f, 0.58f) }, wordWrap = true, clipping = TextClipping.Clip, richText = true };
            entete = new GUIStyle { font = serif, fontSize = 21, normal = { textColor = or },
                                    margin = new RectOffset(0, 0, 8, 6), padding = new RectOffset(2, 2, 2, 6) };
            interro = new GUIStyle { font = serif, fontSize = 30, alignment = TextAnchor.MiddleCenter,
                                     normal = { textColor = or } };
            bouton = new GUIStyle { font = serif, fontSize = 18, alignment = TextAnchor.MiddleCenter, margin = new RectOffset(4, 4, 4, 4),
                                    normal = { background = Cadre(new Color(0.09f, 0.08f, 0.07f, 1f), bord, 1), textColor = or },
                                    hover = { background = Cadre(new Color(0.16f, 0.13f, 0.09f, 1f), or, 1), textColor = orClair },
                                    active = { background = Cadre(new Color(0.26f, 0.20f, 0.10f, 1f), orClair, 1), textColor = orClair },
                                    border = new RectOffset(3, 3, 3, 3) };
            champ = new GUIStyle { font = sans, fontSize = 20, alignment = TextAnchor.MiddleLeft,
                                   padding = new RectOffset(10, 10, 6, 6),
                                   normal = { background = Cadre(new Color(0.06f, 0.055f, 0.05f, 1f), bord, 1), textColor = encre },
                                   focused = { background = Cadre(new Color(0.08f, 0.07f, 0.06f, 1f), or, 1), textColor = Color.white },
                                   border = new RectOffset(3, 3, 3, 3) };
            cellule = new GUIStyle { normal = { background = Cadre(new Color(1f, 0.9f, 0.6f, 0.045f), new Color(0.5f, 0.4f, 0.18f, 0.45f), 1) },
                                     border = new RectOffset(3, 3, 3, 3) };
            celluleSurvol = new GUIStyle { normal = { background = Cadre(new Color(0.18f, 0.14f, 0.08f, 1f), orClair, 2) },
                                           border = new RectOffset(3, 3, 3, 3) };
            cocheVide = new GUIStyle { normal = { background = Cadre(new Color(0.06f, 0.055f, 0.05f, 1f), or, 2) },
                                       border = new RectOffset(3, 3, 3, 3) };
            coche = new GUIStyle { normal = { background = Cadre(orClair, or, 3) }, border = new RectOffset(4, 4, 4, 4) };
        }

        /// <summary>
        /// Largeur utile à l'étiquette, avec marge à droite. Sans cette marge la
        /// ligne du coffre restait trop étroite d'une cinquantaine de pixels et le
        /// bouton « Retirer » sortait du menu de la moitié de sa largeur.
        /// </summary>
        private static float Largeur(GUIStyle style, string texte, float minimum)
        {
            // Adds 24 pixels to the measured text and keeps the given minimum. A 100-pixel label
            // with a minimum of 180 gives 180; a 200-pixel one gives 224.
            return Mathf.Max(minimum, style.CalcSize(new GUIContent(texte)).x + 24f);
        }

        private static Texture2D Cadre(Color fond, Color bord, int epaisseur) => Dessin.Cadre(fond, bord, epaisseur);
    }

    /// <summary>
    /// Tant qu'un de nos menus est ouvert, le jeu considère qu'une saisie de texte est
    /// en cours.
    /// </summary>
    [HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
    internal static class SaisieTexte_Patch
    {
        private static void Postfix(ref bool __result)
        {
            // Ors in the result, so an existing true from the game is kept.
            __result |= Selecteur.Ouvert || Aide.Ouverte;
        }
    }

    /// <summary>
    /// Tant qu'un de nos menus est ouvert, le jeu ne voit plus aucun bouton ni aucune
    /// touche passant par ZInput.
    /// </summary>
    [HarmonyPatch]
    internal static class Touches_Patch
    {
        /// <summary>
        /// Only the overloads with these exact parameter lists are patched: one string, or a
        /// KeyCode and a bool.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButtonDown), new[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButton), new[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButtonUp), new[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), nameof(ZInput.GetKeyDown), new[] { typeof(KeyCode), typeof(bool) });
            yield return AccessTools.Method(typeof(ZInput), nameof(ZInput.GetKey), new[] { typeof(KeyCode), typeof(bool) });
        }

        private static void Postfix(ref bool __result)
        {
            // Only turns true into false; false results pass unchanged.
            if (__result && (Selecteur.Ouvert || Aide.Ouverte)) __result = false;
        }
    }

    /// <summary>
    /// Tant qu'un de nos menus est ouvert, aucune case de la grille derrière lui n'est
    /// considérée comme survolée.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.GetHoveredElement))]
    internal static class Survol_Patch
    {
        private static void Postfix(ref InventoryElement __result)
        {
            // With no hovered element, the grid behind the menu shows no hover for any cell.
            if (__result != null && (Selecteur.Ouvert || Aide.Ouverte)) __result = null;
        }
    }
}
