#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Actors;
#endregion

namespace Creed_Arena.Guns
{
    public class PlasmaCannon : Gun
    {
        // amount of time for plasma ray to be fired
        private const float rayTime = 700;
        public override float Charge
        {
            // Charge goes from 0 to 1 over rayTime milliseconds of holding the trigger. Example:
            // 350 ms gives 0.5.
            get { return Math.Min(holdTimer / rayTime, 1) ; }
        }

        // muzzel flash
        private float muzzelFlash = 0;
        private Vector3 flashColor = new Vector3(.03f, 0, .8f);
        // flash position
        private Vector3 flashPos;

        // time we've been holding the trigger
        private float holdTimer = 0;
        // \ 0 = not holding
        // \ 1 = waiting for one frame to see if weve released
        // \ 2 = have had trigger held for atleast one frame
        private int holding = 0;

        // do we shoot a plasma ray
        private bool shootRay = false;
        private SoundEffect rayShot;
        private SoundEffect ballShot;
        private SoundEffectInstance rayShotI;



        /// <summary>
        /// The base shot sound is saved as the ball sound, because Update later overwrites
        /// shotSound with the ray sound.
        /// </summary>
        public PlasmaCannon(CreedArena game, Vector3 position)
            : base(game, position) { ballShot = shotSound; }

        protected override void Init()
        {
            base.Init();
            Name = "PlasmaCannon";
            firingRate = 5f;

            value = 60;

            rayShot = game.Content.Load<SoundEffect>("Sounds/PlasmaRay");

            indicatorColor = Color.LightBlue;

            shakeAmount = 0;


        }

        /// <summary>
        /// Shoot the gun
        /// </summary>

        public override void Shoot()
        {
            // Shoot only marks the trigger as held; the real shot is fired in Update after the
            // trigger is released.
            holding = 2;
            shooting = 2;
        }

        public override void NoShoot()
        {
            base.NoShoot();
            holding = 0;
            // Update(0) runs the release logic at once, so the shot fires on the same call as the
            // release.
            Update(0);

        }

        /// <summary>
        /// Create a particle or plasma ray
        /// </summary>
        /// <param name="ray"></param>
        protected override void CreateProjectile(Ray ray)
        {
            // either shoot a plasma ray or a ball of plasma
            if (shootRay) // firing plasma ray
            {
                game.ParticleManager.AddPlasmaRay(ray, Owner);

                game.SoundModule.Play3D(rayShot, ref rayShotI, Position);
                if (Owner != null && Owner.Player is Players.HumanPlayer)
                {
                    ((Players.HumanPlayer)Owner.Player).Rumbler.RegisterRumble(1, .7f, 1, true);

                    // The camera index is taken from the player's position in game.Players, so the
                    // two lists have to stay in the same order.
                    int playerIndex = game.Players.IndexOf(Owner.Player);
                    game.CameraControllers[playerIndex].Shake(.05f);
                }
            }
            else // firing plasma ball
            {
                game.ParticleManager.AddPlasmaBall(ray, Owner);

                if (Owner != null && Owner.Player is Players.HumanPlayer)
                    ((Players.HumanPlayer)Owner.Player).Rumbler.RegisterRumble(.1f, .2f, 1, false);
            }


            // A ray flash starts four times brighter than a ball flash and fades at the same rate,
            // so it lasts four times as long.
            if (shootRay)
                muzzelFlash = 4;
            else
                muzzelFlash = 1;

            // set flash position
            flashPos = ray.Position;
        }

        /// <summary>
        /// Update the gun
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            base.Update(dt);

            // The flash fades 15 units per second. Example: a ball flash at 1 is gone after about
            // 67 ms.
            muzzelFlash -= dt / 1000 * 15;

            // see if we are holding the trigger down - if we are not set the sound to be the shot sound
            if (holding > 0)
                holdTimer += dt;
            else if (holdTimer > 0)
            {
                if (Owner != null)
                {
                    // see if we fire a ray or a ball
                    if (holdTimer > rayTime)
                    {
                        shootRay = true;
                        shotSound = rayShot;
                        shakeAmount = 8;
                    }
                    else
                    {
                        shootRay = false;
                        shotSound = ballShot;
                        shakeAmount = 0;
                    }

                    // With no owner the charge is thrown away and nothing is fired.
                    base.Shoot();
                }
                holdTimer = 0;
            }



            // A held trigger sets holding to 2 and each update subtracts one, so the hold counts
            // as released if Shoot is not called again within two updates.
            holding--;
            if (holding < 0)
                holding = 0;
        }

        public override void DoLighting()
        {
            if(muzzelFlash > 0)
                game.Renderer.AddLight(flashPos, flashColor * muzzelFlash);
        }
    }
}
