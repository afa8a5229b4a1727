// Stand-in du moteur : l'interface retenue (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems) et le texte TextMeshPro (TMPro). Les composants gardent leurs
// valeurs ; un bouton garde ses écouteurs, que l'hôte peut déclencher.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> ecouteurs = new List<UnityAction>();
        public void AddListener(UnityAction a) => ecouteurs.Add(a);
        public void RemoveAllListeners() => ecouteurs.Clear();
        public void Invoke() { foreach (var a in ecouteurs.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class GraphicRaycaster : Behaviour { }
    public class RectMask2D : Behaviour { }
    public class Mask : Behaviour { }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;

        // Un clic de l'hôte : sans effet si le bouton, ou un groupe au-dessus de lui, ne prend pas
        // les clics.
        public bool Cliquer()
        {
            if (!interactable || !isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<CanvasGroup>() is CanvasGroup g && (!g.interactable || !g.blocksRaycasts)) return false;
            onClick.Invoke();
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    // Sans système d'événements dans la scène (current reste nul), le plug-in cherche la case
    // survolée par la géométrie ; ce lancer de rayons ne sert que s'il y en a un.
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (var g in Resources.FindObjectsOfTypeAll<UI.Graphic>())
                if (g.raycastTarget && g.isActiveAndEnabled && g.rectTransform != null && g.rectTransform.RectEcran.Contains(eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }
    }
}

namespace TMPro
{
    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public UnityEngine.Font sourceFontFile;
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public float fontSize = 18f;

        // Une largeur par caractère, balises ôtées, et une hauteur de ligne.
        public UnityEngine.Vector2 GetPreferredValues(string texte) =>
            new UnityEngine.Vector2(UnityEngine.GUIStyle.Brut(texte).Length * fontSize * 0.5f, fontSize * 1.25f);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
