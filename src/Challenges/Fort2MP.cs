/*
 * Sets up a two-team popularity match on the Fort2 level where the first team to the fan target
 * wins, with rifles for everyone and a brighter sky. Respawns land on a ring of radius 3 around
 * the origin. Each update adds to the normal popularity logic a push that drives any actor near
 * the centre outward and upward.
 */
using System;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class Fort2MP : Popularity
    {
        public Fort2MP(CreedArena game)
            : base(game)
        {
            skyName = "sunset8";
            title = "Dargonian Center";
            description = "First team to 10,000 fans wins.";
            TeamCount = 2;
            TeamGame = true;
            fanTarget = 10000f;
            TeamCount = 2;
        }
        public override Level GetLevel()
        {
            return new Levels.Fort2(game);
        }
        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            // The description is rebuilt from fanTarget here so the card matches the current
            // target; "N0" turns 10000 into "10,000".
            description = "First team to " + fanTarget.ToString("N0") + " fans wins.";
            return new ChallengeCard(game, title.ToUpper(), "popularity", "two", description, "fort2", this, cardShape);
        }
        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 2f;

            GiveAllRifles();
        }
        public override Vector3 GetRezPos(Actor actor)
        {
            // Dividing by 1000 maps the 0 to 6282 range onto about 0 to 6.28 radians, one full
            // turn.
            float angle = game.Random(6282) / 1000f;
            return Helper.Rot2Dir(angle) * 3f + Vector3.Up * 3f;
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            foreach (Actor actor in game.Scene.Actors)
            {
                // Only actors within 6 units of the origin horizontally and no higher than 10 get
                // pushed.
                if (Helper.DistanceXZ(actor.Position, Vector3.Zero) > 6f)
                    continue;
                if (actor.Position.Y > 10)
                    continue;

                // Adding 2.5 up before normalizing tilts the push steeply upward while keeping its
                // length fixed.
                Vector3 dir = Helper.DirectionXZ(Vector3.Zero, actor.Position) + Vector3.Up * 2.5f;
                dir.Normalize();

                // Dividing dt by 1000 treats it as milliseconds, so the push adds 15 units of
                // speed per second.
                actor.Speed += dir * 15f * dt / 1000f;
            }
        }
    }
}
