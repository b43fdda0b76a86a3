/*
 * A keg-collecting challenge for three teams on the Kegs1 level. In single-player, InternalInit
 * gives team 1 a CPU WildCat. It adds two Android contestants on team 2 and two Kremlins on team
 * 3, and gives everyone rifles. It then places the actors on their zones, calls KickStart and
 * drops the first keg. AddKeg places each keg on a circle of radius 3 around the origin. Respawns
 * come down above the midpoint between the origin and the actor's home area.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Levels;
using Creed_Arena.Actors;
using Creed_Arena.Players;
using Creed_Arena.LevelParts;
using Creed_Arena.Guns;

namespace Creed_Arena.Challenges
{
    public class Kegs1 : Collect
    {
        public Kegs1(CreedArena game)
            : base(game)
        {
            skyName = "overcast1";

            title = "Brawl Over Barrels";
    
            description = "Collect 3 Kegs";

            TeamCount = 3;
        }

 
        public override Level GetLevel()
        {
            return new Levels.Kegs1(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {            
            return new ChallengeCard(game,
                title.ToUpper(), "collect the kegs", "3 teams of 2",
                "Get 3 kegs into your collection zone to win the challenge.",
                "kegs 1", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 1;

            Actor actor;
            Player player;    
            string[] names;

            if (!game.TwoPlayer)
            {
                names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);

                actor = new Human(game, new Vector3(0, .1f, -31),
                    0);
                new CPUContestant(game, actor, 1, names[0], 1);
            }

            // Two names are requested because two Androids index them as 0 and 1.
            names = game.Chart.GetContestants(ChartItem.Type.Android, 2);
            
            actor = new Android(game, new Vector3(-31, .1f, 0), 1.6f);
                player = new CPUContestant(game, actor, 2, names[0], 2);
            actor = new Android(game, new Vector3(-31, .1f, 1), 1.6f);
                player = new CPUContestant(game, actor, 2, names[1], 2);


            names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            
            actor = new Kremlin(game, new Vector3(0, .1f, 31), 3.2f);
                player = new CPUContestant(game, actor, 3, names[0], 2);
            actor = new Kremlin(game, new Vector3(1, .1f, 31), 3.2f);
                player = new CPUContestant(game, actor, 3, names[1], 2);

            // Rifles are handed out only after every contestant exists, so all six are armed.
            GiveAllRifles();

            StartOnZones();

            KickStart();
            AddKeg();
        }

        protected override void AddKeg()
        {
            // Random(628)/100 gives an angle from 0 to about 6.28 radians, e.g. 157 gives 1.57, a
            // quarter turn, on a circle 3 units out.
            Vector3 pos = Helper.Rot2Dir(game.Random(628) / 100f) * 3;
            new Keg(game, pos);
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Halving the home position and lifting by 7 drops the actor between the centre and
            // home. E.g. a home at (-31,0,0) gives (-15.5,7,0).
            return GetHomeAreaPos(actor) / 2 + Vector3.Up * 7;
        }
    }
}
