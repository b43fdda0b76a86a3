/*
 * Sets up a two-team deathmatch to 40 kills on the TF4 level, where everyone starts with a
 * shotgun. InternalInit brightens the sky and lifts each actor 3 units. Then, on the host only, it
 * creates, broadcasts and hands over a shotgun for each actor and places one permanent rocket
 * launcher above the centre. The overrides return false for WeaponDecision and GunLinger, and
 * teams respawn at opposite ends of the z axis.
 */
using System;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class TF4MP : Deathmatch
    {
        public TF4MP(CreedArena game)
            : base(game)
        {
            fragLimit = 40;
            TeamGame = true;
            TeamCount = 2;
            skyName = "blue2";
            title = "Roaming Rocket";
            description = "First to 40 kills wins.";
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.TF4(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            description = "First team to " + fragLimit + " kills. Default weapon is shotgun, and 1 launcher will remain in the level.";
            return new ChallengeCard(game, title.ToUpper(), "team deathmatch", "two", description, "TF4", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 2.0f;

            foreach (Actor a in game.Scene.Actors)
            {
                // This runs on every machine, host or not, because it comes before the host check.
                a.Move(a.Position + Vector3.Up * 3);
            }

            // Only the host creates the weapons, so each one is made once and announced through
            // the broadcasts.
            if (!game.Multiplayer.Host)
                return;

            Gun gun;
            foreach (Actor a in game.Scene.Actors)
            {
                gun = new Shotgun(game, Vector3.Zero);
                game.Multiplayer.BroadcastCreateWeapon(gun);
                a.TakeGun(gun);
                game.Multiplayer.BroadcastPickupWeapon(gun, a);
            }
            // The launcher is created 10 units above the origin and marked Permanent after its
            // creation has been broadcast.
            gun = new Launcher(game, new Vector3(0, 10, 0));
            game.Multiplayer.BroadcastCreateWeapon(gun);
            gun.Permanent = true;
        }

        protected override bool WeaponDecision(float dt)
        {
            return false;
        }

        public override Gun GetStartGun()
        {
            return game.Scene.GetRecycledGun<Shotgun>();
        }

        public override bool GunLinger(Gun gun)
        {
            return false;
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Team 1 respawns at z = 24 and any other team at z = -24, always at height 5. x is
            // game.Random(10) - 5, so a roll of 7 gives x = 2.
            int team = actor.Player.Team;
            if (team == 1)
                return new Vector3(game.Random(10) - 5, 5, 24);
            else
                return new Vector3(game.Random(10) - 5, 5, -24);
        }
        
    }
}
