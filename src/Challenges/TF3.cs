/*
 * Sets up a four-round survival challenge against eight CPU enemies, which are created up front in
 * the pool: two Kremlins, four Androids and two DeathKnights in pairs at the arena's four edges.
 * Because the pool is first-in, first-out and SetupRound takes exactly two per round, each round
 * brings in the next pair in creation order, armed with round-specific guns. StartRound opens
 * level doors and kicks off play. Respawns, weapon decisions and gun lingering are overridden for
 * this mode.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Creed_Arena.Players;
namespace Creed_Arena.Challenges
{
    public class TF3 : Survival
    {
        public TF3(CreedArena game)
            : base(game)
        {
            TeamGame = false;
            skyName = "blue2";
            title = "Rigoritus";
            description = "Survive 4 rounds of better armed enemies. You have 3 lives.";
            // With four rounds, rounds 1 to 3 use roundTimes and the round that reaches 4 becomes
            // the untimed last round.
            roundCount = 4;
            TeamCount = 1;
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.TF3(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "survival", "you vs the rest", description, "TF3", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            // By this point base.InternalInit has already run FillActorPool, so the enemies are
            // out of the scene and the player list.
            game.Scene.SkyDome.Brightness = 2.0f;

            GiveAllRifles();
        }

        protected override void FillActorPool()
        {
            // Two names are requested and both are used below. The Android call requests four.
            string[] contestants = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            Actor actor = new Kremlin(game, new Vector3(-31f, 0.1f, -1f), 1.6f);
            Player player = new CPUContestant(game, actor, 2, contestants[0], 0.5f);
            // Pool order decides who appears when: round 1 gets both Kremlins, rounds 2 and 3 get
            // two Androids each, and round 4 gets the DeathKnights.
            AddActorToPool(actor, player);

            actor = new Kremlin(game, new Vector3(-31f, 0.1f, 1f), 1.6f);
            player = new CPUContestant(game, actor, 2, contestants[1], 0.5f);
            AddActorToPool(actor, player);

            contestants = game.Chart.GetContestants(ChartItem.Type.Android, 4);
            actor = new Android(game, new Vector3(31f, 0.1f, 1f), -1.6f);
            player = new CPUContestant(game, actor, 2, contestants[0], 0.5f);
            AddActorToPool(actor, player);

            actor = new Android(game, new Vector3(31f, 0.1f, -1f), -1.6f);
            player = new CPUContestant(game, actor, 2, contestants[1], 0.5f);
            AddActorToPool(actor, player);

            actor = new Android(game, new Vector3(-1f, 0.1f, 31f), 3.2f);
            player = new CPUContestant(game, actor, 2, contestants[2], 0.5f);
            AddActorToPool(actor, player);

            actor = new Android(game, new Vector3(1f, 0.1f, 31f), 3.2f);
            player = new CPUContestant(game, actor, 2, contestants[3], 0.5f);
            AddActorToPool(actor, player);

            contestants = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 2);
            actor = new DeathKnight(game, new Vector3(1f, 0.1f, -31f), 0.0f);
            player = new CPUContestant(game, actor, 2, contestants[0], 0.5f);
            AddActorToPool(actor, player);

            actor = new DeathKnight(game, new Vector3(-1f, 0.1f, -31f), 0.0f);
            player = new CPUContestant(game, actor, 2, contestants[1], 0.5f);
            AddActorToPool(actor, player);
        }

        /// <summary>
        /// Survival calls this with the upcoming round number when 3000 ms remain in the current
        /// phase. Each case takes exactly two actors, which matches the eight pooled actors over
        /// four rounds.
        /// </summary>
        protected override void SetupRound(int round)
        {
            switch (round)
            {
                case 1:
                    {
                        Actor a = RetreiveActor();
                        // The first actor retrieved gets the first gun listed and the second actor
                        // gets the other.
                        a.TakeGun(game.Scene.GetRecycledGun<Lightning>());
                        a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Shotgun>());
                    } break;
                case 2:
                    {
                        Actor a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<PlasmaCannon>());
                        a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Shotgun>());
                    } break;
                case 3:
                    {
                        Actor a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Launcher>());
                        a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Lightning>());
                    } break;
                case 4:
                    {
                        Actor a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<PlasmaCannon>());
                        a = RetreiveActor();
                        a.TakeGun(game.Scene.GetRecycledGun<Launcher>());
                    } break;
            }
        }

        /// <summary>
        /// The order differs by round: round 3 calls KickStart before opening door 0, rounds 1 and
        /// 2 open doors first, and round 4 opens no doors.
        /// </summary>
        protected override void StartRound(int round)
        {
            switch (round)
            {
                case 1:
                    game.Scene.Level.OpenDoors(2);
                    game.Scene.Level.OpenDoors(1);
                    KickStart();
                    break;
                case 2:
                    game.Scene.Level.OpenDoors(3);
                    KickStart();
                    break;
                case 3:
                    KickStart();
                    game.Scene.Level.OpenDoors(0);
                    break;
                case 4:
                    KickStart();
                    break;
            }
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // side is either -1 or 1, so players respawn above one of two mirrored points at z =
            // -25 or z = 25.
            int side = game.Random(2)*2-1;
            return new Vector3(0, 10, side * 25);
        }
        /// <summary>
        /// Returns false for every call.
        /// </summary>
        protected override bool WeaponDecision(float dt)
        {
            return false;
        }
        /// <summary>
        /// Returns false for every gun.
        /// </summary>
        public override bool GunLinger(Gun gun)
        {
            return false;
        }
    }
}
