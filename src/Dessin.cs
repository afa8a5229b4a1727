using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SlotLock;

/// <summary>
/// Drawing primitives. While <see cref="Controle"/> is set nothing is drawn: texts are
/// measured instead, and what does not fit is noted.
/// </summary>
internal static class Dessin
{
    internal static readonly Color Or = new Color(0.86f, 0.69f, 0.3f);   // gold
    internal static readonly Color OrClair = new Color(1f, 0.86f, 0.52f);
    internal static readonly Color Creme = new Color(0.93f, 0.89f, 0.8f);
    internal static readonly Color Gris = new Color(0.72f, 0.67f, 0.58f);
    internal static readonly Color Brun = new Color(0.5f, 0.4f, 0.18f);
    internal static readonly Color Rouge = new Color(0.89f, 0.33f, 0.27f);
    internal static readonly Color Violet = new Color(0.66f, 0.53f, 0.95f);

    // Game font used for languages whose letters the Averia faces lack.
    internal static readonly Dictionary<string, string> PolicesParLangue = new Dictionary<string, string>
    {
        ["Chinese"] = "NotoSansSC-Regular",
        ["Chinese_Trad"] = "NotoSansSC-Regular",
        ["Japanese"] = "NotoSansJP-Regular",
        ["Korean"] = "NotoSansKR-Regular",
        ["Hindi"] = "NotoSansDevanagari-Regular",
        ["Thai"] = "NotoSansThai-Regular",
        ["Georgian"] = "NotoSansGeorgian-Regular",
        ["Greek"] = "NotoSans-Regular",
        ["Macedonian"] = "NotoSans-Regular",
        ["Polish"] = "NotoSans-Regular",
        ["Czech"] = "NotoSans-Regular",
        ["Slovak"] = "NotoSans-Regular",
        ["Turkish"] = "NotoSans-Regular",
        ["Romanian"] = "NotoSans-Regular",
        ["Lithuanian"] = "NotoSans-Regular",
        ["Latvian"] = "NotoSans-Regular",
        ["Hungarian"] = "NotoSans-Regular",
        ["Croatian"] = "NotoSans-Regular",
        ["Serbian"] = "NotoSans-Regular",
    };

    private static readonly Dictionary<string, Font> PolicesTrouvees = new Dictionary<string, Font>();

    internal static string Ou = "";
    /// <summary>
    /// While non-null, every drawing call only measures and records problems here.
    /// </summary>
    internal static List<string> Controle;                 // test runs, we just note the problem
    /// <summary>
    /// 1 means the drawing filled its room exactly; above 1 means it overflowed.
    /// </summary>
    internal static List<(float part, string ou, string quoi)> Mesures;  // share of its room each drawing used

    private static Color couleurAuBanc = Color.white;

    internal static void Noter(string quoi)
    {
        Controle?.Add(Ou + " · " + quoi);
    }

    /// <summary>Records the share of its room that a drawing used.</summary>
    internal static void Mesure(float part, string quoi)
    {
        Mesures?.Add((part, Ou, quoi));
    }

    // The current tint: GUI.color when drawing, a value of its own while measuring.
    internal static Color Couleur
    {
        // While measuring, the tint is kept apart so that GUI.color is never touched outside
        // drawing.
        get => Controle != null ? couleurAuBanc : GUI.color;
        set { if (Controle != null) couleurAuBanc = value; else GUI.color = value; }
    }

    /// <summary>Checks that something ends within its zone.</summary>
    internal static void Borne(string quoi, float bas, float limite)
    {
        // Worked example: ending 5 px past a limit gives 1.05; ending 20 px short gives 0.8.
        Mesure(1f + (bas - limite) / 100f, $"{quoi} (marge {limite - bas:0} px)");
        // One pixel of overflow is tolerated before a problem is noted.
        if (Controle != null && bas > limite + 1f) Noter($"{quoi} : dépasse de {bas - limite:0} px");
    }

