/*
 * A hitscan shotgun. One shot damages every other actor inside a forward cone, scaled by how close
 * each is to the aim line and how near it is. Six jittered rays then only spawn ricochet effects
 * where they meet scene geometry. Firing also sets a muzzle flash light, which Update fades and
 * DoLighting emits while it is positive.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Creed_Arena.Players;

namespace Creed_Arena.Guns
{
    public class Shotgun : Gun
    {
        float muzzelFlash = 0;
        Vector3 flashColor = new Vector3(0.1f, 0.03f, 0);
        Vector3 flashPos;

        public override float Charge
        {
            // With firingRate 1 a full charge takes 1000 of fireTimer, so a fireTimer of 500 gives
            // 0.5. The result is capped at 1.
            get { return Math.Min(fireTimer / ((1000) / firingRate), 1); }
        }

        public Shotgun(CreedArena game, Vector3 position) : base(game, position)
        {
        }

        protected override void Init()
        {
            base.Init();

            Name = "Shotgun";
            firingRate = 1;
            value = 50;
            indicatorColor = Color.Pink;
            barrelLength = 0.6f;
            shakeAmount = 2.5f;
        }

        protected override void CreateProjectile(Ray ray)
        {
            muzzelFlash = 1;
            flashPos = ray.Position;
            // The origin is pulled back by barrelLength, so angles and distances are measured from
            // behind the muzzle.
            ray.Position -= ray.Direction * barrelLength;

            foreach (Actor actor in game.Scene.Actors)
            {
                if (actor == Owner) continue;
                Vector3 dir = Vector3.Normalize(actor.Center - ray.Position);
                float dot = Vector3.Dot(dir, ray.Direction);
                if (dot < 0.5f) continue; // 60 deg cone
                // multi falls from 1 on the aim line to 0 at the cone edge, and from 1 at the
                // origin to 0 at distance 10. An actor dead ahead at distance 5 gets multi 0.5, 75
                // damage and a force argument of 10. Anything at distance 10 or beyond is skipped.
                float multi = ((dot * 2 - 1) * (1 - Vector3.Distance(ray.Position, actor.Center) / 10));
                float damage = multi * 150;
                if (damage > 0)
                {
                    Vector3 direction = Vector3.Normalize(actor.Center - ray.Position);
                    actor.InflictDamage(damage, Owner, direction, multi * 20, false);
                    if (actor.Player is HumanPlayer)
                    {
                        ((HumanPlayer)actor.Player).Rumbler.RegisterRumble(1, damage / 100, 0, false);
                        int index = game.Players.IndexOf(actor.Player);
                        // The camera that shakes is the one at the victim's player index.
                        game.CameraControllers[index].Shake(damage / 100);
                    }
                }
            }

            // Hurray
            if (Owner.Player is HumanPlayer) ((HumanPlayer)Owner.Player).Rumbler.RegisterRumble(0.3f, 1, 0, false);

            for (int i = 0; i < 6; i++)
            {
                Ray ray2 = ray;
                // Each axis is offset by (draw - 50) * 0.005, so a draw of 90 adds 0.2.
                ray2.Direction += new Vector3((game.Random(100) - 50) * 0.005f, (game.Random(100) - 50) * 0.005f, (game.Random(100) - 50) * 0.005f);
                ray2.Direction.Normalize();
                Vector3? result = game.Scene.Collision(ray2);
                if (result.HasValue) game.Ricochet.Hit(result.Value, false);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Falls by 15 per 1000 of dt, so a flash that starts at 1 reaches 0 after about 67. It
            // keeps going negative, and DoLighting ignores negative values.
            muzzelFlash -= dt / 1000 * 15;
        }

        public override void DoLighting()
        {
            if (muzzelFlash > 0)
                game.Renderer.AddLight(flashPos, flashColor * muzzelFlash);
        }
    }
}
