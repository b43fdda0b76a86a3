/*
 * Pools every particle kind so shots and effects reuse objects rather than creating new ones.
 * LoadContent builds all the pools and must run before any Add method, Update or Draw. The Add
 * methods give a free particle its starting values, while plasma balls and sprite particles are
 * handled by their own collections. Update advances every pool each frame unless paused, and Draw
 * renders them in a set order and then restores the blend and depth states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Particles;

namespace Creed_Arena
{
    /// <summary>
    /// Owns the projectile, explosion and sprite pools. A projectile pool grows when every
    /// particle in it is alive; a sprite pool drops what does not fit.
    /// </summary>
    public class ParticleManager
    {
        CreedArena game;
        internal ParticleCollection<Bullet> Bullets;
        internal ParticleCollection<Rocket> Rockets;
        internal ParticleCollection<PlasmaRay> PlasmaRays;
        internal ParticleCollection<Explosion> Explosions;
        internal PlasmaCollection PlasmaBalls;
        internal SpriteParticleCollection Smoke, Dust, Blood;

        public ParticleManager(CreedArena game)
        {
            this.game = game;
        }

        /// <summary>
        /// Creates count objects up front, so the first shots only reuse existing ones.
        /// </summary>
        static ParticleCollection<T> Pool<T>(int count, Func<T> create) where T : Particle
        {
            ParticleCollection<T> pool = new ParticleCollection<T>(count);
            for (int i = 0; i < count; i++) pool.List.Add(create());
            return pool;
        }

        static T Free<T>(ParticleCollection<T> pool, Func<T> create) where T : Particle
        {
            T particle = pool.FindDead();
            // When FindDead finds no dead particle, a new one is appended and stays, so a pool
            // never shrinks: a 41st bullet in flight makes the pool 41 long.
            if (particle == null) pool.List.Add(particle = create());
            return particle;
        }

        public void LoadContent()
        {
            // Starting sizes are 40 bullets and 8 each of rockets, plasma rays and explosions;
            // busy moments grow them through Free.
            Bullets = Pool(40, () => new Bullet(game));
            Rockets = Pool(8, () => new Rocket(game));
            PlasmaRays = Pool(8, () => new PlasmaRay(game));
            Explosions = Pool(8, () => new Explosion(game));
            PlasmaBalls = new PlasmaCollection(game);
            Smoke = new SpriteParticleCollection(game, "smoke", 1000, 800, 1, 1);
            Dust = new SpriteParticleCollection(game, "dust", 400, 500, 1, 0.5f);
            Blood = new SpriteParticleCollection(game, "blood", 500, 800, 2, 0.5f);
        }

        public void AddBullet(Ray ray, Actor owner)
        {
            Free(Bullets, () => new Bullet(game)).Init(ray, owner);
        }

        public void AddRocket(Ray ray, Actor owner, float fastTrack)
        {
            Free(Rockets, () => new Rocket(game)).Init(ray, owner, fastTrack);
        }

        public void AddPlasmaRay(Ray ray, Actor owner)
        {
            Free(PlasmaRays, () => new PlasmaRay(game)).Init(ray, owner);
        }

        public void AddPlasmaBall(Ray ray, Actor owner)
        {
            // Plasma balls go through their own collection, not through Free.
            PlasmaBalls.AddParticle(ray, owner);
        }

        public void AddExplosion(Vector3 pos, float size)
        {
            Free(Explosions, () => new Explosion(game)).Init(pos, size);
        }

        public void AddSmokePuff(Vector3 pos)
        {
            Smoke.AddParticle(pos);
        }

        public void AddDust(Vector3 pos)
        {
            Dust.AddParticle(pos);
        }

        public void AddBloodSplat(Vector3 pos)
        {
            Blood.AddParticle(pos);
        }

        // Paused with the scene (in-game menu in a local game).
        public void Update(float dt)
        {
            // A zero step moves nothing; in a network game the in-game menu does not pause the
            // particles.
            if (dt == 0 || (game.InGameMenu.Showing && !game.NetworkGame))
                return;
            Rockets.Update(dt);
            Bullets.Update(dt);
            PlasmaRays.Update(dt);
            Explosions.Update(dt);
            PlasmaBalls.Update(dt);
            Smoke.Update(dt);
            Dust.Update(dt);
            Blood.Update(dt);
        }

        // Rockets write depth, so they go before the additive ones; blend and depth states are
        // put back for the scene's transparent pass.
        public void Draw(Camera camera, float exposure, Camera directionalCamera)
        {
            Rockets.Draw(camera, exposure, directionalCamera);
            Bullets.Draw(camera, exposure, directionalCamera);
            PlasmaRays.Draw(camera, exposure, directionalCamera);
            Explosions.Draw(camera, exposure, directionalCamera);
            PlasmaBalls.Draw(camera, exposure, directionalCamera);
            Smoke.Draw(camera, exposure, directionalCamera);
            Dust.Draw(camera, exposure, directionalCamera);
            Blood.Draw(camera, exposure, directionalCamera);

            // Resets to alpha blending with point sprites off and depth writes on, whatever the
            // last pool left set.
            RenderState state = game.GraphicsDevice.RenderState;
            state.SourceBlend = Blend.SourceAlpha;
            state.DestinationBlend = Blend.InverseSourceAlpha;
            state.PointSpriteEnable = false;
            state.DepthBufferWriteEnable = true;
        }
    }
}
