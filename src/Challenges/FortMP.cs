/*
 * Runs a four-round survival on the Fort level, adding a CPU WildCat when only one person plays.
 * FillActorPool stocks two Androids and two DeathKnights. SetupRound either spawns fresh dinos or
 * pulls pooled actors and arms them. StartRound opens doors, adds trolls and calls KickStart.
 * InternalInit sets roundCount and roundTimes, and moves the first two scene actors to the north
 * end.
 */
using System;
using Creed_Arena.Actors;
using Creed_Arena.Levels;
using Creed_Arena.Guns;
using Microsoft.Xna.Framework;
using Creed_Arena.Players;

namespace Creed_Arena.Challenges
{
    public class FortMP : Survival
    {
        public FortMP(CreedArena game)
            : base(game)
        {
            skyName = "sunset8";
            title = "Fort";
            description = "Survive 4 rounds of enemies. You have 3 lives.";
        }

        public override Level GetLevel()
        {
            return new Levels.Fort(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "survival", "two VS the rest", description, "fort", this, cardShape);
        }

        protected override void InternalInit()
        {
          base.InternalInit();

            game.Scene.SkyDome.Brightness = 2;
            // roundTimes is sized from roundCount, so the count must be set first. The fourth
            // entry keeps its default of 0, while the first three get 6e4.
            roundCount = 4;
            roundTimes = new float[roundCount];
            roundTimes[0] = 6e4f;
            roundTimes[1] = 6e4f;
            roundTimes[2] = 6e4f;

            for (int c = 0; c < game.CameraControllers.Length; c++)
            {
                game.CameraControllers[c].CamAim = true;
            }

            if (!game.TwoPlayer)
            {
                string[] name = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor a = new Human(game, new Vector3(0, 0.1f, -31), 0);
                Player player = new CPUContestant(game, a, 1, name[0], 1);
            }

            // Indexes 0 and 1 need at least two actors in the scene; in single-player the second
            // one is the CPU contestant just created. Both are placed side by side at z = 31 with
            // angle 3.1.
            game.Scene.Actors[0].Move(new Vector3(-1,3, 31), 3.1f);
            game.Scene.Actors[1].Move(new Vector3(1,3, 31), 3.1f);

            GiveAllRifles();
        }

        protected override void FillActorPool()
        {
            // Four actors are pooled. Rounds 3 and 4 each call RetreiveActor twice, four calls in
            // all, which matches the pool size.
            string[] name = game.Chart.GetContestants(ChartItem.Type.Android, 2);

            Actor a = new Android(game, new Vector3(0, 3, 31), 3.2f);
            Player player = new CPUContestant(game, a, 2, name[0], 2);
            AddActorToPool(a, player);

            a = new Android(game, new Vector3(31, 3, 0), -1.6f);
            player = new CPUContestant(game, a, 2, name[1], 2);
            AddActorToPool(a, player);

            name = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 2);

            a = new DeathKnight(game, new Vector3(-31, 3, 0), 1.6f);
            player = new CPUContestant(game, a, 2, name[0], 2);
            AddActorToPool(a, player);

            // This DeathKnight shares its spawn point (31, 3, 0) and angle with the second
            // Android.
            a = new DeathKnight(game, new Vector3(31, 3, 0), -1.6f);
            player = new CPUContestant(game, a, 2, name[1], 2);
            AddActorToPool(a, player);
        }

        protected override void SetupRound(int round)
        {
            Actor a;
            switch (round)
            {
                case 1:
                    {
                        // Six dinos are spaced every 60° on a circle of radius 20, four units up,
                        // each constructed with its own angle rad.
                        for (int c = 0; c < 6; c++)
                        {
                            float rad = c / 6f * (float)Math.PI * 2;
                            Vector3 pos = -Helper.Rot2Dir(rad) * 20;
                            pos += Vector3.Up * 4;
                            a = new Actors.Dino(game, pos, rad);
                            Player p = new Players.Dino(game, a, 2);
                        }

                        break;
                    }
                // Round 2 spawns nothing here; its two trolls are created in StartRound instead.
                case 2:
                    break;
                case 3:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<PlasmaCannon>());

                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Shotgun>());
                    break;
                case 4:
                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Rifle>());

                    a = RetreiveActor();
                    a.TakeGun(game.Scene.GetRecycledGun<Launcher>());
                    break;


            }
        }

        protected override void StartRound(int round)
        {
            switch (round)
            {
                // Door 0 opens for round 1. Doors 0, 1 and 3 open for round 3, after KickStart.
                // Rounds 2 and 4 open no doors.
                case 1:
                    game.Scene.Level.OpenDoors(0);
                    KickStart();
                    break;
                case 2:
                    {
                        // The trolls drop in from height 10 at opposite corners (5, 5) and (-5,
                        // -5), with opposite angles.
                        Actor a = new Actors.Troll(game, new Vector3(5, 10, 5), -1.6f);
                        Player p = new Players.Troll(game, a, 2);

                        a = new Actors.Troll(game, new Vector3(-5, 10, -5), 1.6f);
                        p = new Players.Troll(game, a, 2);
                        KickStart();
                        break;
                    }
                case 3:
                    KickStart();
                    game.Scene.Level.OpenDoors(0);
                    game.Scene.Level.OpenDoors(1);
                    game.Scene.Level.OpenDoors(3);
                    break;
                case 4:
                    KickStart();
                    break;


            }
        }
    }
}
