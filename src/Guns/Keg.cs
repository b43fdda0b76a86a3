/*
 * A carryable keg that uses the gun pickup machinery but never fires. It starts permanent. The
 * first time it falls below y = -1, it loses permanence and gets a 4000 ms groundTimer from the
 * base Gun class. Its indicator floats beside it while it lies loose and is marked dead as soon as
 * someone holds it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;
using Creed_Arena.Players;
using Creed_Arena.Actors;

namespace Creed_Arena.Guns
{
    public class Keg : Gun
    {
        public Keg(CreedArena game, Vector3 position)
            : base(game, position)
        {

        }


        /// <summary>
        /// Assumes defaults and then just customizes extras
        /// </summary>
        protected override void Init()
        {
            base.Init();

            Name = "Keg";
            value = 0;
            Permanent = true;   
            size = 1.5f;
        }

        public override void Shoot()
        {
            // do nothing
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Cleared after the base update every frame, so the keg never keeps a laser aim.
            LazerAim = false;

            // keep off the floor!
            if (Position.Y < -1 && Permanent)
            {
                Permanent = false;
                groundTimer = 4000;
            }
        }

        /// <summary>
        /// UpdateIndicator
        /// </summary>
        /// <param name="dt"></param>
        protected override void UpdateIndicator(float dt)
        {
            if (indicator == null)
                return;

            if (Owner != null)
                indicator.Dead = true;
            else
                indicator.Update(dt, Position + Vector3.Left * .3f
                    + Vector3.Up * .5f);
        }
    }
}
