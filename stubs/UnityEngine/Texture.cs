// Stands in for the Unity engine, written for this game: textures with real pixel storage (index 0 is
// the bottom-left pixel), render textures, Graphics.Blit as a pixel copy, and sprites.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        internal int w, h;
        Color32[] pixels;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>Textures keep their pixels on the CPU here, so they are all readable.</summary>
        public bool isReadable => true;
        /// <summary>The pixel array, allocated (transparent black) on first use.</summary>
        internal Color32[] Pixels
        {
            get
            {
                if (pixels == null || pixels.Length != w * h) pixels = new Color32[w * h];
                return pixels;
            }
            set => pixels = value;
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be non-negative.");
            w = width; h = height;
        }

        /// <summary>A 4x4 white texture, made once.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                var p = white.Pixels;
                for (int i = 0; i < p.Length; i++) p[i] = new Color32(255, 255, 255, 255);
                return white;
            }
        }

        /// <summary>A new array each call, bottom row first.</summary>
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        /// <summary>Copies the array, so later changes to it do not reach the texture.</summary>
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, Pixels, w * h);
        }
        // The pixels live on the CPU only, so there is nothing to upload.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>Copies the rectangle (bottom-left origin) of RenderTexture.active into this texture at destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (!from) return;
            int sx = (int)source.x, sy = (int)source.y;
            var src = from.Pixels; var dst = Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= from.w || fy >= from.h || tx < 0 || ty < 0 || tx >= w || ty >= h) continue;
                    dst[ty * w + tx] = src[fy * from.w + fx];
                }
        }
        /// <summary>Decodes PNG/JPG/BMP/TGA bytes; the texture takes the image's size.</summary>
        internal bool Decode(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            w = image.Width; h = image.Height;
            var p = Pixels; byte[] d = image.Data;
            // Image files list the top row first; textures list the bottom row first.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = ((h - 1 - y) * w + x) * 4;
                    p[y * w + x] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
                }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; }
        public bool Create() => true;
        /// <summary>Frees the pixels; the texture is blank when used again.</summary>
        public void Release() => Pixels = null;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        public static void ReleaseTemporary(RenderTexture temp) { if (temp) temp.Release(); }
    }

    public static class Graphics
    {
        /// <summary>Copies the source pixels into dest, scaled nearest-neighbour when the sizes differ.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (!source || !dest || source.w == 0 || source.h == 0) return;
            var src = source.Pixels; var dst = dest.Pixels;
            int sw = source.w, sh = source.h, dw = dest.w, dh = dest.h;
            for (int y = 0; y < dh; y++)
                for (int x = 0; x < dw; x++)
                    dst[y * dw + x] = src[(int)((long)y * sh / dh) * sw + (int)((long)x * sw / dw)];
        }
        // There is no screen to draw on.
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
    }

    public sealed class Sprite : Object
    {
        /// <summary>Like Unity, a missing texture or a rect outside it gives null.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (!texture || rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height || pixelsPerUnit <= 0f)
            {
                Debug.LogError("Could not create a Sprite: invalid texture, rect or pixels per unit.");
                return null;
            }
            return new Sprite();
        }
    }
}
