/*
 * Runs the player's inventory gestures on three detached inventories (a bag and two chests) and
 * seven ground slots, going through the game's own CanAddItem, AddItem and RemoveItem so that slot
 * rules react as they would in play. Each gesture photographs the target before and after an add
 * (Ajouter), turns the difference into per-cell arrivals, and records them as Mouvements on an
 * Effet. Resumer then folds those arrivals into journal lines, and Refuser adds a movement and a
 * red line for anything that did not fit. The automatic gestures raise the shared
 * Routage.Automatique counter inside try/finally; Ramasser and ToutPrendre leave it alone. Vider
 * resets every item, rule and ground slot, and BacASable rebuilds a fixed starting scene on top of
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SlotLock
{
    // Le bac a sable : un sac et deux coffres FLOTTANTS, montes nulle part, que l'on fait avancer par les memes chemins que le jeu (AddItem, RemoveItem, CanAddItem). Les regles des cases s'y appliquent comme en jeu, donc le verdict est le bon.
    //
    // Ce fichier n'affiche rien. Il dit seulement CE QUE CA FAIT : chaque geste rend un Effet (mouvements et journal).
    internal sealed class Simulateur
    {
        /// <summary>
        /// Ground slots are addressed by index 0..6, both in Sol and through Lieu.AuSol(i).
        /// </summary>
        internal const int PlacesAuSol = 7;

        /// <summary>
        /// The last two constructor arguments are the grid size, matching the 6x2 bag and the 4x2
        /// chests that BacASable fills.
        /// </summary>
        internal readonly Inventory Sac = new("SlotLock_SimSac", null, 6, 2);
        internal readonly Inventory Entrepot = new("SlotLock_SimEntrepot", null, 4, 2);
        internal readonly Inventory Atelier = new("SlotLock_SimAtelier", null, 4, 2);
        /// <summary>
        /// Each entry is one ground stack; null marks an empty slot.
        /// </summary>
        internal readonly ItemDrop.ItemData[] Sol = new ItemDrop.ItemData[PlacesAuSol];

        /// <summary>
        /// Each inventory is registered with Regles.Simuler. The flag is false for the bag and true
        /// for both chests.
        /// </summary>
        internal Simulateur() { Regles.Simuler(Sac, false); Regles.Simuler(Entrepot, true); Regles.Simuler(Atelier, true); }
        /// <summary>
        /// A new array is built on every access. Its order (bag, Entrepot, Atelier) sets the order
        /// used by Vider and Photo.
        /// </summary>
        internal Inventory[] Inventaires => new[] { Sac, Entrepot, Atelier };
        /// <summary>
        /// Entrepot comes before Atelier, so the stash gestures offer items to Entrepot first and
        /// only the remainder reaches Atelier.
        /// </summary>
        internal Inventory[] Coffres => new[] { Entrepot, Atelier };

        internal void Vider()
        {
            // Both the raw item list and the slot rules are cleared, so a reset also drops every
            // mode.
            foreach (var c in Inventaires) { Routage.Liste(c).Clear(); Regles.De(c).Clear(); }
            for (int i = 0; i < PlacesAuSol; i++) Sol[i] = null;
        }

        // --------------------------------------------------- la fabrique

        internal static ItemDrop.ItemData Creer(string prefab, int n)
        {
            // Returns null when ObjectDB is not ready, the prefab is unknown, or it has no
            // ItemDrop with shared data. Jeter then stores null, which leaves the slot empty.
            var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            if (go == null || !go.TryGetComponent(out ItemDrop drop) || drop.m_itemData?.m_shared == null) return null;
            // The method works on a clone, so the stack size, position and world level set below
            // are not written onto the prefab's item data.
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = go;
            // The requested count is clamped to 1..max stack. For example, n=0 gives 1, and n=500
            // with a max of 50 gives 50. A max stack of 0 is treated as 1.
            item.m_stack = Mathf.Clamp(n, 1, Mathf.Max(1, item.m_shared.m_maxStackSize));
            item.m_worldLevel = (byte)Game.m_worldLevel;
            return item;
        }

        /// <summary>
        /// The rule is applied before the count check. A call with n &lt;= 0 therefore still
        /// creates a ruled but empty cell, as BacASable does for Entrepot (0,0).
        /// </summary>
        internal void Poser(Inventory inv, int x, int y, string prefab, int n, Mode mode = Mode.Libre)
        {
            var p = new Vector2i(x, y);
            if (mode != Mode.Libre) Regles.Changer(inv, p, mode, prefab);
            if (n <= 0) return;
            var item = Creer(prefab, n);
            if (item == null) return;
            // The item goes straight into the list, without AddItem, so there is no merging and no
            // rule check. Whatever sat at that cell is replaced.
            Routage.Liste(inv).RemoveAll(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
            item.m_gridPos = p;
            Routage.Liste(inv).Add(item);
        }

        /// <summary>
        /// Overwrites the ground slot. If the prefab cannot be created, the slot is set to null.
        /// </summary>
        internal void Jeter(int rang, string prefab, int n) { Sol[rang] = Creer(prefab, n); }

        // --------------------------------------------------------------------- la mise en scene

        internal static int Pile(string prefab)
        {
            // Max stack size per prefab, read from the cache when possible. A prefab that is not
            // found returns 1 and is not cached, so a later call can succeed once ObjectDB is
            // loaded.
            if (prefab == null) return 1;
            if (Piles.TryGetValue(prefab, out var n)) return n;
            var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            n = go != null && go.TryGetComponent(out ItemDrop drop) && drop.m_itemData?.m_shared != null
                ? Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize) : 1;
            if (go != null) Piles[prefab] = n;
            return n;
        }

        // Le sac 6x2, l'entrepot et l'atelier 4x2, et sept piles au sol.
        internal void BacASable()
        {
            // Emptying first means repeated calls always start from the same scene.
            Vider();
            // Two full Wood stacks go in exclusive cells, so the bag has no room left there for
            // more Wood.
            Poser(Sac, 0, 0, "Wood", Pile("Wood"), Mode.Exclusif);
            Poser(Sac, 1, 0, "Wood", Pile("Wood"), Mode.Exclusif);
            Poser(Sac, 2, 0, "Resin", 18, Mode.Garde);
            Poser(Sac, 3, 0, "Flint", 24);
            Poser(Sac, 4, 0, "CopperOre", 20);
            Poser(Sac, 5, 0, "Raspberry", 12);
            Poser(Sac, 0, 1, "Stone", 30);
            Poser(Sac, 1, 1, "TinOre", 12);
            // A count of 0 leaves a guard rule for CopperOre on an empty chest cell.
            Poser(Entrepot, 0, 0, "CopperOre", 0, Mode.Garde);
            Poser(Entrepot, 1, 0, "TinOre", 10);
            Poser(Entrepot, 2, 0, "Stone", 40);
            Poser(Entrepot, 3, 0, "Coal", 20, Mode.Exclusif);
            Poser(Atelier, 0, 0, "Wood", Pile("Wood"), Mode.Garde);
            Poser(Atelier, 1, 0, "Resin", 30);
            // A partly filled exclusive Flint cell (for example 46 if the max were 50), followed
            // by an empty exclusive Flint cell.
            Poser(Atelier, 0, 1, "Flint", Pile("Flint") - 4, Mode.Exclusif);
            Poser(Atelier, 1, 1, "Flint", 0, Mode.Exclusif);
            Jeter(0, "Wood", 20);
            Jeter(1, "Stone", 12);
            Jeter(2, "Flint", 6);
            Jeter(3, "CopperOre", 8);
            Jeter(4, "Resin", 9);
            Jeter(5, "LeatherScraps", 5);
            Jeter(6, "Honey", 4);
        }

        // --------------------------------------------------------------------- empreinte, memoire, photo

        // Ce qu'il y a en une case, au sol ou dans un inventaire.
        internal Contenu Dans(Lieu l)
        {
            // A ground index outside 0..6 yields an empty Contenu instead of throwing.
            if (l.Sol) { var s = l.Pos.x >= 0 && l.Pos.x < PlacesAuSol ? Sol[l.Pos.x] : null; return s == null ? default : new Contenu { Objet = Objets.NomPrefab(s), Nombre = s.m_stack }; }
            var item = l.Inv.GetItemAt(l.Pos.x, l.Pos.y);
            return item == null ? default : new Contenu { Objet = Objets.NomPrefab(item), Nombre = item.m_stack };
        }

        /// <summary>
        /// Snapshot of every cell across all three inventories and the ground, keyed by Lieu. Cells
        /// without an item are absent from the dictionary.
        /// </summary>
        internal Dictionary<Lieu, Contenu> Photo()
        {
            var photo = new Dictionary<Lieu, Contenu>();
            foreach (var inv in Inventaires)
                foreach (var item in Routage.Liste(inv))
                    if (item?.m_shared != null) photo[new Lieu(inv, item.m_gridPos)] = new Contenu { Objet = Objets.NomPrefab(item), Nombre = item.m_stack };
            for (int i = 0; i < PlacesAuSol; i++)
                if (Sol[i] != null) photo[Lieu.AuSol(i)] = new Contenu { Objet = Objets.NomPrefab(Sol[i]), Nombre = Sol[i].m_stack };
            return photo;
        }

        /// <summary>
        /// The same snapshot for a single inventory, keyed by grid position only, which is what the
        /// before/after diff in Ajouter needs.
        /// </summary>
        private static Dictionary<Vector2i, Contenu> Photo(Inventory inv)
        {
            var photo = new Dictionary<Vector2i, Contenu>();
            foreach (var item in Routage.Liste(inv))
                if (item?.m_shared != null) photo[item.m_gridPos] = new Contenu { Objet = Objets.NomPrefab(item), Nombre = item.m_stack };
            return photo;
        }

        // Ce qui est arrive, case par case, entre une photo de la cible avant l'ajout et une apres.
        private struct Arrive { internal Vector2i Pos; internal int Nombre; internal Arrivee Genre; }
        /// <summary>
        /// Runs the add callback between two snapshots of the target and reports, cell by cell, how
        /// many units appeared. The callback's return value comes back through reussi.
        /// </summary>
        private static List<Arrive> Ajouter(Inventory cible, Func<bool> ajout, out bool reussi)
        {
            var avant = Photo(cible);
            reussi = ajout();
            var apres = Photo(cible);
            var regles = Regles.De(cible);
            var arrivees = new List<Arrive>();
            // Case par case, rangee du haut en premier (y puis x).
            foreach (var c in apres.OrderBy(k => k.Key.y).ThenBy(k => k.Key.x))
            {
                bool memePrefab = avant.TryGetValue(c.Key, out var vu) && vu.Objet == c.Value.Objet;
                // Units present before only count when the prefab is the same. For example, Stone
                // 40 becoming Stone 52 gives 12, while a cell whose prefab changed counts its
                // whole new stack.
                int plus = c.Value.Nombre - (memePrefab ? vu.Nombre : 0);
                // Cells that shrank or stayed the same are skipped, so only incoming units are
                // reported.
                if (plus <= 0) continue;
                // A ruled cell gives Reservee when the rule is exclusive and Gardee otherwise. An
                // unruled cell gives Pile when it was topped up and Libre when it was newly
                // filled.
                var genre = regles.TryGetValue(c.Key, out var r) ? r.Mode == Mode.Exclusif ? Arrivee.Reservee : Arrivee.Gardee : memePrefab ? Arrivee.Pile : Arrivee.Libre;
                arrivees.Add(new Arrive { Pos = c.Key, Nombre = plus, Genre = genre });
            }
            return arrivees;
        }

        /// <summary>
        /// Every arrival becomes a movement from the same source to its own target cell, all under
        /// the same object name.
        /// </summary>
        private static void Noter(Effet e, Lieu de, Inventory cible, string objet, List<Arrive> arrivees)
        {
            foreach (var a in arrivees) e.Mouvements.Add(new Mouvement { De = de, Vers = new Lieu(cible, a.Pos), Objet = objet, Nombre = a.Nombre, Genre = a.Genre });
        }

        // La case visee par un refus : d'abord les reservees, puis de haut en bas ; sans regle pour l'objet, (-1, -1).
        private static Lieu Visee(Inventory cible, ItemDrop.ItemData item)
        {
            // Exclusive rules sort first (key 0), then by row and column. The first rule whose
            // object matches the item names the cell shown for the refusal.
            foreach (var p in Regles.De(cible).OrderBy(k => k.Value.Mode != Mode.Exclusif ? 1 : 0).ThenBy(k => k.Key.y).ThenBy(k => k.Key.x))
                if (Objets.Meme(item, p.Value.Objet)) return new Lieu(cible, p.Key);
            return new Lieu(cible, new Vector2i(-1, -1));
        }

        /// <summary>
        /// True when the target has an exclusive rule for this object and Routage.Porte says the
        /// inventory cannot carry the item. This chooses the quota message over the "full" message.
        /// </summary>
        private static bool Quota(Inventory cible, ItemDrop.ItemData item)
        {
            var regles = Regles.De(cible);
            return regles.Values.Any(r => r.Mode == Mode.Exclusif && Objets.Meme(item, r.Objet)) && !Routage.Porte(cible, regles, item);
        }

        internal static string Nom(string prefab) { return Textes.NomAffiche(prefab); }

        /// <summary>
        /// A null inventory means the ground. Any inventory that is neither the bag nor Entrepot is
        /// labelled as the workshop.
        /// </summary>
        private static string Place(Inventory inv, Simulateur s) => inv == null ? Textes.T("sim_sol") : inv == s.Sac ? Textes.T("sim_sac") : inv == s.Entrepot
            ? Textes.T("sim_entrepot") : Textes.T("sim_atelier");

        /// <summary>
        /// Green for the ground, light gold for the bag, cream for both chests.
        /// </summary>
        internal static Color CouleurPlace(Inventory inv, Simulateur s) => inv == null ? new(0.62f, 0.78f, 0.45f) : inv == s.Sac ? Dessin.OrClair : Dessin.Creme;

        private void Ecrire(Effet e, Inventory place, string cle, Color couleur, params object[] valeurs)
        {
            // When the first format value is a string (the object name), it is tinted white before
            // formatting.
            if (valeurs.Length > 0 && valeurs[0] is string nom0) valeurs[0] = Dessin.Teinte(nom0, Color.white);
            e.Journal.Add(new Ligne { Place = Place(place, this), CouleurPlace = CouleurPlace(place, this), Texte = Traductions.Format(cle, null, valeurs), Couleur = couleur });
        }

        private void EcrireInfo(Effet e, string cle, params object[] valeurs) => e.Journal.Add(new Ligne { Place = "", Texte = Traductions.Format(cle, null, valeurs), Couleur = Dessin.Gris });

        // Les arrivees, condensees par (cible, objet, genre).
        private void Resumer(Effet e)
        {
            // Refusals are left out. Arrivals sharing target, object and kind merge into one line,
            // so 10 and 5 Wood landing in free bag cells read as 15. Groups keep the order in
            // which each key first appears.
            foreach (var g in e.Mouvements.Where(m => !m.Refus).GroupBy(m => (m.Vers.Inv, m.Objet, m.Genre)))
            {
                int n = g.Sum(m => m.Nombre);
                switch (g.Key.Genre)
                {
                    case Arrivee.Reservee: Ecrire(e, g.Key.Inv, "sim_reservee", Plugin.Mode2Color.Value, Nom(g.Key.Objet), n); break;
                    case Arrivee.Gardee: Ecrire(e, g.Key.Inv, "sim_gardee", Plugin.Mode1Color.Value, Nom(g.Key.Objet), n); break;
                    case Arrivee.Pile: Ecrire(e, g.Key.Inv, "sim_pile", Dessin.Creme, Nom(g.Key.Objet), n); break;
                    default: Ecrire(e, g.Key.Inv, "sim_libre", Dessin.Creme, Nom(g.Key.Objet), n); break;
                }
            }
        }

        /// <summary>
        /// Adds a refused movement aimed at the cell chosen by Visee, plus a red journal line. The
        /// quota key is used when Quota holds, otherwise the "full" key.
        /// </summary>
        private void Refuser(Effet e, Lieu de, Inventory cible, ItemDrop.ItemData item, int n, string cleQuota, string clePlein)
        {
            string objet = Objets.NomPrefab(item);
            e.Mouvements.Add(new Mouvement { De = de, Vers = Visee(cible, item), Objet = objet, Nombre = n, Refus = true });
            bool quota = Quota(cible, item);
            Ecrire(e, cible, quota ? cleQuota : clePlein, Dessin.Rouge, Nom(objet), n);
        }

        // --------------------------------------------------------------------- l'effet des quatre gestes

        internal Effet RamassageAuto()
        {
            // Automatic pickup: each ground stack that CanAddItem accepts is added to the bag.
            // Stacks it rejects are reported after the summary.
            var e = new Effet { Titre = Localize("$hud_autopickup") };
            var refus = new List<(int, ItemDrop.ItemData, int)>();
            // The counter is restored in finally, never below 0, even if an add throws.
            Routage.Automatique++;
            try
            {
                for (int i = 0; i < PlacesAuSol; i++)
                {
                    var item = Sol[i];
                    if (item == null) continue;
                    string objet = Objets.NomPrefab(item);
                    int avant = item.m_stack;
                    // Rejected stacks are only noted here. Reporting them after Resumer keeps the
                    // arrival lines ahead of the refusals in the journal.
                    if (!Sac.CanAddItem(item))
                    {
                        refus.Add((i, item, avant));
                        continue;
                    }
                    Noter(e, Lieu.AuSol(i), Sac, objet, Ajouter(Sac, () => Sac.AddItem(item), out bool complet));
                    // The slot is cleared when the add completed or the stack fell to zero.
                    // Otherwise the reduced stack stays on the ground.
                    if (complet || item.m_stack <= 0) Sol[i] = null;
                }
                Resumer(e);
                foreach (var (rang, item, quantite) in refus) Refuser(e, Lieu.AuSol(rang), Sac, item, quantite, "sim_quota_sol", "sim_plein_sol");
            }
            finally { Routage.Automatique = Math.Max(0, Routage.Automatique - 1); }
            // Refusals count as movements, so "nothing" appears only when no stack moved and none
            // was refused.
            if (e.Mouvements.Count == 0) EcrireInfo(e, "sim_rien");
            return e;
        }

        /// <summary>
        /// Hand pickup of one ground slot. It runs without raising Routage.Automatique, unlike the
        /// automatic gestures. An empty or out-of-range slot returns an Effet with no movements.
        /// </summary>
        internal Effet Ramasser(int rang)
        {
            var e = new Effet { Titre = Textes.T("sim_titre_main") };
            var item = rang >= 0 && rang < PlacesAuSol ? Sol[rang] : null;
            if (item == null) return e;
            string objet = Objets.NomPrefab(item);
            var arrivees = Ajouter(Sac, () => Sac.AddItem(item), out bool complet);
            Noter(e, Lieu.AuSol(rang), Sac, objet, arrivees);
            Resumer(e);
            // Whatever is left after the add is reported with the "full" key for both cases, so
            // quota is never mentioned here.
            if (complet || item.m_stack <= 0) Sol[rang] = null;
            else Refuser(e, Lieu.AuSol(rang), Sac, item, item.m_stack, "sim_plein_sol", "sim_plein_sol");
            // Ramasse en entier, mais pas seulement dans la case reservee : on le dit.
            if (complet && Regles.De(Sac).Values.Any(r => r.Mode == Mode.Exclusif && Objets.Meme(item, r.Objet)) && arrivees.Any(a => a.Genre == Arrivee.Libre || a.Genre == Arrivee.Pile))
                EcrireInfo(e, "sim_main_quota");
            return e;
        }

        /// <summary>
        /// Bag stacks whose name the chest already holds are added to it. Stacks sitting in ruled
        /// bag cells stay put and are listed as protected.
        /// </summary>
        internal Effet PlacerLesPiles(Inventory coffre)
        {
            var e = new Effet { Titre = Localize("$inventory_stackall") + " · " + Place(coffre, this) };
            var protegees = new List<ItemDrop.ItemData>();
            var refus = new List<(Vector2i, ItemDrop.ItemData, int)>();
            bool absents = false;
            Routage.Automatique++;
            try
            {
                var regles = Regles.De(Sac);
                // Iterates over a copy, because RemoveItem changes the bag's list during the loop.
                foreach (var item in new List<ItemDrop.ItemData>(Routage.Liste(Sac)))
                {
                    if (item?.m_shared == null) continue;
                    // Only objects the chest already holds are moved. Any other object sets the
                    // flag that adds the "absent" info line at the end.
                    if (!coffre.ContainsItemByName(item.m_shared.m_name)) { absents = true; continue; }
                    if (regles.ContainsKey(item.m_gridPos)) { protegees.Add(item); continue; }
                    string objet = Objets.NomPrefab(item);
                    var de = item.m_gridPos;
                    int avant = item.m_stack;
                    var arrivees = Ajouter(coffre, () => coffre.AddItem(item), out bool complet);
                    // The bag copy is removed only on a complete add. A partial add leaves its
                    // reduced stack in the bag.
                    if (complet) Sac.RemoveItem(item);
                    Noter(e, new Lieu(Sac, de), coffre, objet, arrivees);
                    // The leftover is the starting count minus what arrived. For example, 24 Flint
                    // with 10 arrivals leaves 14 to report as refused.
                    int reste = avant - arrivees.Sum(a => a.Nombre);
                    if (reste > 0) refus.Add((de, item, reste));
                }
                Resumer(e);
                foreach (var (de, item, quantite) in refus) Refuser(e, new Lieu(Sac, de), coffre, item, quantite, "sim_quota_sac", "sim_plein_sac");
            }
            finally { Routage.Automatique = Math.Max(0, Routage.Automatique - 1); }
            // Protected lines are written after the refusals and outside the counter section.
            foreach (var item in protegees) Ecrire(e, Sac, "sim_protegee", Dessin.OrClair, Nom(Objets.NomPrefab(item)), item.m_stack);
            if (absents) EcrireInfo(e, "sim_absents");
            // The check uses the journal rather than the movements, so protected or absent notes
            // alone also prevent the "nothing" line.
            if (e.Journal.Count == 0) EcrireInfo(e, "sim_rien");
            return e;
        }

        // Chaque objet d'abord a sa position dans le sac, puis le reliquat par un ajout ordinaire.
        internal Effet ToutPrendre(Inventory coffre)
        {
            // First pass: each chest item is aimed at the same grid position in the bag. Items
            // that did not fully land are retried with an ordinary AddItem in a second pass. No
            // automatic counter is raised.
            var e = new Effet { Titre = Localize("$inventory_takeall") + " · " + Place(coffre, this) };
            var retests = new List<(Vector2i, ItemDrop.ItemData)>();
            foreach (var item in new List<ItemDrop.ItemData>(Routage.Liste(coffre)))
            {
                string objet = Objets.NomPrefab(item);
                var de = item.m_gridPos;
                // Calls the five-argument AddItem overload through reflection, with the item's
                // full stack and the chest cell's x,y. For example, Atelier (1,0) is aimed at bag
                // (1,0).
                var arrivees = Ajouter(Sac, () => (bool)AjoutXY.Invoke(Sac, new object[] { item, item.m_stack, de.x, de.y, false }), out bool complet);
                Noter(e, new Lieu(coffre, de), Sac, objet, arrivees);
                if (complet) coffre.RemoveItem(item);
                else retests.Add((de, item));
            }
            // The retried stack may already be reduced by the first pass. avant reads it at this
            // point, so the leftover counts only this pass.
            foreach (var (de, item) in retests)
            {
                string objet = Objets.NomPrefab(item);
                int avant = item.m_stack;
                var arrivees = Ajouter(Sac, () => Sac.AddItem(item), out bool complet);
                Noter(e, new Lieu(coffre, de), Sac, objet, arrivees);
                if (complet) coffre.RemoveItem(item);
                int reste = avant - arrivees.Sum(a => a.Nombre);
                // A refusal is logged only when the second add is incomplete and units are left
                // over.
                if (reste > 0 && !complet)
                {
                    e.Mouvements.Add(new Mouvement { De = new Lieu(coffre, de), Vers = Visee(Sac, item), Objet = objet, Nombre = reste, Refus = true });
                    Ecrire(e, coffre, "sim_plein_coffre", Dessin.Rouge, Nom(objet), reste);
                }
            }
            // Le resume passe avant les refus.
            var journal = new List<Ligne>(e.Journal);
            // Refusal lines were written during the passes. They are set aside, the summary is
            // written, and then they are appended after it.
            e.Journal.Clear();
            Resumer(e);
            e.Journal.AddRange(journal);
            if (e.Journal.Count == 0) EcrireInfo(e, "sim_rien");
            return e;
        }

        // --------------------------------------------------------------------- OttoStash

        // OttoStash est installe ? Et exige-t-il que le coffre ait DEJA l'objet ? Les deux se lisent dans SA propre configuration.
        internal static bool OttoStashInstalle => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("potto007.OttoStash");

        /// <summary>
        /// Looks up the plugin by its GUID in BepInEx's chainloader and scans its config entries
        /// for a matching section and key. A missing plugin or instance, or any exception, yields
        /// null.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntryBase ReglageOtto(string section, string cle)
        {
            try
            {
                if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("potto007.OttoStash", out var info) || info.Instance == null) return null;
                foreach (var kv in info.Instance.Config)
                    if (kv.Key.Section == section && kv.Key.Key == cle) return kv.Value;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// True unless the setting's text is exactly "Off". When the plugin or setting is missing,
        /// null compares unequal, so the requirement is assumed.
        /// </summary>
        internal static bool OttoExigeObjet => ReglageOtto("1 - General", "Must Have Existing Item To Pull")?.BoxedValue?.ToString() != "Off";

        /// <summary>
        /// Returns the shortcut only when the setting exists and holds a KeyboardShortcut.
        /// </summary>
        internal static BepInEx.Configuration.KeyboardShortcut? ToucheOtto(string cle)
        {
            if (ReglageOtto("2 - Shortcuts", cle)?.BoxedValue is BepInEx.Configuration.KeyboardShortcut k) return k;
            return null;
        }

        // D'abord la pile entiere ; sinon, tant qu'il en reste, le plus gros morceau qui passe.
        private static int ParMorceaux(Inventory cible, ItemDrop.ItemData source, List<Arrive> arrivees)
        {
            // Returns the units moved and lowers source.m_stack by the same amount. The source
            // object itself is never added, only clones. For example, with 30 units and room for
            // 12, the whole stack fails, the loop adds 12, then finds no piece that fits and stops
            // with 18 left.
            int pris = 0;
            if (source == null || source.m_stack <= 0) return 0;
            if (cible.CanAddItem(source, source.m_stack))
            {
                // A clone carries the units into the target while source keeps counting what
                // remains.
                var copie = source.Clone(); copie.m_stack = source.m_stack;
                arrivees.AddRange(Ajouter(cible, () => cible.AddItem(copie), out bool bien));
                // If the whole-stack add reports failure, the code falls through to the piece loop
                // without changing the source count.
                if (bien) { pris += source.m_stack; source.m_stack = 0; return pris; }
            }
            while (source.m_stack > 0)
            {
                int prochain = 0;
                // Searches downward from the full remaining count, calling CanAddItem once per
                // size, and keeps the first size that fits.
                for (int morceau = source.m_stack; morceau >= 1; morceau--) { if (cible.CanAddItem(source, morceau)) { prochain = morceau; break; } }
                if (prochain <= 0) break;
                var copie = source.Clone(); copie.m_stack = prochain;
                arrivees.AddRange(Ajouter(cible, () => cible.AddItem(copie), out bool bien));
                // A failed add ends the loop, so a mismatch between CanAddItem and AddItem cannot
                // repeat forever.
                if (!bien) break;
                pris += prochain; source.m_stack -= prochain;
            }
            return pris;
        }

        // « Must Have Existing Item To Pull » : le coffre doit deja avoir l'objet.
        private static bool OttoAccepte(Inventory coffre, ItemDrop.ItemData item)
        {
            // When the requirement is on, the chest must already hold an item with the same shared
            // name.
            return !OttoExigeObjet || coffre.HaveItem(item.m_shared.m_name, true);
        }

        /// <summary>
        /// A chest that does not accept the item records nothing, not even a refusal. Otherwise the
        /// stack is split into the chest, and an unemptied stack is queued as refused for that
        /// chest.
        /// </summary>
        private void OttoRanger(Effet e, ItemDrop.ItemData item, Inventory coffre, List<(Vector2i, ItemDrop.ItemData, Inventory, int)> refus)
        {
            if (!OttoAccepte(coffre, item)) return;
            string objet = Objets.NomPrefab(item);
            var de = item.m_gridPos;
            var arrivees = new List<Arrive>();
            ParMorceaux(coffre, item, arrivees);
            Noter(e, new Lieu(Sac, de), coffre, objet, arrivees);
            if (item.m_stack <= 0) Sac.RemoveItem(item);
            else refus.Add((de, item, coffre, item.m_stack));
        }

        // Tout ranger : les cases reglees du sac restent.
        internal Effet OttoToutRanger()
        {
            var e = new Effet { Titre = "OttoStash · " + Textes.T("sim_bouton_otto_tout") };
            var refus = new List<(Vector2i, ItemDrop.ItemData, Inventory, int)>();
            var favoris = new HashSet<ItemDrop.ItemData>();
            Routage.Automatique++;
            try
            {
                var regles = Regles.De(Sac);
                // Chests are the outer loop. Bag items are walked from the end, so removing an
                // emptied item does not shift entries still to be visited.
                foreach (var c in Coffres)
                    for (int i = Routage.Liste(Sac).Count - 1; i >= 0; i--)
                    {
                        // A removal during this pass can shorten the list, so the index is checked
                        // again before use.
                        if (i >= Routage.Liste(Sac).Count) continue;
                        var item = Routage.Liste(Sac)[i];
                        if (item?.m_shared == null) continue;
                        // Items in ruled bag cells never move. They are listed as favourites only
                        // when at least one chest would accept them.
                        if (regles.ContainsKey(item.m_gridPos)) { if (OttoAccepte(c, item)) favoris.Add(item); continue; }
                        OttoRanger(e, item, c, refus);
                    }
                Resumer(e);
                // An item refused by several chests is reported once, against the last chest
                // tried, and only if it is still in the bag with units left.
                foreach (var r in refus.GroupBy(r => r.Item2).Select(g => g.Last()))
                    if (Routage.Liste(Sac).Contains(r.Item2) && r.Item2.m_stack > 0)
                        Refuser(e, new Lieu(Sac, r.Item1), r.Item3, r.Item2, r.Item2.m_stack, "sim_quota_sac", "sim_plein_sac");
            }
            finally { Routage.Automatique = Math.Max(0, Routage.Automatique - 1); }
            foreach (var item in favoris) Ecrire(e, Sac, "sim_otto_favori", Dessin.OrClair, Nom(Objets.NomPrefab(item)), item.m_stack);
            // The note about objects the chests do not hold is always added.
            EcrireInfo(e, "sim_otto_absents");
            return e;
        }

        // Une seule pile du sac, vers les coffres qui l'acceptent.
        internal Effet OttoUnePile(Vector2i pos)
        {
            var e = new Effet { Titre = "OttoStash · " + Textes.T("sim_bouton_otto_molette") };
            var item = Sac.GetItemAt(pos.x, pos.y);
            if (item == null) return e;
            string objet = Objets.NomPrefab(item);
            // A ruled cell is only reported as a favourite; nothing moves.
            if (Regles.De(Sac).ContainsKey(pos)) { Ecrire(e, Sac, "sim_otto_favori", Dessin.OrClair, Nom(objet), item.m_stack); return e; }
            var refus = new List<(Vector2i, ItemDrop.ItemData, Inventory, int)>();
            Routage.Automatique++;
            try
            {
                // Each chest is tried in turn until the item has left the bag or run out.
                foreach (var c in Coffres) { if (Routage.Liste(Sac).Contains(item) && item.m_stack > 0) OttoRanger(e, item, c, refus); }
                Resumer(e);
                if (Routage.Liste(Sac).Contains(item) && item.m_stack > 0)
                {
                    // The refusal names the last chest that accepted but could not take
                    // everything. If no chest accepted the item, a "none" line is written instead.
                    if (refus.Count > 0) Refuser(e, new Lieu(Sac, pos), refus[^1].Item3, item, item.m_stack, "sim_quota_sac", "sim_plein_sac");
                    else Ecrire(e, Sac, "sim_otto_aucun", Dessin.Rouge, Nom(objet), item.m_stack);
                }
            }
            finally { Routage.Automatique = Math.Max(0, Routage.Automatique - 1); }
            return e;
        }

        // Les piles au sol, vers les coffres qui les acceptent.
        internal Effet OttoAspiration()
        {
            // Each ground stack is offered to the chests in order and split across them until it
            // runs out.
            var e = new Effet { Titre = "OttoStash · " + Textes.T("sim_bouton_otto_aspi") };
            var refus = new List<(int, ItemDrop.ItemData, Inventory, int)>();
            bool reste = false;
            Routage.Automatique++;
            try
            {
                for (int i = 0; i < PlacesAuSol; i++)
                {
                    var item = Sol[i];
                    if (item == null) continue;
                    string objet = Objets.NomPrefab(item);
                    Inventory retenu = null;
                    foreach (var c in Coffres)
                    {
                        if (!OttoAccepte(c, item)) continue;
                        // The first accepting chest is kept as the one named in any refusal.
                        retenu ??= c;
                        var arrivees = new List<Arrive>();
                        ParMorceaux(c, item, arrivees);
                        Noter(e, Lieu.AuSol(i), c, objet, arrivees);
                        if (item.m_stack <= 0) break;
                    }
                    // An emptied slot is cleared. A stack no chest accepted is not refused; it
                    // only sets the flag for the "left on the ground" note.
                    if (item.m_stack <= 0) Sol[i] = null;
                    else if (retenu != null) refus.Add((i, item, retenu, item.m_stack));
                    else reste = true;
                }
                Resumer(e);
                foreach (var (rang, item, c, quantite) in refus)
                    Refuser(e, Lieu.AuSol(rang), c, item, quantite, "sim_quota_sol", "sim_plein_sol");
            }
            finally { Routage.Automatique = Math.Max(0, Routage.Automatique - 1); }
            if (reste) EcrireInfo(e, "sim_otto_sol_reste");
            if (e.Journal.Count == 0) EcrireInfo(e, "sim_rien");
            return e;
        }

        // --------------------------------------------------------------------- le mode

        internal Effet Regler(Inventory inv, Vector2i pos, Mode mode, string objet)
        {
            // Changes the rule and returns an Effet carrying only a title, with no movements or
            // journal lines.
            Regles.Changer(inv, pos, mode, objet);
            return new Effet { Titre = Textes.T("sim_titre_mode") };
        }

        /// <summary>
        /// A null rule reads as free in cream. Garde uses the first mode text, and any other mode
        /// uses the second, in the rule's own colour.
        /// </summary>
        internal Ligne LigneMode(Inventory inv, Regle r) => new()
        {
            Place = Place(inv, this), CouleurPlace = CouleurPlace(inv, this),
            Texte = r == null ? Textes.Libre() : r.Mode == Mode.Garde ? Textes.Mode1(r.Objet) : Textes.Mode2(r.Objet),
            Couleur = r == null ? Dessin.Creme : r.Couleur,
        };

        internal static string Localize(string jeton)
        {
            // Falls back to the raw token when Localization is missing or throws.
            try { return Localization.instance != null ? Localization.instance.Localize(jeton) : jeton; }
            catch (Exception) { return jeton; }
        }

        /// <summary>
        /// Resolved once, through Harmony's AccessTools, as the AddItem overload taking item,
        /// amount, x, y and a bool.
        /// </summary>
        private static readonly System.Reflection.MethodInfo AjoutXY = HarmonyLib.AccessTools.Method(typeof(Inventory), "AddItem",
            new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) });

        /// <summary>
        /// Max-stack cache for Pile, filled only for prefabs that were found.
        /// </summary>
        private static readonly Dictionary<string, int> Piles = new();
    }
}
