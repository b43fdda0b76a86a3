// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics SpriteBatch and SpriteFont, painting with System.Drawing (written from the game's call sites).
using System;
using System.Text;
using System.Threading;
using SD = System.Drawing;
using SDD = System.Drawing.Drawing2D;
using SDI = System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
    // Draws at once (sort modes are ignored): a texture with no bitmap (a placeholder) fills its destination
    // in the tint colour; a texture with a bitmap (render target, resolve, SetData) is drawn scaled and tinted.
    public class SpriteBatch : IDisposable
    {
        // Begin/End state is kept per thread, so a loading thread and the game loop may share one batch.
        class Batch { public SD.Graphics G; public SDD.Matrix BaseMatrix; public SpriteBlendMode Blend; }
        /// <summary>
        /// Imitates XNA sprite drawing by painting each call straight onto the device's
        /// System.Drawing canvas; layerDepth and the save-state mode are accepted but have no
        /// effect.
        /// </summary>
        readonly ThreadLocal<Batch> batch = new ThreadLocal<Batch>(() => new Batch());
        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None); }
        public void Begin(SpriteBlendMode blendMode) { Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None); }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { Begin(blendMode, sortMode, stateMode, Matrix.Identity); }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            Batch b = batch.Value;
            if (b.G != null) throw new InvalidOperationException("Begin cannot be called again until End has been called.");
            if (GraphicsDevice == null) return;
            b.Blend = blendMode;
            SD.Graphics g = b.G = GraphicsDevice.Canvas;
            Viewport v = GraphicsDevice.Viewport;
            SD.Bitmap target = GraphicsDevice.TargetBitmap;
            g.ResetTransform();
            if (v.X > 0 || v.Y > 0 || v.Width < target.Width || v.Height < target.Height) g.SetClip(new SD.Rectangle(v.X, v.Y, v.Width, v.Height));
            else g.ResetClip();
            g.CompositingMode = blendMode == SpriteBlendMode.None ? SDD.CompositingMode.SourceCopy : SDD.CompositingMode.SourceOver;
            b.BaseMatrix = new SDD.Matrix();
            b.BaseMatrix.Translate(v.X, v.Y);
            b.BaseMatrix.Multiply(new SDD.Matrix(transformMatrix.M11, transformMatrix.M12, transformMatrix.M21, transformMatrix.M22, transformMatrix.M41, transformMatrix.M42));
        }

        public void End()
        {
            Batch b = batch.Value;
            // End without a matching Begin returns silently here, unlike XNA, which throws
            // InvalidOperationException.
            if (b.G == null) return;
            b.G.ResetTransform(); b.G.ResetClip(); b.G.CompositingMode = SDD.CompositingMode.SourceOver;
            b.G = null;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { Draw(texture, destinationRectangle, null, color); }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            if (texture == null) return;
            Rectangle s = Source(texture, sourceRectangle);
            Paint(texture, s, color, destinationRectangle.X, destinationRectangle.Y, rotation, origin,
                destinationRectangle.Width / (float)Math.Max(1, s.Width), destinationRectangle.Height / (float)Math.Max(1, s.Height), effects);
        }
        public void Draw(Texture2D texture, Vector2 position, Color color) { Draw(texture, position, null, color); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, position, sourceRectangle, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
        }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
        }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (texture == null) return;
            Paint(texture, Source(texture, sourceRectangle), color, position.X, position.Y, rotation, origin, scale.X, scale.Y, effects);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
        }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
        }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Batch b = batch.Value;
            SD.Graphics g = b.G;
            if (g == null || spriteFont == null || string.IsNullOrEmpty(text) || color.A == 0) return;
            SD.Font font = spriteFont.GdiFont;
            if (font == null) return;
            using (SDD.Matrix m = Place(b, position.X, position.Y, rotation, scale.X, scale.Y))
            using (var brush = new SD.SolidBrush(SD.Color.FromArgb(color.A, color.R, color.G, color.B)))
            {
                m.Translate(-origin.X, -origin.Y);
                g.Transform = m;
                var mode = g.CompositingMode;
                g.CompositingMode = SDD.CompositingMode.SourceOver;
                string[] lines = text.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                    g.DrawString(lines[i].TrimEnd('\r'), font, brush, 0, i * spriteFont.LineSpacing + spriteFont.TextOffset, SD.StringFormat.GenericTypographic);
                g.CompositingMode = mode;
                g.ResetTransform();
            }
        }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { DrawString(spriteFont, text.ToString(), position, color); }

        static Rectangle Source(Texture2D t, Rectangle? r) { return r.HasValue ? r.Value : new Rectangle(0, 0, t.Width, t.Height); }

        static SDD.Matrix Place(Batch b, float x, float y, float rotation, float sx, float sy)
        {
            SDD.Matrix m = b.BaseMatrix.Clone();
            m.Translate(x, y);
            if (rotation != 0) m.Rotate(rotation * 180 / (float)Math.PI);
            m.Scale(sx == 0 ? 1e-6f : sx, sy == 0 ? 1e-6f : sy);
            return m;
        }

        void Paint(Texture2D tex, Rectangle src, Color tint, float x, float y, float rotation, Vector2 origin, float sx, float sy, SpriteEffects fx)
        {
            Batch b = batch.Value;
            SD.Graphics g = b.G;
            // A draw outside Begin and End is silently skipped here, unlike XNA, which throws
            // InvalidOperationException.
            if (g == null || tex.IsDisposed || (tint.A == 0 && b.Blend != SpriteBlendMode.None)) return;
            var local = new SD.RectangleF(-origin.X, -origin.Y, src.Width, src.Height);
            using (SDD.Matrix m = Place(b, x, y, rotation, sx, sy))
            {
                if ((fx & SpriteEffects.FlipHorizontally) != 0) { m.Translate(2 * local.X + local.Width, 0); m.Scale(-1, 1); }
                if ((fx & SpriteEffects.FlipVertically) != 0) { m.Translate(0, 2 * local.Y + local.Height); m.Scale(1, -1); }
                g.Transform = m;
                SD.Bitmap bmp = tex.Bitmap;
                if (bmp == null)
                    using (var brush = new SD.SolidBrush(SD.Color.FromArgb(tint.A, tint.R, tint.G, tint.B))) g.FillRectangle(brush, local);
                else
                {
                    bool self = bmp == GraphicsDevice.TargetBitmap;
                    if (self) lock (bmp) bmp = (SD.Bitmap)bmp.Clone();
                    var srcRect = new SD.RectangleF(src.X, src.Y, src.Width, src.Height);
                    if (tint.R == 255 && tint.G == 255 && tint.B == 255 && tint.A == 255)
                        lock (tex.Bitmap) g.DrawImage(bmp, local, srcRect, SD.GraphicsUnit.Pixel);
                    else
                    {
                        var cm = new SDI.ColorMatrix { Matrix00 = tint.R / 255f, Matrix11 = tint.G / 255f, Matrix22 = tint.B / 255f, Matrix33 = tint.A / 255f, Matrix44 = 1 };
                        using (var attr = new SDI.ImageAttributes())
                        {
                            attr.SetColorMatrix(cm);
                            SD.PointF[] pts = { new SD.PointF(local.Left, local.Top), new SD.PointF(local.Right, local.Top), new SD.PointF(local.Left, local.Bottom) };
                            m.TransformPoints(pts);
                            g.ResetTransform();
                            lock (tex.Bitmap) g.DrawImage(bmp, pts, srcRect, SD.GraphicsUnit.Pixel, attr);
                        }
                    }
                    if (self) bmp.Dispose();
                }
                g.ResetTransform();
            }
        }

        public void Dispose() { IsDisposed = true; }
    }

    // Fixed metrics: every character is CharWidth wide, lines are LineSpacing apart; drawn in a monospace font
    // whose advance matches CharWidth, so what MeasureString reports is what is painted.
    public class SpriteFont
    {
        static readonly object fontLock = new object();
        SD.Font font;
        bool fontTried;
        internal readonly int CharWidth;
        public int LineSpacing { get; set; }
        public float Spacing { get; set; }
        public char? DefaultCharacter { get; set; }
        internal float TextOffset { get { return (LineSpacing - CharWidth / 0.6f * 1.17f) / 2; } }

        internal SpriteFont() : this(11, 22) { }
        internal SpriteFont(int charWidth, int lineSpacing) { CharWidth = charWidth; LineSpacing = lineSpacing; DefaultCharacter = '*'; }

        /// <summary>
        /// Spacing is never added and DefaultCharacter is never consulted, unlike XNA, which sums
        /// each glyph's own width plus Spacing and kerning.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.Zero;
            string[] lines = text.Split('\n');
            int widest = 0;
            foreach (string l in lines) widest = Math.Max(widest, l.TrimEnd('\r').Length);
            return new Vector2(widest * CharWidth, lines.Length * LineSpacing);
        }
        public Vector2 MeasureString(StringBuilder text) { return MeasureString(text.ToString()); }

        internal SD.Font GdiFont
        {
            get
            {
                lock (fontLock)
                {
                    if (!fontTried)
                    {
                        fontTried = true;
                        try { font = new SD.Font(SD.FontFamily.GenericMonospace, CharWidth / 0.6f, SD.GraphicsUnit.Pixel); }
                        catch (Exception) { font = null; }
                    }
                    return font;
                }
            }
        }
    }
}
