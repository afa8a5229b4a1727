// Stand-in du moteur (UnityEngine) : textures, sprites et polices. Une texture garde ses pixels ;
// LoadImage lit la taille d'un PNG dans son en-tête.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, while Unity creates the
        /// texture in that format and with mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Redimensionner(width, height);
        }

        private void Redimensionner(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        private static Texture2D blanche;
        public static Texture2D whiteTexture
        {
            get
            {
                if (blanche != null) return blanche;
                blanche = new Texture2D(4, 4);
                for (int i = 0; i < 16; i++) blanche.pixels[i] = Color.white;
                return blanche;
            }
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Un PNG : signature de 8 octets, puis le bloc IHDR, dont la largeur et la hauteur.
        internal bool Charger(byte[] octets)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (octets == null || octets.Length < 24 || !octets.AsSpan(0, 8).SequenceEqual(signature)) return false;
            int Lire(int i) => octets[i] << 24 | octets[i + 1] << 16 | octets[i + 2] << 8 | octets[i + 3];
            Redimensionner(Lire(16), Lire(20));
            return true;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Only the width and height are read from the PNG header, so the pixels stay cleared and
        /// JPG data returns false, while Unity's LoadImage decodes the pixels of a PNG or a JPG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Charger(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public Vector2[] uv { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, default);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            float w = Math.Max(1, texture.width), h = Math.Max(1, texture.height);
            float x0 = rect.x / w, y0 = rect.y / h, x1 = rect.xMax / w, y1 = rect.yMax / h;
            return new Sprite
            {
                texture = texture, rect = rect, pivot = pivot, border = border, name = texture.name,
                uv = new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) },
            };
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
