/*
 * Specialises the gun as a rapid-fire rifle with a looping shot sound. The loop is created paused,
 * and PlaySound resumes it while shots fire. Update pauses it with a reverb tail once Shooting
 * ends. Each shot gets a small random spread, a brief muzzle light and, for human players,
 * controller rumble.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Players;

namespace Creed_Arena.Guns {
    public class Rifle : Gun {
        private Vector3 flashPos;
        Vector3 flashColor = new Vector3(0.1f, 0.03f, 0);
        private float muzzelFlash= 0;
        private float reloadTimer = 0;

        private SoundEffect reverb;
        private SoundEffectInstance reverbI;

        /// <summary>
        /// Creating, playing and then pausing the looped instance lets later Resume calls continue
        /// one loop.
        /// </summary>
        public Rifle(CreedArena game, Vector3 position)
            : base(game, position) {

            reverb = game.Content.Load<SoundEffect>("Sounds/rifle_reverb");
            shotSoundI = shotSound.CreateInstance();
            game.SoundModule.Apply3D(Position, shotSoundI, true);
            shotSoundI.IsLooped = true;
            shotSoundI.Play();
            shotSoundI.Pause();
        }

        /// <summary>
        /// Runs inside the base constructor, before the model and sound named Rifle load; 10 shots
        /// per second means 100 ms between shots.
        /// </summary>
        protected override void Init() {
            base.Init();

            Name = "Rifle";
            firingRate = 10;
            Dead = false;
            value = 10;
            indicatorColor = Color.LightGreen;
            barrelLength = 0.9f;
        }

        public override void Fall() {
            base.Fall();

            if (!game.Challenge.GunLinger(this)) {
                shotSoundI.Pause();
            }
        }

        public override void Die() {
            base.Die();
            shotSoundI.Pause();
        }

        public override void Recycle() {
            base.Recycle();
        }

        public override void Shoot() {
            if (reloadTimer > 0)
                return;

            base.Shoot();
        }

        protected override void PlaySound() {
            if (shotSoundI.State != SoundState.Playing)
                shotSoundI.Resume();
        }

        protected override void CreateProjectile(Ray ray) {
            // Each axis gets (Random(100) - 50) × 0.0003 before normalising; a draw of 0 adds
            // -0.015.
            ray.Direction += new Vector3(((float)game.Random(100) - 50) * 0.0003f, ((float)game.Random(100) - 50) * 0.0003f, ((float)game.Random(100) - 50) * 0.0003f);
            ray.Direction.Normalize();
            game.ParticleManager.AddBullet(ray, Owner);
            muzzelFlash = 1;
            flashPos = ray.Position;

            if (Owner.Player is HumanPlayer)
                ((HumanPlayer)Owner.Player).Rumbler.RegisterRumble(0.1f, 0.2f, 1, false);
        }

        /// <summary>
        /// Shooting is read before base.Update lowers the counter. When it is false while the loop
        /// plays, the loop pauses and the reverb tail plays once.
        /// </summary>
        public override void Update(float dt) {
            reloadTimer -= dt;

            if (reloadTimer < 0)
                reloadTimer = 0;

            if (!Shooting) {
                if (shotSoundI == null)
                    return;

                if (shotSoundI.State == SoundState.Playing) {
                    shotSoundI.Pause();
                    game.SoundModule.Play3D(reverb, ref reverbI, Position);
                    
                }
            }
            else {
                game.SoundModule.Apply3D(Position, shotSoundI);
            }

            base.Update(dt);

            // The flash light fades by 15 per second, from 1 to 0 in about 67 ms.
            muzzelFlash -= (dt / 1000) * 15;
        }

        public override void DoLighting() {
            if (muzzelFlash > 0)
                game.Renderer.AddLight(flashPos, flashColor * muzzelFlash);
        }

        /// <summary>
        /// Pauses the loop without playing the reverb tail.
        /// </summary>
        public void Silence() {
            if (shotSoundI == null)
                return;

            if (shotSoundI.State == SoundState.Playing) {
                shotSoundI.Pause();
            }
        }
    }
}
