// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics device, adapter and device state (written from the game's call sites).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using SD = System.Drawing;
using SDD = System.Drawing.Drawing2D;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Imitates the XNA device with a System.Drawing back buffer: sprite painting goes into
    /// bitmaps, while render state, texture, vertex and index slots are only stored and never drawn
    /// with.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    // A plain renderer: the sprite layer is painted into System.Drawing bitmaps, 3-D drawing draws nothing.
    // The render target and viewport are kept per thread, so a loading thread baking into a render target
    // does not redirect what the game loop paints.
    public class GraphicsDevice : IDisposable
    {
        class ThreadState { public RenderTarget2D Target; public SD.Graphics Canvas; public SD.Bitmap CanvasBitmap; public Viewport Viewport; public int Version = -1; }

        readonly ThreadLocal<ThreadState> state = new ThreadLocal<ThreadState>(() => new ThreadState());
        int version;
        internal SD.Bitmap BackBuffer;

        public GraphicsAdapter CreationAdapter { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get { return CreationAdapter.CurrentDisplayMode; } }
        public RenderState RenderState { get; private set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public TextureCollection Textures { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler DeviceResetting, DeviceReset, DeviceLost, Disposing;

        internal GraphicsDevice(GraphicsAdapter adapter, PresentationParameters pp)
        {
            CreationAdapter = adapter; RenderState = new RenderState(); Textures = new TextureCollection(); Vertices = new VertexStreamCollection();
            SetBuffers(pp);
        }

        void SetBuffers(PresentationParameters pp)
        {
            PresentationParameters = pp;
            BackBuffer = Texture2D.NewBitmap(pp.BackBufferWidth, pp.BackBufferHeight);
            DepthStencilBuffer = new DepthStencilBuffer(this, pp.BackBufferWidth, pp.BackBufferHeight, pp.AutoDepthStencilFormat, pp.MultiSampleType, pp.MultiSampleQuality);
            version++;
        }

        internal void Reset(PresentationParameters pp)
        {
            if (DeviceResetting != null) DeviceResetting(this, EventArgs.Empty);
            SetBuffers(pp);
            if (DeviceReset != null) DeviceReset(this, EventArgs.Empty);
        }

        ThreadState Current
        {
            get
            {
                ThreadState s = state.Value;
                if (s.Version != version) { s.Version = version; s.Target = null; s.Viewport = FullViewport(BackBuffer); }
                return s;
            }
        }
        static Viewport FullViewport(SD.Bitmap b) { return new Viewport { X = 0, Y = 0, Width = b.Width, Height = b.Height, MinDepth = 0, MaxDepth = 1 }; }
        internal SD.Bitmap TargetBitmap { get { ThreadState s = Current; return s.Target != null ? s.Target.Bitmap : BackBuffer; } }

        // The System.Drawing surface of this thread's current render target (or the back buffer).
        internal SD.Graphics Canvas
        {
            get
            {
                ThreadState s = Current;
                SD.Bitmap b = s.Target != null ? s.Target.Bitmap : BackBuffer;
                if (s.Canvas == null || s.CanvasBitmap != b)
                {
                    if (s.Canvas != null) s.Canvas.Dispose();
                    s.Canvas = SD.Graphics.FromImage(b); s.CanvasBitmap = b;
                    s.Canvas.InterpolationMode = SDD.InterpolationMode.Bilinear;
                    s.Canvas.PixelOffsetMode = SDD.PixelOffsetMode.Half;
                    s.Canvas.TextRenderingHint = SD.Text.TextRenderingHint.AntiAlias;
                }
                return s.Canvas;
            }
        }
        internal void FlushCanvas(SD.Bitmap b)
        {
            ThreadState s = state.Value;
            if (s.Canvas != null && s.CanvasBitmap == b) s.Canvas.Flush(SDD.FlushIntention.Sync);
        }

        public Viewport Viewport { get { return Current.Viewport; } set { Current.Viewport = value; } }

        public void Clear(Color color) { Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, color, 1, 0); }
        /// <summary>
        /// Only the colour target is cleared; the depth and stencil values are ignored, unlike XNA,
        /// which also clears the depth and stencil buffers the options name.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            if ((options & ClearOptions.Target) == 0) return;
            SD.Graphics g = Canvas;
            Viewport v = Viewport;
            SD.Bitmap b = TargetBitmap;
            SD.Color c = SD.Color.FromArgb(color.A, color.R, color.G, color.B);
            if (v.X <= 0 && v.Y <= 0 && v.Width >= b.Width && v.Height >= b.Height) { g.Clear(c); return; }
            g.ResetClip(); g.ResetTransform();
            g.CompositingMode = SDD.CompositingMode.SourceCopy;
            using (var brush = new SD.SolidBrush(c)) g.FillRectangle(brush, v.X, v.Y, v.Width, v.Height);
            g.CompositingMode = SDD.CompositingMode.SourceOver;
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Indices other than 0 are silently ignored, unlike XNA, which supports several render
            // targets set at once.
            if (renderTargetIndex != 0) return;
            ThreadState s = Current;
            if (s.Canvas != null) { s.Canvas.Dispose(); s.Canvas = null; s.CanvasBitmap = null; }
            s.Target = renderTarget;
            s.Viewport = FullViewport(TargetBitmap);
        }
        public RenderTarget2D GetRenderTarget(int renderTargetIndex) { return renderTargetIndex == 0 ? Current.Target : null; }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
            if (resolveTarget == null || resolveTarget.Bitmap == null) return;
            FlushCanvas(BackBuffer);
            lock (resolveTarget.Bitmap)
                using (SD.Graphics g = SD.Graphics.FromImage(resolveTarget.Bitmap))
                {
                    g.CompositingMode = SDD.CompositingMode.SourceCopy;
                    g.InterpolationMode = SDD.InterpolationMode.Bilinear;
                    g.DrawImage(BackBuffer, 0, 0, resolveTarget.Width, resolveTarget.Height);
                }
        }

        internal void Present(GameForm form)
        {
            FlushCanvas(BackBuffer);
            form.Frame = BackBuffer;
            lock (BackBuffer)
                using (SD.Graphics g = form.CreateGraphics())
                {
                    g.CompositingMode = SDD.CompositingMode.SourceCopy;
                    g.DrawImageUnscaled(BackBuffer, 0, 0);
                }
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct { }

        /// <summary>
        /// Only marks the device and raises Disposing; no bitmap is freed, and DeviceLost is never
        /// raised in this stub, unlike XNA.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (Disposing != null) Disposing(this, EventArgs.Empty);
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public RenderTargetUsage RenderTargetUsage { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public bool IsFullScreen { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }
        public PresentationParameters Clone() { return (PresentationParameters)MemberwiseClone(); }
    }

    public class DisplayMode
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int RefreshRate { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public float AspectRatio { get { return Height == 0 ? 0 : Width / (float)Height; } }
        internal DisplayMode(int width, int height, int refreshRate, SurfaceFormat format) { Width = width; Height = height; RefreshRate = refreshRate; Format = format; }
        public override string ToString() { return Width + "x" + Height + " " + RefreshRate + "Hz " + Format; }
    }

    public class DisplayModeCollection : IEnumerable<DisplayMode>
    {
        readonly List<DisplayMode> modes;
        internal DisplayModeCollection(List<DisplayMode> modes) { this.modes = modes; }
        public IEnumerator<DisplayMode> GetEnumerator() { return modes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // One adapter whose only mode is the primary screen's size at 60 Hz, Bgr32.
    public class GraphicsAdapter
    {
        static GraphicsAdapter defaultAdapter;
        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter ?? (defaultAdapter = new GraphicsAdapter()); } }
        public DisplayMode CurrentDisplayMode { get; private set; }
        public DisplayModeCollection SupportedDisplayModes { get; private set; }
        /// <summary>
        /// A fixed string, unlike XNA, which reports the driver's own description of the adapter.
        /// </summary>
        public string Description { get { return "Stand-in adapter"; } }

        GraphicsAdapter()
        {
            int w = 1280, h = 1024;
            try { SD.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds; if (r.Width > 0 && r.Height > 0) { w = r.Width; h = r.Height; } }
            catch (Exception) { }
            CurrentDisplayMode = new DisplayMode(w, h, 60, SurfaceFormat.Bgr32);
            SupportedDisplayModes = new DisplayModeCollection(new List<DisplayMode> { CurrentDisplayMode });
        }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CompareFunction DepthBufferFunction { get; set; }
        public float DepthBias { get; set; }
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
        public bool PointSpriteEnable { get; set; }
        public float PointSize { get; set; }
        public float PointSizeMin { get; set; }
        public float PointSizeMax { get; set; }
        public bool ScissorTestEnable { get; set; }
        public bool StencilEnable { get; set; }
        public bool FogEnable { get; set; }
        /// <summary>
        /// These values are only stored; nothing here applies blending, depth testing, culling or
        /// fog, unlike XNA, where they change how primitives are drawn.
        /// </summary>
        public RenderState()
        {
            SourceBlend = Blend.One; DestinationBlend = Blend.Zero; ColorWriteChannels = ColorWriteChannels.All;
            DepthBufferEnable = true; DepthBufferWriteEnable = true; DepthBufferFunction = CompareFunction.LessEqual;
            CullMode = CullMode.CullCounterClockwiseFace; FillMode = FillMode.Solid; AlphaFunction = CompareFunction.Always; PointSize = 1; PointSizeMax = 64;
        }
    }

    public class TextureCollection
    {
        readonly Texture[] textures = new Texture[16];
        public Texture this[int index] { get { return textures[index]; } set { textures[index] = value; } }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride) { VertexBuffer = vb; OffsetInBytes = offsetInBytes; VertexStride = vertexStride; }
    }

    public class VertexStreamCollection
    {
        readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return streams[index]; } }
    }
}
