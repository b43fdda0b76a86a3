/*
 * Holds a smaller render target and depth buffer, sized as the game size divided by two factors.
 * Sample draws a source render target into it through the bloom effect's DownSample technique.
 * Sample leaves the device set to this target, so the caller must set the next target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    class DownSample : IDisposable
    {
        CreedArena game;
        public RenderTarget2D RT;
        public DepthStencilBuffer DSB;
        public int width, height;

        public DownSample(int widthD, int heightD, CreedArena game)
        {
            this.game = game;
            // For example, 1280x720 with factors 4 and 4 gives 320x180; integer division drops any
            // remainder.
            width = game.Width / widthD;
            height = game.Height / heightD;
            
            RT = new RenderTarget2D(game.GraphicsDevice, width, height, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            DSB = new DepthStencilBuffer(game.GraphicsDevice, width, height, DepthFormat.Depth24);
        }

        public void Sample(RenderTarget2D renderTarg, Effect bloomEffect)
        {
            game.GraphicsDevice.SetRenderTarget(0, RT);
            game.GraphicsDevice.DepthStencilBuffer = DSB;

            Texture2D texture = renderTarg.GetTexture();

            // The size of one source texel in texture coordinates, e.g. 1/1280 for a 1280-wide
            // source.
            float dx = 1f / texture.Width;
            float dy = 1f / texture.Height;
            bloomEffect.CurrentTechnique = bloomEffect.Techniques["DownSample"];
            bloomEffect.Parameters["dx"].SetValue(dx);
            bloomEffect.Parameters["dy"].SetValue(dy);
            
            // Blending is off so the downsampled image replaces the target's contents instead of
            // mixing with them; Immediate draws the sprite while the pass is on.
            game.SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            bloomEffect.Begin();
            bloomEffect.CurrentTechnique.Passes[0].Begin();
            
            game.SpriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);

            bloomEffect.CurrentTechnique.Passes[0].End();
            bloomEffect.End();
            game.SpriteBatch.End();
        }

        public void Dispose()
        {
            // The depth buffer is released first, then the render target.
            Helper.Dispose(DSB);
            Helper.Dispose(RT);
        }
    }
}
