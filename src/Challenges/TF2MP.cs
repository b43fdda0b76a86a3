/*
 * Two-team keg match on the TF2 level: both teams start with rifles on their zones and need five
 * kegs, one keg is placed at once, and CPU players are kick-started when the match opens.
 */
using System;
using Microsoft.Xna.Framework;
using Creed_Arena.LevelParts;

namespace Creed_Arena.Challenges {
    public class TF2MP : Collect {

        public TF2MP(CreedArena game)
            : base(game) {
            skyName = "blue2";
            title = "Team Fortress 2";
            description = "Collect 5 kegs to win.";
            TeamCount = 2;
        }


        public override Level GetLevel() {
            return new Levels.TF2(game);
        }

        public override Challenges.ChallengeCard GetCard(Rectangle cardShape) {
            return new Challenges.ChallengeCard(game, title.ToUpper(), "collect the kegs", "two", description, "TF2", this, cardShape);
        }

        protected override void InternalInit() {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 2f;
            GiveAllRifles();
            StartOnZones();
            addKegTime = 30000f;
            KegsNeeded = 5;
            AddKeg();
        }

        protected override void StartMatch() {
            base.StartMatch();
            KickStart();
        }

        /// <summary>
        /// Respawns at x = game.Random(10) - 5 and 10 up, at z = -24 for team 1 and z = 24 for
        /// other teams.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor) {
            Vector3 rezPos = new Vector3(game.Random(10)-5, 10f, 24f);
            if (actor.Player.Team == 1) rezPos.Z *= -1f;
            return rezPos;
        }

    }
}
