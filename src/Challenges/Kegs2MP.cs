/*
 * Sets up a three-team keg collection match on the Kegs2 level with rifles for everyone. Teams
 * start on their zones and one keg is placed when the match begins. Kegs, weapons and respawns
 * appear at random angles on rings around a centre, each ring with its own radius and height.
 */
using System;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class Kegs2MP : Collect
    {
        public Kegs2MP(CreedArena game)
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

            GiveAllRifles();

            StartOnZones();

            AddKeg();
        }
        protected override Vector3 GetWeaponPlacementPos()
        {
            // Dividing by 100 maps the 0 to 628 range onto about one full turn in radians.
            return Helper.Rot2Dir(game.Random(628) / 100f) * 3f + Vector3.Up * 7f;
        }
        protected override void AddKeg()
        {
            // Only the host creates the keg, then broadcasts it, so just one copy exists in the
            // session.
            if (!game.Multiplayer.Host)
                return;

            Vector3 pos = Helper.Rot2Dir(game.Random(628) / 100f) * 3f + Vector3.Up * 1f;

            Guns.Keg keg = new Guns.Keg(game, pos);
            game.Multiplayer.BroadcastCreateWeapon(keg);
        }
        public override Vector3 GetRezPos(Actor actor)
        {
            Vector3 offset = Helper.Rot2Dir(game.Random(628) / 100f) * 4f;
            // Respawn is 7 units above the actor's home area, shifted 1 unit left plus a random
            // 4-unit offset.
            return GetHomeAreaPos(actor) + Vector3.Left * 1f + offset + Vector3.Up * 7f;
        }
    }
}
