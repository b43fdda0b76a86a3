/*
 * A survival challenge on the Fort2 level where team 1 fights waves of dinos, trolls and Kremlin
 * contestants on team 2. FillActorPool puts three four-actor parties into the pool. For rounds 1
 * to 3, StartRound takes one party, spreads it around the origin, arms its last actor with that
 * round's gun and calls KickStart. Only team 1 may respawn, near the centre. Every frame, actors
 * near the centre are pushed outward and upward: trolls harder, dinos much less.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Levels;
using Creed_Arena.Actors;
using Creed_Arena.Players;
using Creed_Arena.Guns;

namespace Creed_Arena.Challenges
{
    public class Fort2 : Survival
    {
        public Fort2(CreedArena game)
            : base(game)
        {
            skyName = "sunset8";
					
            title = "Dargonian Center";
					
            description = "Survive 3 rounds of enemies. You have 3 lives.";

            // InternalInit later replaces this with 4.
            roundCount = 3;

            TeamCount = 2;
        }

        public override Level GetLevel()
        {
            return new Levels.Fort2(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game,
                title.ToUpper(), "survival", "two VS the rest",
                description, "fort2", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 2;

            roundCount = 4;

            // The array has four slots, but only the first three get 60-second times; the fourth
            // keeps the default 0.
            roundTimes = new float[roundCount];
            roundTimes[0] = 60000;
            roundTimes[1] = 60000;
            roundTimes[2] = 60000;

            if (!game.TwoPlayer)
            {
                Actor actor;

                string[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);

                actor = new Actors.Human(game, new Vector3(0, .1f, -31), 0);
                new Players.CPUContestant(game, actor, 1, names[0], 2);
            }


            GiveAllRifles();
        }

        /// <summary>
        /// FillActorPool
        /// </summary>
        protected override void FillActorPool()
        {
            // Three parties of four give twelve pooled actors, enough for one party in each of the
            // three rounds that StartRound handles.
            SetupParty(); SetupParty(); SetupParty();

        }

        /// <summary>
        /// SetupParty
        /// </summary>
        private void SetupParty()
        {
            // Each party is a dino, a troll, a dino and a Kremlin CPU contestant, all on team 2
            // and facing rotation 3.2.
            Actor actor = new Actors.Dino(game, new Vector3(-1, .1f, 31), 3.2f);
            Player player = new Players.Dino(game, actor, 2);

            AddActorToPool(actor, player);

            actor = new Actors.Troll(game, new Vector3(0, 4, 28), 3.2f);
            player = new Players.Troll(game, actor, 2);

            AddActorToPool(actor, player);

            actor = new Actors.Dino(game, new Vector3(1, .1f, 31), 3.2f);
            player = new Players.Dino(game, actor, 2);

            AddActorToPool(actor, player);  
            
            // A Kremlin name is fetched separately for each party.
            string[] names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);

            actor = new Kremlin(game, new Vector3(0, .1f, 33), 3.2f);
            player = new CPUContestant(game, actor, 2, names[0], 0.5f);

            AddActorToPool(actor, player);
        }

        /// <summary>
        /// StartParty
        /// </summary>
        /// <param name="gun"></param>
        private void StartParty(Gun gun)
        {
            Actor actor = null;
            // Places four actors 1.5 units from the origin at quarter-turn steps, lowered by one
            // unit.
            for (int i = 0; i < 4; i++)
            {
                Vector3 pos = Helper.Rot2Dir(i * Microsoft.Xna.Framework.MathHelper.PiOver2) * 1.5f + Vector3.Down;

                actor = RetreiveActor();
                actor.Move(pos);
            }

            // After the loop, actor holds the fourth actor retrieved, so only that one receives
            // the round's gun.
            actor.TakeGun(gun);
            KickStart();
        }

        protected override void StartRound(int round)
        {
            switch (round)
            {
                case 1:
                    // The doors are opened only when round 1 starts.
                    game.Scene.Level.OpenDoors(2);
                    StartParty(game.Scene.GetRecycledGun<Shotgun>());
                    break;
                case 2:
                    StartParty(game.Scene.GetRecycledGun<PlasmaCannon>());
                    break;
                case 3:
                    StartParty(game.Scene.GetRecycledGun<Launcher>());
                    break; 
            }
        }

        /// <summary>
        /// allowPermissionToRez
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public override bool PermissionToRez(Player player, float rezTimer)
        {
            // Team 2 never respawns, so each wave ends when its actors die.
            if (player.Team == 1)
                return true;
            return false;
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // A random angle from 0 to about 6.28 radians, giving a point 2 units from the centre
            // and 3 units up.
            float rand = game.Random(6282) / 1000f;
            return Helper.Rot2Dir(rand) * 2 + Vector3.Up * 3;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            foreach (Actor actor in game.Scene.Actors)
            {
                // Only actors within 6 horizontal units of the origin and at or below height 10
                // are pushed.
                if (Helper.DistanceXZ(actor.Position, Vector3.Zero) > 6) continue;

                if (actor.Position.Y > 10) continue;

                // The push combines the outward direction with a strong upward part. E.g. outward
                // (1,0,0) gives (1,2.5,0), which normalizes to about (0.37,0.93,0), so the push is
                // mostly upward.
                Vector3 impulse = Helper.DirectionXZ(
                    Vector3.Zero, actor.Position) + Vector3.Up * 2.5f;
                impulse.Normalize();

                // Trolls are pushed twice as hard, dinos a twelfth as hard.
                float power = 15;
                if (actor is Actors.Troll) power *= 2;
                if (actor is Actors.Dino) power /= 12f;

                // The power is 15 per second, 30 for trolls and 1.25 for dinos, scaled by the
                // frame time in seconds and the actor's RampageMult.
                actor.Speed += impulse * power * dt / 1000 * actor.RampageMult;
            }
        }

        protected override bool WeaponDecision(float dt)
        {
             
            // Always declines, so this challenge never makes a weapon decision.
            return false;
        }
    }
}
