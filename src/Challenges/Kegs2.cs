/*
 * A three-team Collect challenge on the Kegs2 level. Team 2 is two CPU Androids and team 3 is two
 * CPU Kremlins. Team 1 gains a CPU WildCat only outside two-player mode. Each CPUContestant gets 2
 * as its last argument. After setup it hands out rifles, puts teams on their zones, calls
 * KickStart and places one keg. Kegs are created locally, with no host check or broadcast.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class Kegs2 : Collect
    {
        public Kegs2(CreedArena game)
            : base(game)
        {
            skyName = "blue2";
            title = "Sacred Kegs";
            description = "Get 3 kegs into your collection zone.";
            TeamCount = 3;
        }

        public override Level GetLevel()
        {
            return new Levels.Kegs2(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "collect the kegs", "3 teams of 2", description, "kegs 2", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 1.5f;

            if (!game.TwoPlayer)
            {
                // GetContestants results are indexed directly, so the chart must return at least
                // as many names as are requested.
                string[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor a0 = new Actors.Human(game, new Vector3(0, 0.1f, -31), 0);
                CPUContestant c0 = new CPUContestant(game, a0, 1, names[0], 2f);
            }

            string[] androidNames = game.Chart.GetContestants(ChartItem.Type.Android, 2);
            // Each team's pair stands 1 unit apart on its own side: Androids at x = -31 with
            // rotation 1.6, and Kremlins at z = 31 with rotation 3.2.
            Actor a1 = new Actors.Android(game, new Vector3(-31, 0.1f, 0), 1.6f);
            CPUContestant c2 = new CPUContestant(game, a1, 2, androidNames[0], 2f);
            Actor a2 = new Actors.Android(game, new Vector3(-31, 0.1f, 1), 1.6f);
            CPUContestant c3 = new CPUContestant(game, a2, 2, androidNames[1], 2f);

            string[] kremlinNames = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            Actor a3 = new Actors.Kremlin(game, new Vector3(0, 0.1f, 31), 3.2f);
            CPUContestant c4 = new CPUContestant(game, a3, 3, kremlinNames[0], 2f);
            Actor a4 = new Actors.Kremlin(game, new Vector3(1, 0.1f, 31), 3.2f);
            CPUContestant c5 = new CPUContestant(game, a4, 3, kremlinNames[1], 2f);

            GiveAllRifles();
            StartOnZones();
            KickStart();
            AddKeg();
        }

        protected override Vector3 GetWeaponPlacementPos()
        {
            // Weapons appear 7 units up, at a random angle scaled by 3 around the origin.
            return Helper.Rot2Dir(game.Random(628) / 100f) * 3 + Vector3.Up * 7;
        }

        protected override void AddKeg()
        {
            // The keg starts 1 unit up, at a random angle scaled by 3 around the origin.
            Vector3 spawnPos = Helper.Rot2Dir(game.Random(628) / 100f) * 3 + Vector3.Up;
            new Guns.Keg(game, spawnPos);
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Vector3.Left is -X, so respawns sit 1 unit toward -X from the home area position and
            // 7 units up.
            return GetHomeAreaPos(actor) + Vector3.Left * 1 + Vector3.Up * 7f;
        }
    }
}
