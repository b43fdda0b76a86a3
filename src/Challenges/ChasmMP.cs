/*
 * A four-team deathmatch with no shared teams on the Chasm level, won at 20 frags. After the base
 * setup it brightens the sky dome and calls GiveAllRifles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Challenges
{
    public class ChasmMP : Deathmatch
    {
        public ChasmMP(CreedArena game)
            : base(game)
        {
            fragLimit = 20;
            TeamGame = false;
            TeamCount = 4;
            skyName = "blue2";
            title = "Chasm of Fate";
            description = "First to 20 kills wins.";
        }

        public override Level GetLevel()
        {
            return new Levels.Chasm(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four", description, "chasm", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 2f;
            GiveAllRifles();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Random(2) is 0 or 1, so side is -1 or +1. The respawn point is at height 10 on z =
            // -23 or z = 23, with x = Random(10) - 5, for example -5 when Random(10) returns 0.
            int side = game.Random(2) * 2 - 1;
            return new Vector3(game.Random(10) - 5, 10, side * 23);
        }

    }
}
