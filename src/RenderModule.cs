/*
 * Collects the frame's lights, holds the shadow maps and bloom targets, and draws every view.
 * Update clears the light lists at the start of a frame and decides JointCam, and other code then
 * calls AddLight. Draw picks the strongest lights and bakes the static shadow map when DeviceReset
 * is set. For each view it then renders a dynamic shadow map around the view's target, the scene
 * and, with bloom on, a blurred bright pass added on top. Initialize and CreateShadowShaders must
 * run before Draw; the bloom targets are rebuilt inside Draw when the screen size or view count
 * changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    /// <summary>
    /// Lighting values, the frame's point lights, shadow maps and bloom; draws each view through the
    /// scene.
    /// </summary>
    public class RenderModule
    {
        // Rows of GetLights: at least the point lights of the skinned model effect.
        public const int LightCount = 8;

        CreedArena game;
        public Viewport FullViewport;

        public Vector3 AmbientColor, DirectionalLightColor, DirectionalLightDirection;
        public float Exposure, BakeScale;
        public Vector3 ShadowPos;
        // Re-bake the static shadow map on the next Draw.
        public bool DeviceReset;

        public ShadowShader DirectShader, DirectBakeShader;
        public Camera DirectionalBakeCamera, MainCam;
        Camera directionalCamera;
        // The frame's strongest lights: [i,0] colour, [i,1] position.
        public Vector3[,] Lights = new Vector3[LightCount, 2];
        // Both views show the same scripted shot: one full-screen view through MainCam.
        public bool JointCam;

        /// <summary>
        /// Parallel lists that share one index, guarded together by locking lightPos.
        /// </summary>
        List<Vector3> lightPos, lightColour;

        // bloom and bake blur, rebuilt when the screen or the view count changes
        Effect bloomEffect;
        RenderTarget2D hdrTarget;
        DepthStencilBuffer hdrDSB;
        DownSample downSample;
        Gaussian bloomBlur, bakeBlur;
        int width, height, views;

        public RenderModule(CreedArena game)
        {
            this.game = game;
            lightPos = new List<Vector3>();
            lightColour = new List<Vector3>();
        }

        public void Initialize()
        {
            DirectionalBakeCamera = new Camera(game, false, 0);
            directionalCamera = new Camera(game, false, 0);
            MainCam = new Camera(game, false, 0);
            MainCam.Viewport = FullViewport;
            bloomEffect = game.Content.Load<Effect>("Effects/bloom");
            // Same 1024 by 1024 size and format as the baked shadow map it blurs.
            bakeBlur = new Gaussian(game, 1024, 1024, SurfaceFormat.Vector2, MultiSampleType.None, 0);
        }

        public void InitValues()
        {
            DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
            DirectionalLightColor = new Vector3(1.0f, 0.95f, 0.85f);
            AmbientColor = Vector3.One * 0.06f;
            Exposure = 3;
            BakeScale = 0.025f;
            ShadowPos = Vector3.Zero;
            // Makes the first Draw bake the static shadow map.
            DeviceReset = true;
        }

        // The dynamic map is half as wide with two cameras.
        public void CreateShadowShaders()
        {
            Helper.Dispose(DirectShader);
            Helper.Dispose(DirectBakeShader);
            // The old shaders are disposed first; with two players each dynamic map is 512 by
            // 1024.
            DirectShader = new ShadowShader(game, SurfaceFormat.Single, game.TwoPlayer ? 512 : 1024, 1024);
            DirectBakeShader = new ShadowShader(game, SurfaceFormat.Vector2, 1024, 1024);
            DeviceReset = true;
        }

        public void Update()
        {
            lock (lightPos)
            {
                lightPos.Clear();
                lightColour.Clear();
            }
            CameraController[] cc = game.CameraControllers;
            // Joint only when both controllers pick the same single camera; -1 means none, so two
            // -1 values never count as a match.
            JointCam = game.TwoPlayer && cc.Length > 1 && cc[0].SingleCam != -1 && cc[0].SingleCam == cc[1].SingleCam;
            if (JointCam)
                MainCam.MoveAim(game.Cameras[0].Position, game.Cameras[0].Target);
        }

        // Colours at or below zero (a fading explosion's last frame) add nothing.
        public void AddLight(Vector3 pos, Vector3 colour)
        {
            // Negative channels are cut per component: (-0.2, 0.5, 0) becomes (0, 0.5, 0) and is
            // still added.
            colour = Vector3.Max(colour, Vector3.Zero);
            if (colour == Vector3.Zero) return;
            lock (lightPos)
            {
                lightPos.Add(pos);
                lightColour.Add(colour);
            }
        }

        /// <summary>
        /// The LightCount lights that matter most at pos (brightness over squared distance), most
        /// relevant first; unused rows have zero colour.
        /// </summary>
        public Vector3[,] GetLights(Vector3 pos)
        {
            Vector3[,] result = new Vector3[LightCount, 2];
            float[] score = new float[LightCount];
            lock (lightPos)
            {
                for (int i = 0; i < lightPos.Count; i++)
                {
                    // The score is brightness over one plus squared distance: a colour of length 2
                    // at distance 3 scores 2 / 10 = 0.2, and the added one keeps a light at pos
                    // finite.
                    float s = lightColour[i].Length() / (1 + Vector3.DistanceSquared(pos, lightPos[i]));
                    // j walks up from the last row while s beats the score there, ending where s
                    // belongs; j staying at LightCount means s does not beat the weakest kept
                    // light, and an equal score never displaces an earlier light.
                    int j = LightCount;
                    while (j > 0 && s > score[j - 1]) j--;
                    if (j == LightCount) continue;
                    // Shifts the lower rows down one, dropping the weakest, to open row j.
                    for (int k = LightCount - 1; k > j; k--)
                    {
                        score[k] = score[k - 1];
                        result[k, 0] = result[k - 1, 0];
                        result[k, 1] = result[k - 1, 1];
                    }
                    score[j] = s;
                    result[j, 0] = lightColour[i];
                    result[j, 1] = lightPos[i];
                }
            }
            // A new array on every call, so callers may keep it.
            return result;
        }

        void InitGraphics()
        {
            width = game.Width;
            height = game.Height;
            views = game.Cameras.Length;
            Helper.Dispose(hdrTarget);
            Helper.Dispose(hdrDSB);
            Helper.Dispose(downSample);
            Helper.Dispose(bloomBlur);
            hdrTarget = new RenderTarget2D(game.GraphicsDevice, width, height, 1, SurfaceFormat.Color);
            hdrDSB = new DepthStencilBuffer(game.GraphicsDevice, width, height, DepthFormat.Depth24);
            downSample = new DownSample(4, 4, game);
            // A quarter of one view's size: 1280 by 720 with two views gives 160 by 180.
            bloomBlur = new Gaussian(game, width / views / 4, height / 4, SurfaceFormat.Color, MultiSampleType.None, 0);
            MainCam = new Camera(game, false, 0);
            MainCam.Viewport = FullViewport;
        }

        // Orthographic camera along the light, centred on centre, size units across.
        void PlaceLightCamera(Camera camera, Vector3 centre, float size)
        {
            Vector3 dir = Vector3.Normalize(DirectionalLightDirection);
            // Up would be nearly parallel to a near-vertical light, so Forward serves as the top
            // direction then.
            camera.TopDir = Math.Abs(dir.Y) > 0.99f ? Vector3.Forward : Vector3.Up;
            // The eye sits 200 units back from centre, toward the light.
            camera.InitializeOrtho(centre - dir * 200, centre, size, size);
        }

        void Bake()
        {
            // With BakeScale 0.025 the baked map covers 80 units across, around ShadowPos.
            PlaceLightCamera(DirectionalBakeCamera, ShadowPos, 2 / BakeScale);
            DirectBakeShader.StartShader();
            game.Scene.Level.DrawDepth(true);
            DirectBakeShader.EndShader();
            bakeBlur.VSMBlur(DirectBakeShader.Map);
            // The blurred result replaces the raw map.
            DirectBakeShader.Map = bakeBlur.Result;
            game.Scene.RegisterNewBake();
            // Cleared so the bake runs once, until something sets DeviceReset again.
            DeviceReset = false;
        }

        public void Draw(GameTime gameTime)
        {
            GraphicsDevice device = game.GraphicsDevice;
            if (width != game.Width || height != game.Height || views != game.Cameras.Length)
                InitGraphics();
            // The back buffer's depth buffer, put back after bloom swaps in hdrDSB.
            DepthStencilBuffer dsb = device.DepthStencilBuffer;
            // Picked once a frame, at game.Camera's position before the view loop changes it.
            Lights = GetLights(game.Camera != null ? game.Camera.Position : Vector3.Zero);
            if (DeviceReset && game.Scene != null)
                Bake();

            Camera[] cameras = JointCam ? new Camera[] { MainCam } : game.Cameras;
            foreach (Camera view in cameras)
            {
                // Actors cull against game.Camera, so it is set for each view.
                game.Camera = view;

                // dynamic shadows of actors and moving parts around what the view looks at
                PlaceLightCamera(directionalCamera, view.Target, 60);
                DirectShader.StartShader();
                game.Scene.DrawDepthImmediate(directionalCamera);
                DirectShader.EndShader();

                device.Viewport = view.Viewport;
                game.Scene.Draw(Exposure, directionalCamera, false);

                if (game.Options.Bloom)
                {
                    device.SetRenderTarget(0, hdrTarget);
                    device.DepthStencilBuffer = hdrDSB;
                    device.Viewport = view.Viewport;
                    device.Clear(Color.Black);
                    // A second draw of the scene into hdrTarget, with its own depth buffer, after
                    // clearing it to black.
                    game.Scene.Draw(Exposure, directionalCamera, true);
                    device.SetRenderTarget(0, null);

                    downSample.Sample(hdrTarget, bloomEffect);
                    device.SetRenderTarget(0, null);
                    // The blur is offset by the view's corner divided by four, to match the
                    // quarter-size targets.
                    bloomBlur.BlurTexture(downSample.RT.GetTexture(), view.Viewport.X / 4, view.Viewport.Y / 4);
                    device.DepthStencilBuffer = dsb;
                    // Depth and the full viewport are restored before the sprite pass, which
                    // places the glow in screen coordinates.
                    device.Viewport = FullViewport;

                    game.SpriteBatch.Begin(SpriteBlendMode.Additive);
                    // Additive blending brightens the view already on the back buffer by the
                    // blurred image.
                    game.SpriteBatch.Draw(bloomBlur.Result, new Rectangle(view.Viewport.X, view.Viewport.Y, view.Viewport.Width, view.Viewport.Height), Color.White);
                    game.SpriteBatch.End();
                }
            }

            device.Viewport = FullViewport;
            device.DepthStencilBuffer = dsb;
        }
    }
}
