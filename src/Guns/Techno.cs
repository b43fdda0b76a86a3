/*
 * A gun that emits a bullet particle on every second shot. Each shot also sets a muzzle light of
 * color (0.1, 0.03, 0), which fades a little each frame in Update.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Creed_Arena.Guns
{
    public class Techno : Gun
    {
        /// <summary>
        /// Counts CreateProjectile calls. Bullets are added on counts 0, 2, 4, so shots 1, 3 and 5
        /// fire while shots 2, 4 and 6 only flash.
        /// </summary>
        int shotCount;
        float muzzelFlash;
        Vector3 flashPos;
        Vector3 flashColor = new Vector3(0.1f, 0.03f, 0);

        public Techno(CreedArena game, Vector3 position)
            : base(game, position)
        {
            firingRate = 2;
        }

        protected override void Init()
        {
            Name = "TechnoGun";
            firingRate = 10;
        }

        protected override void CreateProjectile(Ray ray)
        {
            if (shotCount % 2 == 0)
            {
                game.ParticleManager.AddBullet(ray, Owner);
            }

            shotCount++;

            muzzelFlash = 1;
            flashPos = ray.Position;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Falls by 15 per 1000 units of dt, so from 1 it goes dark once dt sums past about
            // 66.7. The light is added only while the value stays positive.
            muzzelFlash -= dt / 1000f * 15;

            if (muzzelFlash > 0)
            {
                game.Renderer.AddLight(flashPos, flashColor * muzzelFlash);
            }
        }
    }
}
