using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace Creed_Arena
{
    /// <summary>
    /// Two-pass separable blur: source is blurred horizontally into interim, then interim
    /// vertically into target, and Result holds the target's texture.
    /// </summary>
    public class Gaussian : IDisposable
    {

        #region Fields

        Game game;

        Effect blurEffect;

        EffectParameter weightsParameter;
        EffectParameter offsetsParameter;

        int sampleCount;

        float[] sampleWeights;
        Vector2[] sampleOffsets;

        public RenderTarget2D interim, target;
        /// <summary>
        /// Private depth buffer swapped in while drawing so the render targets have a matching size
        /// and multisample type.
        /// </summary>
        DepthStencilBuffer DSB;
        public Texture2D Result;

        SpriteBatch3 spriteBatch;
        int width;
        int height;

        /// <summary>
        /// Spread of the gaussian curve; larger values widen the falloff and flatten the weights.
        /// </summary>
        float theta = 1;

        #endregion


        #region Initialization


        public Gaussian(CreedArena game, int width, int height, SurfaceFormat surfaceFormat, MultiSampleType sampleType, int sampleQuality)
        {
            this.game = game;
            this.width = width;
            this.height = height;

            blurEffect = game.Content.Load<Effect>("Effects/gaussian");
            // The multisample type given is overridden when the options turn multisampling off,
            // and both targets and the depth buffer use the same setting.
            if (game.Options.NoMultiSample) sampleType = MultiSampleType.None;
            interim = new RenderTarget2D(game.GraphicsDevice, width, height, 1, surfaceFormat, sampleType, sampleQuality);
            target = new RenderTarget2D(game.GraphicsDevice, width, height, 1, surfaceFormat, sampleType, sampleQuality);
            DSB = new DepthStencilBuffer(game.GraphicsDevice, width, height, DepthFormat.Depth24, sampleType, sampleQuality);

            spriteBatch = new SpriteBatch3(game);

            weightsParameter = blurEffect.Parameters["SampleWeights"];
            offsetsParameter = blurEffect.Parameters["SampleOffsets"];

            // The tap count comes from the array size declared in the effect, so weights and
            // offsets always match the shader; the loop below assumes it is odd (centre plus
            // pairs).
            sampleCount = weightsParameter.Elements.Count;
            sampleWeights = new float[sampleCount];
            sampleOffsets = new Vector2[sampleCount];
        }

        public void SetBlur(float blurAmount)
        {
            this.theta = blurAmount;
        }

        #endregion


        #region Draw


        private void BlurTextureInternal(Texture2D source, int x, int y, bool vsm)
        {
            GraphicsDevice graphicsDevice = game.GraphicsDevice;

            graphicsDevice.RenderState.AlphaBlendEnable = false;

            // Pass 1 - Draw from source into interim, using a
            // horizontal blur effect.
            graphicsDevice.SetRenderTarget(0, interim);

            // The caller's depth buffer is saved and put back at the end, so the blur leaves
            // device state as it found it.
            DepthStencilBuffer pDSB = graphicsDevice.DepthStencilBuffer;
            graphicsDevice.DepthStencilBuffer = DSB;

            // Offsets are in texture coordinates, so one texel step is 1/width; a 512-wide source
            // gives dx = 1/512.
            SetBlurEffectParameters(1.0f / source.Width, 0);

            // Pass 0 is the horizontal pass; the VSM path reuses pass 0 for the vertical pass too,
            // other techniques move on to pass 1.
            int pass = 0;

            spriteBatch.Begin();
            blurEffect.Begin();
            blurEffect.CurrentTechnique.Passes[pass].Begin();

            spriteBatch.Draw(source, x, y, width, height);

            blurEffect.CurrentTechnique.Passes[pass].End();
            blurEffect.End();
            spriteBatch.End();


            // Pass 2 - Draw from interim into target, using a
            // vertical blur effect.
            if (!vsm) pass++;
            // The vertical step uses the source height, which assumes interim has the same size as
            // the source.
            SetBlurEffectParameters(0, 1.0f / source.Height);

            graphicsDevice.SetRenderTarget(0, target);

            spriteBatch.Begin();
            blurEffect.Begin();
            blurEffect.CurrentTechnique.Passes[pass].Begin();

            spriteBatch.Draw(interim.GetTexture());

            blurEffect.CurrentTechnique.Passes[pass].End();
            blurEffect.End();
            spriteBatch.End();


            // Finished.
            game.GraphicsDevice.SetRenderTarget(0, null);
            game.GraphicsDevice.DepthStencilBuffer = pDSB;
            // Result is only valid until the next blur, which draws into the same target.
            Result = target.GetTexture();
        }


        /// <summary>
        /// The technique must be chosen before BlurTextureInternal, because that method only picks
        /// the pass inside the current technique.
        /// </summary>
        public void VSMBlur(Texture2D source)
        {
            blurEffect.CurrentTechnique = blurEffect.Techniques["VSMGaussianBlur"];
            BlurTextureInternal(source, 0, 0, true);
        }


        public void BlurTexture(Texture2D source, int x, int y)
        {
            blurEffect.CurrentTechnique = blurEffect.Techniques["GaussianBlur"];
            BlurTextureInternal(source, x, y, false);
        }

        public void BlurTexture(Texture2D source)
        {
            blurEffect.CurrentTechnique = blurEffect.Techniques["GaussianBlur"];
            BlurTextureInternal(source, 0, 0, false);
        }


        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // compute and store our sample weight values
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // The centre tap is counted once, each pair below twice, so the normalised weights sum
            // to one.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the both sides of the center
                float weight = ComputeGaussian(i + 1);

                // Odd slots hold the positive side and the following even slot the mirrored
                // negative side, both with the same weight.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float offset = i * 2 + 1.5f;

                // Compute the offset for this blur tap
                Vector2 offsetVec = new Vector2(dx, dy) * offset;

                sampleOffsets[i * 2 + 1] = offsetVec;
                sampleOffsets[i * 2 + 2] = -offsetVec;
            }

            // Normalize the list of sample weightings, so they will always sum to one
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Update the parameters
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            // Normalising in SetBlurEffectParameters cancels the leading factor, so only the
            // exponent term shapes the weights; theta of zero would divide by zero.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        public void Dispose()
        {
            Helper.Dispose(interim);
            Helper.Dispose(target);
            Helper.Dispose(DSB);
            spriteBatch.Dispose();
        }
        #endregion
    }
}
