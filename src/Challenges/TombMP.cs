/*
 * Builds a four-round survival on the Tomb level with lives set to 3, adding a CPU WildCat when
 * only one person plays. The pool holds four dinos, two trolls and a Kremlin contestant. Round 1
 * spawns a single fresh dino, and rounds 2 to 4 draw 4, 2 and 1 pooled actors, seven in all, which
 * matches the pool. StartRound opens doors and calls KickStart, and every respawn comes down at
 * one fixed point.
 */
using System;
using Creed_Arena.Actors;
using Creed_Arena.Levels;
using Creed_Arena.Guns;
using Microsoft.Xna.Framework;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class TombMP : Survival
    {
        public TombMP(CreedArena game)
            : base(game)
        {
            skyName = "sunset10";
            title = "Debut Appearance";
            description = "Survive 4 rounds of enemies. You have 3 lives to share.";
        }

        public override Level GetLevel()
        {
            return new Levels.Tomb(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "survival", "two VS the rest", description, "Tomb", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 3;
            // roundCount must be set before roundTimes is allocated. The last round's time is set
            // to 0 explicitly, while the first three get 6e4.
            roundCount = 4;
            lives = 3;
            roundTimes = new float[roundCount];
            roundTimes[0] = 6e4f;
            roundTimes[1] = 6e4f;
            roundTimes[2] = 6e4f;
            roundTimes[3] = 0;

            // In single-player a CPU WildCat is added at z = -31, on the same side as the fixed
            // respawn point at z = -20.
            if (!game.TwoPlayer)
            {
                string[] name = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor a = new Human(game, new Vector3(0, 0.1f, -31), 0);
                Player p = new CPUContestant(game, a, 1, name[0], 0.3f);
            }

            GiveAllRifles();
        }

        /// <summary>
        /// Adds nothing to the base Update; the override only forwards the call.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);
        }

        protected override void FillActorPool()
        {
            // Seven actors are pooled: four dinos in pairs at x = 31 and x = -31, a troll between
            // each pair at z = 0, and one Kremlin contestant at z = 30.
            Actor a = new Actors.Dino(game, new Vector3(31, 0.1f, -1), -1.6f);
            Player player = new Players.Dino(game, a, 2);
            AddActorToPool(a, player);

            a = new Actors.Dino(game, new Vector3(31, 0.1f, 1), -1.6f);
            player = new Players.Dino(game, a, 2);
            AddActorToPool(a, player);

            a = new Actors.Dino(game, new Vector3(-31, 0.1f, -1), 1.6f);
            player = new Players.Dino(game, a, 2);
            AddActorToPool(a, player);

            a = new Actors.Dino(game, new Vector3(-31, 0.1f, 1), 1.6f);
            player = new Players.Dino(game, a, 2);
            AddActorToPool(a, player);

            a = new Actors.Troll(game, new Vector3(31, 0.1f, 0), -1.6f);
            player = new Players.Troll(game, a, 2);
            AddActorToPool(a, player);

            a = new Actors.Troll(game, new Vector3(-31, 0.1f, 0), 1.6f);
            player = new Players.Troll(game, a, 2);
            AddActorToPool(a, player);

            string[] name = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);

            a = new Kremlin(game, new Vector3(0, 0.1f, 30), 3.1f);
            player = new CPUContestant(game, a, 2, name[0], 0.5f);
            AddActorToPool(a, player);
        }

        protected override void SetupRound(int round)
        {
            Actor a;
            switch (round)
            {
                // Round 1's dino is created directly and never enters the pool, so it does not
                // count against the seven pooled actors.
                case 1:
                    a = new Actors.Dino(game, new Vector3(-10, 3, -10), 3.2f);
                    Player p = new Players.Dino(game, a, 2);
                    break;
                case 2:
                    RetreiveActors(4);
                    break;
                case 3:
                    RetreiveActors(2);
                    break;
                // Round 4 arms its one retrieved actor with a rifle. Together with the earlier
                // draws of 4 and 2, this uses the whole pool.
                case 4:
                    {
                        a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Rifle>());
                        break;
                    }
            }
        }

        protected override void StartRound(int round)
        {
            switch (round)
            {
                // Doors 1 and 3 are opened in both round 2 and round 3. Door 2 opens only for
                // round 1, and door 0 only for round 4, after KickStart.
                case 1:
                    game.Scene.Level.OpenDoors(2);
                    KickStart();
                    break;
                case 2:
                    game.Scene.Level.OpenDoors(1);
                    game.Scene.Level.OpenDoors(3);
                    KickStart();
                    break;
                case 3:
                    KickStart();
                    game.Scene.Level.OpenDoors(1);
                    game.Scene.Level.OpenDoors(3);
                    break;
                case 4:
                    KickStart();
                    game.Scene.Level.OpenDoors(0);
                    break;
            }
        }

        /// <summary>
        /// Every respawn drops from height 10 at the same point, whichever actor it is.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor)
        {
            return new Vector3(0, 10, -20);
        }

        /// <summary>
        /// Defers entirely to the base placement position.
        /// </summary>
        protected override Vector3 GetWeaponPlacementPos()
        {
            return base.GetWeaponPlacementPos();
        }
    }
}
