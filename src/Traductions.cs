/*
 * Holds the plug-in's interface strings, keyed by short identifiers, and resolves them against the
 * language the game is using. Each key maps to an array whose positions follow the order of
 * Langues, and Cultures follows that same order, so a language's index picks both its text and its
 * number formatting. LangueDuJeu works out the current language, falling back to the player's
 * saved preference while the game's translation table is still empty. Texte picks the entry for a
 * language, using the English entry at index 0 when that language has no usable entry and the key
 * itself when the key is unknown. Format passes the chosen pattern to string.Format with the
 * culture that Culture returns for the same language, so text and numbers are resolved from one
 * language argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SlotLock
{
    internal static partial class Traductions
    {
        // Sélection explicite de la langue du jeu, ordre actuel de Valheim.
        internal static readonly string[] Langues = {
            "English", "French", "German", "Hungarian", "Italian",
            "Norwegian", "Polish", "Portuguese_European", "Spanish", "Swedish"
        };

        // Un culture info par langue cible, en parallèle de Langues[]. Sert
        // à formater les nombres et les accords dans la bonne convention (ex.
        // "1.50 m" en anglais, "1,50 m" en français) sans changer la
        // culture du thread de l'utilisateur.
        private static readonly string[] Cultures = {
            "en-US", "fr-FR", "de-DE", "hu-HU", "it-IT",
            "nb-NO", "pl-PL", "pt-PT", "es-ES", "sv-SE"
        };

        // Tableau de traductions. [0] = anglais, par défaut absent de la
        // table = affichage de la clé elle-même.
        internal static readonly Dictionary<string, string[]> Textes = new Dictionary<string, string[]>
        {
            { "name", new[] { "Climate",
                "Climat",
                "Klima",
                "Éghajlat",
                "Clima",
                "Klima",
                "Klimat" } },
            // Messages of the top-left area.
            { "mode1", new[] { "Slot kept for {0} (mode 1)" } },
            { "mode2", new[] { "Slot reserved for {0} (mode 2)" } },
            { "libre", new[] { "Slot free again" } },
            { "refus", new[] { "Refused: this slot is for {0}" } },
            { "coffre_regle", new[] { "This chest now only takes {0}" } },
            { "coffre_libre", new[] { "This chest takes anything again" } },
            // Line added to an item's tooltip.
            { "bulle_objet_m1", new[] { "Mode 1: slot kept for {0}" } },
            { "bulle_objet_m2", new[] { "Mode 2: slot reserved for {0}" } },
            { "bulle_objet_coffre", new[] { "Whole chest: only takes {0}" } },
            // The picker menu.
            { "menu_titre", new[] { "Choose an item for this slot" } },
            { "menu_titre_coffre", new[] { "Choose what this chest takes" } },
            { "menu_aide1", new[] { "Left click: mode 1, the slot is kept for the item. Right click: mode 2, it is reserved." } },
            { "menu_aide2", new[] { "Only the items you have already found are listed." } },
            { "menu_coffre_aide1", new[] { "With the box ticked, the whole chest only takes the item or family you click." } },
            { "menu_coffre_aide2", new[] { "Untick it to choose for the hovered slot only: left click mode 1, right click mode 2." } },
            { "menu_recherche", new[] { "Search:" } },
            { "menu_categories", new[] { "Families" } },
            { "menu_connus", new[] { "Known items ({0})" } },
            { "menu_vide", new[] { "Nothing matches your search." } },
            { "menu_survol", new[] { "Left click: mode 1 · right click: mode 2" } },
            { "menu_survol_coffre", new[] { "Click: the whole chest only takes this" } },
            { "menu_echap", new[] { "Escape: close" } },
            { "menu_fermer", new[] { "Close" } },
            { "menu_tout_coffre", new[] { "Whole chest" } },
            { "menu_coffre_actuel", new[] { "Now: {0}" } },
            { "menu_retirer", new[] { "Remove" } },
            { "menu_contient_rien", new[] { "No item of this family found yet." } },
            { "menu_contient_connus", new[] { "Found: {0}" } },
            // The help button on the inventory.
            { "bouton_aide", new[] { "Help" } },
            { "bouton_aide_bulle", new[] { "Slot modes: how they work, a simulator and step-by-step examples." } },
            // The help book: tabs, title and footer.
            { "onglet_modes", new[] { "Modes" } },
            { "onglet_simulateur", new[] { "Simulator" } },
            { "onglet_situations", new[] { "Situations" } },
            { "onglet_touches", new[] { "Keys" } },
            { "aide_titre", new[] { "Slot modes" } },
            { "aide_pied", new[] { "Your bag's modes are saved with your character; a chest's modes are saved in the world." } },
            // The modes tab.
            { "aide_modes_intro", new[] { "A mode belongs to the slot, not to the item: move the item away and the slot still waits for it." } },
            { "aide_libre_titre", new[] { "Free slot" } },
            { "aide_libre_1", new[] { "Copper ore takes the first empty slot" } },
            { "aide_libre_2", new[] { "Flint takes the next empty one" } },
            { "aide_libre_3", new[] { "Any item may go anywhere" } },
            { "aide_libre_legende", new[] { "A free slot takes whatever comes, as the game always does: {2}, {0} and {1} fill the first room they find." } },
            { "aide_m1_titre", new[] { "Mode 1: kept slot" } },
            { "aide_m1_1", new[] { "Resin goes back to its kept slot" } },
            { "aide_m1_2", new[] { "Once it is full, resin goes on" } },
            { "aide_m1_3", new[] { "The rest lies in a free slot" } },
            { "aide_m1_legende1", new[] { "Mode 1 keeps a slot for an item: it is filled first, and what does not fit goes to free slots." } },
            { "aide_m1_legende2", new[] { "Press {6} over a slot that holds an item: mode 1 for that item; press again for mode 2, once more to free it." } },
            { "aide_m2_titre", new[] { "Mode 2: reserved slot" } },
            { "aide_m2_1", new[] { "Wood fills its reserved slot" } },
            { "aide_m2_2", new[] { "Nothing else may go there" } },
            { "aide_m2_3", new[] { "Full: more wood is refused" } },
            { "aide_m2_legende1", new[] { "Mode 2 reserves a slot: only its item goes there, and during {2} or {0} that item does not spill into free slots." } },
            { "aide_m2_legende2", new[] { "Unless the item is also kept in mode 1, or already lies in a free slot; picked up by hand ({3}) it goes anywhere." } },
            { "aide_ordre_titre", new[] { "Filling order" } },
            { "aide_ordre_case2", new[] { "Reserved slot" } },
            { "aide_ordre_case1", new[] { "Kept slot" } },
            { "aide_ordre_libre", new[] { "Free slot" } },
            { "aide_ordre_texte", new[] { "An arriving item first tops up its stacks in reserved slots, then in kept slots, then fills their empty slots; only then does it use free slots." } },
            { "aide_sac_titre", new[] { "Your bag" } },
            { "aide_sac_texte", new[] { "With the inventory open, press {6} over a slot. {0} and {1} never take the items of your ruled slots." } },
            { "aide_coffre_titre", new[] { "Chests" } },
            { "aide_coffre_texte", new[] { "{6} works on the open chest's slots too, and {7} chooses what the whole chest takes. A chest with a rule counts as holding its item for {0}." } },
            // The families tab.
            { "aide_cat_intro", new[] { "A family stands for a group of items: a slot or a whole chest ruled for a family takes any of its members." } },
            { "aide_cat_familles", new[] { "Families" } },
            { "aide_cat_rien", new[] { "nothing found yet" } },
            { "aide_cat_aucun", new[] { "You have not found any item of this family yet." } },
            { "aide_cat_defiler", new[] { "Scroll for more" } },
            { "aide_cat_note1", new[] { "Families are worked out from the game's own data, so new items join them by themselves." } },
            { "aide_cat_note2", new[] { "Only the items you have already found are shown." } },
            { "aide_cat_comment", new[] { "Using a family" } },
            { "aide_cat_c1_titre", new[] { "On one slot" } },
            { "aide_cat_c1_texte", new[] { "Press {6} over an empty free slot and pick a family: the slot takes any of its items." } },
            { "aide_cat_c2_titre", new[] { "On a whole chest" } },
            { "aide_cat_c2_texte", new[] { "Over a slot of the open chest, press {7} and pick a family: the chest then only takes its items." } },
            { "aide_cat_c3_titre", new[] { "Which slot first" } },
            { "aide_cat_c3_texte", new[] { "An item goes to a slot ruled for itself before a slot ruled for its family, and only then to a free slot." } },
            { "aide_cat_c3_1", new[] { "Ruled for the item" } },
            { "aide_cat_c3_2", new[] { "Ruled for the family" } },
            { "aide_cat_menu_titre", new[] { "The picker of {6}" } },
            { "aide_cat_menu_texte", new[] { "Families come first in the picker. Type to search, then left click for mode 1 or right click for mode 2." } },
            // Family names.
            { "cat_viande", new[] { "Raw meat" } },
            { "cat_plats", new[] { "Raw dishes" } },
            { "cat_repas", new[] { "Meals" } },
            { "cat_vegetaux", new[] { "Plants" } },
            { "cat_bois", new[] { "Wood" } },
            { "cat_boisrares", new[] { "Rare wood" } },
            { "cat_roches", new[] { "Stones" } },
            { "cat_minerais", new[] { "Ores" } },
            { "cat_lingots", new[] { "Bars" } },
            { "cat_peaux", new[] { "Hides" } },
            { "cat_bases", new[] { "Mead bases" } },
            { "cat_trophees", new[] { "Trophies" } },
            { "cat_idoles", new[] { "Upgrade items" } },
            // One-line description of each family.
            { "aide_cat_viande", new[] { "meat and fish, to cook on a fire" } },
            { "aide_cat_plats", new[] { "dishes to bake in an oven" } },
            { "aide_cat_repas", new[] { "cooked food that feeds you" } },
            { "aide_cat_vegetaux", new[] { "berries, mushrooms, vegetables and honey" } },
            { "aide_cat_bois", new[] { "plain wood from felled trees" } },
            { "aide_cat_boisrares", new[] { "every other wood from felled trees" } },
            { "aide_cat_roches", new[] { "stones and the main materials of masonry" } },
            { "aide_cat_minerais", new[] { "ores, to melt in a smelter" } },
            { "aide_cat_lingots", new[] { "bars from the smelter, and their alloys" } },
            { "aide_cat_peaux", new[] { "hides, pelts and leather from creatures" } },
            { "aide_cat_bases", new[] { "mead bases, for the fermenter" } },
            { "aide_cat_trophees", new[] { "trophies of the creatures you hunt" } },
            { "aide_cat_idoles", new[] { "items that upgrade weapons and armour" } },
            // The simulator.
            { "sim_intro", new[] { "Try it here: the bag and both chests follow the same rules as in the game. Hover a slot for details." } },
            { "sim_sac", new[] { "Bag" } },
            { "sim_entrepot", new[] { "Storehouse" } },
            { "sim_atelier", new[] { "Workshop" } },
            { "sim_sol", new[] { "Ground" } },
            { "sim_sol_titre", new[] { "On the ground" } },
            { "sim_sol_aide", new[] { "Click a stack to pick it up by hand ({3}), or use {2}." } },
            { "sim_leg_mode1", new[] { "Mode 1: kept" } },
            { "sim_leg_mode2", new[] { "Mode 2: reserved" } },
            { "sim_leg_fantome", new[] { "Expected item" } },
            { "sim_leg_arrivee", new[] { "Item arriving" } },
            { "sim_leg_refus", new[] { "Refused" } },
            { "sim_bouton_otto_tout", new[] { "Store all" } },
            { "sim_bouton_otto_aspi", new[] { "Vacuum" } },
            { "sim_bouton_otto_molette", new[] { "Store one stack" } },
            { "sim_bouton_reset", new[] { "Reset" } },
            { "sim_comment_titre", new[] { "How to use it" } },
            { "sim_comment_1", new[] { "Hover a slot to read what its mode does." } },
            { "sim_comment_2", new[] { "Press {6} over a slot of the bag or of a chest to change its mode, as in the game." } },
            { "sim_comment_3", new[] { "Run an action under a chest or by the ground, and watch the journal." } },
            { "sim_comment_4", new[] { "{0} puts everything back as it was." } },
            { "sim_otto_note", new[] { "The OttoStash buttons play its store actions." } },
            { "sim_otto_molette", new[] { "A middle click on a bag stack stores it ({5})." } },
            { "sim_otto_oui", new[] { "OttoStash installed" } },
            { "sim_otto_non", new[] { "OttoStash not installed" } },
            { "sim_otto_absent_bulle", new[] { "OttoStash is not installed: this needs it." } },
            { "sim_otto_absents", new[] { "Items that no chest accepts stay in the bag." } },
            { "sim_otto_sol_reste", new[] { "Stacks that no chest accepts stay on the ground." } },
            { "sim_absents", new[] { "Items the chest does not hold yet stay in the bag." } },
            { "sim_rien", new[] { "Nothing moved." } },
            { "sim_journal_titre", new[] { "Journal" } },
            { "sim_journal_vide", new[] { "Run an action, or press {6} over a slot, to see what moves where." } },
            { "sim_titre_mode", new[] { "Mode key" } },
            { "sim_titre_main", new[] { "Picked up by hand" } },
            { "sim_main_quota", new[] { "By hand, a reserved item may also go to free slots." } },
            { "sim_reservee", new[] { "{1} {0} into a reserved slot" } },
            { "sim_gardee", new[] { "{1} {0} into a kept slot" } },
            { "sim_pile", new[] { "{1} {0} onto a stack" } },
            { "sim_libre", new[] { "{1} {0} into a free slot" } },
            { "sim_quota_sol", new[] { "{1} {0} left on the ground: its reserved slots are full" } },
            { "sim_plein_sol", new[] { "{1} {0} left on the ground: no room" } },
            { "sim_quota_sac", new[] { "{1} {0} stay in the bag: its reserved slots are full" } },
            { "sim_plein_sac", new[] { "{1} {0} stay in the bag: no room" } },
            { "sim_plein_coffre", new[] { "{1} {0} stay in the chest: no room in the bag" } },
            { "sim_protegee", new[] { "{1} {0} stay: their bag slot is ruled" } },
            { "sim_otto_favori", new[] { "{1} {0} stay: a favourite slot for OttoStash" } },
            { "sim_otto_aucun", new[] { "{1} {0} stay: no chest accepts them" } },
            // Tooltips of the simulator.
            { "bulle_titre", new[] { "{0} · {1}" } },
            { "bulle_titre_objet", new[] { "{0} · {1} · {2}" } },
            { "bulle_libre", new[] { "free slot" } },
            { "bulle_mode1", new[] { "mode 1" } },
            { "bulle_mode2", new[] { "mode 2" } },
            { "bulle_libre_1", new[] { "Takes any item." } },
            { "bulle_libre_k_plein", new[] { "{0}: keep this slot for its item (mode 1)." } },
            { "bulle_libre_k_vide", new[] { "{0}: choose an item or a family for this slot." } },
            { "bulle_m1_sac_1", new[] { "Kept for {0}: it comes back here first." } },
            { "bulle_m1_coffre_1", new[] { "Kept for {0}: this chest puts it here first." } },
            { "bulle_m1_vide", new[] { "Empty, waiting for {0}." } },
            { "bulle_m1_plein", new[] { "What does not fit may still go to free slots." } },
            { "bulle_k_m1", new[] { "{0}: reserve it instead (mode 2)." } },
            { "bulle_m2_1", new[] { "Reserved for {0}: nothing else goes here." } },
            { "bulle_m2_sac", new[] { "Picked up automatically, it does not spill into free slots; by hand ({0}) it does." } },
            { "bulle_m2_coffre", new[] { "This chest takes no more of it than its reserved slots hold, unless it already lies elsewhere." } },
            { "bulle_k_m2", new[] { "{0}: free the slot." } },
            { "bulle_partage", new[] { "A chest's modes are the same for every player." } },
            { "bulle_otto_favori", new[] { "Also a favourite slot for OttoStash." } },
            { "bulle_otto_molette", new[] { "Middle click ({0}): store this stack in the chests." } },
            { "bulle_otto_tout", new[] { "Stores the bag in the chests that accept it ({4}); ruled slots stay." } },
            { "bulle_otto_aspi", new[] { "Pulls the ground stacks into the chests that accept them." } },
            { "bulle_stackall", new[] { "{0}: the chest takes, from the bag, the items it already holds, following its rules." } },
            { "bulle_takeall", new[] { "{1}: everything goes to the bag, each item to its own place first." } },
            { "bulle_ramassage", new[] { "{2}: the bag picks up the ground stacks; a reserved item does not spill into free slots." } },
            { "bulle_reset", new[] { "Put the simulator back as it was." } },
            { "bulle_sol_titre", new[] { "{0} ×{1}, on the ground" } },
            { "bulle_sol_1", new[] { "Click: pick it up by hand, as with {3}." } },
            { "bulle_sol_2", new[] { "{2} picks up every stack that fits." } },
            // The situations.
            { "sit_intro1", new[] { "Six short scenes: each shows one action and what the slot modes make of it." } },
            { "sit_intro2", new[] { "Open one, then go through its steps; the simulator replays each of them." } },
            { "sit_voir", new[] { "Show" } },
            { "sit_etapes", new[] { "{0} steps" } },
            { "sit_panneau", new[] { "Step {0} of {1}" } },
            { "sit_precedente", new[] { "Previous" } },
            { "sit_suivante", new[] { "Next" } },
            { "sit_rejouer", new[] { "Replay" } },
            { "sit_quitter", new[] { "Back to the sandbox" } },
            { "sit_otto_demo", new[] { "OttoStash is not installed: this shows what it would do." } },
            { "sit_note", new[] { "Each scene starts from a fresh sandbox. Back in the simulator, try {0}, {1} and {2} yourself, and {6} on any slot." } },
            { "sit_cuivre_titre", new[] { "A chest waiting for copper" } },
            { "sit_cuivre_resume", new[] { "A kept slot makes {0} send copper ore to a chest that holds none yet." } },
            { "sit_cuivre_1", new[] { "The storehouse keeps its first slot for copper ore, though it holds none." } },
            { "sit_cuivre_2", new[] { "{0}: the copper ore goes to the storehouse, like the tin ore it already holds." } },
            { "sit_cuivre_3", new[] { "The copper ore lies in its kept slot: a chest with a rule counts as holding its item." } },
            { "sit_silex_titre", new[] { "Flint that does not spill" } },
            { "sit_silex_resume", new[] { "A reserved slot takes what it can hold; {0} leaves the rest of the flint in the bag." } },
            { "sit_silex_1", new[] { "The workshop reserves a slot for flint, and it is not quite full." } },
            { "sit_silex_2", new[] { "{0}: flint tops up its reserved slot; the rest stays in the bag, as mode 2 does not spill." } },
            { "sit_silex_3", new[] { "Keep a second slot for flint ({6}, mode 1), and {0} now puts the rest there." } },
            { "sit_bois_titre", new[] { "Full wood slots" } },
            { "sit_bois_resume", new[] { "With its reserved slots full, wood is left on the ground by {2}, but not by hand ({3})." } },
            { "sit_bois_1", new[] { "Both wood slots of the bag are reserved and full." } },
            { "sit_bois_2", new[] { "{2}: stone and flint go to free slots, but the wood stays on the ground." } },
            { "sit_bois_3", new[] { "Picked up by hand ({3}), the wood goes to a free slot after all." } },
            { "sit_resine_titre", new[] { "Kept resin stays" } },
            { "sit_resine_resume", new[] { "{0} never empties a ruled slot of your bag." } },
            { "sit_resine_1", new[] { "Resin is kept in the third slot, and more resin lies in a free slot." } },
            { "sit_resine_2", new[] { "{0}: the loose resin and the stone go to the storehouse; the kept slot stays." } },
            { "sit_resine_3", new[] { "The stash mod's store ({4}) leaves it too: a ruled slot is a favourite there." } },
            { "sit_partage_titre", new[] { "A shared workshop" } },
            { "sit_partage_resume", new[] { "A chest's modes are shared: {0} follows them for every player." } },
            { "sit_partage_1", new[] { "The workshop keeps a slot for wood and reserves two for flint." } },
            { "sit_partage_2", new[] { "Press {6} over an empty slot and pick coal: the slot is kept for it." } },
            { "sit_partage_3", new[] { "{0}: wood, flint and coal each go to their own slots." } },
            { "sit_aspi_titre", new[] { "The stash mod's vacuum" } },
            { "sit_aspi_resume", new[] { "It pulls ground stacks into chests; the rules decide which chest takes what." } },
            { "sit_aspi_1", new[] { "The storehouse keeps a slot for copper ore; the workshop reserves one for flint." } },
            { "sit_aspi_2", new[] { "The vacuum sends each ground stack to a chest that accepts it." } },
            { "sit_aspi_3", new[] { "Wood, stone and honey stay: no chest holds them or has a rule for them." } },
            // The keys tab.
            { "touche_clic_g", new[] { "Left click" } },
            { "touche_clic_d", new[] { "Right click" } },
            { "touche_molette", new[] { "Middle click" } },
            { "touche_echap", new[] { "Escape" } },
            { "touche_glisser", new[] { "Drag" } },
            { "touches_k1", new[] { "Over a slot holding an item: free, mode 1, mode 2, then free again." } },
            { "touches_k2", new[] { "Over an empty free slot: the picker of known items and families." } },
            { "touches_coffre", new[] { "Over a slot of the open chest: choose what the whole chest takes." } },
            { "touches_categories", new[] { "In the picker, families come first: a family rule takes any of its items." } },
            { "touches_clic_g", new[] { "In the picker: mode 1, the slot is kept." } },
            { "touches_clic_d", new[] { "In the picker: mode 2, the slot is reserved." } },
            { "touches_echap", new[] { "Closes the picker, or this book." } },
            { "touches_bouton", new[] { "The Help button of the inventory opens this book." } },
            { "touches_glisser", new[] { "Dropping an item on a slot ruled for another item is refused." } },
            { "touches_otto_molette", new[] { "Stores the hovered stack in the chests nearby." } },
            { "touches_otto_tout", new[] { "Stores the whole bag, ruled slots excepted." } },
            { "touches_otto_aspi", new[] { "Pulls ground items into chests that accept them." } },
            { "touches_otto_favoris", new[] { "Favourite slots: your ruled slots are favourites there." } },
            { "touches_reglages", new[] { "Keys, colours and options are in the plug-in's settings file, sections General and Look." } },
        };

        /// <summary>
        /// Readiness flag shared by every read of LangueDuJeu. It starts false and is set once,
        /// then never cleared. While it is false, each read repeats the reflection check on the
        /// game's translation table. Once it is true, reads go straight to the game's selected
        /// language.
        /// </summary>
        private static bool jeuPret;
        // Localization.GetSelectedLanguage() plante si llamado demasiado
        // pronto (instance null o lista de lenguajes todavía vacía). El campo
        // se resuelve una única vez: en versiones de Valheim donde no existe,
        // se recurre directamente a PlayerPrefs, sin retry costoso por mensaje.
        private static readonly FieldInfo TraductionDuJeu =
            AccessTools.Field(typeof(Localization), "m_translations");

        /// <summary>
        /// Name of the game's current language. Texte and Culture look this name up in Langues by
        /// exact, case-sensitive match. A name that is not in that list gives English text and the
        /// en-US culture, and so does the "English" returned on failure.
        /// </summary>
        internal static string LangueDuJeu
        {
            // Runs on every call that passes no language, because Texte, Format and Culture use it
            // whenever their language argument is null. Only readiness is cached, not the language
            // itself, so a language change made in the game's settings shows on the next lookup.
            get
            {
                // Any exception in the steps below gives "English". That covers a reflection read
                // that throws, a PlayerPrefs failure, or Localization.instance being null. If the
                // failure happens after jeuPret has been set, the flag stays true, so later calls
                // retry only the final step and never the readiness check.
                try
                {
                    // The check below runs only until the game has been seen as ready once.
                    if (!jeuPret)
                    {
                        // The field is read with a null target, so it is treated as static. While
                        // it holds null, the saved "language" preference is returned, or "English"
                        // if none is saved, and jeuPret stays false so the next call checks again.
                        // When AccessTools.Field found no such field, TraductionDuJeu is null, the
                        // condition fails at once, and the game is taken as ready.
                        if (TraductionDuJeu != null && TraductionDuJeu.GetValue(null) == null)
                            return PlayerPrefs.GetString("language", "English");
                        // Reached when the table holds a value or the field could not be resolved.
                        // From here on the table is not consulted again.
                        jeuPret = true;
                    }
                    // Asks the game for its selected language on every call. This value is never
                    // stored, so it always follows the game's current setting.
                    return Localization.instance.GetSelectedLanguage();
                }
                catch (Exception) { return "English"; }
            }
        }

        /// <summary>
        /// Returns the text for a key in the given language, or in the game's language when langue
        /// is null. Examples: Texte("name", "German") gives "Klima". Texte("name", "Spanish") gives
        /// "Climate", because Spanish sits at index 8 and that array has only 7 entries.
        /// Texte("mode1", "French") gives the English "Slot kept for {0} (mode 1)". The returned
        /// pattern keeps its placeholders; Format fills them.
        /// </summary>
        internal static string Texte(string cle, string langue = null)
        {
            // Per-language entries for the key, where index i matches Langues[i]. Most arrays hold
            // only the English entry at index 0.
            string[] variantes;
            // The dictionary uses the default string comparer, so keys match exactly and
            // case-sensitively. For example, "Menu_titre" is not found, and the caller gets
            // "Menu_titre" back unchanged.
            if (!Textes.TryGetValue(cle, out variantes)) return cle;
            // Array.IndexOf returns -1 for a name that is not in Langues. The game's language is
            // read here only when no language was passed.
            int i = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            // The variant is used only when three things hold: the index is above 0, the array
            // reaches that far, and the entry is neither null nor empty. Every other case returns
            // index 0, which covers English itself, unknown languages (-1), short arrays and blank
            // entries. So a translation can be left blank with "" in the middle of an array, and
            // an array can stop early, without breaking other languages.
            return i > 0 && i < variantes.Length && !string.IsNullOrEmpty(variantes[i]) ? variantes[i] : variantes[0];
        }

        // Formate la traduction cible para la misma lengua que uno de los
        // textos del mensaje, independientemente del fallback global actual.
        internal static string Format(string cle, string langue, params object[] valeurs)
        {
            // The same langue value goes to Texte here and to Culture below. When it is null, each
            // of those calls reads LangueDuJeu on its own.
            string patron = Texte(cle, langue);
            // With no values, or a null array, the pattern is returned without formatting, so
            // placeholders such as "{0}" and doubled braces stay exactly as written. With values,
            // string.Format throws FormatException if the pattern names an index beyond the values
            // given. For example, "aide_coffre_texte" uses {6} and {7}, so its callers must pass
            // at least eight values, even though only {0} appears once more.
            return valeurs == null || valeurs.Length == 0
                ? patron
                : string.Format(Culture(langue), patron, valeurs);
        }

        // CultureInfo de la langue cible (comportamiento de números y
        // acuerdos de formatos idiomáticos), sin tocar la cultura propia del
        // thread del usuario.
        internal static System.Globalization.CultureInfo Culture(string langue = null)
        {
            // Uses the same exact-match lookup as Texte, so a language gets text and culture from
            // the same position. A null langue again reads the game's language.
            int i = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            // Index 0 and any name missing from Langues (-1) both give "en-US". If the runtime
            // cannot supply the culture and the lookup throws, InvariantCulture is used instead.
            // Worked example: Format("sim_pile", "French", "Wood", 2.5) takes the English pattern,
            // because that array has one entry, together with the fr-FR culture, and gives "2,5
            // Wood onto a stack". The text language and the number convention are thus chosen
            // separately from one argument.
            try { return System.Globalization.CultureInfo.GetCultureInfo(i >= 0 ? Cultures[i] : "en-US"); }
            catch { return System.Globalization.CultureInfo.InvariantCulture; }
        }
    }
}
