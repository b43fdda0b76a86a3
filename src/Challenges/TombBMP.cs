/*
 * Sets up a two-team deathmatch to 30 frags on the Tomb level under the same dim blue night
 * lighting as Moon Palace. GetLevel sets the lights, InternalInit dims the sky and hands out
 * rifles, and actors respawn at random points on a ring.
 */
using System;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class TombBMP : Deathmatch
    {
        public TombBMP(CreedArena game)
            : base(game)
        {
            skyName = "midnight";
            title = "Tomb of Karthus";
            description = "Team deathmatch. First team to 30 frags wins.";
            TeamGame = true;
            TeamCount = 2;
            fragLimit = 30;
        }

        public override Level GetLevel()
        {
            Level lvl = new Creed_Arena.Levels.Tomb(game);

            // These are the same ambient, direction and colour values as the Palace challenge: a
            // dark blue tint raised by half.
            ambientLight = new Vector3(0.03f, 0.03f, 0.09f) * 1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(0.1f, 0.1f, 0.3f) * 1.5f;
            

            return lvl;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            // Rebuilt from fragLimit so the card text follows any change to the limit.
            description = "Team deathmatch. First team to " + fragLimit + " frags wins.";
            return new ChallengeCard(game, title.ToUpper(), "team deathmatch", "two", description, "TombB", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 0.5f;

            GiveAllRifles();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // The random value over 100 is used as an angle for Helper.Rot2Dir, so 157 gives 1.57.
            // The actor is placed 24 units out along that direction and 5 units up.
            return Helper.Rot2Dir(game.Random(628) / 100f) * 24.0f + Vector3.Up * 5;
        }
    }
}
