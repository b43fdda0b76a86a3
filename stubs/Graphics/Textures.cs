// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics textures, render targets and depth buffers (written from the game's call sites).
using System;
using System.Runtime.InteropServices;
using SD = System.Drawing;
using SDI = System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Imitates XNA textures as optional System.Drawing bitmaps; cube textures and depth buffers
    /// hold no pixel data, and Dispose only marks the object and raises Disposing without freeing
    /// any bitmap.
    /// </summary>
    public abstract class Texture : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; internal set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler Disposing;
        public virtual void Dispose() { if (IsDisposed) return; IsDisposed = true; if (Disposing != null) Disposing(this, EventArgs.Empty); }
    }

    // Holds a System.Drawing bitmap once something is painted or set into it; until then it is blank white.
    public class Texture2D : Texture
    {
        internal SD.Bitmap Bitmap;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        /// <summary>
        /// Always 1, since no mip levels are built, unlike XNA, which reports the levels actually
        /// created.
        /// </summary>
        public int LevelCount { get { return 1; } }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice; Width = Math.Max(1, width); Height = Math.Max(1, height); Format = format;
        }
        internal Texture2D(GraphicsDevice graphicsDevice, SD.Bitmap bitmap, SurfaceFormat format)
            : this(graphicsDevice, bitmap.Width, bitmap.Height, 1, TextureUsage.None, format) { Bitmap = bitmap; }

        internal static SD.Bitmap NewBitmap(int w, int h) { return new SD.Bitmap(Math.Max(1, w), Math.Max(1, h), SDI.PixelFormat.Format32bppArgb); }

        public void GetData<T>(T[] data) where T : struct { GetData(data, 0, data.Length); }
        /// <summary>
        /// Only Color and uint arrays are filled; any other element type is left untouched, unlike
        /// XNA, which copies raw pixels into any struct array of matching size.
        /// </summary>
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            int n = Math.Min(elementCount, Width * Height);
            int[] px = ReadPixels();
            Color[] c = data as Color[];
            uint[] u = data as uint[];
            for (int i = 0; i < n; i++)
            {
                uint p = px == null ? 0xFFFFFFFF : (uint)px[i];
                if (c != null) c[startIndex + i] = new Color((byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24));
                else if (u != null) u[startIndex + i] = p;
            }
        }
        public void SetData<T>(T[] data) where T : struct { SetData(data, 0, data.Length, SetDataOptions.None); }
        /// <summary>
        /// The options argument is ignored here, so Discard and NoOverwrite behave the same as
        /// None.
        /// </summary>
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            int n = Math.Min(elementCount, Width * Height);
            int[] px = ReadPixels() ?? Filled(unchecked((int)0xFFFFFFFF));
            Color[] c = data as Color[];
            uint[] u = data as uint[];
            for (int i = 0; i < n; i++)
            {
                if (c != null) { Color k = c[startIndex + i]; px[i] = k.A << 24 | k.R << 16 | k.G << 8 | k.B; }
                else if (u != null) px[i] = (int)u[startIndex + i];
            }
            if (Bitmap == null) Bitmap = NewBitmap(Width, Height);
            WritePixels(px);
        }

        int[] Filled(int v) { int[] px = new int[Width * Height]; for (int i = 0; i < px.Length; i++) px[i] = v; return px; }
        internal int[] ReadPixels()
        {
            if (Bitmap == null) return null;
            lock (Bitmap)
            {
                if (GraphicsDevice != null) GraphicsDevice.FlushCanvas(Bitmap);
                var d = Bitmap.LockBits(new SD.Rectangle(0, 0, Width, Height), SDI.ImageLockMode.ReadOnly, SDI.PixelFormat.Format32bppArgb);
                int[] px = new int[Width * Height];
                for (int y = 0; y < Height; y++) Marshal.Copy(d.Scan0 + y * d.Stride, px, y * Width, Width);
                Bitmap.UnlockBits(d);
                return px;
            }
        }
        void WritePixels(int[] px)
        {
            lock (Bitmap)
            {
                if (GraphicsDevice != null) GraphicsDevice.FlushCanvas(Bitmap);
                var d = Bitmap.LockBits(new SD.Rectangle(0, 0, Width, Height), SDI.ImageLockMode.WriteOnly, SDI.PixelFormat.Format32bppArgb);
                for (int y = 0; y < Height; y++) Marshal.Copy(px, y * Width, d.Scan0 + y * d.Stride, Width);
                Bitmap.UnlockBits(d);
            }
        }
    }

    public enum SetDataOptions { None, Discard, NoOverwrite }

    // Keeps a copy of the back buffer made by GraphicsDevice.ResolveBackBuffer.
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, NewBitmap(width, height), format) { }
    }

    public class TextureCube : Texture
    {
        public int Size { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public TextureCube(GraphicsDevice graphicsDevice, int size) : this(graphicsDevice, size, 1, TextureUsage.None, SurfaceFormat.Color) { }
        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice; Size = size; Format = format;
        }
    }

    // A bitmap that SetRenderTarget redirects painting into; GetTexture gives it back.
    public class RenderTarget2D : IDisposable
    {
        readonly Texture2D texture;
        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }
        public SurfaceFormat Format { get { return texture.Format; } }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        public RenderTargetUsage RenderTargetUsage { get; private set; }
        public bool IsDisposed { get; private set; }
        internal SD.Bitmap Bitmap { get { return texture.Bitmap; } }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents) { }
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, usage) { }
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality, RenderTargetUsage.DiscardContents) { }
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
        {
            GraphicsDevice = graphicsDevice; MultiSampleType = multiSampleType; MultiSampleQuality = multiSampleQuality; RenderTargetUsage = usage;
            texture = new Texture2D(graphicsDevice, Texture2D.NewBitmap(width, height), format);
        }
        public Texture2D GetTexture() { return texture; }
        public void Dispose() { IsDisposed = true; texture.Dispose(); }
    }

    public class DepthStencilBuffer : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        public bool IsDisposed { get; private set; }
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
            : this(graphicsDevice, width, height, format, MultiSampleType.None, 0) { }
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            GraphicsDevice = graphicsDevice; Width = width; Height = height; Format = format; MultiSampleType = multiSampleType; MultiSampleQuality = multiSampleQuality;
        }
        public void Dispose() { IsDisposed = true; }
    }
}
