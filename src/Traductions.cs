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
        };

        private static bool jeuPret;
        // Localization.GetSelectedLanguage() plante si llamado demasiado
        // pronto (instance null o lista de lenguajes todavía vacía). El campo
        // se resuelve una única vez: en versiones de Valheim donde no existe,
        // se recurre directamente a PlayerPrefs, sin retry costoso por mensaje.
        private static readonly FieldInfo TraductionDuJeu =
            AccessTools.Field(typeof(Localization), "m_translations");

        internal static string LangueDuJeu
        {
            get
            {
                try
                {
                    if (!jeuPret)
                    {
                        // Until m_translations holds a value, the saved "language" preference is
                        // read instead, and jeuPret stays false, so the check repeats on every
                        // call.
                        if (TraductionDuJeu != null && TraductionDuJeu.GetValue(null) == null)
                            return PlayerPrefs.GetString("language", "English");
                        // Once set, this is never reset. If the field could not be resolved, the
                        // code goes straight here and trusts GetSelectedLanguage, which the catch
                        // covers.
                        jeuPret = true;
                    }
                    return Localization.instance.GetSelectedLanguage();
                }
                catch (Exception) { return "English"; }
            }
        }

        internal static string Texte(string cle, string langue = null)
        {
            string[] variantes;
            // A key missing from Textes is shown as the key itself.
            if (!Textes.TryGetValue(cle, out variantes)) return cle;
            int i = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            // Index 0 (English) and -1 (language not in Langues) both give variantes[0]. The upper
            // bound matters because a row may be shorter than Langues: "name" has 7 entries, so
            // Spanish (8) and Swedish (9) get English. An empty entry also falls back to English.
            return i > 0 && i < variantes.Length && !string.IsNullOrEmpty(variantes[i]) ? variantes[i] : variantes[0];
        }

        // Formate la traduction cible para la misma lengua que uno de los
        // textos del mensaje, independientemente del fallback global actual.
        internal static string Format(string cle, string langue, params object[] valeurs)
        {
            string patron = Texte(cle, langue);
            // With no values, the pattern is returned as is, so braces in it are not read as
            // placeholders.
            return valeurs == null || valeurs.Length == 0
                ? patron
                : string.Format(Culture(langue), patron, valeurs);
        }

        // CultureInfo de la langue cible (comportamiento de números y
        // acuerdos de formatos idiomáticos), sin tocar la cultura propia del
        // thread del usuario.
        internal static System.Globalization.CultureInfo Culture(string langue = null)
        {
            int i = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            // An unknown language formats as en-US. If the culture cannot be created on this
            // platform, InvariantCulture is used instead.
            try { return System.Globalization.CultureInfo.GetCultureInfo(i >= 0 ? Cultures[i] : "en-US"); }
            catch { return System.Globalization.CultureInfo.InvariantCulture; }
        }
    }
}
