// Stand-in du mod de rangement : seulement ce que le plug-in appelle, lit ou patche, sous ces
// noms. Ses réglages ; ses cases favorites par joueur, qui ajoutent une ligne aux info-bulles et
// que son rangement laisse ; le déplacement d'une pile par morceaux vers un coffre.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using OttoStash.Patches.Favoriting;
using OttoStash.Util;
using UnityEngine;

namespace OttoStash
{
    public enum Toggle { Off, On }

    [BepInPlugin("potto007.OttoStash", "OttoStash", "1.0.0")]
    public class OttoStashPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<Toggle> MustHaveExistingItemToPull;
        public static ConfigEntry<KeyboardShortcut> StoreShortcut, StoreSingleItemShortcut;
        public static ConfigEntry<string> FavoritedSlotTooltip;
        public static ConfigEntry<Color> BorderColorFavoritedSlot;

        private void Awake()
        {
            MustHaveExistingItemToPull = Config.Bind("1 - General", "Must Have Existing Item To Pull", Toggle.On, "Only store items the chest already holds.");
            StoreShortcut = Config.Bind("2 - Shortcuts", "Store Shortcut", new KeyboardShortcut(KeyCode.Period), "Store the whole inventory.");
            StoreSingleItemShortcut = Config.Bind("2 - Shortcuts", "Store Single Item Shortcut", new KeyboardShortcut(KeyCode.Mouse2), "Store the hovered stack.");
            FavoritedSlotTooltip = Config.Bind("3 - Favoriting", "Favorited Slot Tooltip", "Favorite slot", "Tooltip line of a favourite slot.");
            BorderColorFavoritedSlot = Config.Bind("3 - Favoriting", "Border Color Favorited Slot", new Color(1f, 0.8f, 0f), "Border of a favourite slot.");
            var harmony = new Harmony("potto007.OttoStash");
            harmony.Patch(AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip)),
                postfix: new HarmonyMethod(typeof(OttoStashPlugin), nameof(LigneFavori)));
        }

        // Un objet posé sur une case favorite du joueur local reçoit la ligne des favoris.
        private static void LigneFavori(ItemDrop.ItemData item, ref string __result)
        {
            var joueur = Player.m_localPlayer;
            if (item == null || joueur == null || !UserConfig.GetPlayerConfig(joueur.GetPlayerID()).IsSlotFavorited(item.m_gridPos)) return;
            __result += Environment.NewLine + "<color=#" + ColorUtility.ToHtmlStringRGB(BorderColorFavoritedSlot.Value) + ">" + FavoritedSlotTooltip.Value + "</color>";
        }

        // Le rangement : chaque pile hors des cases favorites, vers le coffre (qui doit déjà la
        // tenir quand le réglage le demande) ; le nombre d'objets rangés.
        public static int StoreAll(Player player, Inventory container)
        {
            var config = UserConfig.GetPlayerConfig(player.GetPlayerID());
            int n = 0;
            foreach (var item in player.GetInventory().GetAllItems().ToList())
            {
                if (config.IsSlotFavorited(item.m_gridPos) || player.IsItemEquiped(item)) continue;
                if (MustHaveExistingItemToPull.Value == Toggle.On && !container.HaveItem(item.m_shared.m_name, true)) continue;
                n += InventoryMove.MoveStackChunked(player.GetInventory(), container, item, 10);
            }
            return n;
        }
    }
}

namespace OttoStash.Patches.Favoriting
{
    public class UserConfig
    {
        private static readonly Dictionary<long, UserConfig> ParJoueur = new Dictionary<long, UserConfig>();
        private readonly HashSet<Vector2i> favoris = new HashSet<Vector2i>();

        public static UserConfig GetPlayerConfig(long playerId)
        {
            if (!ParJoueur.TryGetValue(playerId, out var c)) ParJoueur[playerId] = c = new UserConfig();
            return c;
        }

        public bool IsSlotFavorited(Vector2i pos) => favoris.Contains(pos);

        public void ToggleSlotFavoriting(Vector2i pos)
        {
            if (!favoris.Remove(pos)) favoris.Add(pos);
        }
    }
}

namespace OttoStash.Util
{
    public static class InventoryMove
    {
        // Une pile vers un coffre, par morceaux, par l'ajout du coffre ; s'arrête au premier
        // morceau qui ne tient pas. Le nombre déplacé.
        public static int MoveStackChunked(Inventory from, Inventory to, ItemDrop.ItemData item, int chunk)
        {
            int deplaces = 0;
            while (item.m_stack > 0)
            {
                int voulu = Math.Min(chunk, item.m_stack);
                int entres = to.Prendre(from, item, voulu);
                deplaces += entres;
                if (entres < voulu) break;
            }
            return deplaces;
        }
    }
}
