/*
 * Configures a four-round, non-team survival on the TF3 level and adds no CPU contestant.
 * FillActorPool stocks eight CPU contestants, placed in pairs one unit apart at the four edges of
 * the arena. SetupRound pulls two of them per round and arms each pair with a different gun mix.
 * StartRound opens doors and calls KickStart. Respawns drop at one of two fixed points, and both
 * the weapon-decision and gun-linger overrides answer false.
 */
using System;
using Creed_Arena.Actors;
using Creed_Arena.Levels;
using Creed_Arena.Guns;
using Microsoft.Xna.Framework;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class TF3MP : Survival
    {
        public TF3MP(CreedArena game)
            : base(game)
        {
            TeamGame = false;
            skyName = "blue2";
            title = "Rigoritus";
            description = "Survive 4 rounds of better armed enemies. You have 3 lives.";
            // roundCount is set here in the constructor; this challenge never assigns roundTimes.
            roundCount = 4;
        }

        public override Level GetLevel()
        {
            return new Levels.TF3(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "survival", "you vs the rest", description, "TF3", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            game.Scene.SkyDome.Brightness = 2;
            GiveAllRifles();
        }

        protected override void FillActorPool()
        {
            // Kremlins sit at x = -31, Androids at x = 31 and z = 31, and DeathKnights at z = -31.
            // The four rounds retrieve two each, eight calls in all, which matches the eight
            // pooled actors.
            string[] name = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            Actor a;
            Player player;

            a = new Kremlin(game, new Vector3(-31, 0.1f, -1), 1.6f);
            player = new CPUContestant(game, a, 2, name[0], 1);
            AddActorToPool(a, player);

            a = new Kremlin(game, new Vector3(-31, 0.1f, 1), 1.6f);
            player = new CPUContestant(game, a, 2, name[1], 1);
            AddActorToPool(a, player);

            // Four Android names are requested because four Androids read this array, name[0] to
            // name[3].
            name = game.Chart.GetContestants(ChartItem.Type.Android, 4);

            a = new Android(game, new Vector3(31, 0.1f, 1), -1.6f);
            player = new CPUContestant(game, a, 2, name[0], 1);
            AddActorToPool(a, player);

            a = new Android(game, new Vector3(31, 0.1f, -1), -1.6f);
            player = new CPUContestant(game, a, 2, name[1], 1);
            AddActorToPool(a, player);

            a = new Android(game, new Vector3(-1, 0.1f, 31), 3.2f);
            player = new CPUContestant(game, a, 2, name[2], 1);
            AddActorToPool(a, player);

            a = new Android(game, new Vector3(1, 0.1f, 31), 3.2f);
            player = new CPUContestant(game, a, 2, name[3], 1);
            AddActorToPool(a, player);

            name = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 2);

            a = new DeathKnight(game, new Vector3(1, 0.1f, -31), 0);
            player = new CPUContestant(game, a, 2, name[0], 1);
            AddActorToPool(a, player);

            a = new DeathKnight(game, new Vector3(-1, 0.1f, -31), 0);
            player = new CPUContestant(game, a, 2, name[1], 1);
            AddActorToPool(a, player);
        }

        protected override void SetupRound(int round)
        {
            Actor a;
            switch (round)
            {
                // Each round pulls two pooled actors, and the guns escalate from Lightning and
                // Shotgun to PlasmaCannon and Launcher by round 4. Which actor gets which gun
                // follows the order RetreiveActor returns them in.
                case 1:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Lightning>());
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Shotgun>());
                    break;
                case 2:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<PlasmaCannon>());
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Shotgun>());
                    break;
                case 3:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Launcher>());
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Lightning>());
                    break;
                case 4:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<PlasmaCannon>());
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Launcher>());
                    break;
            }
        }

        protected override void StartRound(int round)
        {
            // Doors 2 and 1 open in round 1, door 3 in round 2 and door 0 in round 3, so doors 0
            // to 3 have each been opened once by round 3. Round 4 only calls KickStart.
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

        /// <summary>
        /// KickStart runs right after the base start, on top of the KickStart that each StartRound
        /// case makes.
        /// </summary>
        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }

        /// <summary>
        /// If Random(2) gives 0 or 1, side is -1 or +1, so respawns drop in from height 10 at z = -25
        /// or z = 25.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor)
        {
            int side = game.Random(2) * 2 - 1;

            return new Vector3(0, 10, side * 25);
        }

        /// <summary>
        /// Both this and GunLinger return false for every input, replacing the Survival base's
        /// answer for each frame and each gun.
        /// </summary>
        protected override bool WeaponDecision(float dt)
        {
            return false;
        }



        public override bool GunLinger(Gun gun)
        {
            return false;
        }
    }
}
