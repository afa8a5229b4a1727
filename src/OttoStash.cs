using System;
using HarmonyLib;
using UnityEngine;

namespace SlotLock
{
    /// <summary>
    /// OttoStash mémorise à part le bord de ses cases favorites (UserConfig) :
    /// verrouiller par ce mod ne le rallumait pas. On passe donc par ses accès publics —
    /// GetPlayerConfig(id).IsSlotFavorited(pos) / ToggleSlotFavoriting(pos) — par
    /// réflexion. Sans OttoStash : tout est sauté.
    /// </summary>
    internal static class OttoStash
    {
        /// <summary>
        /// Each reflected member is null when OttoStash is absent or its names change; every use
        /// checks for null first.
        /// </summary>
        private static readonly Type Config = AccessTools.TypeByName("OttoStash.Patches.Favoriting.UserConfig");
        private static readonly System.Reflection.MethodInfo Get = Config != null
            ? AccessTools.Method(Config, "GetPlayerConfig") : null;
        private static readonly System.Reflection.MethodInfo Est = Config != null
            ? AccessTools.Method(Config, "IsSlotFavorited") : null;
        private static readonly System.Reflection.MethodInfo Basculer = Config != null
            ? AccessTools.Method(Config, "ToggleSlotFavoriting") : null;

        // La ligne d'info-bulle d'une case favorite d'OttoStash, avec son texte et sa
        // couleur, lus à l'exécution sur le plugin pour suivre un réglage du joueur.
        internal static string LigneCase()
        {
            // Null means no extra tooltip line.
            if (TexteCase == null || CouleurCase == null)
            {
                return null;
            }
            try
            {
                var texte = (TexteCase.GetValue(null) as BepInEx.Configuration.ConfigEntry<string>)?.Value;
                // Falls back to black when the colour setting is missing or not a Color.
                var couleur = CouleurCase.GetValue(null) is BepInEx.Configuration.ConfigEntryBase bc
                    && bc.BoxedValue is Color c ? c : Color.black;
                return string.IsNullOrEmpty(texte) ? null : Environment.NewLine
                    + "<color=#" + ColorUtility.ToHtmlStringRGB(couleur) + ">" + texte + "</color>";
            }
            catch
            {
                // Any reflection failure just means no line; it is never thrown to the tooltip
                // code.
                return null;
            }
        }

        // Les réglages du plugin, cherchés à l'exécution : un réglage absent ne doit pas casser le mod.
        private static readonly Type Greffon = AccessTools.TypeByName("OttoStash.OttoStashPlugin");
        /// <summary>
        /// Declared below LigneCase; static fields start in text order, but LigneCase only runs
        /// once initialisation is done.
        /// </summary>
        private static readonly System.Reflection.FieldInfo TexteCase = Greffon != null
            ? AccessTools.Field(Greffon, "FavoritedSlotTooltip") : null;
        private static readonly System.Reflection.FieldInfo CouleurCase = Greffon != null
            ? AccessTools.Field(Greffon, "BorderColorFavoritedSlot") : null;

        internal static void Synchroniser(Player p, Vector2i pos, bool verrouille)
        {
            // Sync is skipped when turned off, when any method is missing, or with no player.
            if (!Plugin.SyncOttoStash.Value || Get == null || Est == null || Basculer == null || p == null)
            {
                return;
            }
            try
            {
                var config = Get.Invoke(null, new object[] { p.GetPlayerID() });
                // Toggles only when the favourite differs from the lock, since the only call is a
                // toggle; calling it blindly would undo a favourite already set.
                if ((bool)Est.Invoke(config, new object[] { pos }) != verrouille)
                {
                    Basculer.Invoke(config, new object[] { pos });
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and skipped so the lock itself still applies.
                UnityEngine.Debug.LogWarning("[SlotLock] OttoStash favorite not updated: " + ex.Message);
            }
        }
    }
}
