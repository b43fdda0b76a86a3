/*
 * Sets up a 25-frag deathmatch on the Cargo level. Every actor already in the scene gets a
 * shotgun, and five dinos are spawned on a ring. Nobody can respawn until the match has started.
 * The match starts through StartMatch, or earlier once the actor of game.Players[1] drops below
 * 100 life.
 */
using System;
using Creed_Arena.Levels;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Microsoft.Xna.Framework;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class CargoMP : Deathmatch
    {
        public CargoMP(CreedArena game) : base(game)
        {
            fragLimit = 25;
            skyName = "blue2";
            title = "Thrill of the Hunt";
            description = "Kill 25 dinos before your opponent";
        }

        public override Level GetLevel()
        {
            return new Levels.Cargo(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "hunting", "two vs the rest", "Kill 25 dinos before a fellow WildCat. You'll be hunting with shotguns, so have fun!", "cargo", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            // With no second human, a CPU WildCat is created at z = -30 and named with the first
            // contestant the chart returns.
            if (!game.TwoPlayer)
            {
                string[] name = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor a = new Human(game, new Vector3(0, 0.1f, -30), 0);
                Player player = new CPUContestant(game, a, 2, name[0], 3);
            }

            // This runs after the optional CPU contestant is built, so game.Players[1] must exist
            // by now. Its name replaces the generic description set in the constructor.
            description = "Kill 25 dinos before " + game.Players[1].Name + " does";

            // Only actors that exist at this point are armed. The dinos below are constructed
            // after this loop, so it gives them no shotgun.
            foreach (Actor a in game.Scene.Actors)
            {
                a.TakeGun(new Shotgun(game, Vector3.Zero));
            }
            
            {
                Actor a;

                // Angles are c/6 of a full turn, so the five dinos sit at 0°, 60°, 120°, 180° and
                // 240° on a circle of radius 27, four units up. The 300° slot is never filled.
                for (int c = 0; c < 5; c++)
                {
                    float rad = c / 6f * (float)Math.PI * 2;
                    Vector3 pos = -Helper.Rot2Dir(rad) * 27;
                    pos += Vector3.Up * 4;
                    a = new Actors.Dino(game, pos, rad);
                    Player p = new Players.Dino(game, a, 3);
                }
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Damage to the second player's actor before the start kicks the match off early; once
            // started is set, this check stops firing.
            if (!started && game.Players[1].Actor.Life < 100)
            {
                KickStart();
            }
        }

        protected override Gun ChooseRandomWeapon()
        {
            return game.Scene.GetRecycledGun<Launcher>();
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

        /// <summary>
        /// Every respawn is refused until the match has started; after that, Deathmatch's rules
        /// decide.
        /// </summary>
        public override bool PermissionToRez(Player player, float rezTimer)
        {
            if (!started)
                return false;

            return base.PermissionToRez(player, rezTimer);
        }

        /// <summary>
        /// If Random(n) yields 0..n-1, respawns drop from height 10 at x in -28..27 and z in
        /// -24..23.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor)
        {
            return new Vector3(game.Random(56) - 28, 10, game.Random(48) - 24);
        }
    }
}
