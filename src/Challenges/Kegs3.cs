/*
 * A night variant of the Sacred Kegs challenge on the Kegs3 level. GetLevel sets dark blue
 * lighting. InternalInit sets the two flinger powers, adds the same CPU Android and Kremlin teams
 * as Kegs2 with varied last arguments, and places a keg at a fixed high point. AddKegUpdate adds
 * another keg at that point whenever no keg stands near it in the horizontal plane.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class Kegs3 : Collect
    {
        /// <summary>
        /// Both AddKeg and AddKegUpdate read this point, so moving it changes where kegs appear and
        /// also where the check looks for one.
        /// </summary>
        private Vector3 kegSpawnPoint = new Vector3(0, 40, 3);

        public Kegs3(CreedArena game)
            : base(game)
        {
            skyName = "midnight";
            title = "Sacred Kegs";
            description = "Get 3 kegs into your collection zone. Kegs spawn ontop of the refinery structure.";
            TeamCount = 3;
        }

        public override Level GetLevel()
        {
            Level level = new Levels.Kegs3(game);
            // The lighting is set while the level is built. Ambient light becomes (0.045, 0.045,
            // 0.135) and the directional colour becomes (0.15, 0.15, 0.45), both tinted blue.
            ambientLight = new Vector3(3, 3, 9) / 100f * 1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(1f, 1f, 3f) / 10f * 1.5f;
            return level;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "collect the kegs", "3 teams of 2", description, "Kegs3", this, cardShape);
        }

        protected override void InternalInit()
        {          
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 0.5f;
            kegCount = 1;

            // The Kegs3 level must have at least two flingers. Their powers are set to 15 and 17.
            game.Scene.Level.Flingers[0].Power = 15f;
            game.Scene.Level.Flingers[1].Power = 17f;

            if (!game.TwoPlayer)
            {
                string[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor a0 = new Actors.Human(game, new Vector3(0, 0.1f, -31), 0);
                // Unlike Kegs2, the last CPUContestant argument differs per contestant: 0.5 here,
                // then 3, 2, 3 and 2.
                CPUContestant c0 = new CPUContestant(game, a0, 1, names[0], 0.5f);
            }

            string[] androidNames = game.Chart.GetContestants(ChartItem.Type.Android, 2);
            Actor a1 = new Actors.Android(game, new Vector3(-31, 0.1f, 0), 1.6f);
            CPUContestant c2 = new CPUContestant(game, a1, 2, androidNames[0], 3f);
            Actor a2 = new Actors.Android(game, new Vector3(-31, 0.1f, 1), 1.6f);
            CPUContestant c3 = new CPUContestant(game, a2, 2, androidNames[1], 2);

            string[] kremlinNames = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            Actor a3 = new Actors.Kremlin(game, new Vector3(0, 0.1f, 31), 3.2f);
            CPUContestant c4 = new CPUContestant(game, a3, 3, kremlinNames[0], 3f);
            Actor a4 = new Actors.Kremlin(game, new Vector3(1, 0.1f, 31), 3.2f);
            CPUContestant c5 = new CPUContestant(game, a4, 3, kremlinNames[1], 2);

            GiveAllRifles();
            StartOnZones();
            KickStart();
            AddKeg();
        }

        protected override void AddKeg()
        {
            new Guns.Keg(game, kegSpawnPoint);
        }

        protected override void AddKegUpdate(float dt)
        {
            // Every keg whose X and Z are both within 4 of the spawn point clears addKeg, whatever
            // its height. For example, a keg at (2, 0, 5) differs by 2 on each axis and blocks a
            // new keg. A keg at (5, 40, 3) is 5 off in X, so it does not block one.
            bool addKeg = true;
            foreach (Gun gun in game.Scene.Guns)
            {
                if (!(gun is Guns.Keg))
                    continue;

                if (Math.Abs(gun.Position.X - kegSpawnPoint.X) < 4f
                    && Math.Abs(gun.Position.Z - kegSpawnPoint.Z) < 4f)
                    addKeg = false;
            }

            // A new keg is added only when no keg is found near the spawn spot. If no kegs exist
            // at all, one is always added.
            if (addKeg)
                AddKeg();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Respawns are 1 unit toward -X from the home area position and 7 units up, as in
            // Kegs2.
            return GetHomeAreaPos(actor) + Vector3.Left * 1 + Vector3.Up * 7f;
        }
    }
}
