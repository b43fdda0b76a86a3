/*
 * Sets up a four-way free-for-all on the Chasm level. The constructor fixes the frag limit at 20
 * with four teams. After the base setup, InternalInit adds computer opponents on teams 2 to 4, one
 * Kremlin, one Android and one Death Knight, each 30.5 units from the centre, then calls
 * GiveAllRifles. StartMatch calls KickStart after the base start, and respawns always land at one
 * of two fixed points.
 */
#region Using statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Creed_Arena.Levels;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Players;

#endregion

namespace Creed_Arena.Challenges
{
    #region Chasm challenge

    public class Chasm : Deathmatch
    {
        #region Initializaton

        public Chasm(CreedArena game) : base(game)
        {
            fragLimit = 20; // Frag limit
            TeamGame = false;
            skyName = "blue2";
            title = "Chasm of Fate";
            description = "First to 20 kills wins.";
            TeamCount = 4;
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.Chasm(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four singles", description, "chasm", this, cardShape);
        }



        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 2;
            // Kremlin
            Player player;
            // Asks the chart for one contestant name of this type; only pc[0] is used, as the CPU
            // player's name.
            string[] pc = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);
            Actor actor = new Kremlin(game, new Vector3(0, 0.1f, 30.5f), 3.2f);
            player = new CPUContestant(game, actor, 2, pc[0], 1);
            // Android
            pc = game.Chart.GetContestants(ChartItem.Type.Android, 1);
            actor = new Android(game, new Vector3(-30.5f, 0.1f, 0), 1.6f);
            player = new CPUContestant(game, actor, 3, pc[0], 1);
            // Deathknight
            pc = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 1);
            actor = new DeathKnight(game, new Vector3(30.5f, 0.1f, 0), -1.6f);
            player = new CPUContestant(game, actor, 4, pc[0], 1);

            GiveAllRifles();
        }
        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        #endregion

        public override Vector3 GetRezPos(Actor actor)
        {
            // Maps game.Random(2) to a side: 0 gives -1 and 1 gives +1, so a respawn is at x 0,
            // height 10, and z either -25 or 25.
            int side = game.Random(2) * 2 - 1;
            return new Vector3(0, 10, side * 25);
            
        }
    }
    #endregion
}
