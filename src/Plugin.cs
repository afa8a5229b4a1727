/*
 * Binds the settings, applies every Harmony patch of the assembly, attaches the chooser and help
 * components to the plugin's object, and reads the two keys each frame. Update acts only when the
 * mod is enabled, the inventory is open and a local player exists. It also requires that neither
 * the chooser nor the help is open and that no chat, console or text box has focus. The
 * whole-chest key is tested first, so when one press matches both shortcuts, only the whole-chest
 * action runs.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SlotLock
{
    /// <summary>
    /// Soft dependencies only make this plugin load after those mods when they are present; it
    /// still loads without them.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("sighsorry.InventorySlots", BepInDependency.DependencyFlags.SoftDependency)]
    // OttoStash installed too: its favorite slots are synced with modes 1 and 2,
    // and pressing its store shortcut leaves those slots alone.
    [BepInDependency("potto007.OttoStash", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance created in Awake.
        /// </summary>
        public const string PluginGUID = "com.Obmevan.slotlock";
        public const string PluginName = "SlotLock";
        public const string PluginVersion = "2.5.0";

        /// <summary>
        /// These are static so patches and helper classes can read settings without a plugin
        /// instance; they stay null until Awake binds them.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> LockKey;
        internal static ConfigEntry<KeyboardShortcut> ChestKey;
        /// <summary>
        /// When false, neither key can change chest slots: Touche skips the chest menu, and
        /// Basculer returns early for a container.
        /// </summary>
        internal static ConfigEntry<bool> ContainerSlots;
        internal static ConfigEntry<bool> SyncOttoStash;
        internal static ConfigEntry<bool> HelpButton;
        internal static ConfigEntry<Color> Mode1Color;
        internal static ConfigEntry<Color> Mode2Color;
        /// <summary>
        /// The declared range is 0 to 1, and the marker code clamps the value again when it uses
        /// it.
        /// </summary>
        internal static ConfigEntry<float> GhostOpacity;

        /// <summary>
        /// Bind returns the stored value when the entry already exists and writes the default
        /// otherwise; binding happens before PatchAll, so the patches find every entry set.
        /// </summary>
        private void Awake()
        {
            Enabled = Config.Bind("General", "Enabled", true,
                "Slot modes are applied (inventory and chests).\nLes modes des cases sont appliqués (inventaire et coffres).");
            LockKey = Config.Bind("General", "LockKey",
                new KeyboardShortcut(KeyCode.K),
                "With the inventory open, hover a slot (yours or the open chest's) and press this key: free, mode 1, mode 2, free again. On an empty free slot it opens the menu of known items.\nInventaire ouvert, survolez une case (la vôtre ou celle du coffre ouvert) et appuyez sur cette touche : libre, mode 1, mode 2, puis libre. Sur une case vide et libre, elle ouvre le menu des objets connus.");
            ChestKey = Config.Bind("General", "WholeChestKey",
                new KeyboardShortcut(KeyCode.K, KeyCode.LeftShift),
                "Hover any slot of the open chest and press this key: the menu of known items and categories, for the whole chest (it then only takes that item or that category).\nSurvolez une case du coffre ouvert et appuyez sur cette touche : le menu des objets connus et des catégories, pour tout le coffre (il ne prend plus que cet objet ou cette catégorie).");
            ContainerSlots = Config.Bind("General", "ContainerSlots", true,
                "Slot modes in chests too. They are saved in the world and shared with every player (the mod must also be on the server).\nModes des cases dans les coffres aussi. Ils sont enregistrés dans le monde et les mêmes pour tous les joueurs (le mod doit aussi être sur le serveur).");
            SyncOttoStash = Config.Bind("General", "SyncWithOttoStash", true,
                "If OttoStash is installed, a slot of your inventory in mode 1 or 2 is also an OttoStash favorite slot, so its store shortcut leaves it alone.\nSi OttoStash est installé, une case de votre inventaire en mode 1 ou 2 est aussi une case favorite d'OttoStash : son rangement la laisse tranquille.");
            HelpButton = Config.Bind("General", "HelpButton", true,
                "Show the « ? Help » button on the inventory: the animated help, with a simulator and step-by-step examples.\nMontrer le bouton « ? Aide » de l'inventaire : l'aide animée, avec un simulateur et des exemples pas à pas.");
            Mode1Color = Config.Bind("Look", "Mode1Color", new Color(0.35f, 0.78f, 0.98f, 0.95f),
                "Frame of slots in mode 1 (kept).\nCadre des cases en mode 1 (gardées).");
            Mode2Color = Config.Bind("Look", "Mode2Color", new Color(0.85f, 0.64f, 0.25f, 0.95f),
                "Frame of slots in mode 2 (reserved).\nCadre des cases en mode 2 (réservées).");
            GhostOpacity = Config.Bind("Look", "GhostOpacity", 0.35f,
                new ConfigDescription("Opacity of the expected item shown in an empty reserved slot.\nOpacité de l'objet attendu, montré dans une case réservée vide.",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Applies every HarmonyPatch class in this assembly, among them the grid marker
            // postfix.
            new Harmony(PluginGUID).PatchAll();
            // The chooser and the help components live on the plugin's own GameObject.
            gameObject.AddComponent<Selecteur>();
            gameObject.AddComponent<Aide>();
        }

        private void Update()
        {
            // Keys are ignored while the player types, or while one of this mod's menus is open,
            // so a key press meant for that menu or a text field does not also change the slot
            // behind it.
            if (!Enabled.Value || !InventoryGui.IsVisible() || Player.m_localPlayer == null
                || Selecteur.Ouvert || Aide.Ouverte
                || (Chat.instance != null && Chat.instance.HasFocus())
                || Console.IsVisible() || TextInput.IsVisible())
            {
                return;
            }
            if (ChestKey.Value.IsDown())
            {
                Commandes.Touche(true);
            }
            else if (LockKey.Value.IsDown())
            {
                Commandes.Touche(false);
            }
        }

        /// <summary>
        /// Compares against the local player's inventory object; this is false when there is no
        /// local player or no inventory.
        /// </summary>
        internal static bool EstMonInventaire(Inventory inv) =>
            inv != null && Player.m_localPlayer != null && inv == Player.m_localPlayer.GetInventory();
    }

}
