/*
 * A networked three-team Collect challenge on the Kegs1 level. Only the host creates kegs and
 * random weapons, and each new keg is broadcast to the other machines.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Challenges
{
    public class Kegs1MP : Collect
    {
        public Kegs1MP(CreedArena game)
            : base (game)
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
            return new ChallengeCard(game, title.ToUpper(), "collect the kegs", "three", "Get 3 kegs into your collection zone to win the challenge.", "kegs 1", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 1f;

            GiveAllRifles();
            StartOnZones();
            AddKeg();
        }

        protected override void AddKeg()
        {
            // Non-host machines return here, so the only keg created is the host's, and
            // BroadcastCreateWeapon sends that keg out.
            if (!game.Multiplayer.Host)
                return;

            // Random(628)/100 gives an angle from 0 to 6.27 radians, which is about one full turn,
            // and the direction is scaled by 4.
            Vector3 spawnPos = Helper.Rot2Dir(game.Random(628) / 100f) * 4;
            Gun keg = new Guns.Keg(game, spawnPos);
            game.Multiplayer.BroadcastCreateWeapon(keg);
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // posPer runs from 0.3 (Random gives 0) to 0.795 (Random gives 99). Respawns therefore
            // land part of the way from the origin toward the home area, and 7 units up.
            float posPer = (float)(game.Random(100)) / 200 + 0.3f;

            return GetHomeAreaPos(actor) * posPer + Vector3.Up * 7;
        }

        protected override Gun RandomWeapon(float dt)
        {
            // Clients get null, so random weapons also come only from the host.
            if (!game.Multiplayer.Host)
                return null;

            return base.RandomWeapon(dt);
        }
    }
}
