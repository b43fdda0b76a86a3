/*
 * Defines a four-team deathmatch played to 20 kills that keeps the Deathmatch rules and supplies
 * its own level, card, setup, match start and respawn position. InternalInit runs the base setup,
 * then brightens the sky and adds three CPU contestants, each taking one name from the chart for
 * its actor type and starting on a different side of the arena, before calling GiveAllRifles.
 * StartMatch calls KickStart only after the base start has run.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Creed_Arena.Actors;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class TF1 : Deathmatch
    {
        public TF1(CreedArena game)
            : base(game)
        {
            fragLimit = 20;
            skyName = "blue2";
            title = "Team Fortress";
            description = "First to 20 kills wins.";      
            TeamCount = 4;
        }

        public override Level GetLevel()
        {
            return new Levels.TF1 (game);
        }
        
        public override Challenges.ChallengeCard GetCard(Microsoft.Xna.Framework.Rectangle cardShape)
        {            
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four singles", description, "TF1", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            // Set after the base setup so this value is the one left in place.
            game.Scene.SkyDome.Brightness = 2;
        
            Actor actor; Player player;
            string[] names;

            // Only names[0] is read, so the chart must return at least one name.
            names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);            
            // The three contestants start 30.5 units from the centre on the +Z, -X and +X sides,
            // each with its own last argument (3.2, 1.6, -1.6).
            actor = new Kremlin(game, new Vector3(0.0f, 0.1f, 30.5f), 3.2f);            
            player = new CPUContestant(game, actor, 2, names[0], 1);

            names = game.Chart.GetContestants(ChartItem.Type.Android, 1);
            actor = new Android(game, new Vector3(-30.5f, 0.1f, 0.0f), 1.6f);
            player = new CPUContestant(game, actor, 3, names[0], 1);

            names = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 1);
            actor = new DeathKnight(game, new Vector3(30.5f, 0.1f, 0.0f), -1.6f);
            player = new CPUContestant(game, actor, 4, names[0], 1);

            GiveAllRifles();
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart ();
        }
        
        public override Vector3 GetRezPos(Actor actor)
        {
            int side;
            // side is either -1 or 1, so respawns happen at z = -25 or z = +25, 10 units up.
            side = (game.Random(2) * 2) - 1;
            return new Vector3(0, 10, side * 25);
        }
    }
}
