// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and the texture enums: pixels kept in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Pixels are kept as a Color array, row by row from the bottom row up, as Unity orders them.
    public class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored and no mip levels are ever kept, unlike Unity, which builds a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            name = string.Empty;
            format = textureFormat;
            Allocate(width, height);
        }

        private static Texture2D s_WhiteTexture;

        public TextureFormat format { get; private set; }

        // A small opaque white texture shared by everyone (made on first use).
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_WhiteTexture == null)
                {
                    Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    Array.Fill(texture.m_Pixels, new Color(1f, 1f, 1f, 1f));
                    s_WhiteTexture = texture;
                }
                return s_WhiteTexture;
            }
        }

        public override int width
        {
            get => m_Width;
            set => throw new UnityException("Texture2D.width cannot be set; make a new texture instead.");
        }

        public override int height
        {
            get => m_Height;
            set => throw new UnityException("Texture2D.height cannot be set; make a new texture instead.");
        }

        /// <summary>
        /// Only RGB24 drops alpha. Alpha8 and ARGB4444 keep full-precision colour here, whereas
        /// Unity's Alpha8 keeps only alpha and ARGB4444 keeps 4 bits per channel.
        /// </summary>
        private bool HasAlpha => format != TextureFormat.RGB24;

        private void Allocate(int w, int h)
        {
            m_Width = Math.Max(1, w);
            m_Height = Math.Max(1, h);
            m_Pixels = new Color[m_Width * m_Height];
            if (!HasAlpha)
            {
                Array.Fill(m_Pixels, new Color(0f, 0f, 0f, 1f));
            }
        }

        private Color Store(Color c)
        {
            return HasAlpha ? c : new Color(c.r, c.g, c.b, 1f);
        }

        private int WrapCoord(int v, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return v < 0 ? 0 : (v >= size ? size - 1 : v);
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int m = ((v % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    int a = v < 0 ? -v - 1 : v;
                    return a >= size ? size - 1 : a;
                }
                default:
                    return ((v % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y)
        {
            return m_Pixels[WrapCoord(y, m_Height) * m_Width + WrapCoord(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are silently ignored here, whereas Unity clamps or
            // repeats them by the wrap mode, as GetPixel does.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, m_Width, m_Height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Texture2D.SetPixels: the array is smaller than the block.");
            }
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    m_Pixels[(y + row) * m_Width + x + col] = Store(colors[row * blockWidth + col]);
                }
            }
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
            {
                throw new ArgumentException("Texture2D: the pixel block lies outside the texture.");
            }
        }

        // Nothing goes to a GPU: the pixels are already where readers find them.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        // Nothing is ever drawn, so the screen or render texture reads back as a cleared, opaque black frame.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    SetPixel(destX + col, destY + row, new Color(0f, 0f, 0f, 1f));
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            return ImageCodecs.EncodePng(m_Pixels, m_Width, m_Height, HasAlpha);
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            return ImageCodecs.EncodeJpeg(m_Pixels, m_Width, m_Height, quality);
        }

        // Reads PNG data (the format EncodeToPNG writes and the game's image files use); the texture takes the image's size.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (!ImageCodecs.TryDecodePng(data, out Color[] pixels, out int w, out int h))
            {
                return false;
            }
            // The format stays unchanged, whereas Unity switches a PNG-loaded texture to ARGB32.
            // An RGB24 texture here therefore drops the image's alpha through Store.
            Allocate(w, h);
            for (int i = 0; i < pixels.Length; i++)
            {
                m_Pixels[i] = Store(pixels[i]);
            }
            return true;
        }

        // Packs the textures into this one (shelf packing, largest first), growing it up to the maximum size and
        // shrinking the sources if they still do not fit. Returns each texture's place as a UV rect (0..1).
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
        {
            // makeNoLongerReadable is ignored, so the atlas stays readable, unlike Unity, where
            // true frees the CPU copy after packing.
            int count = textures.Length;
            int[] sw = new int[count];
            int[] sh = new int[count];
            for (int i = 0; i < count; i++)
            {
                sw[i] = textures[i] != null ? textures[i].width : 0;
                sh[i] = textures[i] != null ? textures[i].height : 0;
            }

            int maxSize = Math.Max(1, maximumAtlasSize);
            float scale = 1f;
            while (true)
            {
                int[] w = new int[count];
                int[] h = new int[count];
                for (int i = 0; i < count; i++)
                {
                    w[i] = sw[i] == 0 ? 0 : Math.Max(1, (int)(sw[i] * scale));
                    h[i] = sh[i] == 0 ? 0 : Math.Max(1, (int)(sh[i] * scale));
                }

                int atlasW = 1, atlasH = 1;
                int[] px = new int[count], py = new int[count];
                bool fitted = false;
                while (atlasW <= maxSize && atlasH <= maxSize)
                {
                    if (TryShelfPack(w, h, padding, atlasW, atlasH, px, py))
                    {
                        fitted = true;
                        break;
                    }
                    if (atlasW <= atlasH)
                    {
                        atlasW *= 2;
                    }
                    else
                    {
                        atlasH *= 2;
                    }
                }

                if (fitted)
                {
                    Allocate(atlasW, atlasH);
                    Rect[] rects = new Rect[count];
                    for (int i = 0; i < count; i++)
                    {
                        if (w[i] > 0)
                        {
                            Blit(textures[i], px[i], py[i], w[i], h[i]);
                        }
                        rects[i] = new Rect((float)px[i] / atlasW, (float)py[i] / atlasH, (float)w[i] / atlasW, (float)h[i] / atlasH);
                    }
                    return rects;
                }
                scale *= 0.5f;
            }
        }

        private static bool TryShelfPack(int[] w, int[] h, int padding, int atlasW, int atlasH, int[] px, int[] py)
        {
            int count = w.Length;
            List<int> order = new List<int>();
            for (int i = 0; i < count; i++)
            {
                order.Add(i);
            }
            order.Sort((a, b) => h[b] != h[a] ? h[b].CompareTo(h[a]) : w[b].CompareTo(w[a]));

            int x = 0, y = 0, shelfHeight = 0;
            foreach (int i in order)
            {
                if (w[i] == 0 || h[i] == 0)
                {
                    px[i] = 0;
                    py[i] = 0;
                    continue;
                }
                if (w[i] > atlasW)
                {
                    return false;
                }
                if (x + w[i] > atlasW)
                {
                    x = 0;
                    y += shelfHeight + padding;
                    shelfHeight = 0;
                }
                if (y + h[i] > atlasH)
                {
                    return false;
                }
                px[i] = x;
                py[i] = y;
                x += w[i] + padding;
                shelfHeight = Math.Max(shelfHeight, h[i]);
            }
            return true;
        }

        // Copies a texture into a block of this one, resampling (nearest pixel) when the sizes differ.
        private void Blit(Texture2D source, int x, int y, int w, int h)
        {
            for (int row = 0; row < h; row++)
            {
                int sy = Math.Min(source.m_Height - 1, row * source.m_Height / h);
                for (int col = 0; col < w; col++)
                {
                    int sx = Math.Min(source.m_Width - 1, col * source.m_Width / w);
                    m_Pixels[(y + row) * m_Width + x + col] = Store(source.m_Pixels[sy * source.m_Width + sx]);
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            name = string.Empty;
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>
        /// Only stores the reference. Nothing renders into it, and ReadPixels here does not consult
        /// it.
        /// </summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat, Clamp, Mirror, MirrorOnce
    }
}
