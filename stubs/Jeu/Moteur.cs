// Stand-in du moteur (UnityEngine) : objets, composants, arbre des Transform, temps, touches,
// et la trame que l'hôte fait avancer (Update des comportements, puis OnGUI par événement).
// Ce n'est pas le moteur : juste ce que le plug-in appelle, fait simplement mais pour de vrai.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        // Les objets vivants, pour Resources.FindObjectsOfTypeAll.
        private static readonly List<WeakReference<Object>> Vivants = new List<WeakReference<Object>>();
        internal bool detruit;
        private string nom = "";

        public Object() { lock (Vivants) Vivants.Add(new WeakReference<Object>(this)); }

        public virtual string name { get => nom; set => nom = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        // Un objet détruit vaut null, comme dans le moteur.
        private static bool Vivant(Object o) => o is not null && !o.detruit;
        public static implicit operator bool(Object o) => Vivant(o);
        public static bool operator ==(Object a, Object b) => Vivant(a) ? ReferenceEquals(a, b) : !Vivant(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && !Vivant(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        internal Object Copie() => (Object)MemberwiseClone();

        internal static IEnumerable<T> Tous<T>() where T : Object
        {
            lock (Vivants)
            {
                Vivants.RemoveAll(w => !w.TryGetTarget(out var o) || o.detruit);
                return Vivants.Select(w => w.TryGetTarget(out var o) ? o as T : null).Where(o => o != null).ToList();
            }
        }

        /// <summary>
        /// Destroys at once here, children and components included. Unity only marks the object and
        /// removes it after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!Vivant(o)) return;
            if (o is GameObject go) go.Detruire();
            else if (o is Component c) { c.gameObject?.Composants.Remove(c); c.detruit = true; }
            else o.detruit = true;
        }

        public static void DestroyImmediate(Object o) => Destroy(o);

        /// <summary>
        /// instantiateInWorldSpace is ignored, and no Awake or OnEnable runs on the copies. In
        /// Unity, the components of an active clone are woken.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var copies = new Dictionary<Object, Object>();
            var go = GameObject.Copier(original, parent, copies);
            go.name = original.name + "(Clone)";
            // Les références internes à la hiérarchie copiée pointent vers les copies.
            foreach (var c in copies.Values.OfType<Component>())
                foreach (var f in Champs(c.GetType()))
                    if (f.GetValue(c) is Object cible && copies.TryGetValue(cible, out var copie)) f.SetValue(c, copie);
            return go;
        }

        internal static IEnumerable<FieldInfo> Champs(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.Name != "<gameObject>k__BackingField") yield return f;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name ?? ""; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() where T : class => gameObject?.GetComponent<T>();
        public bool TryGetComponent<T>(out T c) where T : class => gameObject.TryGetComponent(out c);
        public T GetComponentInParent<T>() where T : class => gameObject?.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal virtual void Eveiller() { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Les comportements vivants, dans l'ordre de leur création : la trame les parcourt.
        internal static readonly List<MonoBehaviour> Actifs = new List<MonoBehaviour>();
        internal int profondeur;

        private static readonly Dictionary<(Type, string), MethodInfo> Methodes = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Methode(Type t, string nom)
        {
            if (!Methodes.TryGetValue((t, nom), out var m))
                Methodes[(t, nom)] = m = t.GetMethod(nom, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return m;
        }

        internal override void Eveiller()
        {
            Actifs.Add(this);
            Methode(GetType(), "Awake")?.Invoke(this, null);
        }

        internal void Appeler(string nom)
        {
            try { Methode(GetType(), nom)?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogError(GetType().Name + "." + nom + " : " + e.InnerException); }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Composants = new List<Component>();
        private bool actif = true;

        private GameObject() { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Ajouter(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
        }

        public Transform transform => Composants.Count > 0 ? Composants[0] as Transform : null;
        public bool activeSelf => actif;
        public bool activeInHierarchy => actif && !detruit && (transform?.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag here. Unity would also run OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => actif = value;

        private Component Ajouter(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            Composants.Add(c);
            return c;
        }

        public Component AddComponent(Type t)
        {
            var c = Ajouter(t);
            // Awake runs here even when the GameObject is inactive. Unity waits until the object
            // becomes active.
            c.Eveiller();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : class => Composants.Where(c => !c.detruit).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => Composants.FirstOrDefault(c => !c.detruit && t.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T c) where T : class
        {
            c = GetComponent<T>();
            return c != null;
        }

        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var liste = new List<T>();
            void Parcourir(GameObject go)
            {
                if (!includeInactive && !go.activeSelf) return;
                liste.AddRange(go.Composants.Where(c => !c.detruit).OfType<T>());
                foreach (var enfant in go.transform.Enfants.ToList()) Parcourir(enfant.gameObject);
            }
            Parcourir(this);
            return liste.ToArray();
        }

        internal void Detruire()
        {
            foreach (var enfant in transform.Enfants.ToList()) enfant.gameObject.Detruire();
            transform.SetParent(null);
            foreach (var c in Composants) { c.detruit = true; if (c is MonoBehaviour m) MonoBehaviour.Actifs.Remove(m); }
            detruit = true;
        }

        internal static GameObject Copier(GameObject o, Transform parent, Dictionary<Object, Object> copies)
        {
            var go = new GameObject { name = o.name, actif = o.actif };
            copies[o] = go;
            foreach (var c in o.Composants.Where(c => !c.detruit))
            {
                // MemberwiseClone makes a shallow copy, so lists and arrays held in fields stay
                // shared with the original. Unity's Instantiate gives the clone its own copies of
                // serialized collections.
                var k = (Component)c.Copie();
                k.gameObject = go;
                if (k is Transform t) t.Vider();
                if (k is MonoBehaviour m) MonoBehaviour.Actifs.Add(m);
                go.Composants.Add(k);
                copies[c] = k;
            }
            go.transform.SetParent(parent, false);
            foreach (var enfant in o.transform.Enfants) Copier(enfant.gameObject, go.transform, copies);
            return go;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> Enfants = new List<Transform>();
        private Transform pere;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void Vider() { Enfants = new List<Transform>(); pere = null; }

        public Transform parent { get => pere; set => SetParent(value); }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            pere?.Enfants.Remove(this);
            pere = p;
            p?.Enfants.Add(this);
        }

        public Transform Find(string chemin)
        {
            Transform t = this;
            foreach (var nom in chemin.Split('/'))
            {
                t = t.Enfants.FirstOrDefault(e => e.gameObject.name == nom);
                if (t == null) return null;
            }
            return t;
        }

        public int GetSiblingIndex() => pere?.Enfants.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int i)
        {
            if (pere == null) return;
            pere.Enfants.Remove(this);
            pere.Enfants.Insert(Mathf.Clamp(i, 0, pere.Enfants.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
    }

    // Un rectangle simple, sans rotation ni échelle : ancres, pivot, position et taille, dans
    // l'espace de l'écran (origine en bas à gauche).
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        // Le rectangle du parent dans l'écran ; sans parent rectangle, l'écran entier.
        private Rect RectPere => parent is RectTransform p ? p.RectEcran : new Rect(0, 0, Screen.width, Screen.height);

        private Vector2 Pivot(out Vector2 taille)
        {
            var p = RectPere;
            var a = new Vector2(p.x + anchorMin.x * p.width, p.y + anchorMin.y * p.height);
            var b = new Vector2(p.x + anchorMax.x * p.width, p.y + anchorMax.y * p.height);
            taille = b - a + sizeDelta;
            return a + Vector2.Scale(b - a, pivot) + anchoredPosition;
        }

        public Vector3 position => Pivot(out _);

        // Le rectangle dans l'écran.
        public Rect RectEcran
        {
            get
            {
                var centre = Pivot(out var taille);
                return new Rect(centre.x - taille.x * pivot.x, centre.y - taille.y * pivot.y, taille.x, taille.y);
            }
        }

        public Rect rect
        {
            get
            {
                Pivot(out var taille);
                return new Rect(-taille.x * pivot.x, -taille.y * pivot.y, taille.x, taille.y);
            }
        }

        public Vector3 InverseTransformPoint(Vector3 p) => p - (Vector3)Pivot(out _);
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
        public Canvas rootCanvas
        {
            get
            {
                Canvas racine = this;
                for (var t = transform?.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c) racine = c;
                return racine;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Tous<T>().ToArray();
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; } = 1f;
        public static float unscaledDeltaTime { get; internal set; } = Moteur.Pas;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, whereas in Unity Screen.width and Screen.height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Debug
    {
        // Ce que le plug-in a écrit au journal, pour l'hôte.
        public static readonly List<string> Journal = new List<string>();
        public static void Log(object o) => Journal.Add(o?.ToString());
        public static void LogWarning(object o) => Journal.Add("warning: " + o);
        public static void LogError(object o) { Journal.Add("error: " + o); System.Console.Error.WriteLine(o); }
    }

    public static class PlayerPrefs
    {
        public static readonly Dictionary<string, string> Valeurs = new Dictionary<string, string>();
        /// <summary>
        /// Reads only an in-memory dictionary that the host fills. Unity reads the stored player
        /// preferences.
        /// </summary>
        public static string GetString(string key, string defaultValue = "") => Valeurs.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Enfoncees = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Tenues = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode k) => Enfoncees.Contains(k);
        public static bool GetKey(KeyCode k) => Tenues.Contains(k) || Enfoncees.Contains(k);
        // La souris, dans l'espace de l'écran (origine en bas à gauche).
        public static Vector2 mousePosition => new Vector2(Moteur.Souris.x, Screen.height - Moteur.Souris.y);
    }

    // La trame, que l'hôte fait avancer : le temps, les Update, puis OnGUI pour chaque
    // événement (Layout, l'entrée en attente s'il y en a une, Repaint).
    public static class Moteur
    {
        public const float Pas = 0.05f;
        // La souris, dans l'espace de l'interface immédiate (origine en haut à gauche).
        public static Vector2 Souris;

        public static void Image(Event entree = null)
        {
            Time.frameCount++;
            Time.unscaledTime += Pas;
            // Update runs in creation order, and there is no Start, LateUpdate or OnEnable. Unity
            // calls Start before a behaviour's first Update and promises no order between
            // behaviours.
            foreach (var m in MonoBehaviour.Actifs.ToList())
                if (!m.detruit && m.isActiveAndEnabled) m.Appeler("Update");
            var avecGui = MonoBehaviour.Actifs.Where(m => MonoBehaviour.Methode(m.GetType(), "OnGUI") != null).ToList();
            GUI.Debut();
            foreach (var e in new[] { new Event(EventType.Layout), entree, new Event(EventType.Repaint) })
            {
                if (e == null) continue;
                Event.current = e;
                // Le devant (profondeur la plus basse) reçoit les entrées d'abord, et se peint en dernier.
                var ordre = e.type == EventType.Repaint ? avecGui.OrderByDescending(m => m.profondeur) : avecGui.OrderBy(m => m.profondeur);
                foreach (var m in ordre.ToList())
                {
                    if (m.detruit || !m.isActiveAndEnabled) continue;
                    GUI.Reinitialiser(m);
                    m.Appeler("OnGUI");
                    m.profondeur = GUI.depth;
                }
            }
            Event.current = null;
            GUI.Fin();
            Input.Enfoncees.Clear();
        }

        // La souris au centre d'un élément de l'interface retenue, puis une image.
        public static void Survoler(RectTransform rt)
        {
            var r = rt.RectEcran;
            Souris = new Vector2(r.center.x, Screen.height - r.center.y);
            Image();
        }

        public static void Attendre(int images)
        {
            for (int i = 0; i < images; i++) Image();
        }

        // Une touche enfoncée pendant une image, avec ses modificateurs tenus.
        public static void Presser(KeyCode touche, params KeyCode[] modificateurs)
        {
            Input.Enfoncees.Add(touche);
            foreach (var m in modificateurs) Input.Tenues.Add(m);
            Image(new Event(EventType.KeyDown) { keyCode = touche });
            foreach (var m in modificateurs) Input.Tenues.Remove(m);
        }

        public static void Cliquer(Vector2 point, int bouton = 0)
        {
            Souris = point;
            Image(new Event(EventType.MouseDown) { button = bouton });
            Image(new Event(EventType.MouseUp) { button = bouton });
        }

        public static void Taper(string texte)
        {
            foreach (char c in texte)
                Image(new Event(EventType.KeyDown) { character = c, keyCode = c == '\b' ? KeyCode.Backspace : KeyCode.None });
        }

        public static void Molette(float dy) => Image(new Event(EventType.ScrollWheel) { delta = new Vector2(0, dy) });
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, F1 = 282, F2, F3, F4, F5,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
