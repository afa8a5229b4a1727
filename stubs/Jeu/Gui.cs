// Stand-in du moteur (UnityEngine) : l'interface immédiate (OnGUI). Rien n'est peint : chaque
// texte (ou nom de texture) tracé est noté avec sa place à l'écran, pour l'image ; les boutons
// répondent à un clic enfoncé dans leur rectangle ; la mise en page va simplement de haut en bas
// et de gauche à droite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's immediate-mode GUI without painting anything. During a Repaint event,
    /// label, button, box and texture calls record their text or texture name with its screen
    /// rectangle, and Fin publishes these as Traces. GUILayout stacks simple top-to-bottom or
    /// left-to-right groups instead of solving a layout. Buttons, text fields and scroll views
    /// react directly to the current Event.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type;
        public KeyCode keyCode;
        public char character;
        public int button;
        public Vector2 delta;

        public Event() { }
        public Event(EventType type) { this.type = type; }

        // La souris dans l'espace de la matrice courante, comme le moteur la rend.
        public Vector2 mousePosition
        {
            get => GUI.matrix.inverse.MultiplyPoint(Moteur.Souris);
            set => Moteur.Souris = value;
        }

        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset margin = new RectOffset(), padding = new RectOffset(), border = new RectOffset();

        public static GUIStyle none => new GUIStyle();

        private static readonly Regex Balises = new Regex("<[^<>]+>");
        internal static string Brut(string texte) => Balises.Replace(texte ?? "", "");

        private float Taille => fontSize > 0 ? fontSize : 13;
        private float Ligne => Taille * 1.25f;
        /// <summary>
        /// Text is measured as half the font size per character, with 13 as the default size, where
        /// Unity measures real glyphs; for example, a 4-character string at size 13 comes out 26
        /// wide.
        /// </summary>
        private float Largeur(string t) => t.Length * Taille * 0.5f;

        // Une largeur par caractère et une hauteur de ligne, tirées de la taille de la police.
        public Vector2 CalcSize(GUIContent content)
        {
            var lignes = Brut(content?.text).Split('\n');
            return new Vector2(lignes.Max(l => Largeur(l)) + padding.horizontal, lignes.Length * Ligne + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            float place = Math.Max(1f, width - padding.horizontal);
            int lignes = 0;
            foreach (var paragraphe in Brut(content?.text).Split('\n'))
            {
                lignes++;
                float x = 0;
                foreach (var mot in paragraphe.Split(' '))
                {
                    float l = Largeur(mot);
                    if (x > 0 && x + Largeur(" ") + l > place) { lignes++; x = l; }
                    else x += (x > 0 ? Largeur(" ") : 0) + l;
                }
            }
            return lignes * Ligne + padding.vertical;
        }

        /// <summary>
        /// Draws nothing here, whereas Unity paints the style's background.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) => GUI.Noter(position, text);
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) => GUI.Noter(position, content?.text);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(), textField = new GUIStyle(), verticalScrollbar = new GUIStyle();
    }

    public class GUILayoutOption
    {
        internal float? Largeur, Hauteur;
        internal bool Etendre;
    }

    // Ce qui a été tracé : un texte, ou le nom d'une texture, et sa place à l'écran.
    public sealed class Trace
    {
        public string Texte;
        public Rect Place;
        public bool Texture;
        public override string ToString() => (Texture ? "[" + Texte + "]" : Texte) + " " + Place;
    }

    public static class GUI
    {
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static bool enabled = true;
        public static GUISkin skin { get; } = new GUISkin();

        // Les tracés de l'image en cours, et ceux de la dernière image finie.
        private static List<Trace> enCours = new List<Trace>();
        public static List<Trace> Traces { get; private set; } = new List<Trace>();
        private static readonly Stack<Vector2> Groupes = new Stack<Vector2>();
        private static string prochainNom;
        internal static string Focus;

        internal static void Debut() { enCours = new List<Trace>(); GUILayout.Releves.Clear(); }
        internal static void Fin() => Traces = enCours;

        internal static void Reinitialiser(object composant)
        {
            matrix = Matrix4x4.identity;
            color = Color.white;
            depth = 0;
            Groupes.Clear();
            GUILayout.Reinitialiser(composant);
        }

        private static Vector2 Decalage => Groupes.Count > 0 ? Groupes.Peek() : Vector2.zero;

        // La place à l'écran d'un rectangle de l'interface : groupe, puis matrice.
        internal static Rect Ecran(Rect r)
        {
            var d = Decalage;
            var a = matrix.MultiplyPoint(new Vector3(r.x + d.x, r.y + d.y, 0));
            var b = matrix.MultiplyPoint(new Vector3(r.xMax + d.x, r.yMax + d.y, 0));
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        internal static void Noter(Rect r, string texte, bool texture = false)
        {
            if (Event.current?.type != EventType.Repaint || string.IsNullOrEmpty(texte) || GUILayout.Cache(r)) return;
            enCours.Add(new Trace { Texte = texture ? texte : GUIStyle.Brut(texte), Place = Ecran(r), Texture = texture });
        }

        /// <summary>
        /// The style is ignored: only the text and its rectangle are noted.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Noter(position, text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Noter(position, content?.text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Noter(position, content?.text);

        public static void DrawTexture(Rect position, Texture image) => Noter(position, image?.name, true);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius)
            => Noter(position, image?.name, true);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Noter(position, image?.name, true);

        /// <summary>
        /// Only shifts later rectangles by the group origin; Unity also clips drawing to the group.
        /// </summary>
        public static void BeginGroup(Rect position) => Groupes.Push(Decalage + new Vector2(position.x, position.y));
        public static void EndGroup() { if (Groupes.Count > 0) Groupes.Pop(); }

        public static void SetNextControlName(string name) => prochainNom = name;
        public static void FocusControl(string name) => Focus = name;
        internal static string PrendreNom() { var n = prochainNom; prochainNom = null; return n; }
    }

    public static class GUILayout
    {
        // Un groupe de mise en page : son origine, son sens, sa largeur et où en est le curseur.
        private sealed class Groupe
        {
            internal Rect Zone;
            internal bool Horizontal;
            internal float Curseur, Etendue;
            internal Rect? Vue;
            internal int Defilement;
        }

        private static readonly Stack<Groupe> Pile = new Stack<Groupe>();
        // Hauteur du contenu de chaque vue défilante, retenue d'un passage à l'autre.
        private static readonly Dictionary<int, float> Contenus = new Dictionary<int, float>();
        private static int vues;
        // Ce que le passage Layout de chaque composant a placé, dans l'ordre (vrai pour un groupe) :
        // le passage Repaint doit retrouver les mêmes entrées, comme dans le moteur.
        internal static readonly Dictionary<object, List<bool>> Releves = new Dictionary<object, List<bool>>();
        private static List<bool> releve;
        private static int lues;

        internal static void Reinitialiser(object composant)
        {
            Pile.Clear(); vues = 0; lues = 0;
            if (Event.current?.type == EventType.Layout) Releves[composant] = new List<bool>();
            releve = Releves.TryGetValue(composant, out var l) ? l : null;
        }

        private static void Entree(bool groupe)
        {
            var type = Event.current?.type;
            if (releve == null) return;
            if (type == EventType.Layout) releve.Add(groupe);
            else if (type == EventType.Repaint)
            {
                if (lues >= releve.Count)
                    throw new ArgumentException($"Getting control {lues}'s position in a group with only {releve.Count} controls when doing Repaint");
                if (groupe && !releve[lues]) throw new ArgumentException("GUILayout: Mismatched LayoutGroup.Repaint");
                lues++;
            }
        }

        // Hors de la vue défilante qui le contient, un rectangle n'est ni tracé ni cliquable.
        internal static bool Cache(Rect r) => Pile.Any(g => g.Vue is Rect v && (r.yMax <= v.y || r.y >= v.yMax));

        public static GUILayoutOption Width(float w) => new GUILayoutOption { Largeur = w };
        public static GUILayoutOption Height(float h) => new GUILayoutOption { Hauteur = h };
        public static GUILayoutOption ExpandHeight(bool e) => new GUILayoutOption { Etendre = e };

        private static Groupe Courant => Pile.Count > 0 ? Pile.Peek() : new Groupe { Zone = new Rect(0, 0, Screen.width, Screen.height) };

        internal static Rect Place(float largeur, float hauteur, GUILayoutOption[] options)
        {
            Entree(false);
            foreach (var o in options ?? Array.Empty<GUILayoutOption>())
            {
                if (o.Largeur.HasValue) largeur = o.Largeur.Value;
                if (o.Hauteur.HasValue) hauteur = o.Hauteur.Value;
            }
            var g = Courant;
            Rect r;
            if (g.Horizontal)
            {
                r = new Rect(g.Zone.x + g.Curseur, g.Zone.y, largeur, hauteur);
                g.Curseur += largeur;
                g.Etendue = Math.Max(g.Etendue, hauteur);
            }
            else
            {
                r = new Rect(g.Zone.x, g.Zone.y + g.Curseur, largeur < 0 ? g.Zone.width : largeur, hauteur);
                g.Curseur += hauteur;
                g.Etendue = Math.Max(g.Etendue, r.width);
            }
            return r;
        }

        public static void BeginArea(Rect zone) => Pile.Push(new Groupe { Zone = zone });
        public static void EndArea() { if (Pile.Count > 0) Pile.Pop(); }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            Entree(true);
            var g = Courant;
            float y = g.Horizontal ? g.Zone.y : g.Zone.y + g.Curseur;
            float x = g.Horizontal ? g.Zone.x + g.Curseur : g.Zone.x;
            Pile.Push(new Groupe { Zone = new Rect(x, y, g.Zone.width, 0), Horizontal = true });
        }

        public static void EndHorizontal()
        {
            var g = Pile.Pop();
            Place(g.Curseur, g.Etendue, null);
        }

        public static void Space(float pixels) => Place(Courant.Horizontal ? pixels : 0, Courant.Horizontal ? 0 : pixels, null);
        /// <summary>
        /// Takes no room here, whereas Unity's flexible space absorbs the leftover space in the
        /// group.
        /// </summary>
        public static void FlexibleSpace() { }

        private static float Hauteur(GUIStyle style, string texte, float largeur) =>
            style.wordWrap ? style.CalcHeight(new GUIContent(texte), largeur) : style.CalcSize(new GUIContent(texte)).y;

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var g = Courant;
            float largeur = g.Horizontal ? style.CalcSize(new GUIContent(text)).x : -1;
            var r = Place(largeur, Hauteur(style, text, g.Zone.width), options);
            GUI.Noter(r, text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var r = Place(style.CalcSize(new GUIContent(text)).x, Hauteur(style, text, Courant.Zone.width), options);
            GUI.Noter(r, text);
            var e = Event.current;
            // Fires on the press itself, whereas Unity's button returns true on release inside its
            // rectangle.
            if (e == null || e.type != EventType.MouseDown || !r.Contains(e.mousePosition) || Cache(r)) return false;
            e.Use();
            return true;
        }

        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            string nom = GUI.PrendreNom();
            // The field is a fixed 200 wide in a row and one text line high. Only Backspace and
            // printable characters are handled, with no caret or selection as in Unity.
            var r = Place(Courant.Horizontal ? 200 : -1, Hauteur(style, "X", 200), options);
            GUI.Noter(r, text.Length > 0 ? text : " ");
            var e = Event.current;
            if (e == null) return text;
            if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { GUI.Focus = nom; e.Use(); }
            else if (e.type == EventType.KeyDown && nom != null && GUI.Focus == nom)
            {
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character != '\0' && !char.IsControl(e.character)) { if (text.Length < maxLength) text += e.character; e.Use(); }
            }
            return text;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
        {
            int id = vues++;
            var g = Courant;
            // Une vue qui s'étend prend la place laissée dans sa zone, moins de quoi loger ce qui la suit.
            float hauteur = options.Any(o => o.Etendre) ? Math.Max(100f, g.Zone.height - g.Curseur - 190f) : 200f;
            var vue = Place(-1, hauteur, null);
            float contenu = Contenus.TryGetValue(id, out var c) ? c : 0f;
            var e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && vue.Contains(e.mousePosition))
            {
                scrollPosition.y += e.delta.y * 20f;
                e.Use();
            }
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, contenu - vue.height));
            Pile.Push(new Groupe { Zone = new Rect(vue.x, vue.y - scrollPosition.y, vue.width - 26f, 0), Vue = vue, Defilement = id });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            var g = Pile.Pop();
            Contenus[g.Defilement] = g.Curseur;
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => GUILayout.Place(width, height, options);
    }
}
