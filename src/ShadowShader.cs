/*
 * Offscreen render target with its own depth buffer and viewport. StartShader redirects drawing to
 * it and clears it to white. EndShader restores the default target and the previous depth buffer
 * and publishes the result as Map, so the two must be called as a pair in that order. Dispose
 * releases the target and the buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    public class ShadowShader : IDisposable
    {
        CreedArena game;
        public Texture2D Map;
        public RenderTarget2D RT;
        DepthStencilBuffer DSB, oldDSB;

        int width, height;
        public Viewport Viewport;

        public ShadowShader(CreedArena game, SurfaceFormat surfaceFormat, int width, int height)
        {
            this.game = game;

            this.width = width;
            this.height = height;

            RT = new RenderTarget2D(game.GraphicsDevice, width, height, 1, surfaceFormat, RenderTargetUsage.DiscardContents);
            DSB = new DepthStencilBuffer(game.GraphicsDevice, width, height, DepthFormat.Depth24);

            Viewport = new Viewport();
            Viewport.Width = width;
            Viewport.Height = height;
            // Origin and MinDepth keep their defaults, so the viewport covers the whole target
            // with the full depth range.
            Viewport.MaxDepth = 1;
        }

        public void StartShader()
        {
            game.GraphicsDevice.SetRenderTarget(0, RT);
            // The depth buffer is swapped in too so its size matches the render target; the
            // device's own buffer may be a different size, and EndShader puts it back.
            oldDSB = game.GraphicsDevice.DepthStencilBuffer;
            game.GraphicsDevice.DepthStencilBuffer = DSB;
            game.GraphicsDevice.Viewport = Viewport;

            game.GraphicsDevice.Clear(Color.White);
        }

        public void EndShader()
        {
            game.GraphicsDevice.SetRenderTarget(0, null);
            game.GraphicsDevice.DepthStencilBuffer = oldDSB;
            
            // Map is replaced on every EndShader with the texture just rendered.
            Map = RT.GetTexture();
        }

        public void Dispose()
        { 
            Helper.Dispose(RT);
            Helper.Dispose(DSB);
        }
    }
}
