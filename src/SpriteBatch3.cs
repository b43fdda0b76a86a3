using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    /// <summary>
    /// Draws a texture over the whole current target as one immediate quad, so the pass the
    /// caller has begun shades it (blur, grey filter).
    /// </summary>
    public class SpriteBatch3 : IDisposable
    {
        CreedArena game;
        SpriteBatch spriteBatch;

        public SpriteBatch3(CreedArena game)
        {
            this.game = game;
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        public void Begin()
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
        }

        public void Draw(Texture2D tex)
        {
            Draw(tex, 0, 0, tex.Width, tex.Height);
        }

        // The source rectangle x, y, w, h is stretched over the target.
        public void Draw(Texture2D tex, int x, int y, int w, int h)
        {
            Viewport v = game.GraphicsDevice.Viewport;
            spriteBatch.Draw(tex, new Rectangle(0, 0, v.Width, v.Height), new Rectangle(x, y, w, h), Color.White);
        }

        public void End()
        {
            spriteBatch.End();
        }

        public void Dispose()
        {
            spriteBatch.Dispose();
        }
    }
}
