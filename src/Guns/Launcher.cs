/*
 * A rocket launcher with a firing rate of 0.4 that hands its rockets to the particle manager and
 * plays no firing sound of its own. FastTrack is a one-shot value passed to the next rocket and
 * reset to 0 after each shot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;
using Creed_Arena.Players;

namespace Creed_Arena.Guns
{
    public class Launcher : Gun
    {
        public float FastTrack = 0;

        public Launcher(CreedArena game, Vector3 position)
            : base(game, position)
        {

        }

        public override float Charge
        {
            get
            {
                // Charge compares fireTimer with the 1000/0.4 = 2500 ms interval, capped at 1,
                // e.g. 1250 ms gives 0.5.
                return System.Math.Min(fireTimer / (1000 / firingRate), 1);
            }
        }

        /// <summary>
        /// Assumes defaults and then just customizes extras
        /// </summary> 
        protected override void Init()
        {
            base.Init();

            Name = "Launcher";
            firingRate = 0.4f;
            value = 100;
            indicatorColor = Color.Yellow;
            shakeAmount = 0;
        }
         
        protected override void CreateProjectile(Ray ray) 
        {
            game.ParticleManager.AddRocket(ray, Owner, FastTrack);
            FastTrack = 0;

            if (Owner.Player is HumanPlayer)
                ((HumanPlayer)Owner.Player).Rumbler.RegisterRumble(.5f, .2f, -1);
        }
        /// <summary>
        /// Empty, so firing plays no sound from this class.
        /// </summary>
        protected override void PlaySound() { }

       
    }
}
