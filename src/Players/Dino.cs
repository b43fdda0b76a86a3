using Microsoft.Xna.Framework;

namespace Creed_Arena.Players
{
    /// <summary>
    /// CPU dino: after the kick-start it chases its attacker or the closest enemy and bites it at
    /// close range; it goes around walls and jumps onto ledges.
    /// </summary>
    public class Dino : CPUPlayer
    {
        float timer;

        public Dino(CreedArena game, Actor actor, int team)
            : base(game, actor, team)
        {
            mode = "wait";
        }

        public override void Update(float dt)
        {
            if (mode == "wait" || game.Challenge.Finished)
            {
                actor.WantedMoveDirection = Vector3.Zero;
                return;
            }

            base.Update(dt);
            if (actor.Dead) return;

            if (mode == "kickstart")
            {
                if (KickStartUpdate()) mode = "chase";
            }
            else if (mode == "go_around")
            {
                if (GoAroundUpdate(dt)) mode = "chase";
            }
            else if (mode == "bite")
            {
                // Stand still through the bite, then pause (shorter at higher difficulty).
                actor.WantedMoveDirection = Vector3.Zero;
                timer += dt;
                if (timer > 600 + 600 / difficulty)
                {
                    actor.Action("idle");
                    mode = "chase";
                }
            }
            else Chase();
        }

        void Chase()
        {
            if (LastAggressor != null && (LastAggressor.Dead || LastAggressor.Player.Team == Team)) LastAggressor = null;
            float dist;
            target = LastAggressor ?? FindClosestTarget(out dist);

            if (target == null)
            {
                // Nobody to hunt: wander, turning away from walls.
                actor.SetMoveSpeed("walk");
                actor.WantedMoveDirection = Helper.Rot2Dir(actor.Rotation + (actor.BodyBlock || barrierBlock ? 0.3f : 0));
                if (actor.FootBlock) actor.Action("jump");
                return;
            }

            actor.SetMoveSpeed("run");
            Vector3 dir = Helper.DirectionXZ(actor.Position, target.Position);
            if (dir == Vector3.Zero) dir = Helper.Rot2Dir(actor.Rotation);
            dist = Helper.DistanceXZ(actor.Position, target.Position);

            if (dist < 2.2f && System.Math.Abs(target.Position.Y - actor.Position.Y) < 1.5f)
            {
                actor.WantedMoveDirection = dir;
                // Bite once it faces the target: the bite lands 1.5 ahead, within 1 of the target.
                if (Vector3.Dot(Helper.Rot2Dir(actor.Rotation), dir) > 0.8f)
                {
                    ((Actors.Dino)actor).Target = target;
                    actor.Action("bite");
                    mode = "bite";
                    timer = 0;
                }
                return;
            }

            actor.WantedMoveDirection = dir;
            if (actor.BodyBlock || barrierBlock) StartGoAround(target.Position, dir);
            else if (actor.FootBlock) actor.Action("jump");
        }
    }
}
