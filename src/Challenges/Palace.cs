/*
 * A team popularity challenge on the Palace level, won by the first team to 10,000 fans. GetLevel
 * builds the level and sets dim blue night lighting. InternalInit fills teams 1, 3 and 4, adding
 * team 1's CPU partner only in single-player. It gives every actor present a random rifle or
 * lightning gun, then adds two trolls on team 2, so the trolls get no gun from that loop. Pickups
 * and respawn guns come from the same coin flip. Dropped guns don't linger, and respawns happen at
 * one end of the z axis or the other.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Levels;
using Creed_Arena.Actors;
using Creed_Arena.Players;
using Creed_Arena.Guns;

namespace Creed_Arena.Challenges
{
    public class Palace : Popularity
    {
        public Palace(CreedArena game)
            : base(game)
        {
            fanTarget = 10000;
            TeamGame = true;

            skyName = "midnight";

            title = "Moon Palace";

            description = "First team to 10,000 fans wins. Rifles and lightning Guns";

            TeamCount = 4;
        }


        public override Level GetLevel()
        {
            Level level = new Levels.Palace(game);

            // Scaled by 1.5, the ambient light is (.045,.045,.135), a faint blue.
            ambientLight = new Vector3(.03f, .03f, .09f) * 1.5f; 

            game.Renderer.DirectionalLightDirection =
                Vector3.Normalize(new Vector3(.15f, -.3f, -.6f));
            // The directional light comes out as (.15,.15,.45), matching the blue ambient light.
            game.Renderer.DirectionalLightColor = new Vector3(.1f, .1f, .3f) * 1.5f;

            return level;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game,
                title.ToUpper(), "team popularity", "2 vs 2",
                description, "Palace", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = .5f;

            Actor actor;
            Player player;
            string[] names; 
            if (!game.TwoPlayer)
            {
                 names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);

                actor = new Actors.Human(game, new Vector3(-1, .1f, -31),
                    0);
                new CPUContestant(game, actor, 1, names[0], 1);
            }

            // team 3
            names = game.Chart.GetContestants(ChartItem.Type.Android, 2);

            actor = new Actors.Android(game, new Vector3(-30.5f, .1f, -1),
                1.6f);
                player = new CPUContestant(game, actor, 3, names[0], 1);

            actor = new Actors.Android(game, new Vector3(-30.5f, .1f, 1),
                1.6f);
                player = new CPUContestant(game, actor, 3, names[1], 1);

            // team 4
            names = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 2); 

            actor = new Actors.DeathKnight(game, new Vector3(30.5f, .1f, -1),
                -1.6f);
                player = new CPUContestant(game, actor, 4, names[0], 1);

            actor = new Actors.DeathKnight(game, new Vector3(30.5f, .1f, 1),
                -1.6f);
                player = new CPUContestant(game, actor, 4, names[1], 1);
 
            // Give each a rifle or a lightning gun
            foreach (Actor a in game.Scene.Actors)
            {
                Gun gun;
                // A 50/50 choice between a rifle and a lightning gun for each actor.
                if (game.Random(2) == 0)
                    gun = new Rifle(game, Vector3.Zero);
                else
                    gun = new Lightning(game, Vector3.Zero);

                a.TakeGun(gun);
            }

            // Create the the honored Presence of the troll
            actor = new Actors.Troll(game, new Vector3(1, .1f, 30), 3.2f);
            player = new Players.Troll(game, actor, 2);
            actor = new Actors.Troll(game, new Vector3(-1, .1f, 30), 3.2f);
            player = new Players.Troll(game, actor, 2);
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        protected override Gun ChooseRandomWeapon()
        {
            // Weapon pickups use the same rifle-or-lightning coin flip as the starting gun.
            return GetStartGun();
        }

        public override Gun GetStartGun()
        {
            Gun g = null;
            if (game.Random(2) == 0)
                g = game.Scene.GetRecycledGun<Rifle>();
            else
                g = game.Scene.GetRecycledGun<Lightning>();
            return g;
        }

        public override bool GunLinger(Gun gun)
        {
            // Returns false for every gun.
            return false;
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Maps Random(2) to -1 or +1, so the respawn point is (0,10,-25) or (0,10,25).
            int mult = game.Random(2) * 2 - 1;
            return new Vector3(0, 10, mult * 25);
        }
    }
}
