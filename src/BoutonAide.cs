using HarmonyLib;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SlotLock
{
    /// <summary>
    /// Un bouton « ? » posé sur l'inventaire, qui ouvre l'aide. Il est cloné du bouton vanilla
    /// « Tout prendre », si bien qu'aucun élément graphique n'est codé de toutes pièces.
    /// Tant que l'aide n'a jamais été ouverte, une lueur pulse derrière le bouton. Le rythme
    /// suit le temps Unity non mis à l'échelle. La vue est lue dans les données du personnage
    /// (Player.m_customData). Le bouton est invisible quand la fonction est désactivée.
    /// </summary>
    internal class BoutonAide : MonoBehaviour
    {
        internal const string Nom = "SlotLock_Aide";
        internal static Vector2 Position = new Vector2(6f, 3f);
        internal static float Hauteur = 30f;
        internal const string CleVue = "SlotLock_HelpSeen";

        private RectTransform rt;
        private Image lueur;
        private TMP_Text texte;
        private UITooltip bulle;
        private CanvasGroup groupe;
        private string langue;
        private string voulu;

        internal static void Installer(InventoryGui gui)
        {
            // Awake can run again on the same inventory, so a child already named Nom means the
            // button exists and no second copy is made.
            if (gui == null || gui.m_player == null || gui.m_player.Find(Nom) != null)
                return;
            var mado = gui.m_takeAllButton;
            if (mado == null)
                return;
            var copie = Instantiate(mado.gameObject, gui.m_player, false);
            copie.name = Nom;

            // La copie hérite du bouton « Tout prendre » tout entier. On retire donc sa
            // traduction (Localize), et chaque texte devient « ? », ôté du cache de traduction.
            // Le badge de manette (UIGamePad) et son indice sont détruits. Les écouteurs de clic
            // sont remplacés par l'ouverture de l'aide.
            foreach (var l in copie.GetComponentsInChildren<Localize>(true))
                DestroyImmediate(l);
            foreach (var t in copie.GetComponentsInChildren<TMP_Text>(true))
            {
                t.text = "?";
                Localization.instance?.RemoveTextFromCache(t);
            }
            copie.SetActive(true);
            foreach (var gp in copie.GetComponentsInChildren<UIGamePad>(true))
            {
                if (gp.m_hint != null) Destroy(gp.m_hint);
                Destroy(gp);
            }
            var b = copie.GetComponent<Button>();
            // A new event is assigned instead of clearing listeners, because RemoveAllListeners
            // leaves the listeners stored on the source button, which would still run "Take all".
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(Aide.Ouvrir);
            b.interactable = true;

            // Ancré au coin supérieur gauche du panneau du joueur, posé juste au-dessus.
            var rt = (RectTransform)copie.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 0f);
            rt.anchoredPosition = Position;
            rt.sizeDelta = new Vector2(150f, Hauteur);
            rt.localScale = Vector3.one;

            // La lueur est un bandeau chaud placé derrière le cadre. Elle déborde de celui-ci
            // sur les quatre côtés.
            var rueur = new GameObject("SlotLock_Lueur", typeof(RectTransform), typeof(Image));
            var rl = (RectTransform)rueur.transform;
            rl.SetParent(rt, false);
            // As the first sibling, the glow draws behind the cloned frame and the label.
            rl.SetAsFirstSibling();
            rl.anchorMin = Vector2.zero;
            rl.anchorMax = Vector2.one;
            // The glow overflows the button by 24 units on the left and right and by 16 on the top
            // and bottom.
            rl.offsetMin = new Vector2(-24f, -16f);
            rl.offsetMax = new Vector2(24f, 16f);
            var lueur = rueur.GetComponent<Image>();
            lueur.sprite = Lueur();
            // The glow is larger than the button, so it must not catch clicks meant for the button
            // or nearby slots.
            lueur.raycastTarget = false;
            lueur.color = new Color(1f, 0.8f, 0.35f, 0.5f);

            var bulle = copie.GetComponent<UITooltip>() ?? copie.AddComponent<UITooltip>();
            // The prefab is borrowed from the first tooltip in the inventory that has one. If none
            // has one, it stays null.
            if (bulle.m_tooltipPrefab == null)
                bulle.m_tooltipPrefab = gui.GetComponentsInChildren<UITooltip>(true)
                    .Select(u => u.m_tooltipPrefab).FirstOrDefault(p => p != null);

            var boutonAide = copie.AddComponent<BoutonAide>();
            boutonAide.rt = rt;
            boutonAide.lueur = lueur;
            boutonAide.texte = copie.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault();
            boutonAide.bulle = bulle;
            boutonAide.groupe = copie.GetComponent<CanvasGroup>() ?? copie.AddComponent<CanvasGroup>();
        }

        private static Sprite lueurSprite;
        /// <summary>
        /// Une lueur ronde et diffuse, blanche sur fond transparent, au profil en smoothstep.
        /// Elle n'est créée qu'une fois, puis reprise du cache.
        /// </summary>
        private static Sprite Lueur()
        {
            if (lueurSprite != null)
                return lueurSprite;
            const int n = 64;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.name = "SlotLock_LueurBouton";
            tex.wrapMode = TextureWrapMode.Clamp;
            for (var y = 0; y < n; y++)
                for (var x = 0; x < n; x++)
                {
                    // distance au centre de la toile, normalisée ; l'axe horizontal est étiré
                    var dx = (x + 0.5f) / n * 2f - 1f;
                    var dy = (y + 0.5f) / n * 2f - 1f;
                    // The 0.7 factor shortens the horizontal distance, which widens the glow. The
                    // centre gives d ≈ 1 and alpha ≈ 1. The middle of the side edge gives d = 1 −
                    // √0.7 ≈ 0.163 and alpha ≈ 0.071. The corners clamp to 0.
                    var d = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx * 0.7f + dy * dy));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, d * d * (3f - 2f * d)));
                }
            tex.Apply();
            lueurSprite = Sprite.Create(tex, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f), 100f);
            return lueurSprite;
        }

        private void Update()
        {
            var actif = Plugin.HelpButton.Value && Plugin.Enabled.Value;
            if (groupe != null)
            {
                // Alpha 0 alone would leave an invisible button that can still be clicked, so
                // raycasts and interaction are switched off with it.
                groupe.alpha = actif ? 1f : 0f;     // invisible, non interactif, non cliquable
                groupe.blocksRaycasts = actif;
                groupe.interactable = actif;
            }
            // The early return skips the language check, so a language change made while the
            // button is hidden is applied once it is shown again.
            if (!actif)
                return;
            // Le libellé et la bulle sont recalculés quand la langue du jeu change.
            if (langue != Traductions.LangueDuJeu && texte != null)
            {
                langue = Traductions.LangueDuJeu;
                voulu = "<size=130%><b>?</b></size>  " + Textes.T("bouton_aide");
                texte.text = voulu;
                texte.textWrappingMode = TextWrappingModes.NoWrap;
                var pref = texte.GetPreferredValues(texte.text).x;
                // The width is the text width plus 40, kept between 110 and 180. A preferred width
                // of 50 gives 110. A preferred width of 160 gives 180.
                rt.sizeDelta = new Vector2(Mathf.Clamp(pref + 40f, 110f, 180f), Hauteur);
                if (bulle != null)
                {
                    bulle.m_topic = "SlotLock";
                    bulle.m_text = Textes.T("bouton_aide_bulle");
                }
            }
            // filet : le libellé est rétabli s'il a été changé ailleurs
            if (texte != null && voulu != null && texte.text != voulu)
            {
                texte.text = voulu;
                Localization.instance?.RemoveTextFromCache(texte);
            }

            // Tant que le joueur n'a jamais ouvert l'aide, le pulse est plus rapide, plus
            // intense et plus ample. Il se calme ensuite.
            var p = Player.m_localPlayer;
            // With no local player, the calm pulse is used.
            var nouveau = p != null && !p.m_customData.ContainsKey(CleVue);
            // Unscaled time keeps the glow pulsing while the game is paused.
            var t = Time.unscaledTime;
            // e stays between 0 and 1. One period is about 1.85 s for a new player and about 5.2 s
            // afterwards.
            var e = 0.5f + 0.5f * Mathf.Sin(t * (nouveau ? 3.4f : 1.2f));
            if (lueur != null)
            {
                // The alpha swings between 0.35 and 0.95 before the help is first opened, and
                // between 0.14 and 0.26 after.
                lueur.color = new Color(1f, 0.8f, 0.35f,
                    nouveau ? 0.35f + 0.6f * e : 0.14f + 0.12f * e);
                // The glow grows by up to 8% only while the help has never been opened. After
                // that, the scale stays at 1.
                var s = nouveau ? 1f + 0.08f * e : 1f;
                lueur.rectTransform.localScale = new Vector3(s, s, 1f);
            }
        }
    }

    /// <summary>
    /// Installe le bouton d'aide à l'éveil de l'inventaire.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    internal static class BoutonAide_Patch
    {
        private static void Postfix(InventoryGui __instance) => BoutonAide.Installer(__instance);
    }
}
