/*
 * Keeps 20 PlasmaBall objects in step with the base sprite slots, matched by index. AddParticle
 * claims a slot from the base and starts the ball in it. Update moves each sprite to its ball's
 * ray position, or parks it while the ball is dead.
 */
using Microsoft.Xna.Framework;

namespace Creed_Arena.Particles
{
    class PlasmaCollection : SpriteParticleCollection
    {
        PlasmaBall[] balls;

        public PlasmaCollection(CreedArena game) : base(game)
        {
            name = "plasma";
            particleCount = 20;
            balls = new PlasmaBall[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                balls[i] = new PlasmaBall(game);
                balls[i].Dead = true;
            }

        }

        public void AddParticle(Ray ray, Actor owner)
        {
            int index = base.AddParticle(ray.Position);
            // A result of -1 from the base means no slot was free, so the shot is dropped.
            if (index == - 1) return;
            balls[index].Init(ray, owner);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            for (int i = 0; i < balls.Length; i++)
            {
                if (balls[i].Dead) spriteArray[i].Position = Parked;
                else
                {
                    balls[i].Update(dt);
                    spriteArray[i].Position = balls[i].Ray.Position;
                }
            }
        }
    }
}