    /// <summary>A game font by its name, else the source font of a TextMeshPro asset named after it; found fonts are kept.</summary>
    internal static Font Police(string nom)
    {
        // A kept font that Unity has since destroyed compares as null, so it is looked up again.
        if (PolicesTrouvees.TryGetValue(nom, out var trouvee) && trouvee != null) return trouvee;
        Font dispo = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(p => p.name == nom);
        if (dispo == null)
        {
            var tmp = Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>()
                .FirstOrDefault(p => p != null && p.name.StartsWith(nom, StringComparison.OrdinalIgnoreCase) && p.sourceFontFile != null);
            dispo = tmp?.sourceFontFile;
        }
        // A font not found is not cached, so a later call looks it up again.
        if (dispo != null) PolicesTrouvees[nom] = dispo;
        return dispo;
    }

    /// <summary>The Averia faces and the Norse heading, or a single Noto face for a language they do not cover.</summary>
    internal static void Polices(string langue, out Font gras, out Font normal, out Font titre, out bool secours)
    {
        gras = Police("AveriaSerifLibre-Bold");
        normal = Police("AveriaSerifLibre-Regular") ?? gras;
        titre = Police("Norsebold") ?? gras;
        secours = false;
        // A null language is read as no language, which keeps the Averia faces.
        if (PolicesParLangue.TryGetValue(langue ?? "", out var nom) && Police(nom) is Font secour)
        {
            // One face serves for all three roles, since the fallback has no bold or heading
            // style.
            gras = normal = titre = secour;
            secours = true;
        }
    }

    /// <summary>An icon in its place, cropped to the bounds of its sprite's UVs.</summary>
    internal static void Icone(Rect place, Sprite icone)
    {
        if (Controle != null || icone == null || icone.texture == null) return;
        var uv = icone.uv;
        if (uv == null || uv.Length == 0) return;
        // The UV bounds start from the first vertex, then grow to cover all of them.
        float x0 = uv[0].x, x1 = uv[0].x, y0 = uv[0].y, y1 = uv[0].y;
        for (int i = 1; i < uv.Length; i++)
        {
            x0 = Mathf.Min(x0, uv[i].x); x1 = Mathf.Max(x1, uv[i].x);
            y0 = Mathf.Min(y0, uv[i].y); y1 = Mathf.Max(y1, uv[i].y);
        }
        GUI.DrawTextureWithTexCoords(place, icone.texture, new Rect(x0, y0, x1 - x0, y1 - y0));
    }

    /// <summary>An icon turned around its center, untinted.</summary>
    internal static void Icone(Rect place, Sprite icone, float angle) => Icone(place, icone, angle, Color.white);

    /// <summary>An icon turned around its center and tinted.</summary>
    internal static void Icone(Rect place, Sprite icone, float angle, Color teinte)
    {
        if (Controle != null || icone == null) return;
        var couleur = GUI.color;
        var matrice = GUI.matrix;
        // Tints multiply with the current color, so an outer fade still applies.
        GUI.color = teinte * couleur;
        if (Mathf.Abs(angle) > 0.01f)
        {
            var c = (Vector3)place.center;
            // Rotates about the rectangle's center: move it to the origin, turn, move back.
            GUI.matrix = matrice * Matrix4x4.TRS(c, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                       * Matrix4x4.TRS(-c, Quaternion.identity, Vector3.one);
        }
        Icone(place, icone);
        // The matrix and color are restored so that later drawing is not turned or tinted.
        GUI.matrix = matrice;
        GUI.color = couleur;
    }

    /// <summary>An atlas <see cref="Sprite"/> in a rectangle, only its pixels, tinted.</summary>
    internal static void Image(Rect place, Sprite s, Color teinte)
    {
        if (Controle != null || s == null || s.texture == null) return;
        var couleur = GUI.color;
        GUI.color = teinte * couleur;
        var r = s.textureRect;
        var img = s.texture;
        // Pixel coordinates become 0..1 texture coordinates. Worked example: x = 256 in a
        // 1024-wide atlas gives 0.25.
        GUI.DrawTextureWithTexCoords(place, img, new Rect(r.x / img.width, r.y / img.height, r.width / img.width, r.height / img.height));
        GUI.color = couleur;
    }

    /// <summary>An atlas <see cref="Sprite"/> in a rectangle, untinted.</summary>
    internal static void Image(Rect place, Sprite s) => Image(place, s, Color.white);

    /// <summary>A solid rounded rectangle.</summary>
    internal static void Plein(Rect r, Color c, float rayon)
    {
        if (Controle == null) GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c * GUI.color, 0f, rayon);
    }

