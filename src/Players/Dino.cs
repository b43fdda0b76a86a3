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
                m.WantedMoveDirection = Vector3.Zero;
                return;
            }

            base.Update(dt);
            if (m.Dead) return;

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
                m.WantedMoveDirection = Vector3.Zero;
                timer += dt;
                if (timer > 600 + 600 / difficulty)
                {
                    m.Action("idle");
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
                m.SetMoveSpeed("walk");
                m.WantedMoveDirection = Helper.Rot2Dir(m.Rotation + (m.BodyBlock || barrierBlock ? 0.3f : 0));
                if (m.FootBlock) m.Action("jump");
                return;
            }

            m.SetMoveSpeed("run");
            Vector3 dir = Helper.DirectionXZ(m.Position, target.Position);
            if (dir == Vector3.Zero) dir = Helper.Rot2Dir(m.Rotation);
            dist = Helper.DistanceXZ(m.Position, target.Position);

            if (dist < 2.2f && System.Math.Abs(target.Position.Y - m.Position.Y) < 1.5f)
            {
                m.WantedMoveDirection = dir;
                // Bite once it faces the target: the bite lands 1.5 ahead, within 1 of the target.
                if (Vector3.Dot(Helper.Rot2Dir(m.Rotation), dir) > 0.8f)
                {
                    ((Actors.Dino)m).Target = target;
                    m.Action("bite");
                    mode = "bite";
                    timer = 0;
                }
                return;
            }

            m.WantedMoveDirection = dir;
            if (m.BodyBlock || barrierBlock) StartGoAround(target.Position, dir);
            else if (m.FootBlock) m.Action("jump");
        }
    }
}
