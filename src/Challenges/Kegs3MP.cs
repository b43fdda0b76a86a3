/*
 * Sets up a three-team keg collection match under dim blue light, with rifles for everyone and
 * teams starting on their zones. Kegs come from one fixed spawn point, only the host creates and
 * broadcasts them, and a new one is added whenever no keg sits near that point.
 */
using System;
using Microsoft.Xna.Framework;
using Creed_Arena.Actors;

namespace Creed_Arena.Challenges
{
    public class Kegs3MP : Collect
    {
        Vector3 kegSpawnPoint = new Vector3(0, 40, 3);

        public Kegs3MP(CreedArena game)
            : base(game)
        {
            skyName = "midnight";
            title = "Sacred Kegs";
            description = "Get 3 kegs into your collection zone. Kegs spawn ontop of the refinery structure.";
            TeamCount = 3;
        }

        public override Level GetLevel()
        {
            Level l = new Levels.Kegs3(game);
            ambientLight = new Vector3(0.03f, 0.03f, 0.09f)*1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(0.1f, 0.1f, 0.3f) * 1.5f;

            return l;
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "collect the kegs", "three", description, "Kegs3", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 0.5f;

            // Indexes 0 and 1 require the level to have at least two flingers.
            game.Scene.Level.Flingers[0].Power = 15;
            game.Scene.Level.Flingers[1].Power = 17;

            GiveAllRifles();
            StartOnZones();
            AddKeg();
        }

        protected override void AddKeg()
        {
            if (!game.Multiplayer.Host)
                return;

            Gun keg = new Guns.Keg(game, kegSpawnPoint);
            game.Multiplayer.BroadcastCreateWeapon(keg);
        }

        protected override void AddKegUpdate(float dt)
        {
            if (!game.Multiplayer.Host)
                return;

            bool addKeg = true;

            foreach (Gun g in game.Scene.Guns)
            {
                if (!(g is Guns.Keg))
                    continue;

                // Only X and Z are compared, so a keg at any height within 4 units on both axes
                // blocks a new one; e.g. a keg at (3, 0, -0.5) still counts, since 3 < 4 and 3.5 <
                // 4.
                if (Math.Abs(g.Position.X - kegSpawnPoint.X) < 4 && Math.Abs(g.Position.Z - kegSpawnPoint.Z) < 4)
                    addKeg = false;
            }

            if (addKeg)
                AddKeg();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // game.Random(628) / 100 gives an angle of up to about 6.28 radians, one full turn;
            // the direction is scaled by 4, then shifted 1 left and 7 up from the home area.
            Vector3 circle = Helper.Rot2Dir(game.Random(628) / 100.0f) * 4;
            return GetHomeAreaPos(actor) + Vector3.Left * 1 + circle + Vector3.Up * 7;
        }
    }
}