    internal static void Contour(Rect r, Color c, float epaisseur, float rayon)
    {
        // A nonzero border width makes DrawTexture draw only the outline.
        if (Controle == null) GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c * GUI.color, epaisseur, rayon);
    }

    internal static Rect Agrandi(Rect r, float marge) => new Rect(r.x - marge, r.y - marge, r.width + 2f * marge, r.height + 2f * marge);

    private static Texture2D halo;

    /// <summary>A radial glow drawn over a rectangle.</summary>
    internal static void Halo(Rect r, Color c)
    {
        if (Controle != null) return;
        if (halo == null)
        {
            // Built once and kept across scenes; Clamp avoids edge bleed.
            halo = new Texture2D(64, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, name = "SlotLock_Halo" };
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Pixel centers mapped to -1..1; the alpha falls from 1 at the middle to 0 at
                    // radius 1 and beyond.
                    float dx = (x + 0.5f) / 64f * 2f - 1f, dy = (y + 0.5f) / 64f * 2f - 1f;
                    float l = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    float fondu = l * l * (3f - 2f * l);         // smoothstep: no ring
                    halo.SetPixel(x, y, new Color(1f, 1f, 1f, fondu));
                }
            halo.Apply();
        }
        var avant = GUI.color;
        GUI.color = c * avant;
        GUI.DrawTexture(r, halo);
        GUI.color = avant;
    }

    /// <summary>A text with a dark outline, in the style's own text colour.</summary>
    internal static void Detoure(Rect r, string texte, GUIStyle style) => Detoure(r, texte, style, style.normal.textColor);

    /// <summary>A text with a dark outline.</summary>
    internal static void Detoure(Rect r, string texte, GUIStyle style, Color couleur)
    {
        if (Controle != null) return;
        var avant = style.normal.textColor;
        // The outline keeps 90 % of the text's alpha, so a fading text fades its outline too.
        style.normal.textColor = new Color(0f, 0f, 0f, couleur.a * 0.9f);
        foreach (var d in new[] { new Vector2(-1.5f, 0f), new Vector2(1.5f, 0f), new Vector2(0f, -1.5f), new Vector2(0f, 1.5f), new Vector2(1.2f, 1.2f) })
            GUI.Label(new Rect(r.x + d.x, r.y + d.y, r.width, r.height), texte, style);
        style.normal.textColor = couleur;
        GUI.Label(r, texte, style);
        style.normal.textColor = avant;
    }

    /// <summary>
    /// A text shrunk until it fits its width, down to 60 % of its size (9 pt at least).
    /// </summary>
    internal static void Ajuste(Rect r, string texte, GUIStyle style, Color couleur)
    {
        // The style is shared, so its size and color are restored at the end.
        int dessin = style.fontSize;
        var avant = style.normal.textColor;
        var content = new GUIContent(texte);
        // The ratio is measured at the full size, before any shrinking.
        if (Controle != null) Mesure(style.CalcSize(content).x / Mathf.Max(1f, r.width), texte);
        // Worked example: 20 pt may shrink to 12 pt; 12 pt only to 9 pt.
        int plancher = Mathf.Max(9, Mathf.RoundToInt(dessin * 0.6f));
        while (style.fontSize > plancher && style.CalcSize(content).x > r.width) style.fontSize--;
        if (Controle != null)
        {
            float l = style.CalcSize(content).x;
            if (l > r.width + 1f) Noter($"trop long même à {style.fontSize} pt ({l:0} > {r.width:0} px) : {texte}");
            else if (style.fontSize < dessin * 0.8f) Noter($"rapetissé à {100f * style.fontSize / dessin:0} % : {texte}");
        }
        else
        {
            style.normal.textColor = couleur;
            GUI.Label(r, content, style);
        }
        style.fontSize = dessin;
        style.normal.textColor = avant;
    }

    /// <summary>
    /// A paragraph shrunk as in Ajuste until it fits its height, and centered vertically in its place.
    /// </summary>
    internal static void AjusteBloc(Rect r, string texte, GUIStyle style, Color couleur, TextAnchor alignement = TextAnchor.UpperCenter)
    {
        int dessin = style.fontSize;
        bool passe = style.wordWrap;
        var anchor = style.alignment;
        var avant = style.normal.textColor;
        var content = new GUIContent(texte);
        style.wordWrap = true;
        style.alignment = alignement;
        if (Controle != null) Mesure(style.CalcHeight(content, r.width) / Mathf.Max(1f, r.height), texte);
        int plancher = Mathf.Max(9, Mathf.RoundToInt(dessin * 0.6f));
        while (style.fontSize > plancher && style.CalcHeight(content, r.width) > r.height) style.fontSize--;
        if (Controle != null)
        {
            float h = style.CalcHeight(content, r.width);
            if (h > r.height + 1f) Noter($"trop haut même à {style.fontSize} pt ({h:0} > {r.height:0} px) : {texte}");
            else if (style.fontSize < dessin * 0.8f) Noter($"rapetissé à {100f * style.fontSize / dessin:0} % : {texte}");
        }
        else
        {
            float h = style.CalcHeight(content, r.width);
            style.normal.textColor = couleur;
            // Centering is skipped when the text is taller than its place; it then starts at the
            // top.
            GUI.Label(new Rect(r.x, r.y + Mathf.Max(0f, (r.height - h) / 2f), r.width, h), content, style);
        }
        style.fontSize = dessin;
        style.wordWrap = passe;
        style.alignment = anchor;
        style.normal.textColor = avant;
    }

    internal static float Largeur(GUIStyle style, string texte) => style.CalcSize(new GUIContent(texte)).x;

    internal static float Hauteur(GUIStyle style, string texte, float largeur) => style.CalcHeight(new GUIContent(texte), largeur);

    /// <summary>A 12×12 bordered texture, sharp when scaled.</summary>
    internal static Texture2D Cadre(Color fond, Color bord, int epaisseur)
    {
        // Point filtering keeps the border sharp instead of blurred when stretched.
        var tex = new Texture2D(12, 12) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Point };
        for (int y = 0; y < 12; y++)
            for (int x = 0; x < 12; x++)
                tex.SetPixel(x, y, x < epaisseur || y < epaisseur || x >= 12 - epaisseur || y >= 12 - epaisseur ? bord : fond);
        tex.Apply();
        return tex;
    }

    // Rich-text color markup.
    internal static string Teinte(string texte, Color c) => "<color=#" + ColorUtility.ToHtmlStringRGB(c) + ">" + texte + "</color>";

    /// <summary>
    /// Smoothstep: zero slope at both ends; input is clamped to 0..1.
    /// </summary>
    internal static float Doux(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }

    /// <summary>
    /// Cubic ease-out: fast start, slow finish.
    /// </summary>
    internal static float Sortie(float t) { t = Mathf.Clamp01(t); return 1f - (1f - t) * (1f - t) * (1f - t); }

    // Overshoot around 1 at the end of the rise.
    internal static float Rebond(float t)
    {
        t = Mathf.Clamp01(t);
        const float c = 1.70158f;
        // 1.70158 is the usual back-easing constant; the result starts at 0, passes above 1 and
        // ends exactly at 1.
        return 1f + (c + 1f) * Mathf.Pow(t - 1f, 3f) + c * Mathf.Pow(t - 1f, 2f);
    }
}
