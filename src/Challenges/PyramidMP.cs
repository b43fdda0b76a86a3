/*
 * Deathmatch variant for the Pyramid level with a 20-kill limit, four slots and TeamGame off. On
 * init the host gives every actor a Launcher and broadcasts its creation and its pickup. Respawns
 * land on a ring around the world origin. A PlasmaCannon is placed 15 units above the base
 * placement point once placementTimer passes 5000 and no non-Launcher gun is left in the scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Levels;
using Creed_Arena.Guns;

namespace Creed_Arena.Challenges
{
    public class PyramidMP : Deathmatch
    {
        public PyramidMP(CreedArena game) : base(game)
        {
            fragLimit = 20;
            skyName = "blue2";
            title = "Pyramid";
            description = "First to 20 kills wins. Default wepaon: Launcher";
            TeamGame = false;
            TeamCount = 4;
        }

        public override Level GetLevel()
        {
            return new Levels.Pyramid(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four", "First to 20 kills wins. Default wepaon: Launcher", "Pyramid", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 1;

            // Clients stop here after setting the sky brightness, so only the host creates and
            // announces the starting guns.
            if (!game.Multiplayer.Host) return;
            Gun gun;
            foreach (Actor actor in game.Scene.Actors)
            {
                gun = new Launcher(game, Vector3.Zero);
                // The creation is broadcast before the pickup message that names the same gun.
                game.Multiplayer.BroadcastCreateWeapon(gun);
                actor.TakeGun(gun);
                game.Multiplayer.BroadcastPickupWeapon(gun, actor);
            }
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // The random draw is divided by 100, so a draw of 314 gives an angle of 3.14. The
            // resulting direction is scaled by 24 and raised 5 units.
            Vector3 dir = Helper.Rot2Dir((float)game.Random(628) / 100) * 24;
            return dir + Vector3.Up * 5;
        }

        protected override bool WeaponDecision(float dt)
        {
            placementTimer += dt;
            // placementTimer is not reset here, so once past 5000 every call checks again. It
            // returns true only when every gun in the scene is a Launcher, and also when the scene
            // has no guns.
            if (placementTimer > 5000)
            {
                int count = 0;
                for (int i = 0; i < game.Scene.Guns.Count; i++)
                    if (!(game.Scene.Guns[i] is Launcher)) count++;
                if (count < 1) return true;
                else return false;
            }
            else return false;
        }

        protected override Gun ChooseRandomWeapon()
        {
            return game.Scene.GetRecycledGun<PlasmaCannon>();
        }

        protected override Vector3 GetWeaponPlacementPos()
        {
            return base.GetWeaponPlacementPos() + Vector3.Up * 15;
        }

        public override Gun GetStartGun()
        {
            return new Launcher(game, Vector3.Zero);
        }

        public override bool GunLinger(Gun gun)
        {
            return false;
        }
    }
}
