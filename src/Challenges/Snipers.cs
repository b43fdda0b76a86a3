/*
 * Turns a deathmatch into a four-way free-for-all to 20 frags under dim blue night lighting, and
 * limits every weapon source to rocket launchers and plasma cannons. InternalInit adds two CPU
 * contestants and arms each actor then in game.Scene.Actors with one of the two guns. GetStartGun
 * supplies the guns for both starting loadouts and random pickups. GetRezPos drops respawning
 * actors from a height of 30 over one of three points.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class Snipers : Deathmatch 
    {
        public Snipers(CreedArena game) : base(game)
        {
            // The description and the card text both repeat this limit of 20, so change them
            // together.
            fragLimit = 20;
            TeamGame = false;
            skyName = "midnight";
            title = "Death from Afar";
            description = "First to 20 kills wins.";
            TeamCount = 4;
        }

        public override Level GetLevel()
        {
            Level level = new Creed_Arena.Levels.Snipers(game);
            // A blue-weighted ambient scaled by 1.5 gives (0.045, 0.045, 0.135). Like the
            // directional light below, it is set as a side effect of building the level.
            ambientLight = new Vector3(0.03f, 0.03f, 0.09f) * 1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(0.1f, 0.1f, 0.3f) * 1.5f;
            return level;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "4 singles", "First to 20 kills. Rocket launchers and plasma cannons.", "Snipers", this, cardShape);
        }

        protected override void InternalInit()
        {
            // Base initialisation runs first, so the brightness set next replaces whatever the
            // base set.
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 0.5f;
            //Adding characters
            Actor actor;
            CPUContestant player;

            // Only one name is requested, so only contestants[0] is valid.
            string[] contestants = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);
            actor = new Kremlin(game, new Vector3(0.0f, 0.1f, 30.5f), 3.2f);
            player = new CPUContestant(game, actor, 2, contestants[0], 1f);

            contestants = game.Chart.GetContestants(ChartItem.Type.Android, 1);
            actor = new Android(game, new Vector3(-30.5f, 0.1f, -0.0f), 1.6f);
            player = new CPUContestant(game, actor, 3, contestants[0], 1f);

            //Give every one a long distance weapon
            foreach (Actor a in game.Scene.Actors)
            {
                Gun g;
                if (game.Random(2) == 0)
                    g = new Launcher(game, Vector3.Zero);
                else
                    g = new PlasmaCannon(game, Vector3.Zero);
                a.TakeGun(g);
            }
            
        }

        /// <summary>
        /// Any random weapon choice goes through GetStartGun, so it draws from the same two guns.
        /// </summary>
        protected override Gun ChooseRandomWeapon()
        {
            return GetStartGun();
        }

        public override Gun GetStartGun()
        {
            Gun g;
            // Unlike InternalInit, which builds new guns, this takes the guns from the scene's
            // recycled pool.
            if (game.Random(2) == 0)
                g = game.Scene.GetRecycledGun<Launcher>();
            else
                g = game.Scene.GetRecycledGun<PlasmaCannon>();
            return g;
        }


        /// <summary>
        /// Returns false for every gun.
        /// </summary>
        public override bool GunLinger(Gun gun)
        {
            return false;
        }


        protected override void StartMatch()
        {
            base.StartMatch();
            // KickStart runs only after the base match start has finished.
            KickStart();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            Vector3 pos;
            // The default branch catches any value other than 0 or 1.
            switch (game.Random(3))
            {
                case 0: 
                    pos = new Vector3(-23f, 30f, 0);
                    break;
                case 1:
                    pos = new Vector3(17f, 30f, 17f);
                    break;
                default:
                    pos = new Vector3(17f, 30f, -17f);
                    break;
            }
            // This adds a horizontal jitter of game.Random(4) - 2 on x and z. For example, rolls
            // of 3 and 0 move (17, 30, 17) to (18, 30, 15).
            pos += new Vector3(game.Random(4) - 2, 0f, game.Random(4) - 2);
            return pos;
        }
    }
}
