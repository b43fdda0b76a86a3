/*
 * A particle that flies along a ray. Init finds once where the ray meets scenery and keeps a
 * 0.2-unit sphere there. Each Update moves it by speed times elapsed milliseconds and checks that
 * step against the hit boxes of live actors other than its owner, then against the scenery sphere.
 * A hit moves it to the impact point and calls Die, which sets deadNext, so Dead is set on the
 * next update. It also expires after 80 units of travel. Subclasses change velocity and damage and
 * override the damage, scenery and death hooks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Creed_Arena.Players;

namespace Creed_Arena
{
    public class Projectile : Particle
    {
        public Ray Ray;
        BoundingSphere? end;
        protected Actor owner;
        protected bool deadNext;
        float totalTravel;

        protected float velocity = 120;
        protected float damage = 10;

        public Projectile(CreedArena game)
            : base(game)
        {           
        }

        public virtual void Init(Ray ray,Actor owner)
        {            
            this.owner = owner;
            Ray = ray;
            // end is where the ray meets scenery, or null when it meets none.
            Vector3? collision = game.Scene.Collision(ray);
            // The scenery point is found only here, so scenery that changes during flight is not
            // re-tested.
            end = null;
            if (collision.HasValue)
                end = new BoundingSphere(collision.Value, 0.2f);

            totalTravel = 0.0f;
            Dead = false;
            deadNext = false;
        }

        protected virtual void InflictDamage(Actor actor)
        {
            actor.InflictDamage(damage, owner);

            if (actor.Player is HumanPlayer)
                ((HumanPlayer)actor.Player).Rumbler.RegisterRumble(0.1f, 0.2f, 1.0f);
        }

        /// <summary>
        /// Checks for direct collision with body hit boxes& scenery triangles
        /// </summary>        
        public override void Update(float dt)
        {
            if (deadNext)
            {
                Dead = true;
            }
            else
            {
                // dt is in milliseconds, so speed 120 over 16 ms moves 1.92 units, and that is its
                // true length only if Ray.Direction is unit length.
                Vector3 move = Ray.Direction * velocity * (dt / 1000.0f);
                float frameVelocity = move.Length();

                // Distances are measured from the current Ray.Position, so the sphere distance
                // shrinks each frame as the position advances.
                float? collision = end.HasValue ? Ray.Intersects(end.Value) : null;
                // Only hits within this frame's travel count, so the projectile cannot pass
                // through between frames. An actor is hit only before the scenery, so an actor
                // behind the wall on this frame is never hit.
                float reach = collision != null && collision < frameVelocity ? collision.Value : frameVelocity;

                foreach (Actor a in game.Scene.Actors)
                {
                    if (a.Dead) continue;
                    if (a == owner) continue;
                    float? hit = Ray.Intersects(a.BodyHitBox);
                    if (hit != null && hit < reach)
                    {
                        InflictDamage(a);
                        // The ray start is moved to the hit point so Die and any override see the
                        // impact position.
                        Ray.Position += Ray.Direction * hit.Value;
                        Die(Ray.Position);
                        return;
                    }
                }

                if (collision != null && collision < frameVelocity)
                {
                    Ray.Position += Ray.Direction * collision.Value;
                    Die(Ray.Position);
                    HitScenery(end.Value.Center);

                    return;
                }

                Ray.Position += move;
                totalTravel += frameVelocity;
                // At 120 units per second and 16 ms frames, the 80-unit limit is passed after
                // about 42 frames.
                if (totalTravel > 80.0f)
                    deadNext = true;
            }
        }

        protected virtual void HitScenery(Vector3 position)
        {

        }

        protected virtual void Die(Vector3 pos)
        {
            // Dead is only set on the following update, which keeps the projectile at the impact
            // point for one more frame.
            deadNext = true;
        }
    }

}
