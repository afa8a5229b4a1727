/*
 * Sorts the game's items into fixed categories (meat, raw dishes, meals, plants, wood, ores,
 * ingots, rocks, hides, mead bases, trophies, upgrade items) that are referred to by strings such
 * as "#viande". The members are not listed by hand. Calculer derives them from the scene prefabs
 * (trees, plants, cooking stations, creature drops, smelters, fermenters, pickables, beehives),
 * from the object database items and from the recipes. De triggers that rebuild lazily, and the
 * rebuild only reruns when the item or prefab count changes. The lookups (Contient, Nom, Couleur,
 * Resume, Icone) then read the shared per-category sets that each rebuild clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SlotLock
{
    /// <summary>
    /// Les catégories d'objets pour verrouiller des groupes entiers.
    /// </summary>
    internal static class Categories
    {
        // Forme d'une ligne dans la sauvegarde : "#viande".
        internal const string Prefixe = "#";

        /// <summary>
        /// One category. Id, Couleur and Exemples are fixed at construction. The three collections
        /// are emptied and refilled by every rebuild: prefab names and shared names serve
        /// membership checks, and Membres holds the ItemDrops in display order.
        /// </summary>
        internal sealed class Categorie
        {
            internal readonly string Id;
            internal readonly Color Couleur;
            /// <summary>
            /// Exemples only orders the members and never decides membership: a member whose prefab
            /// name appears here sorts by its position, and every other member sorts after them
            /// alphabetically.
            /// </summary>
            internal readonly string[] Exemples;        // la meilleure icône, affichée en premier
            internal readonly HashSet<string> Prefabs = new HashSet<string>();
            internal readonly HashSet<string> NomsPartages = new HashSet<string>();
            internal readonly List<ItemDrop> Membres = new List<ItemDrop>();

            internal Categorie(string id, Color couleur, params string[] exemples)
            {
                Id = id;
                Couleur = couleur;
                Exemples = exemples;
            }

            /// <summary>
            /// Objet is the stored slot string, for example "#viande", and Cle is the translation
            /// key, "cat_viande".
            /// </summary>
            internal string Objet => Prefixe + Id;
            internal string Cle => "cat_" + Id;
        }

        /// <summary>
        /// When true, Connu counts every member as known, whatever materials the local player has
        /// discovered.
        /// </summary>
        internal static bool ToutConnuAuBanc;
        /// <summary>
        /// Serves twice: as the example order of "roches" and as a seed list looked up by name in
        /// the object database, where names that are not found are skipped.
        /// </summary>
        internal static readonly string[] RochesDuJeu =
        {
            "Stone", "StoneRock", "Flint", "Obsidian", "Crystal", "BlackMarble", "Grausten",
            "SulfurStone", "Ice"
        };

        /// <summary>
        /// Position in this array does not decide which category wins an item; the call order at
        /// the end of Calculer does. Ids must be unique, because De and the local categorie
        /// function take the first match, and categorie throws if an id is missing.
        /// </summary>
        internal static readonly Categorie[] Toutes =
        {
            new Categorie("viande", new Color(0.92f, 0.31f, 0.27f, 0.95f),
                "RawMeat", "DeerMeat", "NeckTail", "WolfMeat", "LoxMeat", "FishRaw", "SerpentMeat", "BugMeat"),
            new Categorie("plats", new Color(0.93f, 0.46f, 0.72f, 0.95f),
                "BreadDough", "LoxPieUncooked", "FishAndBreadUncooked", "MeatPlatterUncooked", "HoneyGlazedChickenUncooked"),
            new Categorie("repas", new Color(1f, 0.55f, 0.18f, 0.95f),
                "CookedMeat", "QueensJam", "CarrotSoup", "SerpentStew", "Bread", "LoxPie", "Salad"),
            new Categorie("vegetaux", new Color(0.45f, 0.82f, 0.33f, 0.95f),
                "Raspberry", "Blueberries", "Mushroom", "Carrot", "Turnip", "Onion", "Cloudberry", "Honey"),
            new Categorie("bois", new Color(0.2f, 0.63f, 0.47f, 0.95f), "Wood", "RoundLog"),
            new Categorie("boisrares", new Color(0.31f, 0.44f, 0.88f, 0.95f),
                "FineWood", "ElderBark", "YggdrasilWood", "Blackwood", "Frostwood"),
            new Categorie("roches", new Color(0.58f, 0.62f, 0.68f, 0.95f), RochesDuJeu),
            new Categorie("minerais", new Color(0.7f, 0.5f, 0.34f, 0.95f),
                "CopperOre", "TinOre", "IronScrap", "SilverOre", "BlackMetalScrap", "FlametalOreNew"),
            new Categorie("lingots", new Color(0.8f, 0.84f, 0.9f, 0.95f),
                "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "FlametalNew"),
            new Categorie("peaux", new Color(0.86f, 0.72f, 0.52f, 0.95f),
                "LeatherScraps", "DeerHide", "TrollHide", "WolfPelt", "LoxPelt", "ScaleHide"),
            new Categorie("bases", new Color(0.68f, 0.42f, 0.92f, 0.95f),
                "MeadBaseHealthMinor", "MeadBaseStaminaMinor", "MeadBasePoisonResist",
                "MeadBaseFrostResist", "MeadBaseTasty"),
            new Categorie("trophees", new Color(0.25f, 0.78f, 0.76f, 0.95f),
                "TrophyBoar", "TrophyDeer", "TrophyNeck", "TrophyGreydwarf", "TrophyEikthyr"),
            new Categorie("idoles", new Color(0.72f, 0.9f, 0.24f, 0.95f),
                "Upgrader0Weapon", "Upgrader0Armor", "Upgrader1Weapon", "Upgrader1Armor",
                "Upgrader2Weapon", "Upgrader2Armor", "Upgrader3Weapon", "Upgrader3Armor",
                "Upgrader4Weapon", "Upgrader4Armor", "Upgrader5Weapon", "Upgrader5Armor",
                "Upgrader6Weapon", "Upgrader6Armor", "Upgrader7Weapon", "Upgrader7Armor")
        };

        /// <summary>
        /// Logs whose prefab name is listed here go to "bois", and all other logs go to
        /// "boisrares".
        /// </summary>
        internal static readonly string[] BoisCommuns = { "Wood", "RoundLog" };

        // Le calcul, coûteux, se refait quand des données du jeu changent.
        private static int objetsVus = -1;
        /// <summary>
        /// Starting at -1 makes the first call with a loaded database always rebuild. Afterwards, a
        /// change in either count triggers a full rebuild.
        /// </summary>
        private static int prefabsVus = -1;

        // Valeurs de WearNTear.MaterialType des pièces de maçonnerie.
        private static readonly int[] MateriauxDePierre = { 1, 4, 5, 7 };

        // La peau se reconnaît à son nom.
        private static bool NomDePeau(string nom) =>
            nom != null && (nom.IndexOf("hide", StringComparison.OrdinalIgnoreCase) >= 0
                || nom.IndexOf("pelt", StringComparison.OrdinalIgnoreCase) >= 0
                || nom.IndexOf("leather", StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Any string starting with the prefix counts as a category reference, even one with an
        /// unknown id. De then returns null for it.
        /// </summary>
        internal static bool Est(string objet) => objet != null && objet.StartsWith(Prefixe);

        /// <summary>
        /// Runs Calculer before the lookup, so callers always read members built from the current
        /// game data. "#viande" becomes id "viande".
        /// </summary>
        internal static Categorie De(string objet)
        {
            if (!Est(objet))
            {
                return null;
            }
            Calculer();
            var id = objet.Substring(Prefixe.Length);
            return Toutes.FirstOrDefault(c => c.Id == id);
        }

        internal static bool Contient(string objet, ItemDrop.ItemData item)
        {
            var c = De(objet);
            // A non-category string, an unknown id or an item without shared data never matches.
            if (c == null || item?.m_shared == null)
            {
                return false;
            }
            // Matching by drop prefab name comes first. The shared name is a fallback that also
            // accepts items without a drop prefab, and any other prefab carrying the same shared
            // name.
            return (item.m_dropPrefab != null && c.Prefabs.Contains(item.m_dropPrefab.name))
                || c.NomsPartages.Contains(item.m_shared.m_name);
        }

        /// <summary>Connaît-on un objet de la catégorie portant ce nom partagé ?</summary>
        internal static bool ContientNom(string objet, string nomPartage) =>
            De(objet)?.NomsPartages.Contains(nomPartage) == true;

        /// <summary>
        /// Non-category strings and unknown ids fall back to white.
        /// </summary>
        internal static Color Couleur(string objet) => De(objet)?.Couleur ?? Color.white;

        internal static string Nom(string objet)
        {
            var c = De(objet);
            // A string that is not a known category comes back unchanged.
            return c == null ? objet : Traductions.Texte(c.Cle);
        }

        // Connu si tout est connu au banc, ou si le joueur connaît déjà ce matériau.
        private static bool Connu(ItemDrop d, Player p)
        {
            if (d == null || d.m_itemData?.m_shared == null)
            {
                return false;
            }
            // With a null player and the flag off, no member is known.
            return ToutConnuAuBanc || (p != null && p.IsMaterialKnown(d.m_itemData.m_shared.m_name));
        }

        /// <summary>
        /// Keeps the Membres order, so known members stay in Exemples order. A null category gives
        /// an empty list.
        /// </summary>
        internal static List<ItemDrop> Connus(Categorie c)
        {
            var liste = new List<ItemDrop>();
            if (c == null)
            {
                return liste;
            }
            Calculer();
            var p = Player.m_localPlayer;
            foreach (var d in c.Membres)
            {
                if (Connu(d, p))
                {
                    liste.Add(d);
                }
            }
            return liste;
        }

        internal static string Resume(Categorie c, int max = 7)
        {
            var connus = Connus(c);
            if (connus.Count == 0)
            {
                return Traductions.Texte("menu_contient_rien");
            }
            // Lists at most max names and appends an ellipsis when more are known. With 9 known
            // members and max 7, the text holds 7 names followed by ", …". Names are localized
            // when a Localization instance exists, and otherwise the prefab name is used.
            var noms = connus.Take(max)
                .Select(m => Localization.instance != null
                    ? Localization.instance.Localize(m.m_itemData.m_shared.m_name)
                    : m.name);
            return Traductions.Format("menu_contient_connus", null, string.Join(", ", noms)
                + (connus.Count > max ? ", …" : ""));
        }

        /// <summary>Icône tournante des seuls membres connus, chacun affiché 1,4 seconde.
        /// Rien à tourner : null, et le slot garde son icône de départ.</summary>
        internal static Sprite Icone(string objet, float decalage = 0f)
        {
            // Unlike Connus, De is reached here through the same rebuild path, so Membres is
            // current before the count.
            var c = De(objet);
            if (c == null || c.Membres.Count == 0)
            {
                return null;
            }
            var p = Player.m_localPlayer;
            var connus = 0;
            foreach (var m in c.Membres)
            {
                if (Connu(m, p))
                {
                    connus++;
                }
            }
            if (connus == 0)
            {
                return null;
            }
            var pas = 1.4f;
            // Picks which known member to show from the elapsed unscaled time. At time 10 with no
            // offset, floor(10 / 1.4) = 7, and with 3 known members 7 % 3 = 1, so the second known
            // member is shown. The double modulo keeps the index in range when a negative offset
            // makes the floor negative: -2 % 3 = -2, then +3 and % 3 give 1.
            var indice = ((int)Math.Floor((Time.unscaledTime + decalage) / pas) % connus + connus) % connus;
            foreach (var m in c.Membres)
            {
                // The post-decrement counts down only across known members. The member at which
                // the counter was zero is the one returned.
                if (Connu(m, p) && indice-- == 0)
                {
                    var s = m.m_itemData.m_shared.m_icons;
                    // Returns the first icon, or null for a member without icons.
                    return s != null && s.Length > 0 ? s[0] : null;
                }
            }
            return null;
        }

        // Un consommable qui nourrit : santé, endurance ou eitr.
        internal static bool EstNourriture(ItemDrop d)
        {
            var s = d?.m_itemData?.m_shared;
            // Counts an item only if it is a consumable with at least one positive food value.
            return s != null && s.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f);
        }

        private static void Calculer()
        {
            var o = ObjectDB.instance;
            var scene = ZNetScene.instance;
            // Does nothing until the database has items. The counters stay unchanged, so the next
            // call tries again.
            if (o == null || o.m_items == null || o.m_items.Count == 0)
            {
                return;
            }
            int nObjets = o.m_items.Count;
            // Without a scene the prefab count is 0 and every set filled from scene prefabs stays
            // empty.
            int nPrefabs = scene != null ? scene.m_prefabs.Count : 0;
            if (nObjets == objetsVus && nPrefabs == prefabsVus)
            {
                return;
            }
            objetsVus = nObjets;
            prefabsVus = nPrefabs;

            // One pass over the scene prefabs fills these sets. Each component check is
            // independent, so one prefab can feed several sets.
            var viandes = new HashSet<ItemDrop>();
            var platsCrus = new HashSet<ItemDrop>();
            var repas = new HashSet<ItemDrop>();
            var minerais = new HashSet<ItemDrop>();
            var lingots = new HashSet<ItemDrop>();
            var minees = new HashSet<ItemDrop>();
            var cueillis = new HashSet<ItemDrop>();
            var laches = new HashSet<ItemDrop>();
            var grossiers = new HashSet<ItemDrop>();
            var graines = new HashSet<ItemDrop>();

            if (scene != null)
            {
                foreach (var prefab in scene.m_prefabs)
                {
                    if (prefab == null)
                    {
                        continue;
                    }
                    // Items dropped when a tree log is destroyed become log candidates.
                    if (prefab.TryGetComponent(out TreeLog bois) && bois.m_dropWhenDestroyed?.m_drops != null)
                    {
                        // Le bois qui tombe d'un tronc abattu : les bûches.
                        foreach (var drop in bois.m_dropWhenDestroyed.m_drops)
                        {
                            if (drop.m_item != null && drop.m_item.TryGetComponent(out ItemDrop bâton))
                            {
                                grossiers.Add(bâton);
                            }
                        }
                    }

                    // A plant's build resources are collected so that log candidates a plant
                    // consumes can be removed from the wood categories later.
                    if (prefab.TryGetComponent(out Plant plante) && prefab.TryGetComponent(out Piece p)
                        && p.m_resources != null)
                    {
                        foreach (var r in p.m_resources)
                        {
                            if (r?.m_resItem != null)
                            {
                                graines.Add(r.m_resItem);
                            }
                        }
                    }

                    if (prefab.TryGetComponent(out CookingStation c) && c.m_conversion != null)
                    {
                        foreach (var t in c.m_conversion)
                        {
                            // Only conversions whose output is food count. Fuelled stations feed
                            // raw dishes and the others feed raw meat, and every output becomes a
                            // meal.
                            if (t?.m_from != null && t.m_to != null && EstNourriture(t.m_to))
                            {
                                (c.m_useFuel ? platsCrus : viandes).Add(t.m_from);
                                repas.Add(t.m_to);
                            }
                        }
                    }

                    if (prefab.TryGetComponent(out CharacterDrop personnage) && personnage.m_drops != null)
                    {
                        // Ce qui tombe d'un être vivant.
                        foreach (var drop in personnage.m_drops)
                        {
                            if (drop?.m_prefab != null && drop.m_prefab.TryGetComponent(out ItemDrop morceau))
                            {
                                laches.Add(morceau);
                            }
                        }
                    }

                    if (prefab.TryGetComponent(out Smelter f) && f.m_conversion != null)
                    {
                        foreach (var t in f.m_conversion)
                        {
                            // A smelter conversion counts as ore to ingot only when its output
                            // cannot be teleported.
                            if (t?.m_from != null && t.m_to != null && !t.m_to.m_itemData.m_shared.m_teleportable)
                            {
                                minerais.Add(t.m_from);
                                lingots.Add(t.m_to);
                            }
                        }
                    }

                    if (prefab.TryGetComponent(out Fermenter fermenteur) && fermenteur.m_conversion != null)
                    {
                        foreach (var t in fermenteur.m_conversion)
                        {
                            if (t?.m_from != null)
                            {
                                // Fermenter inputs become the "bases" category, and recipes
                                // producing them also mark their resources as ingredients.
                                minees.Add(t.m_from);
                            }
                        }
                    }

                    // Ce qui se cueille ou se récolte à la ruche.
                    if (prefab.TryGetComponent(out Pickable cueille) && cueille.m_itemPrefab != null
                        && cueille.m_itemPrefab.TryGetComponent(out ItemDrop objet))
                    {
                        cueillis.Add(objet);
                    }
                    if (prefab.TryGetComponent(out Beehive ruche) && ruche.m_honeyItem != null)
                    {
                        cueillis.Add(ruche.m_honeyItem);
                    }
                }
            }

            // Barres tirées de barres : vraies barres, non téléportables.
            var recettes = o.m_recipes?.Where(r => r != null && r.m_item != null && r.m_resources != null).ToList()
                ?? new List<Recipe>();
            // Every item produced by any valid recipe. It is later used to recognise crafted food.
            var cuitsParRecette = new HashSet<ItemDrop>(recettes.Select(r => r.m_item));
            foreach (var r in recettes)
            {
                // A non-teleportable recipe output whose resources are all already ingots becomes
                // an ingot too.
                if (!r.m_item.m_itemData.m_shared.m_teleportable && r.m_resources.Length > 0
                    && r.m_resources.All(q => q?.m_resItem != null && lingots.Contains(q.m_resItem)))
                {
                    lingots.Add(r.m_item);
                }
            }

            // Les poissons vont avec la viande.
            foreach (var p in o.m_items)
            {
                // Fish join the meat set.
                if (p != null && p.TryGetComponent(out ItemDrop d)
                    && d.m_itemData?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Fish)
                {
                    viandes.Add(d);
                }
            }

            var mangeables = new HashSet<ItemDrop>();
            foreach (var p in o.m_items)
            {
                // Food counts as a meal only if a cooking station or some recipe produces it.
                if (p != null && p.TryGetComponent(out ItemDrop d) && d.m_itemData?.m_shared != null
                    && EstNourriture(d)
                    && (repas.Contains(d) || cuitsParRecette.Contains(d)))
                {
                    mangeables.Add(d);
                }
            }

            var ingredients = new HashSet<ItemDrop>();
            foreach (var r in recettes)
            {
                // The resources of recipes that make meals or fermenter inputs become ingredients.
                // These let pickables that are not food themselves still count as plants.
                if (mangeables.Contains(r.m_item) || minees.Contains(r.m_item))
                {
                    foreach (var q in r.m_resources)
                    {
                        if (q?.m_resItem != null)
                        {
                            ingredients.Add(q.m_resItem);
                        }
                    }
                }
            }

            // Les cueillettes qui se mangent ou entrent dans une recette, hors butin d'ennemi.
            var végétaux = new HashSet<ItemDrop>(cueillis.Where(d => d.m_itemData?.m_shared != null
                && !laches.Contains(d) && (EstNourriture(d) || ingredients.Contains(d))));

            // Seeded from the fixed rock names, then widened with the main materials of masonry
            // pieces.
            var roches = new HashSet<ItemDrop>();
            foreach (var nom in RochesDuJeu)
            {
                var prefab = o.GetItemPrefab(nom);
                if (prefab != null && prefab.TryGetComponent(out ItemDrop d))
                {
                    roches.Add(d);
                }
            }

            // Le matériau principal des pièces de maçonnerie, compté par pièce.
            var usages = new Dictionary<ItemDrop, int>();
            // Goes through every item that carries a build piece table and counts, per material,
            // the masonry pieces in which it is the main resource.
            foreach (var p in o.m_items)
            {
                var table = p != null && p.TryGetComponent(out ItemDrop outil)
                    ? outil.m_itemData?.m_shared?.m_buildPieces : null;
                if (table?.m_pieces == null)
                {
                    continue;
                }
                foreach (var piece in table.m_pieces)
                {
                    // Pieces without a wear component, without a piece component or without
                    // resources are skipped.
                    if (piece == null || !piece.TryGetComponent(out WearNTear usure)
                        || !piece.TryGetComponent(out Piece construction) || construction.m_resources == null)
                    {
                        continue;
                    }
                    // Pieces whose material type is not in the stone list are skipped.
                    if (Array.IndexOf(MateriauxDePierre, (int)usure.m_materialType) < 0)
                    {
                        continue;
                    }
                    // The main resource is the one with the largest amount, and a tie keeps the
                    // first in resource order. A piece costing 6 of one item and 2 of another
                    // counts once for the first.
                    var principal = construction.m_resources
                        .Where(q => q?.m_resItem != null)
                        .OrderByDescending(q => q.m_amount)
                        .FirstOrDefault();
                    if (principal != null)
                    {
                        usages[principal.m_resItem] = (usages.TryGetValue(principal.m_resItem, out var n) ? n : 0) + 1;
                    }
                }
            }
            foreach (var u in usages)
            {
                var s = u.Key.m_itemData?.m_shared;
                // An item becomes a rock only if it is the main resource of at least two pieces,
                // is a teleportable material and is not food.
                if (u.Value >= 2 && s != null && s.m_itemType == ItemDrop.ItemData.ItemType.Material
                    && s.m_teleportable && !EstNourriture(u.Key))
                {
                    roches.Add(u.Key);
                }
            }

            // Peau : matériau lâché par un ennemi, reconnu à son nom.
            var peaux = new HashSet<ItemDrop>(laches.Where(d => d.m_itemData?.m_shared != null
                && d.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Material
                && (NomDePeau(d.gameObject.name) || NomDePeau(d.m_itemData.m_shared.m_name))));

            // Every item of type Trophy.
            var trophees = new HashSet<ItemDrop>();
            foreach (var p in o.m_items)
            {
                if (p != null && p.TryGetComponent(out ItemDrop d)
                    && d.m_itemData?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                {
                    trophees.Add(d);
                }
            }

            // Resources flagged as upgrader resources in any recipe.
            var idoles = new HashSet<ItemDrop>();
            foreach (var r in recettes)
            {
                foreach (var q in r.m_resources)
                {
                    if (q?.m_resItem != null && q.m_upgraderResource)
                    {
                        idoles.Add(q.m_resItem);
                    }
                }
            }

            // Un objet ne va que dans la première catégorie qui le retient.
            var déjà = new HashSet<string>();
            // Log candidates minus anything a plant consumes.
            var bûches = grossiers.Where(d => !graines.Contains(d)).ToList();

            // Fills one category from a candidate set. The shared déjà set makes the first call
            // claiming a prefab name keep it.
            void categorie(string id, IEnumerable<ItemDrop> objets)
            {
                var c = Toutes.First(k => k.Id == id);
                // Recalculable au fil du jeu : on repart de zéro à chaque calcul.
                c.Prefabs.Clear();
                c.NomsPartages.Clear();
                c.Membres.Clear();
                // Items without shared data or without an icon never become members.
                foreach (var d in objets.Where(m => m != null && m.m_itemData?.m_shared != null
                        && m.m_itemData.m_shared.m_icons != null && m.m_itemData.m_shared.m_icons.Length > 0)
                    .OrderBy(m =>
                    {
                        // For "viande", "DeerMeat" at index 1 sorts before any unlisted meat,
                        // which gets int.MaxValue and then sorts alphabetically by prefab name.
                        var i = Array.IndexOf(c.Exemples, m.gameObject.name);
                        return i >= 0 ? i : int.MaxValue;
                    })
                    .ThenBy(m => m.gameObject.name))
                {
                    // Duplicates are dropped by prefab name across all categories, not only within
                    // this one.
                    if (déjà.Add(d.gameObject.name))
                    {
                        c.Prefabs.Add(d.gameObject.name);
                        c.NomsPartages.Add(d.m_itemData.m_shared.m_name);
                        c.Membres.Add(d);
                    }
                }
            }

            // This order is the priority order. An item found both among hides and among meat
            // stays in "peaux", and pickables already taken earlier never reach "vegetaux", which
            // comes last.
            categorie("bois", bûches.Where(d => BoisCommuns.Contains(d.gameObject.name)));
            categorie("boisrares", bûches.Where(d => !BoisCommuns.Contains(d.gameObject.name)));
            categorie("minerais", minerais);
            categorie("lingots", lingots);
            categorie("roches", roches);
            categorie("peaux", peaux);
            categorie("trophees", trophees);
            categorie("idoles", idoles);
            categorie("viande", viandes);
            categorie("plats", platsCrus);
            categorie("bases", minees);
            categorie("repas", mangeables);
            categorie("vegetaux", végétaux);
        }
    }
}
