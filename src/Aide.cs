/*
 * Draws an in-game help window with Unity IMGUI on top of the open inventory. It has five tabs:
 * mode cards, item families, an inventory simulator, guided situations and key bindings. Simulator
 * actions run instantly on a Simulateur. Executer first snapshots what is shown, then turns each
 * move into a timed flight (Vol) whose launch and landing edit that snapshot, so the grid catches
 * up with the real state. Every drawing method reads the same copied event through Ev, paints only
 * on Repaint, handles clicks on the other event types and consumes what it uses. ControlerTextes
 * replays every tab, family, situation step and action against a null event while Dessin.Controle
 * is set, so text is measured instead of painted and overflows come back as a list of errors.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace SlotLock
{
    // Le livre d'aide : un simulateur rejoue les rangements sur un banc d'inventaires,
    // et les textes sont des clés de Traductions, qui suivent la langue du jeu.
    public class Aide : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the static entry points Ouvrir, Fermer and ControlerTextes all go through
        /// it and do nothing useful while it is null.
        /// </summary>
        private static Aide instance;
        private static bool ouverte;

        // L'image de la fermeture : la touche qui a fermé le livre ne repart pas vers le jeu.
        private static int fermeA = -10;

        /// <summary>
        /// W and H are the book's size in unscaled GUI units, before OnGUI applies echelle. S is
        /// the side of a simulator slot and PAS its pitch: slot (x, y) starts at panel.x + 18 + x *
        /// 78, so each slot is followed by a 6-unit gap.
        /// </summary>
        private const float W = 1720f, H = 950f, S = 72f, PAS = 78f;

        /// <summary>
        /// These indices match the order of the Onglets keys; index 4 (the keys tab) has no
        /// constant and is reached through the default branch of each switch.
        /// </summary>
        private const int OngletDesModes = 0, OngletDesCategories = 1, OngletDuSimulateur = 2, OngletDesSituations = 3;
        private static readonly string[] Onglets = { "onglet_modes", "menu_categories", "onglet_simulateur", "onglet_situations", "onglet_touches" };

        // Les objets du sol, inclinés : rien n'y est parfaitement droit.
        private static readonly float[] AnglesSol = { -16f, 11f, -6f, 18f, -11f, 7f, -14f };

        /// <summary>
        /// fen is recomputed on every OnGUI call, centred on the screen size divided by echelle, so
        /// all layout below is written in a fixed 1720×950 space.
        /// </summary>
        private Rect fen;
        private float echelle = 1f;
        private float ouvertureA, ongletA;
        private int onglet;

        /// <summary>
        /// objetsDe remembers which ObjectDB the simulator was built from; Preparer rebuilds the
        /// bench when the game's ObjectDB instance is a different object.
        /// </summary>
        private Simulateur sim;
        private ObjectDB objetsDe;
        private Situation situation;
        private int etape;
        private float etapeA;

        // Ce qu'affiche le livre, qui suit les flèches avec un retard : les flèches volent.
        private readonly List<Vol> vols = new List<Vol>();
        /// <summary>
        /// Short-lived visual bursts, pruned by DessinerEclats once they are 0.9 s old. Genre 0 is
        /// an arrival ring, 1 a red refusal flash, anything else a mode change.
        /// </summary>
        private readonly List<Eclat> eclats = new List<Eclat>();
        /// <summary>
        /// Time at which each place last received a stack, fed to Pop so that slot's icon bounces
        /// for 0.34 s.
        /// </summary>
        private readonly Dictionary<Lieu, float> pops = new Dictionary<Lieu, float>();
        /// <summary>
        /// The snapshot shown while flights are in the air. Null means Montre reads the simulator
        /// directly, which is what Terminer restores.
        /// </summary>
        private Dictionary<Lieu, Contenu> affiche;
        /// <summary>
        /// The effect whose log lines the journal shows. dernierA stamps it, both for the line
        /// fade-in and for the 0.35 s window in which SuivreRegles merges mode changes into it.
        /// </summary>
        private Effet dernier;
        private float dernierA;
        /// <summary>
        /// A copy of each inventory's slot rules as last seen. SuivreRegles diffs against it every
        /// frame, and Retenir resets it so that programmatic changes are not logged.
        /// </summary>
        private readonly Dictionary<Inventory, Dictionary<Vector2i, Regle>> vues = new Dictionary<Inventory, Dictionary<Vector2i, Regle>>();

        // La bulle d'aide, qui suit le pointeur.
        private Lieu? caseSurvolee;
        /// <summary>
        /// Filled during a Repaint pass by whatever is hovered and cleared at its start; Bulle
        /// paints the bubble only if something claimed it.
        /// </summary>
        private string bulleCle;
        private string bulleTitre;
        private readonly List<string> bulleLignes = new List<string>();
        /// <summary>
        /// When bulleCle differs from the previous key, Bulle restarts the fade-in, so moving from
        /// one slot to another replays the appearance.
        /// </summary>
        private string bulleClePrecedente;
        private Color bulleCouleur;
        private float bulleA;

        private string stylesLangue;
        private static Saisie saisie;
        /// <summary>
        /// Outside OnGUI, for example during ControlerTextes, this lazily creates a Saisie with no
        /// event, which reads as a Repaint with the pointer far outside the book.
        /// </summary>
        private static Saisie Ev => saisie ?? (saisie = new Saisie(null));
        private GUIStyle sTitre, sNordique, sOnglet, sCarte, sGras, sTexte, sPetit, sNombre, sBouton;
        private GUIStyle sJournal, sBulleTitre, sBulle, sTouche, sEtiquette, sLegende, sCentre;
        private GUIStyle sInterro, sNomObjet, sPuce;

        // Les arguments des textes, recomposés une fois par image.
        private int argsImage = -1;
        /// <summary>
        /// Rebuilt at most once per frame by Args, since Tx can be called dozens of times in a
        /// single pass.
        /// </summary>
        private object[] args;
        private int connusImage = -1;
        /// <summary>
        /// Per-frame cache of the known items of each family. ConnusDe clears it on each new frame
        /// and on every call during the measuring pass.
        /// </summary>
        private readonly Dictionary<string, List<ItemDrop>> connusDe = new Dictionary<string, List<ItemDrop>>();

        private string familleChoisie;
        private float defilement;
        /// <summary>
        /// defilement eases toward defilementVise on Repaint; both are clamped to the scroll range
        /// in ContenuFamille.
        /// </summary>
        private float defilementVise;
        private bool glisseBarre;

        /// <summary>
        /// Also stays true on the frame that closed the book and on the next one, so the key press
        /// that closed it is not seen by the game as well.
        /// </summary>
        internal static bool Ouverte => ouverte || Time.frameCount <= fermeA + 1;

        /// <summary>
        /// Only the real open flag, without the one-frame grace period that Ouverte adds.
        /// </summary>
        internal static bool Active => ouverte;

        // Le livre est peint à blanc hors écran, pour contrôler que chaque texte tient à sa place.
        internal static List<string> ControlerTextes()
        {
            var erreurs = new List<string>();
            // Returns a single error when the help object or the ObjectDB is missing. Otherwise it
            // returns every overflow recorded by the drawing code, plus any exception text.
            if (instance == null || (Object)ObjectDB.instance == null)
            {
                erreurs.Add("aide absente");
                return erreurs;
            }

            var aide = instance;
            // With Dessin.Controle set, Texte measures instead of painting, and Croix, Fleche and
            // Herbe draw nothing.
            Dessin.Controle = erreurs;
            Dessin.Mesures = new List<(float, string, string)>();

            // Chaque onglet, chaque famille, chaque situation et chaque étape, dimensionnés à blanc.
            try
            {
                // A Saisie built without an event makes every pass a Repaint with the pointer
                // off-screen, so no hover state, click or bubble comes from the real mouse.
                saisie = new Saisie(null);
                // Clearing sim makes the following Preparer build a fresh bench, and clearing
                // stylesLangue makes Styles rebuild for the current language.
                aide.sim = null;
                aide.Preparer();
                aide.stylesLangue = null;
                aide.Styles();
                aide.fen = new Rect(100, 65, W, H);
                // A time 100 s ahead puts every fade driven by ouvertureA, ongletA, etapeA or
                // dernierA past its end, so text is measured at full size and opacity.
                float t = Time.unscaledTime + 100f;

                for (int i = 0; i < Onglets.Length; i++)
                {
                    aide.onglet = i;
                    Dessin.Ou = Onglets[i];
                    aide.Fenetre(t);
                    switch (i)
                    {
                        case OngletDesModes: aide.OngletModes(t); break;
                        case OngletDesCategories: aide.OngletCategories(t); break;
                        case OngletDuSimulateur: aide.OngletSimulateur(t); break;
                        case OngletDesSituations: aide.OngletSituations(t); break;
                        default: aide.OngletTouches(t); break;
                    }
                }

                // Chaque famille, sans rien puis avec tout de découvert, en haut puis en bas de sa liste.
                aide.onglet = OngletDesCategories;
                // Each family is drawn twice for each discovery state: once at the top of its list
                // and once with a scroll target of 1e6. ContenuFamille clamps that target to the
                // real maximum, which gives the bottom of the list.
                foreach (bool toutConnu in new[] { false, true })
                {
                    Categories.ToutConnuAuBanc = toutConnu;
                    foreach (Categories.Categorie c in Categories.Toutes)
                        foreach (float defilement in new[] { 0f, 1e6f }) // le haut puis le bas de la liste
                        {
                            aide.familleChoisie = c.Id;
                            aide.defilement = aide.defilementVise = defilement;
                            Dessin.Ou = "catégories · " + c.Id + " · " + (toutConnu ? "tout découvert" : "rien de découvert")
                                + (defilement > 0f ? " · bas de la liste" : "");
                            aide.OngletCategories(t);

                            if (toutConnu && defilement > 0f && Traductions.LangueDuJeu == "English")
                            {
                                int objets = aide.ConnusDe(c).Count;
                                // Rows assume three items per row: 10 items give (10 + 2) / 3 = 4
                                // rows, so the expected scroll range is max(0, 4 * 60 - 180) = 60
                                // px. That matches a 932 px grid divided into 306 px cells.
                                int rangs = (objets + 2) / 3;
                                Debug.Log($"[SlotLock] ESSAI aide grille {c.Id} : {objets} objets, {rangs} rangs, défilement jusqu'à {aide.defilement:0} px "
                                    + $"(attendu {Mathf.Max(0f, rangs * 60f - 180f):0}), grille fixe 932×180 px");
                            }
                        }
                }

                // Les situations, peintes étape par étape.
                Categories.ToutConnuAuBanc = false;
                // Situations are drawn on the simulator tab. Each step is reached with AllerA,
                // then Terminer drops its flights, so the final state of that step is what gets
                // measured.
                aide.onglet = OngletDuSimulateur;
                foreach (Situation situ in Situations.Toutes)
                {
                    aide.situation = situ;
                    for (int i = 0; i < situ.Etapes.Length; i++)
                    {
                        Dessin.Ou = situ.Cle + " · étape " + (i + 1);
                        aide.AllerA(i);
                        // Without this, Montre would show the snapshot from before the step's
                        // action instead of its result.
                        aide.Terminer();
                        aide.OngletSimulateur(Time.unscaledTime + 100f);
                    }
                }
                // Quitter resets the bench, and the actions below all run on that same simulator
                // through s.
                aide.Quitter();
                var s = aide.sim;

                // Le journal de chaque action du simulateur, rejouée sur un banc vierge.
                var actions = new List<(string, System.Func<Effet>)>
                {
                    ("ramassage auto", s.RamassageAuto),
                    ("objets similaires vers l'entrepôt", () => s.PlacerLesPiles(s.Entrepot)),
                    ("objets similaires vers l'atelier",   () => s.PlacerLesPiles(s.Atelier)),
                    ("prendre tout de l'entrepôt",  () => s.ToutPrendre(s.Entrepot)),
                    ("prendre tout de l'atelier",   () => s.ToutPrendre(s.Atelier)),
                    ("OttoStash, tout ranger", s.OttoToutRanger),
                    ("OttoStash, aspiration",  s.OttoAspiration),
                };
                // Seven ground places, matching the seven spots that SolSim draws and Lieu.AuSol
                // indexes.
                for (int i = 0; i < 7; i++)
                {
                    // The loop variable is shared by all iterations of a C# for loop, so each
                    // lambda captures its own copy; otherwise every pickup would use 7.
                    int rang = i;
                    actions.Add(("ramasser au sol " + rang, () => s.Ramasser(rang)));
                }
                for (int y = 0; y < s.Sac.GetHeight(); y++)
                    for (int x = 0; x < s.Sac.GetWidth(); x++)
                    {
                        // Same reason: one Vector2i per slot, captured by its own middle-click
                        // action.
                        var pos = new Vector2i(x, y);
                        actions.Add(($"clic molette ({x},{y})", () => s.OttoUnePile(pos)));
                    }

                foreach (var act in actions)
                {
                    // Each action starts from a clean bench. Retenir takes the new rules as the
                    // baseline, Terminer skips the flights, and Journal is measured for that
                    // action alone.
                    s.BacASable();
                    aide.Retenir();
                    aide.Executer(act.Item2);
                    aide.Terminer();
                    Dessin.Ou = "journal · " + act.Item1;
                    aide.Journal(Time.unscaledTime + 100f);
                }

                // Le livre suit aussi la touche K, sa seconde pression comprise.
                s.BacASable();
                aide.Retenir();
                // Three presses on bag slot (3, 0) let the log be measured after each state of the
                // mode cycle, the second press included.
                for (int i = 0; i < 3; i++)
                {
                    Commandes.Basculer(s.Sac, new Vector2i(3, 0));
                    // Clearing the last effect makes SuivreRegles start a new entry instead of
                    // merging into the previous press, which happened well within 0.35 s.
                    aide.dernier = null;
                    aide.SuivreRegles(Time.unscaledTime);
                    Dessin.Ou = "journal · touche K " + (i + 1);
                    aide.Journal(Time.unscaledTime + 100f);
                }
            }
            catch (System.Exception e)
            {
                // Any exception ends the replay early but is still reported in the returned list;
                // the finally block then restores state.
                erreurs.Add("exception : " + e);
            }
            finally
            {
                // Puts back every shared static (discovery override, measuring mode, place label,
                // event copy) so normal drawing resumes unaffected.
                Categories.ToutConnuAuBanc = false;
                Dessin.Controle = null;
                Dessin.Ou = "";
                saisie = null;
                aide.Terminer();
                aide.sim = null;
                aide.situation = null;
                aide.dernier = null;
            }
            return erreurs;
        }

        // Un style de texte du livre : texte riche, jamais coupé.
        internal static GUIStyle ci(Font f, int taille, TextAnchor a, bool retour = false, FontStyle style = FontStyle.Normal)
            => new GUIStyle
            {
                font = f, fontSize = taille, alignment = a, wordWrap = retour, richText = true,
                fontStyle = style, clipping = TextClipping.Overflow,
                normal = { textColor = Dessin.Creme },
            };

        /// <summary>
        /// The last instance to wake replaces any earlier one in the static reference.
        /// </summary>
        private void Awake() => instance = this;

        internal static void Ouvrir()
        {
            // Opening requires a local player, a visible inventory screen and an ObjectDB;
            // otherwise the call is ignored and ouverte stays false.
            if (instance == null || Player.m_localPlayer == null || !InventoryGui.IsVisible() || ObjectDB.instance == null)
                return;
            // Preparer keeps the current bench, situation and tab when the ObjectDB is unchanged,
            // so reopening returns to where the user left off.
            instance.Preparer();
            ouverte = true;
            instance.ouvertureA = Time.unscaledTime;
            Voile.Actualiser();

            var joueur = Player.m_localPlayer;
            // Writes the marker into the player's custom data only once; later openings leave the
            // existing value untouched.
            if (!joueur.m_customData.ContainsKey("SlotLock_HelpSeen"))
                joueur.m_customData["SlotLock_HelpSeen"] = "1";
        }

        internal static void Fermer()
        {
            // Calling it twice is harmless: the second call returns before touching fermeA.
            if (!ouverte) return;
            ouverte = false;
            // Ouverte stays true for this frame and the next, which swallows the closing key.
            fermeA = Time.frameCount;
            if (Selecteur.Actif) Selecteur.Fermer();
            // Dropping the flights means the next opening shows the simulator's true state instead
            // of a half-played snapshot.
            instance?.Terminer();
            Voile.Actualiser();
        }

        private void Preparer()
        {
            // The bench is rebuilt only when there is none yet, or when it was built from a
            // different ObjectDB.
            if (sim != null && objetsDe == ObjectDB.instance) return;
            sim = new Simulateur();
            objetsDe = ObjectDB.instance;
            situation = null;
            sim.BacASable();
            dernier = null;
            onglet = OngletDesModes;
            // Takes the fresh bench's rules as the baseline, so its initial modes are not logged
            // as changes.
            Retenir();
        }

        private void Update()
        {
            if (!ouverte) return;
            var joueur = Player.m_localPlayer;
            // Closes on its own as soon as the player is missing or dead, the inventory hides, or
            // no simulator exists.
            if (joueur == null || joueur.IsDead() || !InventoryGui.IsVisible() || sim == null)
            {
                Fermer();
                return;
            }

            float t = Time.unscaledTime;
            // Flights advance before the rule diff, so a mode change that lands in the same frame
            // is logged after the moves have been applied to the snapshot.
            Avancer(t);
            SuivreRegles(t);

            // La touche de mode agit sur la case survolée du simulateur, comme dans le jeu.
            if (!Selecteur.Ouvert && onglet == OngletDuSimulateur && caseSurvolee.HasValue)
            {
                var l = caseSurvolee.Value;
                // caseSurvolee is set during the previous Repaint pass by PanneauSim, and ground
                // places carry no rules, so only real slots react to the mode key.
                if (!l.Sol && Plugin.LockKey.Value.IsDown())
                {
                    // Dropping the snapshot first lets the new rule be drawn against the real
                    // contents; the next SuivreRegles logs the change.
                    Terminer();
                    Commandes.Basculer(l.Inv, l.Pos);
                }
            }
        }

        // Le rejeu est instantané ; les flèches rattrapent chaque mouvement, les refus en dernier.
        private void Executer(System.Func<Effet> action)
        {
            // Any running animation is dropped and the display is photographed before the action.
            // The result is applied instantly in the simulator, while the picture catches up
            // through flights.
            Terminer();
            var avant = sim.Photo();
            Effet resultat;
            // A failing action is logged as a warning and leaves the previous journal; a null
            // result also changes nothing.
            try { resultat = action(); }
            catch (System.Exception e) { Debug.LogWarning($"[SlotLock] Help simulator: {e}"); return; }
            if (resultat == null) return;

            dernier = resultat;
            dernierA = Time.unscaledTime;
            if (resultat.Mouvements.Count == 0) return;

            // From here on the grid shows the pre-action photo, and Avancer edits it as each
            // flight departs and lands.
            affiche = avant;
            float depart = Time.unscaledTime + 0.06f;
            // Moves start 0.13 s apart, squeezed so that all of them depart within 1.6 s. For
            // example, 20 moves start 0.08 s apart and the last leaves 1.52 s after the first.
            float cadence = Mathf.Min(0.13f, 1.6f / resultat.Mouvements.Count);
            int rang = 0;
            // OrderBy is a stable sort, so accepted moves keep their order and all refusals are
            // launched after them.
            foreach (var m in resultat.Mouvements.OrderBy(x => x.Refus ? 1 : 0))
            {
                var a = RectLieu(m.De); var z = RectLieu(m.Vers);
                var p0 = a.center; var p2 = z.center;
                float dist = Vector2.Distance(p0, p2);
                // The control point sits above the midpoint by 50 + 0.24 × distance: a 500 px move
                // arcs through a point 170 px higher.
                var sommet = (p0 + p2) * 0.5f + new Vector2(0, -(50f + dist * 0.24f));
                // A refusal always lasts 1.2 s. Otherwise duration grows with distance: 300 px
                // takes 0.7 s, anything under 75 px takes 0.55 s, and 750 px or more takes 1 s.
                float dur = m.Refus ? 1.2f : Mathf.Clamp(0.5f + dist / 1500f, 0.55f, 1f);
                vols.Add(new Vol { M = m, Debut = depart + rang * cadence, Duree = dur,
                    A = p0, B = p2, C = sommet, Couleur = CouleurArrivee(m.Genre) });
                rang++;
            }
        }

        /// <summary>
        /// With affiche null, Montre falls back to the simulator, so the grid jumps straight to the
        /// final state.
        /// </summary>
        private void Terminer() { vols.Clear(); affiche = null; }

        // La case d'origine se vide au départ de la flèche, la case d'arrivée se remplit à son arrivée.
        private void Avancer(float t)
        {
            // The origin slot empties when its flight departs, the target fills when it lands, and
            // refused moves do neither.
            if (vols.Count == 0) return;
            bool tous = true;
            foreach (var v in vols)
            {
                if (!v.Parti && t >= v.Debut) { v.Parti = true; if (!v.M.Refus) Retirer(v.M.De, v.M.Nombre); }
                // The red flash fires at 40% of a refusal's duration, the moment DessinerVols
                // stops the icon against its target before it shakes.
                if (v.M.Refus && !v.Choc && t >= v.Debut + v.Duree * 0.4f)
                {
                    v.Choc = true;
                    eclats.Add(new Eclat { Case = RectLieu(v.M.Vers), Couleur = Dessin.Rouge, Debut = t, Genre = 1 });
                }
                if (!v.Arrive && t >= v.Debut + v.Duree)
                {
                    v.Arrive = true;
                    if (!v.M.Refus)
                    {
                        Deposer(v.M.Vers, v.M.Objet, v.M.Nombre);
                        pops[v.M.Vers] = t;
                        eclats.Add(new Eclat { Case = RectLieu(v.M.Vers), Couleur = v.Couleur, Debut = t, Genre = 0 });
                    }
                }
                tous &= v.Arrive;
            }
            // Once every flight has landed, the snapshot is discarded and the simulator is read
            // directly again.
            if (tous) Terminer();
        }

        private void Retirer(Lieu l, int n)
        {
            // Places missing from the snapshot are ignored. A count reaching zero or below removes
            // the entry, so the slot draws empty.
            if (affiche == null || !affiche.TryGetValue(l, out var c)) return;
            c.Nombre -= n;
            if (c.Nombre <= 0) affiche.Remove(l); else affiche[l] = c;
        }

        private void Deposer(Lieu l, string objet, int n)
        {
            if (affiche == null) return;
            Contenu c;
            // Adds to a stack of the same object (5 Wood plus 3 Wood shows 8); any other content
            // at the place is replaced by the arriving stack.
            if (affiche.TryGetValue(l, out var existant) && existant.Objet == objet) c = new Contenu { Objet = objet, Nombre = existant.Nombre + n };
            else c = new Contenu { Objet = objet, Nombre = n };
            affiche[l] = c;
        }

        private Contenu Montre(Lieu l)
        {
            // During an animation, a place missing from the snapshot is an empty slot, not a
            // lookup in the simulator.
            if (affiche == null) return sim.Dans(l);
            return affiche.TryGetValue(l, out var c) ? c : new Contenu();
        }

        /// <summary>
        /// Arrival tint: kept slots use the mode-1 colour, reserved slots the mode-2 colour, and
        /// anything else cream.
        /// </summary>
        private static Color CouleurArrivee(Arrivee g) => g switch
        {
            Arrivee.Gardee => Plugin.Mode1Color.Value,
            Arrivee.Reservee => Plugin.Mode2Color.Value,
            _ => Dessin.Creme,
        };

        private void Retenir()
        {
            // Copies each inventory's current rules into vues, so SuivreRegles only reports later
            // differences.
            vues.Clear();
            if (sim == null) return;
            foreach (var inv in sim.Inventaires)
                vues[inv] = new Dictionary<Vector2i, Regle>(Regles.De(inv));
        }

        // La touche K se tape dans le jeu : les marques du simulateur suivent donc l'état réel du sac,
        // et ses changements deviennent une ligne du journal.
        private void SuivreRegles(float t)
        {
            // Runs every frame while the book is open and compares each inventory's rules with the
            // last copy, so mode changes made with the real key show up as sparks and journal
            // lines.
            var lignes = new List<Ligne>();
            foreach (var inv in sim.Inventaires)
            {
                var actuel = Regles.De(inv);
                vues.TryGetValue(inv, out var avant);

                // The union of old and new positions catches rules that were removed as well as
                // rules that were added or edited.
                var cases = new HashSet<Vector2i>(actuel.Keys);
                if (avant != null) cases.UnionWith(avant.Keys);

                // An inventory with no baseline yet is always stored, even if no position
                // differed.
                bool change = avant == null;
                // Sorting by row, then column, makes the log lines read in grid order.
                foreach (var pos in cases.OrderBy(p => p.y).ThenBy(p => p.x))
                {
                    actuel.TryGetValue(pos, out var maintenant);
                    Regle apres = null;
                    avant?.TryGetValue(pos, out apres);
                    // A position is unchanged when both mode and expected object match; two
                    // missing rules compare equal through the null-conditional operators.
                    if (maintenant?.Mode == apres?.Mode && maintenant?.Objet == apres?.Objet) continue;

                    change = true;
                    var couleur = maintenant == null ? Dessin.Creme : maintenant.Couleur;
                    eclats.Add(new Eclat { Case = RectLieu(new Lieu(inv, pos)), Couleur = couleur, Debut = t, Genre = 2 });
                    lignes.Add(sim.LigneMode(inv, maintenant));
                }

                // The baseline is only replaced when something changed, so the dictionary copy is
                // skipped on quiet frames.
                if (change) vues[inv] = new Dictionary<Vector2i, Regle>(actuel);
            }

            if (lignes.Count == 0) return;
            // Changes within 0.35 s of the last effect are put at the top of that effect's log
            // instead of replacing it, which keeps an action and its immediate mode change
            // together.
            if (dernier != null && t - dernierA < 0.35f)
            {
                dernier.Journal.InsertRange(0, lignes);
                return;
            }
            dernier = new Effet { Titre = T("sim_titre_mode") };
            dernier.Journal.AddRange(lignes);
            dernierA = t;
        }

        // ------------------------------------------------------------------ Situations

        private void Lancer(Situation s)
        {
            // Opens the situation on the simulator tab and restarts the tab fade before playing
            // step one.
            situation = s;
            onglet = OngletDuSimulateur;
            ongletA = Time.unscaledTime;
            AllerA(0);
        }

        // On rejoue depuis un banc vierge jusqu'à l'étape voulue : une situation n'a pas d'état à garder.
        private void AllerA(int k)
        {
            // Out-of-range steps are clamped: k = -1 gives the first step and k = Length gives the
            // last.
            if (situation == null) return;
            k = Mathf.Clamp(k, 0, situation.Etapes.Length - 1);
            Terminer();
            situation.Preparer(sim);
            // Earlier steps are replayed silently. A failing step is logged and skipped, so later
            // steps still run on whatever state remains.
            for (int i = 0; i < k; i++)
            {
                try { situation.Etapes[i].Action?.Invoke(sim); }
                catch (System.Exception e) { Debug.LogWarning($"[SlotLock] Help situation: {e}"); }
            }
            // The replayed rule changes become the baseline, so only the current step's own
            // changes reach the journal.
            Retenir();
            dernier = null;
            etape = k;
            etapeA = Time.unscaledTime;
            var etapeActuelle = situation.Etapes[k];
            // Only the current step is animated. The local copy keeps the lambda bound to this
            // step even if etape changes before it runs.
            if (etapeActuelle.Action != null) Executer(() => etapeActuelle.Action(sim));
        }

        private void Quitter()
        {
            // Leaves the situation, resets the bench to its clean state and clears the journal.
            situation = null;
            Terminer();
            sim.BacASable();
            Retenir();
            dernier = null;
        }

        // Une situation recommence, le banc vierge aussi.
        private void Reinitialiser()
        {
            // With a situation open, this goes back to its first step; otherwise it clears the
            // free bench.
            if (situation != null) AllerA(0);
            else Quitter();
        }

        private void Avertir(string texte)
        {
            // Replaces the journal with one violet line that has no place pill, titled OttoStash,
            // and restarts its fade.
            dernier = new Effet { Titre = "OttoStash" };
            dernier.Journal.Add(new Ligne { Place = "", Texte = texte, Couleur = Dessin.Violet });
            dernierA = Time.unscaledTime;
        }

        // ------------------------------------------------------------------ Le décor

        private static string T(string cle) => Traductions.Texte(cle, null);
        /// <summary>
        /// T returns the translated text for a key; F also formats it with the given values.
        /// </summary>
        private static string F(string cle, params object[] v) => Traductions.Format(cle, null, v);
        private static string Or(string s) => Dessin.Teinte(s, Dessin.OrClair);
        private static string Blanc(string s) => Dessin.Teinte(s, Color.white);

        private object[] Args()
        {
            // One array per frame holds the eight values that Tx passes to every text: stack all,
            // take all, auto pickup, use key, OttoStash store key, single-item key, mode key and
            // chest key, each tinted pale gold.
            if (argsImage == Time.frameCount && args != null) return args;
            argsImage = Time.frameCount;
            args = new object[] { Or(Simulateur.Localize("$inventory_stackall")), Or(Simulateur.Localize("$inventory_takeall")), Or(Simulateur.Localize("$hud_autopickup")),
                Or(ToucheUtiliser()), Or(ToucheOtto("Store Shortcut")), Or(ToucheOtto("Store Single Item Shortcut")), Or(ToucheMode()), Or(NomRaccourci(Plugin.ChestKey.Value)) };
            return args;
        }

        /// <summary>
        /// Every text formatted this way receives the same eight arguments from Args, whatever the
        /// key.
        /// </summary>
        private string Tx(string cle) => Traductions.Format(cle, null, Args());

        private static string ToucheMode() => NomRaccourci(Plugin.LockKey.Value);

        private static string ToucheUtiliser()
        {
            // Falls back to "E" when no input manager exists, the binding is empty, or the lookup
            // throws.
            try { string t = ZInput.instance != null ? Simulateur.Localize(ZInput.instance.GetBoundKeyString("Use", true)) : ""; return string.IsNullOrEmpty(t) ? "E" : t; }
            catch (System.Exception) { return "E"; }
        }

        private static string ToucheOtto(string cle)
        {
            var touche = Simulateur.ToucheOtto(cle);
            // Without a configured OttoStash binding, the store shortcut reads "." and the other
            // one reads as the middle mouse button.
            return touche.HasValue ? NomRaccourci(touche.Value) : cle == "Store Shortcut" ? "." : T("touche_molette");
        }

        /// <summary>
        /// Modifiers come first, then the main key, all joined by " + ": LeftControl with K gives
        /// "Ctrl + K".
        /// </summary>
        private static string NomRaccourci(KeyboardShortcut k)
            => string.Join(" + ", k.Modifiers.Select(NomTouche).Concat(new[] { NomTouche(k.MainKey) }));

        /// <summary>
        /// Mouse buttons are translated, left and right modifiers share one name, and None shows as
        /// a dash; any other key uses its enum name.
        /// </summary>
        private static string NomTouche(KeyCode c) => c switch
        {
            KeyCode.Mouse0 => T("touche_clic_g"),
            KeyCode.Mouse1 => T("touche_clic_d"),
            KeyCode.Mouse2 => T("touche_molette"),
            KeyCode.Period => ".",
            KeyCode.Comma => ",",
            KeyCode.LeftShift or KeyCode.RightShift => "Shift",
            KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
            KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
            KeyCode.None => "—",
            _ => c.ToString(),
        };

        // ------------------------------------------------------------------ Dessin

        private void OnGUI()
        {
            // Draws nothing while closed or before Preparer has built a simulator.
            if (!ouverte || sim == null) return;
            // Le livre passe devant l'inventaire du jeu.
            GUI.depth = 5;
            Styles();

            float t = Time.unscaledTime;
            // Scale follows the tighter of the two screen ratios, never below 0.45. At 1920×1080
            // that is min(1, 1.067) = 1, and at 1280×720 it is min(0.667, 0.711) = 0.667.
            echelle = Mathf.Max(0.45f, Mathf.Min(Screen.height / 1080f, Screen.width / 1800f));
            // The screen size expressed in book units, so centring fen after scaling lands in the
            // middle of the real screen.
            var ecran = new Vector2(Screen.width / echelle, Screen.height / echelle);
            // Entière : le titre vaut des dizaines d'unités et doit rester net en doublant.
            fen = new Rect(Mathf.Round((ecran.x - W) / 2f), Mathf.Round((ecran.y - H) / 2f), W, H);

            // Le livre apparaît en grandissant légèrement.
            float apparition = Dessin.Sortie((t - ouvertureA) / 0.24f);
            var matrice = GUI.matrix;
            var teinte = Dessin.Couleur;
            float montee = Mathf.Lerp(0.955f, 1f, apparition);
            var centre = new Vector3(fen.center.x, fen.center.y, 0);
            // The global scale is applied last, around an enlargement about the window centre that
            // grows from 0.955 to 1 during the first 0.24 s after opening.
            GUI.matrix = Matrix4x4.Scale(new Vector3(echelle, echelle, 1)) *
                Matrix4x4.TRS(centre, Quaternion.identity, new Vector3(montee, montee, 1)) *
                Matrix4x4.TRS(-centre, Quaternion.identity, Vector3.one);
            // Every Dessin call after this takes the opening fade as its alpha; later fades
            // multiply into it.
            Dessin.Couleur = new Color(1, 1, 1, apparition);

            // L'événement est copié : le livre le consomme pour qu'il ne parte pas au jeu derrière.
            saisie = new Saisie(Event.current);
            // The copy is rebuilt for every IMGUI event; drawing methods reach it through Ev, and
            // its Use also consumes the real event.
            Saisie e = saisie;
            try
            {
                // Escape closes the book unless the category selector is open, which is left to
                // handle the key itself.
                if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape && !Selecteur.Ouvert)
                { e.Use(); Fermer(); return; }

                bool peint = e.type == EventType.Repaint;
                // Hover state is rebuilt on each Repaint: drawing the slots sets caseSurvolee and
                // bulleCle again if the pointer is over them.
                if (peint) { caseSurvolee = null; bulleCle = null; }

                Fenetre(t);

                // Chaque onglet entre par un fondu, pour ne pas paraître plaqué.
                float apparitionOnglet = Dessin.Sortie((t - ongletA) / 0.22f);
                var alphaAvant = Dessin.Couleur;
                // The tab fade is multiplied into the opening fade and restored after the tab, so
                // the frame and bubble never fade with the tab.
                Dessin.Couleur = new Color(1, 1, 1, alphaAvant.a * apparitionOnglet);
                switch (onglet)
                {
                    case OngletDesModes: OngletModes(t); break;
                    case OngletDesCategories: OngletCategories(t); break;
                    case OngletDuSimulateur: OngletSimulateur(t); break;
                    case OngletDesSituations: OngletSituations(t); break;
                    default: OngletTouches(t); break;
                }
                Dessin.Couleur = alphaAvant;

                // The bubble is painted last so it lies over everything else in the book.
                if (peint) Bulle(t);

                // Un clic dans le livre ne part jamais sur le jeu derrière : menu captif, entrepôt, drag du sac.
                if (e.type == EventType.MouseDown && fen.Contains(e.mousePosition) && !Selecteur.Ouvert)
                    e.Use();
            }
            finally
            {
                // The matrix and tint are restored even when drawing throws, so the game's own GUI
                // is not left scaled or faded.
                GUI.matrix = matrice;
                Dessin.Couleur = teinte;
            }
        }

        private void Fenetre(float t)
        {
            var e = Ev;
            // The frame, title and OttoStash label are painted only on Repaint, but tabs and the
            // close button run on every event so their clicks register.
            if (e.type == EventType.Repaint)
            {
                Dessin.Halo(Dessin.Agrandi(fen, 60f), new Color(0, 0, 0, 0.7f));
                Dessin.Plein(fen, new Color(0.035f, 0.032f, 0.03f, 0.975f), 8f);
                Dessin.Contour(fen, Dessin.Or, 3f, 8f);
                Dessin.Contour(Dessin.Agrandi(fen, -7f), new Color(Dessin.Or.r, Dessin.Or.g, Dessin.Or.b, 0.16f), 1f, 6f);
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 14f, 392f, 56f), T("aide_titre"), sTitre, Dessin.Or);

                // Signale si OttoStash est installé.
                bool otto = Simulateur.OttoStashInstalle;
                string etat = T(otto ? "sim_otto_oui" : "sim_otto_non");
                float largeurEtat = Dessin.Largeur(sEtiquette, etat) + 28f;
                var etiquette = new Rect(fen.xMax - 30f - largeurEtat, fen.y + 30f, largeurEtat, 26f);
                var couleurEtat = otto ? Dessin.Violet : new Color(0.55f, 0.5f, 0.62f);
                Dessin.Plein(etiquette, new Color(couleurEtat.r, couleurEtat.g, couleurEtat.b, 0.16f), 13f);
                Dessin.Contour(etiquette, couleurEtat, 1.5f, 13f);
                Texte(etiquette, etat, sEtiquette, couleurEtat);
            }

            // Les langues ont des mots d'inégale longueur : les onglets suivent le texte et se partagent la place.
            float x = fen.x + 430f;
            // The label width is recomputed here because the block above runs only on Repaint,
            // while tab layout is needed for every event.
            float etatX = fen.xMax - 30f - (Dessin.Largeur(sEtiquette, T(Simulateur.OttoStashInstalle ? "sim_otto_oui" : "sim_otto_non")) + 28f);
            // Each tab is sized to its text plus 44, between 130 and 230 units.
            var larges = Onglets.Select(o => Mathf.Clamp(Dessin.Largeur(sOnglet, T(o)) + 44f, 130f, 230f)).ToArray();
            float dispo = etatX - 16f - x - 8f * (Onglets.Length - 1);
            float somme = larges.Sum();
            // When the tabs overflow the gap before the label, all widths shrink by the same
            // factor. With a 150 px label, 1034 units are free, so five tabs at 230 (1150) scale
            // by 0.899.
            if (somme > dispo)
                for (int i = 0; i < larges.Length; i++) larges[i] *= dispo / somme;
            for (int i = 0; i < Onglets.Length; i++)
            {
                var etiquettes = T(Onglets[i]);
                float largeur = larges[i];
                // Only a click on a different tab switches; the switch drops any running flights
                // and restarts the tab fade.
                if (Onglet(new Rect(x, fen.y + 22f, largeur, 42f), etiquettes, i == onglet) && i != onglet)
                {
                    onglet = i;
                    ongletA = t;
                    Terminer();
                }
                x += largeur + 8f;
            }

            // Le pied de page du livre.
            if (e.type == EventType.Repaint)
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.yMax - 46f, fen.width - 260f, 30f), T("aide_pied"), sLegende, Dessin.Gris);

            string fermer = T("menu_fermer");
            // At least 150 units wide, wider if the translated word needs it.
            float largeurFermer = Mathf.Max(150f, Dessin.Largeur(sBouton, fermer) + 40f);
            if (Bouton(new Rect(fen.xMax - 30f - largeurFermer, fen.yMax - 54f, largeurFermer, 38f), fermer)) Fermer();
        }

        // ------------------------------------------------------------------ Les onglets

        private sealed class Vignette
        {
            /// <summary>
            /// One frame of a mode card. The three entries of each array describe the three slots:
            /// item, count, mode and expected item.
            /// </summary>
            public string[] Objets = new string[3];
            public int[] Nombres = new int[3];
            public Mode[] Modes = new Mode[3];
            public string[] Attendus = new string[3];
            /// <summary>
            /// Index of the slot that receives Objet (with Apres items after landing), or -1 when
            /// the frame has no moving item.
            /// </summary>
            public int Vers = -1;
            public string Objet;
            public int Apres;
            public bool Refus;
            public string Legende;
        }

        private sealed class Carte
        {
            /// <summary>
            /// Mode here is the integer of the Mode enum; it picks the title colour through
            /// CouleurMode.
            /// </summary>
            public string Titre;
            public int Mode;
            public Vignette[] Vignettes;
            public string[] Legendes;
        }

        /// <summary>
        /// Built on the first call to Cartes and reused afterwards.
        /// </summary>
        private Carte[] cartes;

        private static Vignette V(string legende,
            (string, int, Mode, string)[] cases, int vers = -1, string objet = null, int apres = 0, bool refus = false)
        {
            // Reads exactly the first three tuples of cases into the slot arrays.
            var v = new Vignette { Legende = legende, Vers = vers, Objet = objet, Apres = apres, Refus = refus };
            for (int i = 0; i < 3; i++)
            {
                v.Objets[i] = cases[i].Item1; v.Nombres[i] = cases[i].Item2;
                v.Modes[i] = cases[i].Item3; v.Attendus[i] = cases[i].Item4;
            }
            return v;
        }

        // Les objets du jeu. Chaque carte garde sa pile et bouge autour,
        // pour qu'on voie que le mode s'attache à la case, pas à l'objet.
        private Carte[] Cartes()
        {
            // Stack sizes for Wood and Resin come from Simulateur.Pile, so the cards show the
            // game's full stack for each.
            if (cartes != null) return cartes;
            int bois = Simulateur.Pile("Wood"), resine = Simulateur.Pile("Resin");
            // An empty, free slot with no expected item, reused in every frame that has one.
            var vide = (null as string, 0, Mode.Libre, (string)null);
            cartes = new[]
            {
                new Carte { Titre = "aide_libre_titre", Mode = 0, Legendes = new[] { "aide_libre_legende" }, Vignettes = new[] {
                    V("aide_libre_1", new[] { vide, ("Wood", bois, Mode.Libre, null), vide }, 0, "CopperOre", 8),
                    V("aide_libre_2", new[] { ("CopperOre", 8, Mode.Libre, null), ("Wood", bois, Mode.Libre, null), vide }, 2, "Flint", 4),
                    V("aide_libre_3", new[] { ("CopperOre", 8, Mode.Libre, (string)null), ("Wood", bois, Mode.Libre, null), ("Flint", 4, Mode.Libre, null) }),
                }},
                new Carte { Titre = "aide_m1_titre", Mode = 1, Legendes = new[] { "aide_m1_legende1", "aide_m1_legende2" }, Vignettes = new[] {
                    V("aide_m1_1", new[] { (null, 0, Mode.Garde, "Resin"), vide, vide }, 0, "Resin", resine),
                    V("aide_m1_2", new[] { ("Resin", resine, Mode.Garde, "Resin"), vide, vide }, 1, "Resin", 9),
                    V("aide_m1_3", new[] { ("Resin", resine, Mode.Garde, "Resin"), ("Resin", 9, Mode.Libre, null), vide }),
                }},
                new Carte { Titre = "aide_m2_titre", Mode = 2, Legendes = new[] { "aide_m2_legende1", "aide_m2_legende2" }, Vignettes = new[] {
                    V("aide_m2_1", new[] { (null, 0, Mode.Exclusif, "Wood"), vide, vide }, 0, "Wood", bois),
                    V("aide_m2_2", new[] { ("Wood", bois, Mode.Exclusif, "Wood"), vide, vide }),
                    V("aide_m2_3", new[] { ("Wood", bois, Mode.Exclusif, "Wood"), vide, vide }, 1, "Wood", 0, refus: true),
                }},
            };
            return cartes;
        }

        private void OngletModes(float t)
        {
            // Three cards stacked 254 units apart on the left, with the fill-order summary in a
            // column on the right.
            var e = Ev;
            if (e.type == EventType.Repaint)
            {
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 84f, 1140f, 26f), T("aide_modes_intro"), sLegende, Dessin.Gris);
            }

            var caReglements = Cartes();
            for (int indice = 0; indice < caReglements.Length; indice++)
                DessinerCarte(caReglements[indice], new Vector2(fen.x + 30f, fen.y + 118f + indice * 254f), t, indice);

            EnBref(new Rect(fen.x + 1190f, fen.y + 118f, 500f, 752f), t);
        }

        /// <summary>
        /// Mode 2 uses the mode-2 colour, mode 1 the mode-1 colour, and any other value cream.
        /// </summary>
        private static Color CouleurMode(int mode) => mode switch
        {
            2 => Plugin.Mode2Color.Value,
            1 => Plugin.Mode1Color.Value,
            _ => Dessin.Creme,
        };

        private void DessinerCarte(Carte c, Vector2 o, float t, int indice)
        {
            var e = Ev;
            bool peint = e.type == EventType.Repaint;
            // Each card loops through its three frames, with the active one highlighted. Hover and
            // bubbles use the copied event, and drawing happens only on Repaint.
            var couleur = CouleurMode(c.Mode);
            if (peint)
                Dessin.Ajuste(new Rect(o.x, o.y, 1100f, 32f), T(c.Titre), sCarte, couleur);

            // Les cartes se décalent entre elles, pour qu'elles ne battent pas toutes ensemble.
            float k = (t + indice * 0.85f) % 7.8f;
            // The loop lasts 7.8 s in three 2.6 s phases, offset by 0.85 s per card. At t = 10,
            // card 1 has k = 10.85 % 7.8 = 3.05, so phase 1 at 0.45 s into it.
            int phase = Mathf.Min(2, Mathf.FloorToInt(k / 2.6f));
            float pos = k - phase * 2.6f;

            for (int i = 0; i < 3; i++)
            {
                var v = c.Vignettes[i];
                var zone = new Rect(o.x + i * 372f, o.y + 36f, 332f, 152f);
                bool actif = i == phase;
                if (peint)
                {
                    Dessin.Plein(zone, new Color(0, 0, 0, actif ? 0.45f : 0.28f), 6f);
                    Dessin.Contour(zone, actif ? new Color(Dessin.Or.r, Dessin.Or.g, Dessin.Or.b, 0.9f) : new Color(0.5f, 0.4f, 0.18f, 0.4f), actif ? 2f : 1f, 6f);
                    if (i < 2) Fleche(new Vector2(zone.xMax + 8f, zone.center.y), 24f, actif ? Dessin.OrClair : Dessin.Brun);
                }

                var teinte = Dessin.Couleur;
                Dessin.Couleur = new Color(1, 1, 1, teinte.a * (actif ? 1f : 0.6f));
                for (int c2 = 0; c2 < 3; c2++)
                {
                    var case_ = new Rect(zone.x + 22f + c2 * 104f, zone.y + 46f, 76f, 76f);
                    var regle = v.Modes[c2] == Mode.Libre ? null : new Regle(v.Modes[c2], v.Attendus[c2]);
                    var montre = new Contenu { Objet = v.Objets[c2], Nombre = v.Nombres[c2] };
                    float pop = 0f;
                    // At 0.8 s into the active phase the moving item has landed: the slot switches
                    // to the arrival content and bounces. A refused item never changes the slot.
                    if (actif && v.Vers == c2 && !v.Refus && pos >= 0.8f)
                    {
                        montre = new Contenu { Objet = v.Objet, Nombre = v.Apres };
                        pop = Pop(pos - 0.8f);
                    }
                    bool dessus = case_.Contains(e.mousePosition) && !Selecteur.Ouvert;
                    if (peint)
                    {
                        Case(case_, montre, regle, dessus, pop, false, t);
                        // The ring grows from the landing slot for 0.65 s, its progress reaching 1
                        // after 0.6 s.
                        if (actif && v.Vers == c2 && !v.Refus && pos >= 0.8f && pos < 0.8f + 0.65f)
                            Anneau(case_, CouleurMode(c.Mode == (int)Mode.Libre ? (int)Mode.Libre : c.Mode), (pos - 0.8f) / 0.6f);
                        // During the measuring pass every slot's bubble is built, so the texts of
                        // all bubbles are checked, not just the hovered one.
                        if (dessus || Dessin.Controle != null)
                            BulleCase(false, regle, montre, T("sim_sac"), $"carte{indice}{i}{c2}");
                    }
                }

                // L'objet qui change de poche : il tombe dans sa case, ou il est refusé et repart d'où il est venu.
                if (peint && v.Vers >= 0)
                {
                    var dest = new Rect(zone.x + 22f + v.Vers * 104f, zone.y + 46f, 76f, 76f);
                    var sprite = Objets.Icone(v.Objet);
                    float depart = zone.y + 6f, cible = dest.center.y;
                    // Inactive frames show the incoming item faded above its target (crossed out
                    // when refused); an active frame whose item has landed draws nothing here.
                    if (!actif || (!v.Refus && pos >= 0.8f))
                    {
                        if (!actif)
                        {
                            Dessin.Icone(new Rect(dest.center.x - 17, depart, 34, 34), sprite, 0, new Color(1, 1, 1, 0.75f));
                            if (v.Refus) Croix(new Vector2(dest.center.x, depart + 17), 15f, 0.8f);
                        }
                    }
                    else if (!v.Refus)
                    {
                        // Squared progress makes the item start slowly and speed up; it grows from
                        // 34 to 52 units as it falls.
                        float a = Mathf.Clamp01(pos / 0.8f);
                        // jet : ça part lentement et accélère
                        float cy = Mathf.Lerp(depart + 17f, cible, a * a);
                        float cote = Mathf.Lerp(34f, 52f, a); // l'icône part de l'inventaire, qui l'affiche plus petite
                        // Three ghost copies trail at 0.07, 0.14 and 0.21 behind, fainter the
                        // further back they are.
                        for (int h = 3; h >= 1; h--)
                        {
                            float reste = Mathf.Clamp01(a - 0.07f * h);
                            Dessin.Icone(new Rect(dest.center.x - cote / 2, Mathf.Lerp(depart + 17f, cible, reste * reste) - cote / 2, cote, cote),
                                sprite, 0, new Color(1, 1, 1, 0.22f * (1f - h / 4f)));
                        }
                        Dessin.Halo(new Rect(dest.center.x - cote, cy - cote, cote * 2, cote * 2), new Color(couleur.r, couleur.g, couleur.b, 0.4f));
                        Dessin.Icone(new Rect(dest.center.x - cote / 2, cy - cote / 2, cote, cote), sprite, 0, Color.white);
                    }
                    else
                    {
                        float planement;
                        float glissement = 0f, alpha = 1f;
                        // A refused item glides to the slot's top edge by 0.55 s, shakes with
                        // decaying amplitude until 0.85 s, then returns to its start over the next
                        // 0.9 s.
                        if (pos < 0.55f)
                        {
                            planement = Mathf.Lerp(depart + 17f, dest.y - 4f, Dessin.Doux(pos / 0.55f));
                        }
                        else if (pos < 0.85f)
                        {
                            float a = (pos - 0.55f) / 0.3f;
                            planement = dest.y - 4f;
                            glissement = Mathf.Sin(a * Mathf.PI * 6f) * 6f * (1f - a);
                        }
                        else
                        {
                            float m = Mathf.Clamp01((pos - 0.85f) / 0.9f);
                            planement = Mathf.Lerp(dest.y - 4f, depart + 17f, Dessin.Sortie(m)); // repart d'où il est venu
                        }
                        // After 1.6 s it fades linearly over 0.6 s down to 30% opacity.
                        if (pos > 1.6f)
                        {
                            alpha = Mathf.Clamp01(1f - (pos - 1.6f) / 0.6f) * 0.7f + 0.3f;
                        }
                        float yy = planement;
                        Dessin.Halo(new Rect(dest.center.x - 44 + glissement, yy - 44, 88, 88), new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, 0.35f * alpha));
                        Dessin.Icone(new Rect(dest.center.x - 22 + glissement, yy - 22, 44, 44), sprite, 0, new Color(1f, 0.88f, 0.88f, alpha));
                        if (pos >= 0.55f)
                        {
                            Croix(new Vector2(dest.center.x + glissement, yy), 17f * Mathf.Min(1f, (pos - 0.55f) / 0.1f), alpha);
                            if (pos < 1.1f) Dessin.Plein(dest, new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, 0.30f * (1f - (pos - 0.55f) / 0.55f)), 6f);
                        }
                    }
                }
                Dessin.Couleur = teinte;

                if (peint)
                    Dessin.Ajuste(new Rect(zone.x + 8f, zone.yMax - 30f, zone.width - 16f, 26f), T(v.Legende), sCentre, actif ? Dessin.Creme : Dessin.Gris);
            }

            // The second legend of the reserved-mode card is grey; every other legend is cream.
            if (peint)
                for (int i = 0; i < c.Legendes.Length; i++)
                    Dessin.Ajuste(new Rect(o.x, o.y + 196f + i * 24f, 1120f, 24f), Tx(c.Legendes[i]), sLegende,
                        i == 1 && c.Mode == (int)Mode.Exclusif ? Dessin.Gris : Dessin.Creme);
        }

        private void EnBref(Rect b, float t)
        {
            // Draws only on Repaint: a looping three-slot demo filling reserved, kept, then free,
            // followed by three texts that share the rest of the column.
            if (Ev.type != EventType.Repaint) return;
            Dessin.Plein(b, new Color(1f, 0.9f, 0.6f, 0.035f), 8f);
            Dessin.Contour(b, new Color(0.5f, 0.4f, 0.18f, 0.6f), 1f, 8f);
            float x = b.x + 20f, l = b.width - 40f, y = b.y + 14f;
            Texte(new Rect(x, y, l, 30f), T("aide_ordre_titre"), sGras, Dessin.Or);
            y += 40f;

            int pile = Simulateur.Pile("Flint");
            // The loop lasts 5.4 s, split into three 1.8 s steps; k stays below 5.4, so k2 only
            // reaches 0, 1 or 2.
            float k = t % (1.2f + 0.6f + 3.0f + 0.6f);
            int k2 = Mathf.Min(2, Mathf.FloorToInt(k / 1.8f));
            float p = k - k2 * 1.8f;
            // L'ordre de remplissage : case réservée, puis case gardée, puis case libre.
            string[] noms = { "aide_ordre_case2", "aide_ordre_case1", "aide_ordre_libre" };
            Mode[] modes = { Mode.Exclusif, Mode.Garde, Mode.Libre };
            float pas = l / 3f;
            for (int i = 0; i < 3; i++)
            {
                var r = new Rect(x + i * pas + (pas - 70f) / 2f, y + 44f, 70f, 70f);
                var regle = modes[i] == Mode.Libre ? null : new Regle(modes[i], "Flint");
                // Earlier slots stay filled and the current one fills 0.55 s into its step. The
                // free slot holds 7 flint, the others a full stack.
                var montre = i < k2 || (i == k2 && p >= 0.55f) ? new Contenu { Objet = "Flint", Nombre = i == 2 ? 7 : pile } : new Contenu();
                float pop = i == k2 && p >= 0.55f ? Pop(p - 0.55f) : 0f;
                Case(r, montre, regle, false, pop, false, t);
                if (i == k2 && p >= 0.55f && p < 1.15f) Anneau(r, CouleurMode((int)modes[i]), (p - 0.55f) / 0.6f);
                // Bien en dessous de la case : le contour de l'objet la dépasse.
                var cadre = new Rect(x + i * pas + 4f, y + 118f, pas - 8f, 40f);
                Dessin.AjusteBloc(cadre, $"{i + 1}. {T(noms[i])}", sCentre, CouleurMode((int)modes[i]), TextAnchor.UpperCenter);
                if (i < 2) Fleche(new Vector2(r.xMax + (pas - 70f) / 2f - 14f, r.center.y), 22f, Dessin.Brun);
                // De vraies icônes du jeu, pour qu'on les reconnaisse en inventaire ou au sol.
                if (i == k2 && p < 0.55f)
                {
                    float a = Dessin.Doux(p / 0.55f);
                    float yy = Mathf.Lerp(y, r.center.y, a * a);
                    Dessin.Halo(new Rect(r.center.x - 40, yy - 40, 80, 80), new Color(1, 0.86f, 0.52f, 0.35f));
                    Dessin.Icone(new Rect(r.center.x - 22, yy - 22, 44, 44), Objets.Icone("Flint"), 0, Color.white);
                }
            }
            y += 172f;

            int taille = sTexte.fontSize;
            string ordre = T("aide_ordre_texte"), sacT = Tx("aide_sac_texte"), coffre = Tx("aide_coffre_texte");
            // The body font shrinks one point at a time, down to 13, until the three paragraphs
            // and their headings fit above the column's bottom.
            while (sTexte.fontSize > 13 && y + 108f + Dessin.Hauteur(sTexte, ordre, l) + Dessin.Hauteur(sTexte, sacT, l) + Dessin.Hauteur(sTexte, coffre, l) > b.yMax - 10f)
                sTexte.fontSize--;

            y = Paragraphe(x, y, l, ordre, sTexte, Dessin.Creme) + 16f;
            Dessin.Plein(new Rect(x, y, l, 1f), new Color(0.5f, 0.4f, 0.18f, 0.6f), 0f);
            y += 14f;

            Texte(new Rect(x, y, l, 28f), T("aide_sac_titre"), sGras, Dessin.OrClair);
            y += 32f;
            y = Paragraphe(x, y, l, sacT, sTexte, Dessin.Creme) + 14f;

            Texte(new Rect(x, y, l, 28f), T("aide_coffre_titre"), sGras, Dessin.OrClair);
            y += 32f;
            y = Paragraphe(x, y, l, coffre, sTexte, Dessin.Creme);
            Dessin.Borne("colonne de l'ordre de remplissage", y, b.yMax - 6f);
            // The shared style is put back to its original size, since other tabs use sTexte too.
            sTexte.fontSize = taille;
        }

        // ------------------------------------------------------------------ Les catégories

        private List<ItemDrop> ConnusDe(Categories.Categorie c)
        {
            // In the measuring pass the cache is cleared on every call, so toggling
            // Categories.ToutConnuAuBanc takes effect immediately.
            if (connusImage != Time.frameCount || Dessin.Controle != null) { connusImage = Time.frameCount; connusDe.Clear(); }
            if (!connusDe.TryGetValue(c.Id, out var liste)) connusDe[c.Id] = liste = Categories.Connus(c);
            return liste;
        }

        private Categories.Categorie Choisie()
        {
            // An unknown or unset id falls back to the first family with known items, or to the
            // first family, and that choice is stored.
            var c = Categories.Toutes.FirstOrDefault(k => k.Id == familleChoisie);
            if (c == null)
            {
                c = Categories.Toutes.FirstOrDefault(k => ConnusDe(k).Count > 0) ?? Categories.Toutes[0];
                familleChoisie = c.Id;
            }
            return c;
        }

        private void OngletCategories(float t)
        {
            // Families are listed on the left with the key-menu preview below them; the right side
            // shows the chosen family's items and three explanatory cards.
            var e = Ev;
            bool peint = e.type == EventType.Repaint;
            var actif = Choisie();
            if (peint)
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 84f, 1660f, 26f), T("aide_cat_intro"), sLegende, Dessin.Gris);

            float xGauche = fen.x + 30f, largeurGauche = 640f;
            if (peint)
                Dessin.Ajuste(new Rect(xGauche, fen.y + 116f, largeurGauche, 34f), T("aide_cat_familles"), sNordique, Dessin.Or);

            // Deux colonnes : les familles ont des noms de longueurs très inégales selon la langue.
            int n = Categories.Toutes.Length, rangsParColonne = (n + 1) / 2;
            float largeurColonne = Mathf.Floor((largeurGauche - 12f) / 2f);
            // Rows per column are ceil(n/2), and the pitch is capped at 92 units. With 13
            // families: 7 rows, floor(524/7) = 74, cards 70 units high and icons min(52, 46) = 46.
            float pas = Mathf.Min(92f, Mathf.Floor(524f / rangsParColonne));
            float carte = pas - 4f;
            float pastille = Mathf.Min(52f, carte - 24f);
            for (int i = 0; i < n; i++)
            {
                var c = Categories.Toutes[i];
                var ligne = new Rect(xGauche + (i / rangsParColonne) * (largeurColonne + 12f), fen.y + 156f + (i % rangsParColonne) * pas,
                    largeurColonne, carte);
                bool actifC = c == actif;
                bool survol = ligne.Contains(e.mousePosition) && !Selecteur.Ouvert;
                if (peint)
                {
                    Dessin.Plein(ligne, new Color(1f, 0.9f, 0.6f, actifC ? 0.10f : survol ? 0.06f : 0.03f), 6f);
                    Dessin.Contour(ligne, actifC ? Dessin.OrClair : survol ? Dessin.Or : new Color(0.5f, 0.4f, 0.18f, 0.45f), actifC ? 2f : 1f, 6f);
                    Pastille(new Rect(ligne.x + 12f, ligne.center.y - pastille / 2f, pastille, pastille), c, i);

                    string cle = T(c.Cle);
                    float xTexte = ligne.x + pastille + 26f, largeurTexte = ligne.xMax - 12f - xTexte;
                    // A family with no known items gets its title on one line and a grey note
                    // below it, but only when the title fits on one line; otherwise the title
                    // alone wraps across two lines.
                    if (ConnusDe(c).Count == 0 && Dessin.Largeur(sGras, cle) <= largeurTexte)
                    {
                        Dessin.Ajuste(new Rect(xTexte, ligne.center.y - 25f, largeurTexte, 28f), cle, sGras, c.Couleur);
                        Dessin.Ajuste(new Rect(xTexte, ligne.center.y + 3f, largeurTexte, 22f), "· " + T("aide_cat_rien"), sPuce, Dessin.Gris);
                    }
                    else // le titre peut tenir sur deux lignes : jamais tronqué
                        Dessin.AjusteBloc(new Rect(xTexte, ligne.y + 6f, largeurTexte, carte - 12f), cle, sGras, c.Couleur, TextAnchor.MiddleLeft);
                }
                // Selecting another family restarts its list at the top and ends any scrollbar
                // drag.
                if (!actifC && Clic(ligne))
                {
                    familleChoisie = c.Id;
                    defilement = defilementVise = 0f;
                    glisseBarre = false;
                }
            }
            CarteMenuK(new Rect(xGauche, fen.y + 680f, largeurGauche, 204f), actif);

            float xDroite = fen.x + 710f, largeurDroite = 980f;
            if (peint)
            {
                string nom = T(actif.Cle);
                // The name may take all but 420 units of the right side; the description uses the
                // width left beside it.
                float largeurNom = Mathf.Min(Dessin.Largeur(sNordique, nom), largeurDroite - 420f);
                Dessin.Ajuste(new Rect(xDroite, fen.y + 116f, largeurNom + 2f, 34f), nom, sNordique, actif.Couleur);
                Dessin.AjusteBloc(new Rect(xDroite + largeurNom + 14f, fen.y + 112f, largeurDroite - largeurNom - 14f, 42f),
                    "· " + T("aide_cat_" + actif.Id), sLegende, Dessin.Gris, TextAnchor.MiddleLeft);
            }

            ContenuFamille(new Rect(xDroite, fen.y + 156f, largeurDroite, 320f), actif);

            if (peint)
                Dessin.Ajuste(new Rect(xDroite, fen.y + 482f, largeurDroite, 34f), T("aide_cat_comment"), sNordique, Dessin.Or);
            CarteCategorie(new Rect(xDroite, fen.y + 522f, largeurDroite, 115f), T("aide_cat_c1_titre"), Tx("aide_cat_c1_texte"), 0, actif, t);
            CarteCategorie(new Rect(xDroite, fen.y + 645f, largeurDroite, 115f), T("aide_cat_c2_titre"), Tx("aide_cat_c2_texte"), 1, actif, t);
            CarteCategorie(new Rect(xDroite, fen.y + 768f, largeurDroite, 116f), T("aide_cat_c3_titre"), Tx("aide_cat_c3_texte"), 2, actif, t);
        }

        // La pastille d'une famille : son icône sur un fond de case, cerclée de sa couleur.
        private void Pastille(Rect r, Categories.Categorie c, int rang)
        {
            // A missing icon is replaced by a "?" in the family's colour.
            Dessin.Plein(r, new Color(0, 0, 0, 0.58f), 6f);
            Dessin.Contour(r, new Color(1f, 0.94f, 0.78f, 0.13f), 1f, 6f);
            var icone = Categories.Icone(c.Objet, rang * 0.9f);
            if (icone != null) Dessin.Icone(Centre(r, r.width * 0.84f), icone, 0f, Color.white);
            else Dessin.Ajuste(r, "?", sInterro, c.Couleur);
            Dessin.Contour(Dessin.Agrandi(r, -1f), c.Couleur, 3f, 6f);
        }

        // La liste des objets de la famille choisie. Elle défile à la roulette ou à la barre.
        private void ContenuFamille(Rect panneau, Categories.Categorie c)
        {
            // Scrolling and dragging are handled on their own events; positions are eased on
            // Repaint, and the grid is painted clipped to its rectangle.
            var e = Ev;
            bool peint = e.type == EventType.Repaint;
            if (peint)
            {
                Dessin.Plein(panneau, new Color(0, 0, 0, 0.32f), 8f);
                Dessin.Contour(panneau, new Color(c.Couleur.r, c.Couleur.g, c.Couleur.b, 0.6f), 2f, 8f);
            }

            var grille = new Rect(panneau.x + 16f, panneau.y + 14f, panneau.width - 48f, 180f);
            var connus = ConnusDe(c);
            // At least one item per row, with 306-unit cells: a 932-unit grid holds three per row.
            int parRang = Mathf.Max(1, Mathf.FloorToInt(grille.width / 306f));
            int rangs = (connus.Count + parRang - 1) / parRang;
            // Rows are 60 units high and 180 are visible, so 7 rows scroll up to 7 × 60 − 180 =
            // 240 units.
            float max = Mathf.Max(0f, rangs * 60f - grille.height);
            var cadre = new Rect(grille.xMax + 12f, grille.y, 8f, grille.height);
            var barre = new Rect(cadre.x, cadre.y, 8f, cadre.height);

            if (max > 0f && !Selecteur.Ouvert)
            {
                // Each wheel unit moves the target 40 units; the grid plus an 8-unit margin
                // catches the wheel.
                if (e.type == EventType.ScrollWheel && Dessin.Agrandi(grille, 8f).Contains(e.mousePosition))
                { defilementVise += e.delta.y * 40f; e.Use(); }

                var zone = Dessin.Agrandi(cadre, 8f);
                if (e.type == EventType.MouseDown && e.button == 0 && zone.Contains(e.mousePosition))
                {
                    glisseBarre = true;
                    // The pointer's height inside the bar, minus 14 units at each end, maps
                    // linearly onto 0 to max, so pressing near the bottom jumps to the end.
                    defilement = defilementVise = Mathf.InverseLerp(barre.y + 14f, barre.yMax - 14f, e.mousePosition.y) * max;
                    e.Use();
                }
                else if (glisseBarre && e.type == EventType.MouseDrag)
                {
                    defilement = defilementVise = Mathf.InverseLerp(barre.y + 14f, barre.yMax - 14f, e.mousePosition.y) * max;
                    e.Use();
                }
            }
            // A release anywhere ends the drag, even outside the bar.
            if (e.type == EventType.MouseUp) glisseBarre = false;
            defilementVise = Mathf.Clamp(defilementVise, 0f, max);
            // The measuring pass jumps straight to the target. Otherwise Repaint eases toward it,
            // covering dt × 14 of the gap (about 23% at 60 fps).
            defilement = Dessin.Controle != null ? defilementVise
                : peint ? Mathf.Lerp(defilement, defilementVise, Mathf.Clamp01(Time.unscaledDeltaTime * 14f)) : defilement;
            defilement = Mathf.Clamp(defilement, 0f, max);

            if (connus.Count == 0)
            {
                if (peint)
                    Dessin.AjusteBloc(new Rect(grille.x + 60, grille.y + 40, grille.width - 120, grille.height - 80),
                        T("aide_cat_aucun"), sCentre, Dessin.Gris, TextAnchor.UpperCenter);
            }
            else if (peint)
            {
                // La grille glisse derrière un cadre : elle est peinte dans un groupe qui la coupe à ses bords.
                bool groupe = Dessin.Controle == null;
                // Centres the cells horizontally in any width left over.
                float decalage = (grille.width - parRang * 306f) / 2f;
                // Inside the group, drawing coordinates become relative to the grid, which is why
                // iconeRelative is shifted. The measuring pass draws without a group and keeps
                // absolute rectangles.
                if (groupe) GUI.BeginGroup(grille);
                try
                {
                    for (int i = 0; i < connus.Count; i++)
                    {
                        float x = decalage + i % parRang * 306f;
                        float y = i / parRang * 60f - defilement;
                        // Rows entirely above or below the visible band are skipped.
                        if (y + 60f < 0f || y > grille.height) continue;

                        var icone = new Rect(grille.x + x + 4f, grille.y + y + 4f, 52f, 52f);
                        var nom = new Rect(grille.x + x, grille.y + y, 298f, 60f);
                        var iconeRelative = groupe ? new Rect(icone.x - grille.x, icone.y - grille.y, icone.width, icone.height) : icone;
                        var item = connus[i];
                        // The copied event keeps window coordinates inside the group, so hover is
                        // tested against the absolute rectangles and limited to the visible grid.
                        bool dessus = !Selecteur.Ouvert && grille.Contains(e.mousePosition) && nom.Contains(e.mousePosition);
                        Dessin.Plein(iconeRelative, new Color(0, 0, 0, 0.58f), 6f);
                        Dessin.Contour(iconeRelative, dessus ? Dessin.OrClair : new Color(1f, 0.94f, 0.78f, 0.13f), dessus ? 2f : 1f, 6f);
                        var sprites = item.m_itemData.m_shared.m_icons;
                        if (sprites != null && sprites.Length > 0) Dessin.Icone(Centre(iconeRelative, 44f), sprites[0], 0f, Color.white);

                        string nomObjet = Simulateur.Localize(item.m_itemData.m_shared.m_name);
                        Dessin.AjusteBloc(new Rect(iconeRelative.xMax + 10f, iconeRelative.y, 224f, iconeRelative.height),
                            nomObjet, sNomObjet, dessus ? Dessin.OrClair : Dessin.Creme, TextAnchor.UpperLeft);
                        if (dessus) Proposer(nomObjet, new[] { Dessin.Teinte(T(c.Cle), c.Couleur) }, c.Couleur, "famille " + c.Id + " " + i);
                    }
                }
                finally { if (groupe) GUI.EndGroup(); }
            }

            if (peint && max > 0f)
            {
                Dessin.Plein(barre, new Color(1, 1, 1, 0.07f), 4f);
                // The thumb is proportional to the visible share, at least 28 units: 10 rows give
                // 180 × 180 / 600 = 54.
                float teton = Mathf.Max(28f, barre.height * grille.height / (rangs * 60f));
                float yTeton = barre.y + (barre.height - teton) * (defilement / max);
                var zone = Dessin.Agrandi(cadre, 8f);
                bool dessus = zone.Contains(e.mousePosition);
                Dessin.Plein(new Rect(barre.x, yTeton, barre.width, teton), glisseBarre || dessus ? Dessin.OrClair : Dessin.Or, 4f);
                // The scroll hint stays until the list is within 2 units of its bottom.
                if (defilement < max - 2f)
                    Dessin.Ajuste(new Rect(grille.x, grille.yMax + 2, grille.width, 20f), T("aide_cat_defiler"), sPuce, Dessin.Gris);
            }

            // La note, sous la grille.
            var note = new Rect(panneau.x + 16f, panneau.y + 220f, panneau.width - 32f, 88f);
            if (!peint) return;
            Dessin.Plein(note, new Color(1f, 0.9f, 0.6f, 0.05f), 6f);
            Dessin.Contour(note, new Color(0.5f, 0.4f, 0.18f, 0.5f), 1f, 6f);
            var point = new Rect(note.x + 16f, note.y + 14f, 30f, 30f);
            Dessin.Contour(point, Dessin.OrClair, 2f, 15f);
            Dessin.Ajuste(point, "?", sInterro, Dessin.OrClair);
            float xTexte = note.x + 60f, largeurTexte = note.width - 76f;
            string note1 = T("aide_cat_note1"), note2 = T("aide_cat_note2");
            int taille = sTexte.fontSize, taillePetit = sPetit.fontSize;
            // Both note fonts shrink together, the small one not below 12, until the two
            // paragraphs fit the 88-unit box.
            while (sTexte.fontSize > 13 && 8f + Dessin.Hauteur(sTexte, note1, largeurTexte) + 4f + Dessin.Hauteur(sPetit, note2, largeurTexte) > note.height - 6f)
            { sTexte.fontSize--; if (sPetit.fontSize > 12) sPetit.fontSize--; }
            float yNote = Paragraphe(xTexte, note.y + 8f, largeurTexte, note1, sTexte, Dessin.Creme) + 4f;
            yNote = Paragraphe(xTexte, yNote, largeurTexte, note2, sPetit, Dessin.Gris);
            Dessin.Borne("note des catégories", yNote, note.yMax - 4f);
            sTexte.fontSize = taille; sPetit.fontSize = taillePetit;
        }

        private void CarteCategorie(Rect b, string titre, string texte, int genre, Categories.Categorie c, float t)
        {
            // Painted only on Repaint: an illustration on the left and, on the right, text whose
            // font shrinks to fit the card.
            if (Ev.type != EventType.Repaint) return;
            Dessin.Plein(b, new Color(0, 0, 0, 0.3f), 6f);
            Dessin.Contour(b, new Color(0.5f, 0.4f, 0.18f, 0.5f), 1f, 6f);
            Illustration(new Rect(b.x + 14f, b.y + 10f, 320f, b.height - 20f), genre, c, t);
            float x = b.x + 348f, l = b.xMax - 16f - x;
            Dessin.Ajuste(new Rect(x, b.y + 8f, l, 28f), titre, sGras, Dessin.Creme);
            int taille = sTexte.fontSize;
            while (sTexte.fontSize > 13 && 40f + Dessin.Hauteur(sTexte, texte, l) > b.height - 6f) sTexte.fontSize--;
            Dessin.Borne($"carte « {titre} »", Paragraphe(x, b.y + 38f, l, texte, sTexte, Dessin.Gris), b.yMax - 4f);
            sTexte.fontSize = taille;
        }

        // L'image de chaque carte de catégorie : la touche de mode, un sac teinté, puis l'ordre des cases.
        private void Illustration(Rect z, int genre, Categories.Categorie c, float t)
        {
            // genre selects the picture: 0 is the mode key turning an empty slot into a reserved
            // one, 1 is a tinted bag with the chest key, and any other value is the three-slot
            // fill order.
            float y = z.center.y;
            var exclusif = new Regle(Mode.Exclusif, c.Objet);
            var connus = ConnusDe(c);

            if (genre == 0)
            {
                var point = new Rect(z.x, y - 26, 52, 52);
                Case(point, new Contenu(), null, false, 0f, false, t);

                string touche = ToucheMode();
                var retour = new Rect(point.xMax + 16f, y - 18f, Mathf.Clamp(Dessin.Largeur(sTouche, touche) + 20f, 40f, 90f), 36f);
                DessinTouche(retour, touche);
                Fleche(new Vector2(retour.xMax + 26f, y), 30f, Dessin.OrClair);

                var case_ = new Rect(retour.xMax + 52f, y - 26f, 52, 52);
                Case(case_, new Contenu(), exclusif, false, 0f, false, t);
                return;
            }

            if (genre == 1)
            {
                // Un petit sac aux cases teintées de la couleur de la famille, et la touche qui s'y rapporte.
                var panneau = new Rect(z.x, y - 47, 178, 94);
                Bois(panneau);

                var teinte = new Color(c.Couleur.r, c.Couleur.g, c.Couleur.b, 0.75f);
                // Eight slots in two rows of four. Slot 7 is a kept Resin stack, slot 0 holds
                // Wood, slot 1 the family's first known item if any, and the rest show the family
                // icon as ghosts, all outlined in the family's colour.
                for (int i = 0; i < 8; i++)
                {
                    var r = new Rect(panneau.x + 5f + i % 4 * 42f, panneau.y + 5f + i / 4 * 42f, 38f, 38f);
                    if (i == 7) Case(r, new Contenu { Objet = "Resin", Nombre = 20 }, new Regle(Mode.Garde, "Resin"), false, 0f, false, t);
                    else
                    {
                        if (i == 0) Case(r, new Contenu { Objet = "Wood", Nombre = 30 }, null, false, 0f, false, t);
                        else if (i == 1 && connus.Count > 0)
                        {
                            string nom = connus[0].gameObject.name;
                            // The count is capped at 20, or at the item's stack size when that is
                            // smaller.
                            Case(r, new Contenu { Objet = nom, Nombre = Mathf.Min(20, Simulateur.Pile(nom)) }, null, false, 0f, false, t);
                        }
                        else
                        {
                            Case(r, new Contenu(), null, false, 0f, false, t);
                            var sprite = Categories.Icone(c.Objet, i * 1.4f);
                            if (sprite != null) Dessin.Icone(Centre(r, r.width * 0.8f), sprite, 0f, new Color(1, 1, 1, Mathf.Clamp01(Plugin.GhostOpacity.Value) * 0.8f));
                        }
                        Dessin.Contour(Dessin.Agrandi(r, -1f), teinte, 3f, 6f);
                    }
                }

                string touche = NomRaccourci(Plugin.ChestKey.Value);
                // The key cap is at least 44 units wide and never wider than the space left right
                // of the bag.
                var retour = new Rect(panneau.xMax + 14f, y - 18f, Mathf.Clamp(Dessin.Largeur(sTouche, touche) + 20f, 44f, z.xMax - panneau.xMax - 14f), 36f);
                DessinTouche(retour, touche);
                return;
            }

            string[] noms = { "aide_cat_c3_1", "aide_cat_c3_2", "aide_ordre_libre" };
            // Without a known item, the first slot of the fill order is drawn as a free slot.
            string objetC = connus.Count > 0 ? connus[0].gameObject.name : null;
            float largeur = z.width / 3f;
            for (int i = 0; i < 3; i++)
            {
                var case_ = new Rect(z.x + i * largeur + (largeur - 40f) / 2f, z.y + 2, 40, 40);
                var regle = i == 0 ? (objetC == null ? null : new Regle(Mode.Exclusif, objetC)) : i == 1 ? exclusif : null;
                Case(case_, new Contenu(), regle, false, 0f, false, t);
                var puce = new Rect(case_.x - 9f, case_.y - 7f, 20, 20);
                Dessin.Plein(puce, new Color(0.13f, 0.11f, 0.08f), 10f);
                Dessin.Contour(puce, Dessin.OrClair, 1.5f, 10f);
                Dessin.Ajuste(puce, (i + 1).ToString(), sEtiquette, Dessin.OrClair);
                Dessin.AjusteBloc(new Rect(z.x + i * largeur + 2f, case_.yMax + 4f, largeur - 4f, z.yMax - case_.yMax - 4f),
                    T(noms[i]), sCentre, i == 1 ? c.Couleur : Dessin.Creme, TextAnchor.UpperCenter);
                if (i < 2) Fleche(new Vector2(z.x + (i + 1) * largeur, case_.center.y), 20f, Dessin.Brun);
            }
        }

        // Une touche en relief : l'ombre basse lui donne la même dimension que le panneau de contrôles du jeu.
        private void DessinTouche(Rect r, string nom)
        {
            // A dark copy offset 3 units down gives the cap its depth before the face and label
            // are drawn.
            Dessin.Plein(new Rect(r.x, r.y + 3f, r.width, r.height), new Color(0, 0, 0, 0.5f), 6f);
            Dessin.Plein(r, new Color(0.13f, 0.11f, 0.08f), 6f);
            Dessin.Contour(r, Dessin.Or, 1.5f, 6f);
            Dessin.Ajuste(Dessin.Agrandi(r, -5f), $"{nom}", sTouche, Dessin.OrClair);
        }

        // Le menu qui apparaît à la touche de changement de catégorie, rappelé en aperçu.
        private void CarteMenuK(Rect b, Categories.Categorie c)
        {
            // Painted only on Repaint: the chosen family's chip first, then the following ones in
            // order, wrapping around the list.
            if (Ev.type != EventType.Repaint) return;
            Dessin.Plein(b, new Color(0, 0, 0, 0.3f), 6f);
            Dessin.Contour(b, new Color(0.5f, 0.4f, 0.18f, 0.5f), 1f, 6f);
            Dessin.Ajuste(new Rect(b.x + 16f, b.y + 8f, b.width - 32f, 28f), Tx("aide_cat_menu_titre"), sGras, Dessin.Creme);

            var apercu = new Rect(b.x + 16f, b.y + 40f, b.width - 32f, 96f);
            Dessin.Plein(apercu, new Color(0.063f, 0.051f, 0.039f, 0.97f), 5f);
            Dessin.Contour(apercu, Dessin.Or, 1f, 5f);
            Dessin.Ajuste(new Rect(apercu.x + 12f, apercu.y + 4f, apercu.width - 24f, 22f), T("menu_categories"), sPuce, Dessin.OrClair);

            int ici = System.Array.IndexOf(Categories.Toutes, c);
            float x = apercu.x + 12f;
            for (int o = 0; o < Categories.Toutes.Length; o++)
            {
                var k = Categories.Toutes[(ici + o) % Categories.Toutes.Length];
                string texte = T(k.Cle);
                float largeur = Dessin.Largeur(sPuce, texte) + 36f;
                // Chips stop at the first one that no longer fits, but the chosen family's chip is
                // always drawn, clamped to the row width.
                if (o > 0 && x + largeur > apercu.xMax - 12f) break;
                largeur = Mathf.Min(largeur, apercu.xMax - 12f - x);
                var r = new Rect(x, apercu.y + 28f, largeur, 24f);
                if (o == 0) Dessin.Plein(r, new Color(0.25f, 0.19f, 0.09f), 12f);
                Dessin.Contour(r, k.Couleur, o == 0 ? 2f : 1f, 12f);
                Dessin.Plein(new Rect(r.x + 9f, r.y + 7f, 10f, 10f), k.Couleur, 5f);
                Dessin.Ajuste(new Rect(r.x + 24f, r.y, largeur - 30f, 24f), texte, sPuce, o == 0 ? Dessin.Creme : Dessin.Gris);
                x += largeur + 8f;
            }
            Dessin.AjusteBloc(new Rect(apercu.x + 12f, apercu.y + 56f, apercu.width - 24f, 38f),
                Categories.Resume(c, 1), sPuce, Dessin.Creme, TextAnchor.UpperLeft);

            string texteMenu = Tx("aide_cat_menu_texte");
            float largeurMenu = b.width - 32f;
            int tailleMenu = sTexte.fontSize;
            while (sTexte.fontSize > 13 && Dessin.Hauteur(sTexte, texteMenu, largeurMenu) > b.yMax - apercu.yMax - 14f) sTexte.fontSize--;
            Dessin.Borne("carte du menu de la touche", Paragraphe(b.x + 16f, apercu.yMax + 8f, largeurMenu, texteMenu, sTexte, Dessin.Gris), b.yMax - 4f);
            sTexte.fontSize = tailleMenu;
        }

        /// <summary>
        /// Bag, stash and workshop panels sit side by side; any inventory that is neither bag nor
        /// stash is placed as the workshop.
        /// </summary>
        private UnityEngine.Rect PanneauDe(Inventory inv)
            => inv == sim.Sac ? new Rect(fen.x + 30f, fen.y + 152f, 498f, 176f)
               : inv == sim.Entrepot ? new Rect(fen.x + 600f, fen.y + 152f, 342f, 176f)
               : new Rect(fen.x + 990f, fen.y + 152f, 342f, 176f);

        private Rect BandeSol => new Rect(fen.x + 30f, fen.y + 456f, 1302f, S + 20f);
        /// <summary>
        /// Seven spots span the band with 74 units of margin on each side: (1302 − 148) / 6 ≈ 192
        /// units apart.
        /// </summary>
        private Vector2 CentreSol(int rang) => new Vector2(BandeSol.x + 74f + rang * ((BandeSol.width - 148f) / 6f), BandeSol.y + BandeSol.height * 0.5f);

        private Rect RectLieu(Lieu l)
        {
            // A ground place gets a 60-unit square at its spot's centre, taken from Pos.x.
            if (l.Sol) { var c = CentreSol(l.Pos.x); return new Rect(c.x - 30f, c.y - 30f, 60f, 60f); }
            var p = PanneauDe(l.Inv);
            // A negative column stands for the panel itself: a slot-sized square at its centre.
            // Otherwise the slot sits on the 78-unit grid.
            return l.Pos.x < 0 ? new Rect(p.center.x - 36, p.center.y - 36, S, S)
                               : new Rect(p.x + 18f + l.Pos.x * PAS, p.y + 16f + l.Pos.y * PAS, S, S);
        }

        private Lieu[] Montres()
        {
            // Places to highlight in the current step, or null outside a situation or when the
            // step defines none.
            if (situation == null) return null;
            var e = situation.Etapes[etape];
            return e.Montrer?.Invoke(sim);
        }

        private void OngletSimulateur(float t)
        {
            // Order matters: panels, buttons, ground and journal first, then the effects and
            // flights on Repaint so they fly over everything.
            if (Ev.type == EventType.Repaint)
            {
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 84f, 1300f, 26f), T("sim_intro"), sLegende, Dessin.Gris);
                foreach (var inv in sim.Inventaires)
                {
                    var p = PanneauDe(inv);
                    string  nom = inv == sim.Sac ? T("sim_sac") : inv == sim.Entrepot ? T("sim_entrepot") : T("sim_atelier");
                    Dessin.Ajuste(new Rect(p.x, p.y - 38, p.width, 34), nom, sNordique, Dessin.Or);
                }
            }

            var montres = Montres();
            foreach (var inv in sim.Inventaires) PanneauSim(inv, t, montres);
            BoutonsCoffre(sim.Entrepot);
            BoutonsCoffre(sim.Atelier);
            if (Ev.type == EventType.Repaint)
                Legende(new Rect(fen.x + 30f, fen.y + 386f, 1302f, 26f));
            SolSim(t, montres);
            Actions();

            if (situation != null) PanneauSituation(t);
            else CommentFaire();

            Journal(t);
            if (Ev.type == EventType.Repaint) { DessinerEclats(t); DessinerVols(t); }
        }

        private void PanneauSim(Inventory inv, float t, Lieu[] montres)
        {
            // Rules are read live from the inventory, while contents go through Montre, so marks
            // update at once while items wait for their flights.
            var e = Ev;
            bool peint = e.type == EventType.Repaint;
            var panneau = PanneauDe(inv);
            if (peint) Bois(panneau);
            var regles = Regles.De(inv);

            for (int y = 0; y < inv.GetHeight(); y++)
                for (int x = 0; x < inv.GetWidth(); x++)
                {
                    var pos = new Vector2i(x, y);
                    var lieu = new Lieu(inv, pos);
                    var r = RectLieu(lieu);
                    bool dessus = r.Contains(e.mousePosition) && !Selecteur.Ouvert;
                    regles.TryGetValue(pos, out var regle);
                    var contenu = Montre(lieu);

                    if (peint)
                    {
                        // The bounce follows the time recorded by Avancer when a stack landed in
                        // this place.
                        float pop = pops.TryGetValue(lieu, out var t0) ? Pop(t - t0) : 0f;
                        Case(r, contenu, regle, dessus, pop, montres != null && montres.Contains(lieu), t);
                        if (dessus || Dessin.Controle != null)
                        {
                            if (dessus) caseSurvolee = lieu;
                            // The bubble key joins the inventory's hash code and the coordinates,
                            // so moving to another slot restarts the bubble fade.
                            BulleCase(inv != sim.Sac, regle, contenu, inv == sim.Sac ? T("sim_sac") : inv == sim.Entrepot ? T("sim_entrepot") : T("sim_atelier"), $"case{inv.GetHashCode()},{x},{y}");
                        }
                    }
                    else if (dessus && e.type == EventType.MouseDown && e.button == 2 && inv == sim.Sac && contenu.Objet != null)
                    {
                        // Le clic molette d'OttoStash sur le sac : joué si OttoStash est installé, sinon signalé.
                        e.Use();
                        // Middle-clicking an occupied bag slot runs OttoStash's single-stack store
                        // when the mod is installed; otherwise the journal shows a notice.
                        if (Simulateur.OttoStashInstalle) Executer(() => sim.OttoUnePile(pos));
                        else Avertir(T("sim_otto_absent_bulle"));
                    }
                }
        }

        private void BoutonsCoffre(Inventory coffre)
        {
            // The two chest buttons split the panel width with an 8-unit gap.
            var panneau = PanneauDe(coffre);
            float y = panneau.yMax + 8f;
            float largeur = (panneau.width - 8f) / 2f;
            if (Bouton(new Rect(panneau.x, y, largeur, 34f), Simulateur.Localize("$inventory_stackall"), tip: Tx("bulle_stackall")))
                Executer(() => sim.PlacerLesPiles(coffre));
            if (Bouton(new Rect(panneau.x + largeur + 8f, y, largeur, 34f), Simulateur.Localize("$inventory_takeall"), tip: Tx("bulle_takeall")))
                Executer(() => sim.ToutPrendre(coffre));
        }

        // La légende des marques du simulateur, sur une rangée.
        private void Legende(Rect r)
        {
            float x = r.x, y = r.y;
            string[] textes =
            {
                T("sim_leg_mode1"),
                T("sim_leg_mode2"),
                T("sim_leg_fantome"),
                T("sim_leg_arrivee"),
                T("sim_leg_refus"),
            };
            float[] largeurs = textes.Select(s => Dessin.Largeur(sLegende, s)).ToArray();
            float ecart = 30f;
            float echelle = 1f;
            // When the five labels plus 60 units each exceed the row, the gap drops to 16 and each
            // label's width shrinks by one factor. Labels totalling 1300 units get (1302 − 150 −
            // 64) / 1300 ≈ 0.837.
            if (largeurs.Sum() + textes.Length * 60f - ecart > r.width)
            {
                ecart = 16f;
                echelle = Mathf.Min(1f, (r.width - textes.Length * 30f - (textes.Length - 1) * ecart) / largeurs.Sum());
            }
            for (int i = 0; i < textes.Length; i++)
            {
                var sigle = new Rect(x, y + 1f, 22f, 22f);
                switch (i)
                {
                    case 0: Dessin.Contour(sigle, Plugin.Mode1Color.Value, 3f, 4f); break;
                    case 1: Dessin.Contour(sigle, Plugin.Mode2Color.Value, 3f, 4f); break;
                    case 2:
                        Dessin.Plein(sigle, new Color(0, 0, 0, 0.6f), 4f);
                        Dessin.Icone(Dessin.Agrandi(sigle, -2f), Objets.Icone("Resin"), 0f, new Color(1f, 1f, 1f, Mathf.Max(0.35f, Plugin.GhostOpacity.Value)));
                        break;
                    case 3:
                        Dessin.Halo(Dessin.Agrandi(sigle, 6f), new Color(Dessin.Creme.r, Dessin.Creme.g, Dessin.Creme.b, 0.5f));
                        Dessin.Contour(Dessin.Agrandi(sigle, -3f), Dessin.Creme, 2f, 6f);
                        break;
                    default: Croix(sigle.center, 8f, 1f); break;
                }
                float largeur = largeurs[i] * echelle;
                Dessin.Ajuste(new Rect(x + 30f, y, largeur + 4f, 24f), textes[i], sLegende, Dessin.Creme);
                x += 30f + largeur + ecart;
            }
        }

        // Les objets posés au sol, ramassés d'un clic.
        private void SolSim(float t, Lieu[] montres)
        {
            // Draws the seven ground spots; a click on an occupied spot picks it up through the
            // simulator.
            var e = Ev;
            bool peint = e.type == EventType.Repaint;
            var b = BandeSol;
            if (peint)
            {
                string titre = T("sim_sol_titre");
                float largeurTitre = Dessin.Largeur(sGras, titre);
                Texte(new Rect(b.x, b.y - 34f, largeurTitre + 4f, 28f), titre, sGras, Dessin.Or);
                Dessin.Ajuste(new Rect(b.x + largeurTitre + 18f, b.y - 32f, b.width - largeurTitre - 18f, 26f), Tx("sim_sol_aide"), sLegende, Dessin.Gris);
                Herbe(b);
            }

            for (int i = 0; i < 7; i++)
            {
                var lieu = Lieu.AuSol(i);
                var contenu = Montre(lieu);
                var c = CentreSol(i);
                var r = new Rect(c.x - 42f, c.y - 40f, 84f, 80f);
                // Empty spots never count as hovered, so they cannot be clicked or show a bubble.
                bool dessus = contenu.Objet != null && r.Contains(e.mousePosition) && !Selecteur.Ouvert;
                if (peint)
                {
                    if (montres != null && montres.Contains(lieu))
                    {
                        float battement = 0.55f + 0.45f * Mathf.Sin(t * 5f);
                        Dessin.Contour(Dessin.Agrandi(r, -4f), new Color(1, 0.86f, 0.52f, battement), 2f, 12f);
                    }

                    if (contenu.Objet != null)
                    {
                        // Each item bobs by up to 2.5 units, phase-shifted by its index so
                        // neighbours do not move together.
                        float oscillation = Mathf.Sin(t * 2.1f + i * 1.3f) * 2.5f;
                        Dessin.Halo(new Rect(c.x - 30, c.y + 14, 60, 16), new Color(0, 0, 0, 0.6f));
                        if (dessus) Dessin.Halo(new Rect(c.x - 48, c.y - 48, 96, 96), new Color(1, 0.86f, 0.52f, 0.35f));
                        // The tilt cycles through AnglesSol by index.
                        Dessin.Icone(new Rect(c.x - 28, c.y - 32 + oscillation, 56, 56), Objets.Icone(contenu.Objet), AnglesSol[i % AnglesSol.Length]);
                        Dessin.Detoure(new Rect(c.x - 32, c.y - 30, 66, 62), contenu.Nombre.ToString(), sNombre);
                        if (dessus || Dessin.Controle != null)
                            Proposer(F("bulle_sol_titre", Simulateur.Nom(contenu.Objet), contenu.Nombre), new[] { Tx("bulle_sol_1"), Tx("bulle_sol_2") }, Dessin.OrClair, $"sol{i}");
                    }
                }
                // The index is copied so the lambda keeps this spot even though the loop goes on.
                if (dessus && Clic(r)) { int rang = i; Executer(() => sim.Ramasser(rang)); }
            }
        }

        // Les boutons du simulateur, qui se partagent la largeur quand les libellés s'allongent.
        private void Actions()
        {
            // Button widths follow their labels. When they exceed the room left after the
            // OttoStash tag and gaps, all four shrink by the same factor.
            float y = fen.y + 560f;
            float xGauche = fen.x + 30f, xDroite = fen.x + 1332f;
            bool otto = Simulateur.OttoStashInstalle;

            string lbRamassage = Simulateur.Localize("$hud_autopickup");
            string lbOtto = T("sim_bouton_otto_tout") + " (" + ToucheOtto("Store Shortcut") + ")";
            string lbAspi = T("sim_bouton_otto_aspi");
            string lbReset = T("sim_bouton_reset");
            float[] largeurs =
            {
                Dessin.Largeur(sBouton, lbRamassage) + 40f,
                Dessin.Largeur(sBouton, lbOtto) + 40f,
                Dessin.Largeur(sBouton, lbAspi) + 40f,
                Dessin.Largeur(sBouton, lbReset) + 40f,
            };
            float largeurEtiquette = Dessin.Largeur(sEtiquette, "OttoStash") + 24f;
            float dispo = xDroite - xGauche - largeurEtiquette - 36f - 40f;
            float total = largeurs.Sum();
            if (total > dispo)
                for (int i = 0; i < largeurs.Length; i++) largeurs[i] *= dispo / total;

            float x = xGauche;
            if (Bouton(new Rect(x, y, largeurs[0], 38f), lbRamassage, tip: Tx("bulle_ramassage")))
                Executer(sim.RamassageAuto);
            x += largeurs[0] + 30f;
            x = Etiquette(x, y + 7f) + 10f;
            // Without OttoStash both of its buttons are greyed and never click, and their tooltips
            // say the mod is absent.
            if (Bouton(new Rect(x, y, largeurs[1], 38f), lbOtto,
                grise: !otto, tip: otto ? Tx("bulle_otto_tout") : T("sim_otto_absent_bulle"), otto: true))
                Executer(sim.OttoToutRanger);
            x += largeurs[1] + 10f;
            if (Bouton(new Rect(x, y, largeurs[2], 38f), lbAspi,
                grise: !otto, tip: otto ? T("bulle_otto_aspi") : T("sim_otto_absent_bulle"), otto: true))
                Executer(sim.OttoAspiration);
            // The reset button is right-aligned at the simulator's right edge whatever the other
            // widths are.
            if (Bouton(new Rect(xDroite - largeurs[3], y, largeurs[3], 38f), lbReset, tip: T("bulle_reset")))
                Reinitialiser();
        }

        private void CommentFaire()
        {
            // Painted only on Repaint, in the right column shown outside situations.
            var e = Ev;
            if (e.type != EventType.Repaint) return;
            var b = new Rect(fen.x + 1370f, fen.y + 114f, 320f, 486f);
            string[] etapes =
            {
                T("sim_comment_1"),
                Tx("sim_comment_2"),
                T("sim_comment_3"),
                F("sim_comment_4", Or(T("sim_bouton_reset"))),
            };
            bool otto = Simulateur.OttoStashInstalle;
            // The middle-click sentence is appended only when OttoStash is installed.
            string note = T("sim_otto_note") + (otto ? " " + Tx("sim_otto_molette") : "");

            // Le texte, que la langue allonge, rétrécit au besoin pour tenir dans l'encadré.
            int taille = sTexte.fontSize;
            // The font shrinks by at most five points, one per try, until the steps and note fit
            // the 486-unit box.
            for (int essai = 0; essai < 5; essai++)
            {
                if (46f + etapes.Sum(e2 => Dessin.Hauteur(sTexte, e2, b.width - 64f) + 10f) + 40f + Dessin.Hauteur(sTexte, note, b.width - 32f) <= b.height - 16f)
                    break;
                sTexte.fontSize--;
            }

            Dessin.Plein(b, new Color(1f, 0.9f, 0.6f, 0.04f), 6f);
            Dessin.Contour(b, new Color(0.5f, 0.4f, 0.18f, 0.6f), 1f, 6f);
            float y = b.y + 12f;
            Dessin.Ajuste(new Rect(b.x + 16f, y, b.width - 32f, 28f), T("sim_comment_titre"), sGras, Dessin.Or);
            y += 38f;
            for (int i = 0; i < etapes.Length; i++)
            {
                var puce = new Rect(b.x + 14f, y, 24f, 24f);
                Dessin.Plein(puce, new Color(Dessin.Or.r, Dessin.Or.g, Dessin.Or.b, 0.22f), 12f);
                Dessin.Contour(puce, Dessin.Or, 1.5f, 12f);
                Texte(puce, (i + 1).ToString(), sTouche, Dessin.OrClair);
                y = Paragraphe(b.x + 48f, y + 1f, b.width - 64f, etapes[i], sTexte, Dessin.Creme) + 10f;
            }

            y += 6f;
            Etiquette(b.x + 16f, y);
            y += 32f;
            y = Paragraphe(b.x + 16f, y, b.width - 32f, note, sTexte, otto ? Dessin.Creme : Dessin.Gris);
            Dessin.Borne("encadré « comment s'en servir »", y, b.yMax - 4f);
            sTexte.fontSize = taille;
        }

        // Le panneau d'une situation : son étape, son texte et ses boutons, à la place du mode d'emploi.
        private void PanneauSituation(float t)
        {
            // Takes the right column while a situation runs. Text is painted on Repaint; the three
            // buttons work on every event.
            bool peint = Ev.type == EventType.Repaint;
            var b = new Rect(fen.x + 1370f, fen.y + 114f, 320f, 486f);
            var courante = situation.Etapes[etape];
            int total = situation.Etapes.Length;
            if (peint)
            {
                Dessin.Halo(Dessin.Agrandi(b, 16), new Color(1, 0.82f, 0.4f, 0.12f));
                Dessin.Plein(b, new Color(0.075f, 0.06f, 0.035f, 0.95f), 6f);
                Dessin.Contour(b, Dessin.Or, 2f, 6f);

                float y = b.y + 12f;
                Dessin.Ajuste(new Rect(b.x + 16, y, b.width - 32, 24), F("sit_panneau", etape + 1, total), sLegende, Dessin.Or);
                y += 26f;
                y = Paragraphe(b.x + 16f, y, b.width - 32f, T(situation.Cle + "_titre"), sBulleTitre, Dessin.Creme) + 8f;
                // One 20-unit bar per step, 26 units apart, gold up to and including the current
                // step.
                for (int i = 0; i < total; i++)
                    Dessin.Plein(new Rect(b.x + 16 + i * 26, y, 20, 5), i <= etape ? Dessin.Or : new Color(0.5f, 0.4f, 0.18f, 0.5f), 2f);
                y += 16f;

                // The OttoStash tag appears when either the step or the whole situation uses it,
                // plus a note when the mod is not installed.
                if (courante.Otto || situation.Otto)
                {
                    Etiquette(b.x + 16, y);
                    y += 30;
                    if (!Simulateur.OttoStashInstalle)
                        y = Paragraphe(b.x + 16, y, b.width - 32, T("sit_otto_demo"), sPetit, Dessin.Violet) + 6;
                }

                // Fondu à l'affichage de l'étape : le texte ne claque pas.
                float a = Dessin.Sortie((t - etapeA) / 0.35f);
                // The step text fades in over 0.35 s and slides 10 units from the right as it
                // does.
                var alpha = Dessin.Couleur;
                Dessin.Couleur = new Color(1, 1, 1, alpha.a * a);
                int taille = sTexte.fontSize;
                string texte = Tx(courante.Texte);
                // The text font shrinks, down to 13, until the paragraph ends 104 units above the
                // bottom, which leaves room for the buttons.
                while (sTexte.fontSize > 13 && y + Dessin.Hauteur(sTexte, texte, b.width - 32f) > b.yMax - 104f)
                    sTexte.fontSize--;
                float fin = Paragraphe(b.x + 16 + (1 - a) * 10, y, b.width - 32f, texte, sTexte, Dessin.Creme);
                Dessin.Borne("panneau de la situation", fin, b.yMax - 100f);
                sTexte.fontSize = taille;
                Dessin.Couleur = alpha;
            }

            float largeurBouton = (b.width - 32f - 8f) / 2f;
            float yBoutons = b.yMax - 92f;
            // Going back from the first step is prevented by greying the button.
            if (Bouton(new Rect(b.x + 16, yBoutons, largeurBouton, 36), T("sit_precedente"), grise: etape == 0))
                AllerA(etape - 1);
            // Le bouton appelle à l'action : au repos il pulse, le temps que les flèches aient fini d'arriver.
            bool derniere = etape >= total - 1;
            // The next button pulses once no flight is pending and 0.6 s have passed since the
            // step started.
            bool appel = vols.Count == 0 && t - etapeA > 0.6f;
            var suivant = new Rect(b.x + 24f + largeurBouton, yBoutons, largeurBouton, 36);
            // On the last step the same button reads as replay and returns to step 0.
            if (Bouton(suivant, T(derniere ? "sit_rejouer" : "sit_suivante"), actif: appel && !derniere))
                AllerA(derniere ? 0 : etape + 1);
            if (peint && appel && !derniere)
            {
                float v = 0.5f + 0.5f * Mathf.Sin(t * 4f);
                Dessin.Halo(Dessin.Agrandi(suivant, 14f), new Color(1, 0.82f, 0.4f, 0.22f * v));
            }
            if (Bouton(new Rect(b.x + 16, yBoutons + 44, b.width - 32, 34), T("sit_quitter")))
                Quitter();
        }

        /// <summary>
        /// Painted only on Repaint: the title, the last effect's name, and its log lines fading in
        /// one after another.
        /// </summary>
        private void Journal(float t)
        {
            if (Ev.type != EventType.Repaint) return;
            var b = new Rect(fen.x + 30f, fen.y + 648f, 1660f, 226f);
            string titre = T("sim_journal_titre");
            float largeur = Dessin.Largeur(sGras, titre);
            Texte(new Rect(b.x, b.y - 36, largeur + 4, 30), titre, sGras, Dessin.Or);
            if (dernier?.Titre != null)
                Dessin.Ajuste(new Rect(b.x + largeur + 16, b.y - 34, b.width - largeur - 16, 26), "· " + dernier.Titre, sLegende, Dessin.Gris);
            Dessin.Plein(b, new Color(0, 0, 0, 0.42f), 6f);
            Dessin.Contour(b, new Color(0.5f, 0.4f, 0.18f, 0.35f), 1f, 6f);

            if (dernier == null || dernier.Journal.Count == 0)
            {
                Dessin.Ajuste(new Rect(b.x + 18f, b.y + 14, b.width - 36, 26), Tx("sim_journal_vide"), sLegende, Dessin.Gris);
                return;
            }

            float y = b.y + 10f;
            // (226 − 16) / 26 gives room for 8 lines.
            int lignes = Mathf.FloorToInt((b.height - 16f) / 26f);
            for (int i = 0; i < dernier.Journal.Count && i < lignes; i++)
            {
                var l = dernier.Journal[i];
                // Each line starts 0.09 s after the previous one and fades in over 0.28 s; lines
                // that have not started yet are skipped.
                float ua = Dessin.Sortie((t - dernierA - i * 0.09f) / 0.28f);
                if (ua <= 0f) continue;

                var teinte = Dessin.Couleur;
                Dessin.Couleur = new Color(1, 1, 1, teinte.a * ua);
                float x = b.x + 16f + (1 - ua) * 14f;
                // When the log is longer than the box, the last visible row becomes an ellipsis
                // and drawing stops there.
                if (i == lignes - 1 && dernier.Journal.Count > lignes)
                {
                    Texte(new Rect(x, y, 400, 24), "…", sJournal, Dessin.Gris);
                    Dessin.Couleur = teinte;
                    return;
                }
                if (!string.IsNullOrEmpty(l.Place))
                {
                    // The place pill is at least 96 units wide, and the text starts 12 units after
                    // it.
                    float lp = Mathf.Max(96f, Dessin.Largeur(sEtiquette, l.Place) + 20f);
                    var pastille = new Rect(x, y + 2, lp, 20);
                    Dessin.Plein(pastille, new Color(l.CouleurPlace.r, l.CouleurPlace.g, l.CouleurPlace.b, 0.13f), 10f);
                    Texte(pastille, l.Place, sEtiquette, l.CouleurPlace);
                    x += lp + 12f;
                }
                Dessin.Ajuste(new Rect(x, y, b.xMax - x - 14f, 24), l.Texte, sJournal, l.Couleur);
                Dessin.Couleur = teinte;
                y += 26f;
            }
        }

        private void OngletSituations(float t)
        {
            // Situation cards are laid out two per row, 840 units apart horizontally and 196
            // vertically; each card has a button that starts it.
            var e = Ev;
            if (e.type == EventType.Repaint)
            {
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 84f, 1660, 24), T("sit_intro1"), sLegende, Dessin.Gris);
                Dessin.Ajuste(new Rect(fen.x + 30f, fen.y + 108f, 1660, 24), T("sit_intro2"), sLegende, Dessin.Gris);
            }

            var toutes = Situations.Toutes;
            for (int i = 0; i < toutes.Length; i++)
            {
                var s = toutes[i];
                var carte = new Rect(fen.x + 30f + (i % 2) * 840f, fen.y + 148f + (i / 2) * 196f, 820, 178);
                bool dessus = carte.Contains(e.mousePosition) && !Selecteur.Ouvert;
                if (e.type == EventType.Repaint)
                {
                    Dessin.Plein(carte, dessus ? new Color(1, 0.9f, 0.6f, 0.07f) : new Color(1, 0.9f, 0.6f, 0.035f), 7f);
                    Dessin.Contour(carte, dessus ? Dessin.Or : new Color(0.5f, 0.4f, 0.18f, 0.55f), dessus ? 2f : 1f, 7f);
                    var icone = new Rect(carte.x + 18, carte.y + 24, 76, 76);
                    float balance = dessus ? Mathf.Sin(t * 4f) * 3f : 0f;
                    Dessin.Halo(Dessin.Agrandi(icone, 16f), new Color(1, 0.86f, 0.52f, dessus ? 0.25f : 0.1f));
                    Dessin.Icone(new Rect(icone.x, icone.y + balance, icone.width, icone.height), Icone(s.Icone), 0, Color.white);
                    float x = carte.x + 114f, l = carte.width - 114f - 150f;
                    float ligneY = carte.y + 16f;
                    ligneY = Paragraphe(x, ligneY, l, T(s.Cle + "_titre"), sBulleTitre, Dessin.Creme) + 6f;
                    string resume = Tx(s.Cle + "_resume");
                    int taille = sTexte.fontSize;
                    // Cards marked for OttoStash keep 40 units at the bottom for the tag; others
                    // keep 12.
                    float limite = carte.yMax - (s.Otto ? 40f : 12f);
                    while (sTexte.fontSize > 13 && ligneY + Dessin.Hauteur(sTexte, resume, l) > limite) sTexte.fontSize--;
                    ligneY = Paragraphe(x, ligneY, l, resume, sTexte, Dessin.Gris) + 8f;
                    Dessin.Borne("carte " + s.Cle, ligneY - 8f, limite);
                    sTexte.fontSize = taille;
                    if (s.Otto) Etiquette(x, Mathf.Min(ligneY, carte.yMax - 34f));
                    Dessin.Ajuste(new Rect(carte.x + 18, carte.yMax - 52, 90, 24), F("sit_etapes", s.Etapes.Length), sCentre, Dessin.Gris);
                }
                // The button is highlighted while its card is hovered and outlined in violet for
                // OttoStash situations.
                if (Bouton(new Rect(carte.xMax - 136f, carte.y + (carte.height - 40) / 2f, 118, 40), T("sit_voir"), actif: dessus, otto: s.Otto))
                    Lancer(s);
            }

            if (e.type == EventType.Repaint)
                Dessin.Borne("note des situations", Paragraphe(fen.x + 30f, fen.y + 748f, 1660, Tx("sit_note"), sTexte, Dessin.Gris), fen.yMax - 60f);
        }

        // L'image d'une situation : l'icône de l'objet, sinon celle de la pièce de construction du même nom.
        private static Sprite Icone(string nom)
        {
            // Item icons are tried first, then the icon of a building piece whose prefab has that
            // name; otherwise the result is null.
            var sprite = Objets.Icone(nom);
            if (sprite != null) return sprite;
            var go = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(nom) : null;
            if (go != null && go.TryGetComponent<Piece>(out var piece)) return piece.m_icon;
            return null;
        }

        // Les touches telles qu'elles sont réglées, pour que cet onglet ne mente pas sur les combinaisons.
        private void OngletTouches(float t)
        {
            // Painted only on Repaint. The key names come from the current configuration, through
            // ToucheMode, NomRaccourci and ToucheOtto.
            if (Ev.type != EventType.Repaint) return;
            string touche = ToucheMode();
            float x = fen.x + 30f, y = fen.y + 92f, l = 800f;
            Dessin.Ajuste(new Rect(x, y, l, 36), "SlotLock", sNordique, Dessin.Or);
            y += 46f;
            y = LigneTouche(x, y, l, touche, T("touches_k1"));
            y = LigneTouche(x, y, l, touche, T("touches_k2"));
            y = LigneTouche(x, y, l, NomRaccourci(Plugin.ChestKey.Value), T("touches_coffre"));
            y = LigneTouche(x, y, l, T("menu_categories"), T("touches_categories"));
            y = LigneTouche(x, y, l, T("touche_clic_g"), T("touches_clic_g"));
            y = LigneTouche(x, y, l, T("touche_clic_d"), T("touches_clic_d"));
            y = LigneTouche(x, y, l, T("touche_echap"), T("touches_echap"));
            y = LigneTouche(x, y, l, "?", T("touches_bouton"));
            y = LigneTouche(x, y, l, T("touche_glisser"), T("touches_glisser"));
            Dessin.Borne("touches de SlotLock", y - 16f, fen.y + 750f);

            bool otto = Simulateur.OttoStashInstalle;
            x = fen.x + 880f; y = fen.y + 92f; l = 810f;
            Dessin.Ajuste(new Rect(x, y, 260, 36), "OttoStash", sNordique, Dessin.Violet);
            string etat = T(otto ? "sim_otto_oui" : "sim_otto_non");
            Dessin.Ajuste(new Rect(x + 270f, y + 6f, l - 270f, 26), etat, sLegende, otto ? Dessin.Violet : Dessin.Gris);
            y += 46f;
            var alphaAvant = Dessin.Couleur;
            // Without OttoStash its column is drawn at 55% of the current opacity.
            if (!otto) Dessin.Couleur = new Color(1, 1, 1, alphaAvant.a * 0.55f);
            y = LigneTouche(x, y, l, ToucheOtto("Store Single Item Shortcut"), T("touches_otto_molette"), otto: true);
            y = LigneTouche(x, y, l, ToucheOtto("Store Shortcut"), T("touches_otto_tout"), otto: true);
            y = LigneTouche(x, y, l, "10 s", T("touches_otto_aspi"), otto: true);
            y = LigneTouche(x, y, l, "★", T("touches_otto_favoris"), otto: true);
            Dessin.Borne("touches d'OttoStash", y - 16f, fen.y + 750f);
            Dessin.Couleur = alphaAvant;

            Dessin.Borne("note des réglages", Paragraphe(fen.x + 30f, fen.y + 760f, 1660f, T("touches_reglages"), sTexte, Dessin.Gris), fen.yMax - 60f);
        }

        private float LigneTouche(float x, float y, float l, string touche, string texte, bool otto = false)
        {
            // The key cap is between 64 and 220 units wide, and the description wraps in the
            // remaining width.
            float largeur = Mathf.Max(64f, Dessin.Largeur(sTouche, touche) + 28f);
            largeur = Mathf.Min(largeur, 220f);
            var r = new Rect(x, y, largeur, 40);
            Dessin.Plein(new Rect(r.x, r.y + 4, r.width, r.height), new Color(0, 0, 0, 0.5f), 7f);
            Dessin.Plein(r, new Color(0.13f, 0.11f, 0.08f), 7f);
            Dessin.Contour(r, otto ? Dessin.Violet : Dessin.Or, 1.5f, 7f);
            Dessin.Ajuste(Dessin.Agrandi(r, -6f), touche, sTouche, otto ? Dessin.Violet : Dessin.OrClair);
            float h = Dessin.Hauteur(sTexte, texte, l - largeur - 20f);
            Paragraphe(x + largeur + 20f, y + Mathf.Max(0f, (40f - h) / 2f), l - largeur - 20f, texte, sTexte, Dessin.Creme);
            // Returns the next row's top: at least 56 units lower, more when the description wraps
            // past 40.
            return y + Mathf.Max(40f, h) + 16f;
        }

        // ------------------------------------------------------------------ Helpers

        // Le petit rebond d'une icône qui vient d'arriver.
        private static float Pop(float dt)
        {
            // Outside the first 0.34 s there is no bounce. At 0.17 s the sine peaks and the icon
            // is 22% larger.
            if (dt < 0f || dt > 0.34f)
                return 0f;

            return 0.22f * Mathf.Sin(dt / 0.34f * Mathf.PI);
        }

        /// <summary>
        /// A square of the given side centred on r.
        /// </summary>
        private static Rect Centre(Rect r, float cote) => new Rect(r.center.x - cote / 2f, r.center.y - cote / 2f, cote, cote);

        // Une case du simulateur : l'icône du jeu, le cadre du mode et son emblème.
        private void Case(Rect r, Contenu c, Regle regle, bool dessus, float pop, bool montre, float t)
        {
            // Draws the slot background, then the icon with its count, then the mode badge. An
            // empty slot with a rule shows a ghost of the expected item and its emblem instead.
            Dessin.Plein(r, new Color(0, 0, 0, 0.58f), 6f);
            Dessin.Contour(r, new Color(1, 0.94f, 0.78f, 0.13f), 1f, 6f);

            if (c.Objet != null)
            {
                Dessin.Icone(Centre(r, r.width * 0.84f * (1f + pop)), Objets.Icone(c.Objet));
                // Counts are shown only for items that stack beyond one.
                if (Simulateur.Pile(c.Objet) > 1)
                    Dessin.Detoure(new Rect(r.x, r.y, r.width - 5, r.height - 3), c.Nombre.ToString(), sNombre);
                if (regle != null)
                {
                    float cote = r.width * 0.42f;
                    Dessin.Image(new Rect(r.xMax - cote - 1f, r.y + 2f, cote, cote), Marques.Embarquee("badge_" + (int)regle.Mode));
                }
            }
            else if (regle != null)
            {
                // Une case vide montre en fantôme l'objet qu'elle attend.
                Dessin.Icone(Centre(r, r.width * 0.8f), Objets.Icone(regle.Objet), 0f, new Color(1f, 1f, 1f, Mathf.Clamp01(Plugin.GhostOpacity.Value)));
                Dessin.Image(Centre(r, r.width * 0.66f), Marques.Embarquee("embleme_" + (int)regle.Mode));
            }

            // A ruled slot always gets a coloured outline in its rule's colour, full or empty.
            if (regle != null) Dessin.Contour(Dessin.Agrandi(r, -1f), regle.Couleur, 3f, 6f);

            // A highlighted place pulses at five radians per second, with a halo and a gold
            // outline.
            if (montre)
            {
                float v = 0.55f + 0.45f * Mathf.Sin(t * 5f);
                Dessin.Halo(Dessin.Agrandi(r, 16f), new Color(1, 0.86f, 0.52f, 0.2f * v));
                Dessin.Contour(Dessin.Agrandi(r, 4f), new Color(1, 0.86f, 0.52f, v), 2.5f, 9f);
            }
            if (dessus) Dessin.Contour(Dessin.Agrandi(r, 2f), Dessin.OrClair, 2f, 8f);
        }

        // Un anneau calqué sur le contour de la case, qui s'élargit en s'effaçant.
        private static void Anneau(Rect r, Color c, float u)
        {
            // Fades quadratically while it grows: at u = 0.5 the outline is 25% opaque and 9 units
            // further out than at u = 0.
            u = Mathf.Clamp01(u);
            float fondu = (1f - u) * (1f - u);
            Dessin.Halo(Dessin.Agrandi(r, 10f + 16f * u), new Color(c.r, c.g, c.b, 0.35f * fondu));
            Dessin.Contour(Dessin.Agrandi(r, 2f + 14f * Dessin.Sortie(u)), new Color(c.r, c.g, c.b, fondu), 3f, 8f + 10f * u);
        }

        // Huit points qui filent hors d'une case ou s'y rassemblent.
        private static void Etincelles(Vector2 centre, Color c, float u, bool rentrent)
        {
            // Eight points 45° apart, rotating 25° over the effect. They move out from 8 to 48
            // units, or in from 56 to 6 when rentrent is set, shrinking and fading to nothing.
            u = Mathf.Clamp01(u);
            for (int i = 0; i < 8; i++)
            {
                float angle = (i * 45f + u * 25f) * Mathf.Deg2Rad;
                float rayon = rentrent ? 50f * (1f - Dessin.Sortie(u)) + 6f : 8f + 40f * Dessin.Sortie(u);
                float cote = 14f * (1f - u) + 3f;
                var p = new Vector2(centre.x + Mathf.Cos(angle) * rayon, centre.y + Mathf.Sin(angle) * rayon);
                Dessin.Halo(new Rect(p.x - cote, p.y - cote, cote * 2, cote * 2), new Color(c.r, c.g, c.b, (1f - u) * 0.9f));
            }
        }

        // Éclats : anneau qui grandit et s'efface à l'arrivée, « claquement » rouge quand le simulateur refuse.
        private void DessinerEclats(float t)
        {
            // Any burst older than 0.9 s is removed before drawing, which bounds the list.
            eclats.RemoveAll(e => t - e.Debut > 0.9f);
            foreach (var e in eclats)
            {
                float k = t - e.Debut;
                switch (e.Genre)
                {
                    // An arrival combines a 0.55 s ring with outward sparks over 0.6 s.
                    case 0:
                        Anneau(e.Case, e.Couleur, k / 0.55f);
                        Etincelles(e.Case.center, e.Couleur, k / 0.6f, false);
                        break;
                    case 1:
                        // Un éclair rouge sur la case, puis un cadre rouge qui s'efface.
                        float u = Mathf.Clamp01(k / 0.75f);
                        Dessin.Plein(e.Case, new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, 0.4f * (1f - u)), 6f);
                        Dessin.Contour(Dessin.Agrandi(e.Case, 2f + 6f * u), new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, 1f - u), 2.5f, 8f);
                        break;
                    default:
                        // Un changement de mode se voit sans être rejoué : la case re-cadre et lâche des étincelles dans sa couleur.
                        float w = Mathf.Clamp01(k / 0.65f);
                        Dessin.Contour(Dessin.Agrandi(e.Case, 20f * (1f - Dessin.Sortie(w))), new Color(e.Couleur.r, e.Couleur.g, e.Couleur.b, Mathf.Sin(w * Mathf.PI)), 3f, 10f);
                        Etincelles(e.Case.center, e.Couleur, w, true);
                        break;
                }
            }
        }

        private static Vector2 Bezier(Vector2 a, Vector2 c, Vector2 b, float p)
        {
            // Quadratic Bézier with control point c: p = 0.5 gives 0.25a + 0.5c + 0.25b.
            float q = 1 - p;
            return q * q * a + 2 * q * p * c + p * p * b;
        }

        // Les flèches : une icône décrit un arc et arrive, ou bute, tremble et revient en arrière.
        private void DessinerVols(float t)
        {
            // Flights are only drawn between departure and landing; after that, the slot content
            // takes over.
            foreach (var v in vols)
            {
                if (t < v.Debut || v.Arrive) continue;
                float p = Mathf.Clamp01((t - v.Debut) / v.Duree);
                var sprite = Objets.Icone(v.M.Objet);

                if (!v.M.Refus)
                {
                    float e = Dessin.Doux(p);
                    // The icon swells to 57.6 units halfway along its eased path and is back to 48
                    // on landing.
                    float taille = 48f * (1f + 0.2f * Mathf.Sin(Mathf.PI * e));

                    // Les icônes qu'elle vient de laisser derrière elle s'effacent vite : c'est la traînée d'une flèche.
                    for (int h = 5; h >= 1; h--)
                    {
                        // Five ghosts trail 0.045 of progress apart, smaller by 12% each step back
                        // and faint; ghosts before the start are skipped.
                        float u = p - 0.045f * h;
                        if (u <= 0f) continue;
                        var pr = Bezier(v.A, v.C, v.B, Dessin.Doux(u));
                        float th = taille * Mathf.Pow(0.88f, h);
                        Dessin.Icone(new Rect(pr.x - th / 2f, pr.y - th / 2f, th, th), sprite, 0, new Color(1, 1, 1, 0.3f * (1f - h / 6f)));
                    }
                    var pos = Bezier(v.A, v.C, v.B, e);
                    Dessin.Halo(new Rect(pos.x - taille, pos.y - taille, taille * 2, taille * 2), new Color(v.Couleur.r, v.Couleur.g, v.Couleur.b, 0.5f));
                    // Tilts up to 14° mid-flight, signed by whether the flight goes right or left.
                    float tangage = Mathf.Sin(Mathf.PI * e) * 14f * (v.B.x >= v.A.x ? 1f : -1f);
                    Dessin.Icone(new Rect(pos.x - taille / 2f, pos.y - taille / 2f, taille, taille), sprite, tangage);
                    if (v.M.Nombre > 1) Dessin.Detoure(new Rect(pos.x - taille / 2f, pos.y - taille / 2f, taille + 8, taille + 4), v.M.Nombre.ToString(), sNombre);
                }
                else
                {
                    // A refusal eases to 82% of the arc by p = 0.4, shakes in place until 0.62,
                    // then slides back while fading to half opacity.
                    const float fin = 0.82f;
                    float avance;
                    float tremblement = 0f;
                    float alpha = 1f;
                    if (p < 0.4f)
                    {
                        avance = fin * Dessin.Sortie(p / 0.4f);
                    }
                    else if (p < 0.62f)
                    {
                        float q = (p - 0.4f) / 0.22f;
                        avance = fin;
                        tremblement = Mathf.Sin(q * Mathf.PI * 6f) * 6f * (1f - q);
                    }
                    else
                    {
                        float q = (p - 0.62f) / 0.38f;
                        avance = fin * (1f - Dessin.Doux(q));
                        alpha = 1f - 0.5f * q;
                    }
                    var pos = Bezier(v.A, v.C, v.B, avance) + new Vector2(tremblement, 0f);
                    Dessin.Halo(new Rect(pos.x - 46, pos.y - 46, 92, 92), new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, 0.45f * alpha));
                    Dessin.Icone(new Rect(pos.x - 23, pos.y - 23, 46, 46), sprite, 0, new Color(1, 0.86f, 0.86f, alpha));
                    if (p >= 0.4f)
                        Croix(pos, 17f * Mathf.Min(1f, (p - 0.4f) / 0.08f), alpha);
                }
            }
        }

        // Une croix rouge de refus ; rien n'est peint pendant les contrôles.
        private static void Croix(Vector2 c, float r, float alpha)
        {
            // Nothing is drawn during the measuring pass.
            if (Dessin.Controle != null) return;
            var matrice = GUI.matrix;
            foreach (float angle in new[] { 45f, -45f })
            {
                // Each bar is rotated about the centre by wrapping the saved matrix, which is
                // restored after both bars.
                GUI.matrix = matrice * Matrix4x4.TRS(new Vector3(c.x, c.y, 0), Quaternion.Euler(0, 0, angle), Vector3.one) *
                             Matrix4x4.TRS(new Vector3(-c.x, -c.y, 0), Quaternion.identity, Vector3.one);
                Dessin.Plein(new Rect(c.x - r - 2f, c.y - 5f, 2f * r + 4f, 10f), new Color(0, 0, 0, 0.85f * alpha), 4f);
                Dessin.Plein(new Rect(c.x - r, c.y - 3f, 2f * r, 6f), new Color(Dessin.Rouge.r, Dessin.Rouge.g, Dessin.Rouge.b, alpha), 3f);
            }
            GUI.matrix = matrice;
        }

        // Une flèche explicative : tige et pointe, de la teinte voulue.
        private static void Fleche(Vector2 o, float longueur, Color c)
        {
            // Nothing is drawn during the measuring pass. The shaft stops 8 units short, and two
            // bars at ±40° form the point.
            if (Dessin.Controle != null) return;
            Dessin.Plein(new Rect(o.x - longueur / 2f, o.y - 2.5f, longueur - 8f, 5f), c, 2f);
            var matrice = GUI.matrix;
            var pointe = new Vector2(o.x + longueur / 2f, o.y);
            foreach (float a in new[] { 40f, -40f })
            {
                GUI.matrix = matrice * Matrix4x4.TRS(new Vector3(pointe.x, pointe.y, 0), Quaternion.Euler(0, 0, a), Vector3.one) *
                             Matrix4x4.TRS(new Vector3(-pointe.x, -pointe.y, 0), Quaternion.identity, Vector3.one);
                Dessin.Plein(new Rect(pointe.x - 12f, pointe.y - 2.5f, 13f, 5f), c, 2f);
            }
            GUI.matrix = matrice;
        }

        // ------------------------------------------------------------------ Le sac illustré

        private static Sprite bois;
        private static bool boisCherche;

        // Le fond du sac du jeu, emprunté à un sprite qui est déjà en mémoire.
        private static void Bois(Rect p)
        {
            // The search runs once per session; a failed search is not retried, and the panel then
            // falls back to a plain brown fill.
            if (!boisCherche)
            {
                boisCherche = true;
                bois = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s && s.name == "woodpanel_playerinventory");
                // If no sprite has that exact name, the first sprite whose name contains "wood"
                // among the player inventory's images is used, inactive ones included.
                if (bois == null && InventoryGui.instance != null && InventoryGui.instance.m_player != null)
                    bois = InventoryGui.instance.m_player.GetComponentsInChildren<UnityEngine.UI.Image>(true)
                        .Select(i => i.sprite).FirstOrDefault(s => s && s.name.IndexOf("wood", System.StringComparison.OrdinalIgnoreCase) >= 0);
            }
            Dessin.Halo(Dessin.Agrandi(p, 18f), new Color(0, 0, 0, 0.55f));
            if (bois != null && bois.texture != null) Dessin.Image(Dessin.Agrandi(p, -2f), bois, new Color(0.62f, 0.62f, 0.62f, 1f));
            else Dessin.Plein(p, new Color(0.24f, 0.17f, 0.1f), 10f);
            Dessin.Contour(p, new Color(0f, 0f, 0f, 0.85f), 3f, 10f);
        }

        // ------------------------------------------------------------------ Le bac au sol

        private static Texture2D herbe;

        // Un dégradé de terre sous les objets posés au sol.
        private static void Herbe(Rect b)
        {
            // Skipped during the measuring pass. The 1×32 texture is built on first use and kept
            // hidden from saves and unloads.
            if (Dessin.Controle != null) return;
            if (herbe == null)
            {
                herbe = new Texture2D(1, 32, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, name = "SlotLock_Herbe" };
                for (int y = 0; y < 32; y++)
                {
                    float t = y / 31f;
                    // A vertical gradient from (76, 66, 36) to (46, 58, 30) in 0–255 values,
                    // stretched over the band.
                    herbe.SetPixel(0, y, new Color(Mathf.Lerp(76f, 46f, t) / 255f, Mathf.Lerp(66f, 58f, t) / 255f, Mathf.Lerp(36f, 30f, t) / 255f, 1f));
                }
                herbe.Apply();
            }
            // Drawn with the current Dessin tint, so it follows the book's fades, with 14-unit
            // rounded corners.
            GUI.DrawTexture(b, herbe, ScaleMode.StretchToFill, true, 0, Dessin.Couleur, 0, 14);
            Dessin.Contour(b, new Color(0, 0, 0, 0.55f), 2f, 14);
        }

        // Un petit cartouche violet pour signaler ce qui relève d'OttoStash.
        private float Etiquette(float x, float y)
        {
            // Returns the tag's right edge so callers can place the next element after it; the tag
            // is painted only on Repaint.
            string texte = "OttoStash";
            float l = Dessin.Largeur(sEtiquette, texte) + 22f;
            if (Ev.type == EventType.Repaint)
            {
                var r = new Rect(x, y, l, 24);
                Dessin.Plein(r, new Color(Dessin.Violet.r, Dessin.Violet.g, Dessin.Violet.b, 0.18f), 12f);
                Dessin.Contour(r, Dessin.Violet, 1.5f, 12f);
                Texte(r, texte, sEtiquette, Dessin.Violet);
            }
            return x + l;
        }

        // ------------------------------------------------------------------ Helpers

        // Pendant les contrôles, le texte est mesuré au lieu d'être peint.
        private static void Texte(Rect r, string texte, GUIStyle style, Color c)
        {
            // In the measuring pass nothing is painted and the text is checked against r instead.
            if (Dessin.Controle != null) { Mesurer(r, texte, style); return; }
            // The shared style's colour is swapped for the call and then put back, so one style
            // can paint in many colours.
            var couleur = style.normal.textColor;
            style.normal.textColor = c;
            GUI.Label(r, texte, style);
            style.normal.textColor = couleur;
        }

        // Signale un texte qui déborde de la place qui lui est donnée.
        private static void Mesurer(Rect r, string texte, GUIStyle style)
        {
            // Wrapping styles are checked on height, others on width. Each records its fill ratio
            // and reports overflow beyond one unit of tolerance.
            var contenu = new GUIContent(texte);
            if (style.wordWrap)
            {
                float hauteur = style.CalcHeight(contenu, r.width);
                Dessin.Mesure(hauteur / Mathf.Max(1f, r.height), texte);
                if (hauteur > r.height + 1f) Dessin.Noter($"paragraphe trop haut ({hauteur:0} > {r.height:0} px) : {texte}");
            }
            else
            {
                float largeur = style.CalcSize(contenu).x;
                Dessin.Mesure(largeur / Mathf.Max(1f, r.width), texte);
                if (largeur > r.width + 1f) Dessin.Noter($"trop long ({largeur:0} > {r.width:0} px) : {texte}");
            }
        }

        // Un paragraphe retourne la place qu'il occupe réellement : le livre se compose dessus, il ne l'estime pas.
        private static float Paragraphe(float x, float y, float l, string texte, GUIStyle style, Color c)
        {
            // The height is measured first and the rectangle sized to it, so a paragraph never
            // overflows. That is why the measuring pass skips it and callers check the returned
            // bottom with Dessin.Borne instead.
            float h = Dessin.Hauteur(style, texte, l);
            if (Dessin.Controle == null) Texte(new Rect(x, y, l, h), texte, style, c);
            return y + h;
        }

        private bool Clic(Rect r, int bouton = 0)
        {
            var e = Ev;
            // A click counts only on mouse-down with the given button inside r while no selector
            // is open, and it is consumed so no later control sees it.
            if (Selecteur.Ouvert || e.type != EventType.MouseDown || e.button != bouton || !r.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        private bool Onglet(Rect r, string texte, bool actif)
        {
            // Painted on Repaint, clicked on MouseDown through Clic; the active tab is filled in
            // gold with dark text.
            var e = Ev;
            bool dessus = r.Contains(e.mousePosition) && !Selecteur.Ouvert;
            if (e.type == EventType.Repaint)
            {
                Dessin.Plein(r, actif ? Dessin.Or : dessus ? new Color(0.16f, 0.13f, 0.09f) : new Color(0.09f, 0.08f, 0.07f), 4f);
                Dessin.Contour(r, actif ? Dessin.OrClair : dessus ? Dessin.Or : Dessin.Brun, 1f, 4f);
                Dessin.Ajuste(Dessin.Agrandi(r, -8f), texte, sOnglet,
                    actif ? new Color(0.09f, 0.06f, 0.03f) : dessus ? Dessin.OrClair : Dessin.Or);
            }
            return Clic(r);
        }

        private bool Bouton(Rect r, string texte, bool actif = false, bool grise = false, string tip = null, bool otto = false)
        {
            var e = Ev;
            // Greyed buttons never return true, and their tooltip is grey. Tooltips are proposed
            // on hover, or for every button in the measuring pass.
            bool dessus = r.Contains(e.mousePosition) && !Selecteur.Ouvert;
            if (e.type == EventType.Repaint)
            {
                var fond = grise ? new Color(0.065f, 0.06f, 0.055f) : actif ? new Color(0.25f, 0.19f, 0.09f) : dessus ? new Color(0.17f, 0.135f, 0.09f) : new Color(0.09f, 0.08f, 0.07f);
                var contour = grise ? new Color(0.3f, 0.27f, 0.22f) : otto ? Dessin.Violet : dessus || actif ? Dessin.OrClair : Dessin.Brun;
                if (dessus && !grise) Dessin.Halo(Dessin.Agrandi(r, 12f), new Color(contour.r, contour.g, contour.b, 0.16f));
                Dessin.Plein(r, fond, 4f);
                Dessin.Contour(r, contour, dessus ? 2f : 1f, 4f);
                Dessin.Ajuste(Dessin.Agrandi(r, -8f), texte, sBouton, grise ? new Color(0.5f, 0.47f, 0.42f) : dessus || actif ? Dessin.OrClair : Dessin.Or);
                if ((dessus || Dessin.Controle != null) && tip != null)
                    Proposer(texte, new[] { tip }, grise ? Dessin.Gris : otto ? Dessin.Violet : Dessin.OrClair, "bouton" + texte);
            }
            return !grise && Clic(r);
        }

        private void Proposer(string titre, IEnumerable<string> lignes, Color couleur, string cle)
        {
            // The last caller on a Repaint pass wins, so a bubble proposed later replaces earlier
            // ones.
            bulleCle = cle;
            bulleTitre = titre;
            bulleLignes.Clear();
            // Empty or null lines are dropped, so callers can pass optional lines unconditionally.
            bulleLignes.AddRange(lignes.Where(l => !string.IsNullOrEmpty(l)));
            bulleCouleur = couleur;
            // In the measuring pass each bubble's total height is checked against 400 units.
            if (Dessin.Controle != null) Dessin.Borne($"bulle « {titre} »", TailleBulle(out _), 400f);
        }

        private float TailleBulle(out float largeur)
        {
            // Width follows the title plus 32 units, between 340 and 520; height adds the padded
            // title and each wrapped line plus 4.
            largeur = Mathf.Clamp(Dessin.Largeur(sBulleTitre, bulleTitre) + 32f, 340f, 520f);
            float l = largeur - 28f;
            return 14f + Dessin.Hauteur(sBulleTitre, bulleTitre, l) + 8f
                 + bulleLignes.Sum(t => Dessin.Hauteur(sBulle, t, l) + 4f) + 10f;
        }

        // La bulle d'une case : ce que fait son mode, et la touche qui le change.
        private void BulleCase(bool coffre, Regle regle, Contenu c, string place, string cle)
        {
            // Free slots explain the free mode and the key action for empty or full slots. Ruled
            // slots explain kept (mode 1) or reserved (Exclusif) and their key action, and chests
            // add a shared-rule note.
            var lignes = new List<string>();
            string touche = Or(ToucheMode());
            if (regle == null)
            {
                string titre = c.Objet != null ? F("bulle_titre_objet", place, T("bulle_libre"), Simulateur.Nom(c.Objet)) : F("bulle_titre", place, T("bulle_libre"));
                var couleur = Dessin.OrClair;
                lignes.Add(T("bulle_libre_1"));
                lignes.Add(F(c.Objet != null ? "bulle_libre_k_plein" : "bulle_libre_k_vide", touche));
                // The OttoStash middle-click hint is only for occupied bag slots, and only when
                // the mod is installed.
                if (!coffre && c.Objet != null && Simulateur.OttoStashInstalle)
                    lignes.Add(Dessin.Teinte(F("bulle_otto_molette", ToucheOtto("Store Single Item Shortcut")), Dessin.Violet));
                Proposer(titre, lignes, new Color(couleur.r, couleur.g, couleur.b, 1f), cle);
                return;
            }

            // Any rule whose mode is not Exclusif is described as mode 1.
            bool reservee = regle.Mode == Mode.Exclusif;
            string nom = Blanc(Simulateur.Nom(regle.Objet));
            string titreRegle = F("bulle_titre_objet", place, T(reservee ? "bulle_mode2" : "bulle_mode1"), Simulateur.Nom(regle.Objet));
            var couleurRegle = reservee ? Plugin.Mode2Color.Value : Plugin.Mode1Color.Value;
            if (!reservee)
            {
                lignes.Add(F(coffre ? "bulle_m1_coffre_1" : "bulle_m1_sac_1", nom));
                lignes.Add(c.Objet == null ? F("bulle_m1_vide", nom) : T("bulle_m1_plein"));
                lignes.Add(F("bulle_k_m1", touche));
            }
            else
            {
                lignes.Add(F("bulle_m2_1", nom));
                lignes.Add(coffre ? T("bulle_m2_coffre") : F("bulle_m2_sac", Or(ToucheUtiliser())));
                lignes.Add(F("bulle_k_m2", touche));
            }
            // Chest slots get the grey shared note; bag slots get the OttoStash favourite note
            // when the mod is installed, and nothing otherwise.
            if (coffre) lignes.Add(Dessin.Teinte(T("bulle_partage"), Dessin.Gris));
            else if (Simulateur.OttoStashInstalle) lignes.Add(Dessin.Teinte(T("bulle_otto_favori"), Dessin.Violet));
            Proposer(titreRegle, lignes, new Color(couleurRegle.r, couleurRegle.g, couleurRegle.b, 1f), cle);
        }

        private void Bulle(float t)
        {
            // With nothing hovered, or with the selector open, the remembered key is forgotten, so
            // the next hover fades in from the start.
            if (bulleCle == null || Selecteur.Ouvert) { bulleClePrecedente = null; return; }
            if (bulleCle != bulleClePrecedente) { bulleClePrecedente = bulleCle; bulleA = t; }
            // Waits 0.05 s, then fades in over 0.16 s while rising 8 units.
            float a = Dessin.Sortie((t - bulleA - 0.05f) / 0.16f);
            if (a <= 0f) return;

            float h = TailleBulle(out float l);
            var souris = Ev.mousePosition;
            var r = new Rect(souris.x + 22f, souris.y + 26f - (1f - a) * 8f, l, h);
            // Flips to the left of the pointer, or above it, when it would pass within 8 units of
            // the book's right or bottom edge.
            if (r.xMax > fen.xMax - 8f) r.x = souris.x - 22f - l;
            if (r.yMax > fen.yMax - 8f) r.y = souris.y - 18f - h;

            var teinte = Dessin.Couleur;
            Dessin.Couleur = new Color(1, 1, 1, teinte.a * a);
            Dessin.Halo(Dessin.Agrandi(r, 22), new Color(0, 0, 0, 0.6f));
            Dessin.Plein(r, new Color(0.063f, 0.051f, 0.039f, 0.97f), 6f);
            Dessin.Contour(r, bulleCouleur, 2f, 6f);
            float y = r.y + 12f;
            y = Paragraphe(r.x + 14f, y, l - 28f, bulleTitre, sBulleTitre, bulleCouleur) + 8f;
            foreach (var ligne in bulleLignes)
                y = Paragraphe(r.x + 14f, y, l - 28f, ligne, sBulle, Dessin.Creme) + 4f;
            Dessin.Couleur = teinte;
        }

        private void Styles()
        {
            // Styles are rebuilt only when the game language changes or before the first build,
            // since each language picks its fonts through Dessin.Polices.
            string langue = Traductions.LangueDuJeu;
            if (stylesLangue == langue && sTexte != null) return;
            stylesLangue = langue;

            Dessin.Polices(langue, out var serif, out var romain, out var nordique, out bool gras);
            var style = gras ? FontStyle.Bold : FontStyle.Normal;
            sTitre = ci(nordique, 42, TextAnchor.MiddleLeft, style: style);
            sNordique = ci(nordique, 28, TextAnchor.MiddleLeft, style: style);
            sOnglet = ci(serif, 20, TextAnchor.MiddleCenter);
            sCarte = ci(serif, 23, TextAnchor.MiddleLeft);
            sGras = ci(serif, 20, TextAnchor.MiddleLeft);
            sTexte = ci(romain, 17, TextAnchor.UpperLeft, true);
            sPetit = ci(romain, 15, TextAnchor.UpperLeft, true);
            sNombre = ci(serif, 17, TextAnchor.LowerRight);
            sBouton = ci(serif, 17, TextAnchor.MiddleCenter);
            sJournal = ci(romain, 18, TextAnchor.MiddleLeft);
            sBulleTitre = ci(serif, 18, TextAnchor.UpperLeft, true);
            sBulle = ci(romain, 16, TextAnchor.UpperLeft, true);
            sTouche = ci(serif, 17, TextAnchor.MiddleCenter);
            sEtiquette = ci(serif, 14, TextAnchor.MiddleCenter);
            sLegende = ci(romain, 16, TextAnchor.MiddleLeft);
            sCentre = ci(romain, 15, TextAnchor.MiddleCenter);
            sInterro = ci(serif, 26, TextAnchor.MiddleCenter);
            sNomObjet = ci(romain, 14, TextAnchor.MiddleCenter, true);
            sPuce = ci(romain, 15, TextAnchor.MiddleLeft);
        }

        // ------------------------------------------------------------------ Types internes

        private sealed class Vol
        {
            /// <summary>
            /// One move's flight: its move, start time and duration, its Bézier points, and flags
            /// that Avancer sets once each.
            /// </summary>
            internal Mouvement M;
            internal float Debut;
            internal float Duree;
            /// <summary>
            /// A is the origin centre, B the target centre and C the raised control point computed
            /// in Executer.
            /// </summary>
            internal Vector2 A;
            internal Vector2 C;
            internal Vector2 B;
            internal Color Couleur;
            /// <summary>
            /// Parti, Choc and Arrive each fire their side effect only once: emptying the origin,
            /// the refusal flash, and filling the target.
            /// </summary>
            internal bool Parti;
            internal bool Choc;
            internal bool Arrive;
        }

        private sealed class Eclat
        {
            /// <summary>
            /// Case is the rectangle at the moment of the burst; it is not recomputed if the layout
            /// moves.
            /// </summary>
            internal Rect Case;
            internal Color Couleur;
            internal float Debut;
            /// <summary>
            /// 0 is an arrival, 1 a refusal, and any other value a mode change; DessinerEclats
            /// switches on it.
            /// </summary>
            internal int Genre;
        }

        // Une copie de l'événement en cours ; sans événement, une peinture à blanc avec le pointeur hors du livre.
        private sealed class Saisie
        {
            internal EventType type;
            internal Vector2 mousePosition;
            internal Vector2 delta;
            internal int button;
            internal KeyCode keyCode;
            private readonly Event vrai;

            /// <summary>
            /// A null event gives a Repaint with the pointer at (−9999, −9999), outside any
            /// rectangle, while delta, button and keyCode keep their defaults.
            /// </summary>
            internal Saisie(Event e)
            {
                vrai = e;
                if (e == null)
                {
                    type = EventType.Repaint;
                    mousePosition = new Vector2(-9999f, -9999f);
                    return;
                }
                type = e.type;
                mousePosition = e.mousePosition;
                delta = e.delta;
                button = e.button;
                keyCode = e.keyCode;
            }

            /// <summary>
            /// Consumes the real event when there is one and marks the copy as Used, so later
            /// checks of its type in the same pass ignore it.
            /// </summary>
            internal void Use()
            {
                vrai?.Use();
                type = EventType.Used;
            }
        }
    }
}
