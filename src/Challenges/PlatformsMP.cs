using Creed_Arena.Guns;
using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    /// <summary>
    /// Network free-for-all popularity race on Platforms: everyone starts with a rifle and the
    /// central lift rises just before play.
    /// </summary>
    public class PlatformsMP : Popularity
    {
        Lift mainLift;
        bool startedLift;

        public PlatformsMP(CreedArena game)
            : base(game)
        {
            fanTarget = 5000;
            TeamGame = false;
            title = "Who Needs Enemies";
            description = "First to 5,000 fans wins.";
            TeamCount = 4;
        }

        public override Level GetLevel()
        {
            return new Levels.Platforms(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "popularity", "four", description, "platforms", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            mainLift = ((Levels.Platforms)game.Scene.Level).MainLift;
            mainLift.Move(LiftStatus.down, 1f);
            startedLift = false;

            // Only the host arms actors, and it broadcasts each create and pickup.
            if (!game.Multiplayer.Host) return;
            foreach (Actor a in game.Scene.Actors)
            {
                Gun gun = new Rifle(game, Vector3.Zero);
                game.Multiplayer.BroadcastCreateWeapon(gun);
                a.TakeGun(gun);
                game.Multiplayer.BroadcastPickupWeapon(gun, a);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // The lift rises once, when fewer than 3 seconds of the pre-game remain.
            if (preGameTimer < 3000 && !startedLift)
            {
                startedLift = true;
                mainLift.Move(LiftStatus.goingUp, 1f);
            }
        }

        protected override void DoDynamicLighting()
        {
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            return Helper.Rot2Dir(game.Random(628) / 100f) * 24.0f + Vector3.Up * 5;
        }
    }
}
