/*
 * A four-player deathmatch with no shared teams on the Pyramid level, won at 20 frags. Launchers
 * are the start gun and are handed to every actor at setup. Three CPU contestants fill teams 2 to
 * 4. The weapon-placement hooks offer only a PlasmaCannon, raised 15 units. It is placed once the
 * placement timer passes 5000 and every gun in the scene is a Launcher. KickStart runs when the
 * match starts rather than during setup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class Pyramid : Deathmatch
    {
        public Pyramid(CreedArena game)
            : base(game)
        {
            fragLimit = 20;
            skyName = "blue2";
            title = "Pyramid";
            description = "First to 20 kills wins. Default wepaon: Launcher";
            TeamCount = 4;
            TeamGame = false;
        }

        public override Level GetLevel()
        {
            return new Levels.Pyramid(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four singles", description, "Pyramid", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 1f;

            // Each CPU stands 30.5 units out from the centre on its own side: a Kremlin on +Z, an
            // Android on -X and a DeathKnight on +X.
            string[] kremlinNames = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);
            Actor a0 = new Actors.Kremlin(game, new Vector3(0, 0.1f, 30.5f), 3.2f);
            Player p0 = new CPUContestant(game, a0, 2, kremlinNames[0], 1f);

            string[] androidNames = game.Chart.GetContestants(ChartItem.Type.Android, 1);
            Actor a1 = new Actors.Android(game, new Vector3(-30.5f, 0.1f, 0), 1.6f);
            Player p1 = new CPUContestant(game, a1, 3, androidNames[0], 1f);

            string[] knightNames = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 1);
            Actor a2 = new Actors.DeathKnight(game, new Vector3(30.5f, 0.1f, 0), -1.6f);
            Player p2 = new CPUContestant(game, a2, 4, knightNames[0], 1f);

            
            // This loop runs after the three CPUs are created, so they are among the actors that
            // each receive a new Launcher.
            foreach (Actor actor in game.Scene.Actors)
            {
                actor.TakeGun(new Guns.Launcher(game, Vector3.Zero));
            }
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            // KickStart follows base.StartMatch here, while the Kegs challenges call it at the end
            // of InternalInit.
            KickStart();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Random(2) is 0 or 1, so side is -1 or +1 and the respawn point is one of two spots at
            // z = -25 or z = 25.
            int side = game.Random(2) * 2 - 1;
            return new Vector3(0, 10, side * 25);
        }

        protected override bool WeaponDecision(float dt)
        {
            // placementTimer is not reset in this method, so once it passes 5000 every later call
            // goes on to count guns.
            placementTimer += dt;

            if (placementTimer > 5000f)
            {
                // Any gun that is not a Launcher counts. If the scene holds four Launchers and one
                // PlasmaCannon, the count is 1 and no weapon is placed. With only Launchers, the
                // count is 0 and the method returns true.
                int nonLauncherCount = 0;
                for (int i = 0; i < game.Scene.Guns.Count; i++)
                    if (!(game.Scene.Guns[i] is Guns.Launcher))
                        nonLauncherCount++;

                if (nonLauncherCount < 1)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        protected override Gun ChooseRandomWeapon()
        {
            // Every weapon placed is a PlasmaCannon, taken through GetRecycledGun.
            return game.Scene.GetRecycledGun<Guns.PlasmaCannon>();
        }

        protected override Vector3 GetWeaponPlacementPos()
        {
            // The base placement point is raised by 15.
            return base.GetWeaponPlacementPos() + Vector3.Up * 15f;
        }

        public override Gun GetStartGun()
        {
            return new Guns.Launcher(game, Vector3.Zero);
        }

        public override bool GunLinger(Gun gun)
        {
            return false;
        }
    }
}
