/*
 * Sets up a three-team popularity match on the Palace level with dim blue moonlight, where each
 * actor fights with a rifle or a lightning gun. GetLevel builds the level and sets the ambient and
 * directional light. InternalInit runs the shared setup and then, on the host only, creates one
 * randomly chosen gun per actor, broadcasts its creation, hands it over and broadcasts the pickup.
 * Later weapon choices through ChooseRandomWeapon and GetStartGun use the same coin flip between
 * the two gun types.
 */
using System;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class PalaceMP : Popularity
    {
        public PalaceMP(CreedArena game) : base(game)
        {
            fanTarget = 10000;
            TeamGame = true;
            skyName = "midnight";
            title = "Moon Palace";
            description = "First team to 10,000 fans wins. Rifles and lightning guns";
            TeamCount = 3;
        }

        public override Level GetLevel()
        {
            Level lvl = new Creed_Arena.Levels.Palace(game);

            ambientLight = new Vector3(0.03f, 0.03f, 0.09f) * 1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(0.1f, 0.1f, 0.3f) * 1.5f;

            return lvl;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            // The description is rebuilt from fanTarget with the N0 format, so a target of 10000
            // prints with group separators for the current culture, such as 10,000, and stays in
            // step if fanTarget changes.
            description = "First team to " + fanTarget.ToString("N0") + " fans wins. Rifles and lightning guns.";
            return new ChallengeCard(game, title.ToUpper(), "team popularity", "three", description, "Palace", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 0.5f;

            // Clients stop after the shared setup, so the weapon creation below happens once, on
            // the host, and is announced through the broadcast calls.
            if (!game.Multiplayer.Host)
                return;
            Gun gun;
            foreach (Actor a in game.Scene.Actors)
            {
                // game.Random(2) acts as a coin flip: a result of 0 gives a rifle, and any other
                // result gives a lightning gun.
                if (game.Random(2) == 0)
                    gun = new Rifle(game, Vector3.Zero);
                else
                    gun = new Lightning(game, Vector3.Zero);
                // Creation is broadcast before the actor takes the gun and the pickup after it, so
                // the broadcasts follow the same order as the local steps.
                game.Multiplayer.BroadcastCreateWeapon(gun);
                a.TakeGun(gun);
                game.Multiplayer.BroadcastPickupWeapon(gun, a);
            }
        }

        protected override Gun ChooseRandomWeapon()
        {
            return GetStartGun();
        }

        public override Gun GetStartGun()
        {
            Gun gun;
            if (game.Random(2) == 0)
                gun = game.Scene.GetRecycledGun<Rifle>();
            else
                gun = game.Scene.GetRecycledGun<Lightning>();
            return gun;
        }

        public override bool GunLinger(Gun gun)
        {
            return false;
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // The random value is divided by 100 and passed to Helper.Rot2Dir as an angle, so 314
            // becomes 3.14. The actor is placed 24 units out along that direction and 5 units up.
            return Helper.Rot2Dir(game.Random(628) / 100f) * 24.0f + Vector3.Up * 5;
        }
    }
}
