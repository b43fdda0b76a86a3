/*
 * A deathmatch challenge on the Cargo level where two WildCat contestants race to 25 frags while
 * dinos roam. InternalInit adds a CPU rival when only one human plays, or puts the second human on
 * team 2. It then gives a shotgun to every actor already in the scene and spawns five dinos on
 * team 3. Respawns are refused until the match has started. KickStart runs when the match starts
 * or as soon as the second player's life drops below 100.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Levels;
using Creed_Arena.Players;
using Creed_Arena.Actors;
using Creed_Arena.Guns;

namespace Creed_Arena.Challenges
{
    public class Cargo : Deathmatch
    {
        public Cargo(CreedArena game)
            : base(game)
        {
            fragLimit = 25;

            skyName = "blue2";
					
            title = "Thrill of the Hunt";
					
            description = "Kill 25 dinos before your opponent";

            TeamCount = 2;
            TeamGame = false;
        }

        public override Level GetLevel()
        {
            return new Levels.Cargo(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game,
                title.ToUpper(), "hunting", "two vs the rest",
                "Kill 25 dinos before a fellow WildCat. You'll be hunting with shotguns, so have fun!",
                "cargo", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            if (!game.TwoPlayer)
            {
                string[] contestants = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);

                Actor actor = new Actors.Human(game, new Vector3(0, .1f, -30),
                   0);
                CPUContestant player = new CPUContestant(game, actor, 2, contestants[0], 3);
            }
            else
                game.Players[1].Team = 2;

            // Uses the name of whoever is at index 1 in game.Players, the CPU rival or the second
            // human.
            description = "Kill 25 dinos before " + game.Players[1].Name + " does";

            // This runs before the dinos are created, so only the contestants receive shotguns.
            foreach (Actor a in game.Scene.Actors)
            {
                a.TakeGun(new Creed_Arena.Guns.Shotgun(game, Vector3.Zero));
            }

            // a bunch of dinos running about
            for (int i = 0; i < 5; i++)
            {
                // Uses i/6 of a full turn for i from 0 to 4. That fills five of six evenly spaced
                // slots (0°, 60° … 240°) and leaves the 300° slot empty.
                float theta = (float)i / 6 * 6.2831855f;

                // Each dino starts 27 units from the origin, opposite its heading, and 4 units up.
                Vector3 position = -Helper.Rot2Dir(theta) * 27 + Vector3.Up * 4;

                Actor actor = new Actors.Dino(game, position, theta);
                Player player = new Players.Dino(game, actor, 3);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Damaging the rival starts the match early.
            if (!started && game.Players[1].Actor.Life < 100)
                KickStart();
        }

        protected override Gun ChooseRandomWeapon()
        {
            return game.Scene.GetRecycledGun<Guns.Launcher>();
        }

        public override Gun GetStartGun()
        {
            return game.Scene.GetRecycledGun<Shotgun>();
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        public override void Draw()
        {
            base.Draw();
            game.HUD.DrawPlayerHUD(1);
        }

        public override bool PermissionToRez(Player player, float rezTimer)
        {
            if (!started) return false;
            return base.PermissionToRez(player, rezTimer);
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // The spawn point is a random spot on a square centred on the origin by the -15
            // offset, dropped from height 10.
            return new Vector3(game.Random(30) - 15, 10, game.Random(30) - 15);
        }
    }
}
