/*
 * Sets up a two-team deathmatch challenge. The constructor fixes the limits and text. InternalInit
 * spawns the CPU contestants, gives every actor in the scene a shotgun and places one Launcher
 * marked Permanent. The overrides set the start gun, always return false for weapon decisions and
 * gun lingering, and give each team its own respawn point. StartMatch runs the base setup before
 * calling KickStart.
 */
using System;
using Microsoft.Xna.Framework;
using Creed_Arena.Levels;
using Creed_Arena.Guns;
using Creed_Arena.Players;
using Creed_Arena.Actors;

namespace Creed_Arena.Challenges
{
    public class TF4 : Deathmatch
    {
        public TF4(CreedArena game) : base(game)
        {
            // The 40-kill limit matches the rule text on the challenge card.
            fragLimit = 40;
            TeamGame = true;
            skyName = "blue2";
            title = "Roaming Rocket";
            description = "First to 20 kills wins.";
            TeamCount = 2;
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.TF4(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "team deathmatch", "3 vs 3", 
                "First team to 40 kills. Default weapon is shotgun, and 1 launcher will remain in the level.", "TF4", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 2.0f;

            Actor actor;
            CPUContestant player;

            // Outside two-player mode an extra team-1 CPU contestant is built from wildcats[1].
            // wildcats[0] always gets one.
            string[] wildcats = game.Chart.GetContestants(ChartItem.Type.WildCat, 2);
            if (!game.TwoPlayer)
            {
                actor = new Human(game, new Vector3(0, 3, 31), 3.1f);
                player = new CPUContestant(game, actor, 1, wildcats[1], 1);
                player.NoSupport = true;
            }
            actor = new Human(game, new Vector3(1.3f, 3, 29.5f), 3.1f);
            player = new CPUContestant(game, actor, 1, wildcats[0], 1);
            player.NoSupport = true;

            // Team 2 always gets three CPU DeathKnights, spread across x = -1, 0 and 1 at the far
            // end, z = -30.5.
            string[] knights = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 3);
            actor = new DeathKnight(game, new Vector3(-1, 3, -30.5f), 3.2f);
            player = new CPUContestant(game, actor, 2, knights[0], 1);
            player.NoSupport = true;
            actor = new DeathKnight(game, new Vector3(0, 3, -30.5f), 3.2f);
            player = new CPUContestant(game, actor, 2, knights[1], 1);
            player.NoSupport = true;
            actor = new DeathKnight(game, new Vector3(1, 3, -30.5f), 3.2f);
            player = new CPUContestant(game, actor, 2, knights[2], 1);
            player.NoSupport = true;

            // This moves whichever actors hold the first two slots of the scene list, after
            // base.InternalInit and the spawns above, to either side of x = 0 at z = 31.
            game.Scene.Actors[0].Move(new Vector3(-1, 3, 31), 3.1f);
            game.Scene.Actors[1].Move(new Vector3(+1, 3, 31), 3.1f);

            // Every actor in the scene gets a shotgun here, including the ones created above.
            foreach (Actor act in game.Scene.Actors)
            {
                act.TakeGun(new Shotgun(game, Vector3.Zero));
            }

            // The launcher goes at the centre of the level, raised to y = 10.
            Gun gun = new Launcher(game, new Vector3(0, 10, 0));
            gun.Permanent = true;
        }

        protected override bool WeaponDecision(float dt)
        {
            return false;
        }

        /// <summary>
        /// The start gun comes from the scene's recycled pool instead of being constructed here.
        /// </summary>
        public override Gun GetStartGun()
        {
            return (Shotgun)game.Scene.GetRecycledGun<Shotgun>();
        }

        public override bool GunLinger(Gun gun)
        {
            return false;
        }

        /// <summary>
        /// KickStart runs only after the base StartMatch has finished its own setup.
        /// </summary>
        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        /// <summary>
        /// Team 1 respawns at z = +20 and every other team at z = -20. Both points are closer to
        /// the centre than the starting spots near z = ±30.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor)
        {
            int team = actor.Player.Team;

            if (team == 1)
                return new Vector3(0, 5, 20);
            else
                return new Vector3(0, 5, -20);
        }
    }
}
