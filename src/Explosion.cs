/*
 * Defines a base particle with a Dead flag and empty Update and Draw hooks, and an explosion built
 * on it that renders a burst of point sprites through the Flame effect. The constructor loads the
 * effect, texture and sound. Init places the burst, fills one vertex per particle, plays the
 * sound, rumbles and shakes nearby human players, and clears Dead. Update advances a shared
 * lifetime timer, adds a fading light and marks the particle dead after maxLifeSpan. Draw passes
 * that timer to the shader, so Init must run before Update or Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Players;

namespace Creed_Arena
{
    public class Particle
    {
        public bool Dead;
        protected CreedArena game;

        public virtual void Update(float dt)
        { }
        public virtual void Draw(Camera camera, float exposure, Camera directionalCamera)
        { }

        public Particle(CreedArena game)
        {
            this.game = game;
            // Particles start dead, so an instance that has never been through Init counts as
            // finished.
            Dead = true;
        }
    }
    public class Explosion : Particle
    {

        Effect pointSpriteEffect;
        Texture2D flameParticle;
        Texture2D flash;

        VertexPositionColorTexture[] spriteArray;
        VertexPositionColorTexture[] initialFlash;
        GraphicsDevice device;
        VertexDeclaration vertexDeclaration;
        int particleCount = 100;

        SoundEffect soundEffect;
        SoundEffectInstance soundEffectI;

        int wantedParticles;

        float maxVelocity;
        int maxLifeSpan;

        float size;
        Vector3 Position;

        float lifeTimer;

        /// <summary>
        /// Content is loaded here rather than in Init, and Init resets every per-burst field, so
        /// the same instance can be started again by calling Init.
        /// </summary>
        public Explosion(CreedArena game)
            : base(game)
        {
            spriteArray = new VertexPositionColorTexture[particleCount];
            initialFlash = new VertexPositionColorTexture[1];

            device = game.GraphicsDevice;
            pointSpriteEffect = game.Content.Load<Effect>("Effects/Flame");
            flameParticle = game.Content.Load<Texture2D>("Textures/explosion");

            vertexDeclaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
        
            soundEffect = game.Content.Load<SoundEffect>("Sounds/explosion");
        }
        public void Init(Vector3 position, float size)
        {
            Position = position;
            this.size = size;

            maxVelocity = 0.1f * size;
            maxLifeSpan = 1000;

            wantedParticles = particleCount;
            lifeTimer = 0;

            // All particles share the start Position. Each vertex carries its direction in Color
            // and its lifespan and speed ratios in TextureCoordinate, which the Flame effect reads
            // along with LifeTime, MaxLifeSpan and MaxVelocity.
            for (int i = 0; i < wantedParticles;i++)
            {
                Vector3 pos = new Vector3(game.Random(10000) - 5000,
                                          game.Random(10000) - 5000,
                                          game.Random(10000) - 5000);

                // Speed is maxVelocity scaled by 0.5 plus game.Random(50) / 100, and lifeSpan is
                // half of maxLifeSpan plus a random part.
                float vel = (game.Random(50) / 100.0f + 0.5f) * maxVelocity;
                float lifeSpan = game.Random(maxLifeSpan / 2) + maxLifeSpan / 2;
                Vector3 peakVelDir = Vector3.Zero;
                
                // Normalizing a zero vector would give NaN components, so that draw keeps a zero
                // direction.
                if (pos != Vector3.Zero)
                    pos.Normalize();

                float thetaVel = MathHelper.ToRadians(game.Random(360));
                float thetaVOp = -Math.Sign(pos.X);
                
                spriteArray[i].Position = Position;

                // Maps each direction component from the -1..1 range into the 0..1 range a Color
                // holds; for example, direction (1, 0, 0) becomes colour (1, 0.5, 0.5).
                pos = (pos + Vector3.One) / 2;

                spriteArray[i].Color = new Color(pos.X, pos.Y, pos.Z, 1);

                spriteArray[i].TextureCoordinate.X = lifeSpan / maxLifeSpan;
                spriteArray[i].TextureCoordinate.Y = vel / maxVelocity;
            }

            game.SoundModule.Play3D(soundEffect, ref soundEffectI, Position);

            // Only human players within 5 units feel the blast, and both effects fall off linearly
            // with distance. At 2.5 units the rumble strength is 3 - 1 = 2 and the shake is 1.5 -
            // 0.5 = 1.
            foreach (Player p in game.Players)
                if (p is HumanPlayer)
                {
                    float dist = Vector3.Distance(p.Actor.Position, Position);
                    if (dist < 5)
                    {
                        float strength = 3 - dist / 2.5f;
                        ((HumanPlayer)p).Rumbler.RegisterRumble(strength, 1, 0.5f, true);
                        // The camera controller is looked up by the player's index in
                        // game.Players, so the two lists must share order.
                        game.CameraControllers[game.Players.IndexOf(p)].Shake(1.5f - dist / 5);
                    }
                }
                
            
            Dead = false;
        }
        public override void Update(float dt)
        {
            // lifeTimer counts in the units of dt and is compared against maxLifeSpan, which Init
            // sets to 1000.
            lifeTimer += dt;

            // The light fades linearly; on the frame it goes negative AddLight skips it.
            float lifeRatio = 1 - (lifeTimer / maxLifeSpan);
            // The base colour (3, 1.05, 0) is scaled by lifeRatio, so at lifeTimer 500 the light
            // is (1.5, 0.525, 0).
            Vector3 colour = new Vector3(1, 0.35f, 0) * 3;
            game.Renderer.AddLight(Position, colour * lifeRatio);

            if (lifeTimer > maxLifeSpan)
                Dead = true;
        }
        public override void Draw(Camera camera, float exposure, Camera directionalCamera)
        {
            // Additive blending (SourceAlpha onto One) brightens overlapping sprites, and turning
            // depth writes off keeps the sprites from hiding one another. Point sprites and depth
            // writes are switched back at the end of Draw.
            device.RenderState.PointSpriteEnable = true;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.One;
            device.RenderState.DepthBufferWriteEnable = false;

            device.VertexDeclaration = vertexDeclaration;

            Matrix world = Matrix.Identity;

            Matrix WorldViewProjection = world * camera.ViewProjection;
            pointSpriteEffect.Parameters["WVPMatrix"].SetValue(WorldViewProjection);

            // Sprite size scales with the inverse of the distance to game.Camera: size 1 at 10
            // units gives GlobalSize 100 * 1 / 10 = 10.
            float d = Vector3.Distance(Position, game.Camera.Position);

            pointSpriteEffect.Parameters["SpriteTexture"].SetValue(flameParticle);
            pointSpriteEffect.Parameters["GlobalSize"].SetValue(100 * size * (1 / d));
            pointSpriteEffect.Parameters["LifeTime"].SetValue(lifeTimer);
            pointSpriteEffect.Parameters["MaxLifeSpan"].SetValue(maxLifeSpan);
            pointSpriteEffect.Parameters["MaxVelocity"].SetValue(maxVelocity);
            pointSpriteEffect.Begin();
            pointSpriteEffect.CurrentTechnique.Passes[0].Begin();
            // All particleCount vertices are drawn each time, as a single point list.
            device.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.PointList, spriteArray, 0, spriteArray.Length);
            pointSpriteEffect.CurrentTechnique.Passes[0].End();
            pointSpriteEffect.End();
            device.RenderState.PointSpriteEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
