/*
 * Runs a timed, round-based survival mode against CPU enemies that subclasses place in a pool
 * during FillActorPool. Each pooled actor and its player are taken out of the scene and the player
 * list until RetreiveActor brings them back in first-in, first-out order. Update turns human
 * deaths into lost lives and counts timeLeft down in milliseconds. When 3000 ms remain, it calls
 * SetupRound for the next round, and when the time runs out it calls StartRound. The round that
 * reaches roundCount sets lastRound and stops the clock. After that, CheckForFinished declares
 * player 0 the winner once the round conditions hold, or an enemy the winner when lives reach
 * zero.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Players;
using Creed_Arena.Levels;

namespace Creed_Arena.Challenges
{
    public class Survival : Challenge
    {
        protected int roundNum;
        /// <summary>
        /// The value is in milliseconds, so each 180000 in roundTimes is three minutes.
        /// </summary>
        protected float timeLeft;
        public int Minutes;
        public int Seconds;
        protected int lives;
        bool lastRound;
        bool startedCountdown;
        bool preparedRound;
        protected int roundCount = 3;
        /// <summary>
        /// Entries are read at roundNum - 1 only while roundNum &lt; roundCount. With roundCount 4,
        /// only indices 0 to 2 are used, so three entries are enough.
        /// </summary>
        protected float[] roundTimes = new float[] { 180000, 180000, 180000 };


        /// <summary>
        /// This list and playerPool are filled and emptied together, so entry i of each belongs to
        /// the same contestant.
        /// </summary>
        List<Actor> actorPool;
        List<Player> playerPool;

        #region Properties

        public bool LastRound
        {
            get
            {
                return lastRound;
            }
        }
        /// <summary>
        /// Clamps the value to the range 1..roundCount, so the pre-game phase (roundNum 0) reads as
        /// round 1.
        /// </summary>
        public int RoundNum
        {
            get
            {
                if (roundNum >= roundCount)
                    return roundCount;
                if (roundNum < 1)
                    return 1;
                return roundNum;
            }
        }
        public int Lives
        {
            get
            {
                return lives;
            }
            set
            {
                // Clamping at zero keeps extra deaths from going below 0, so the lives == 0 test
                // in CheckForFinished still matches.
                lives = value;
                if (lives < 0)
                    lives = 0;
            }
        }

        #endregion

        public Survival(CreedArena game)
            : base(game)
        {

        }

        protected override void InternalInit()
        {
            base.InternalInit();
            actorPool = new List<Actor>();
            playerPool = new List<Player>();
            FillActorPool();
            lastRound = false;
            roundNum = 0;
            oldDead[0] = false;
            oldDead[1] = false;
            startedCountdown = false;
            preparedRound = false;
            // The first countdown uses preGameTimer from the base class. Its expiry moves roundNum
            // from 0 to 1.
            timeLeft = preGameTimer;

            if (!game.NetworkGame)
                game.Crowds.RegisterCountdownStart();

            lives = 3;
        }

       protected virtual void FillActorPool()
        {

        }

       protected void AddActorToPool(Actor actor, Player player)
       {
           // Pooled actors stay out of the scene and the player list until they are retrieved.
           game.Scene.Actors.Remove(actor);
           actorPool.Add(actor);
           game.Players.Remove(player);
           playerPool.Add(player);
       }

       protected Actor RetreiveActor()
       {
           Actor a = actorPool[0];
           actorPool.RemoveAt(0);
           // The actor goes into Scene.NewActors rather than Scene.Actors. The matching player is
           // then taken from the front of its pool. If the pool is empty, indexing [0] throws
           // ArgumentOutOfRangeException.
           game.Scene.NewActors.Add(a);

           Player p = playerPool[0];
           playerPool.RemoveAt(0);
           game.Players.Add(p);

           return a;
       }

       protected void RetreiveActors(int count)
       {
           for (int i = 0; i < count; i++)
               RetreiveActor();
       }

        /// <summary>
        /// Holds one slot per tracked human (at most two) and records whether that human was dead
        /// on the previous update.
        /// </summary>
        bool[] oldDead = new bool[2];
       protected virtual bool CheckRoundConditions(int round)
       {
           // Round 0 (pre-game) and any round past roundCount never count as cleared.
           if (round == 0 || round > roundCount)
               return false;
           return AllEnemiesDead();
       }

        public override Player CheckForFinished()
        {
            if (lastRound && CheckRoundConditions(roundNum))
            {
                return game.Players[0];
            }
            else if (lives == 0)
            {
                // Players[2] is the default winner, so at least three players must exist. Any
                // player on a different team from Players[0] whose actor is alive replaces it, and
                // the last such player in list order wins.
                Player winner = game.Players[2];
                foreach (Player p in game.Players)
                    if (p.Team != game.Players[0].Team && !p.Actor.Dead)
                        winner = p;
                return winner;
            }
            return null;
        }

        void CheckForCountdown()
        {
            // Once roundNum reaches roundCount, there is no further round to prepare.
            if (roundNum >= roundCount)
                return;
            // The startedCountdown flag makes this run once per round. For example, at roundNum 3
            // with roundCount 4, SetupRound(4) runs when timeLeft drops below 3000.
            if (timeLeft < 3000 && !startedCountdown)
            {
                 if (started)
                    game.Crowds.RegisterCountdownShort();
                startedCountdown = true;
                SetupRound(roundNum+1);
                preparedRound = true;
            }
        }

        public override bool PermissionToRez(Player player, float rezTimer)
        {
            // Only team 1 may respawn. All other teams stay dead once killed.
            if (player.Team == 1)
                return true;
            return false;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            int humanCount = 1;
            // A second human is tracked only if Players[1] is a HumanPlayer on the same team as
            // Players[0].
            if (game.Players.Count > 1)
                if (game.Players[0].Team == game.Players[1].Team && (game.Players[1] is HumanPlayer))
                    humanCount = 2;

            // A life is lost only on the change from alive to dead. oldDead stays true until the
            // actor is alive again, so one death costs exactly one life.
            for (int i = 0; i < humanCount; i++) 
                if (game.Players[i].Actor.Dead && !oldDead[i])
                {
                    oldDead[i] = true;
                    Lives--;
                }
                else
                    oldDead[i] = game.Players[i].Actor.Dead;

            if (!lastRound)
            {
                timeLeft -= dt;
                CheckForCountdown();
            }
            
            // UpdateRound runs on every update, even after lastRound has stopped the timer.
            UpdateRound(roundNum);
            if (!lastRound)
            {
            
                // Clearing a round early cuts the remaining time to 3000 ms. The next update then
                // drops below 3000 and triggers CheckForCountdown. The > 3000 test makes the cut
                // happen only once.
                if (CheckRoundConditions(roundNum) && timeLeft > 3000 && !lastRound)
                {
                    timeLeft = 3000;
                }
                if (timeLeft <= 0)
                {
                    // For example, when the pre-game timer expires, roundNum becomes 1 and
                    // timeLeft becomes roundTimes[0]. When roundNum reaches roundCount, the clock
                    // is set to 0 and lastRound ends the timing.
                    roundNum++;
                    startedCountdown = false;
                    preparedRound = false;

                    StartRound(roundNum);

                    if (roundNum < roundCount)
                    {
                        timeLeft = roundTimes[roundNum-1];
                    }
                    else
                    {
                        timeLeft = 0;
                        lastRound = true;
                    }
                }
                
                // For example, 125500 ms gives Minutes 2 and Seconds (int)(125.5 - 120) = 5.
                Minutes = (int)(timeLeft / 60000);
                Seconds = (int)((timeLeft / 1000) - (Minutes * 60));
            }
        }

        protected virtual void SetupRound(int round)
        {

        }

        protected virtual void StartRound(int round)
        {

        }

        protected virtual void UpdateRound(int round)
        {

        }

        public override void Draw()
        {
            base.Draw();
        }

        protected override void StartMatch()
        {
            game.Crowds.StartBackground();
            // StartMain starts MusicModule's rotating match playlist.
            game.Music.StartMain();
        }
    }
}
