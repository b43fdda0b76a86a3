/*
 * Runs a popularity race on the Platforms level. The player's side and a rival on team 2 share the
 * arena with two Death Knights and four Dinos on team 3. In single-player the rival is a CPU Wild
 * Cat, and in two-player it is the second human. InternalInit sends the level's main lift down,
 * places the first two actors, spawns the enemies and hands out rifles. Update starts the match
 * early once the rival's actor drops below 100 life, and sends the lift up once preGameTimer falls
 * below 3000. PermissionToRez blocks respawning until the match has started.
 */
using System;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.LevelParts;
using Creed_Arena.Levels;
using Creed_Arena.Players;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    public class Platforms : Popularity
    {
        /// <summary>
        /// Cached from the level in InternalInit. startedLift makes the upward move in Update
        /// happen once per init.
        /// </summary>
        Lift mainLift;
        bool startedLift;

        public Platforms(CreedArena game)
            : base(game)
        {
            fanTarget = 5000;
            title = "Who Needs Enemies";
            description = "";
            TeamCount = 2;
            TeamGame = false;
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.Platforms(game);
        }

        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "popularity", "two vs the rest", "Fight waves of enemies in a race against a rival Wild Cat to win 5000 fans.", "platforms", this, cardShape);
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            mainLift = ((Creed_Arena.Levels.Platforms)game.Scene.Level).MainLift;

            // The lift goes down and the flag is cleared at every init, so a restarted match can
            // raise the lift again.
            mainLift.Move(LiftStatus.down, 1f);
            startedLift = false;

            Actor actor;
            CPUContestant player;

            // In single-player a CPU Wild Cat joins on team 2. In two-player the second human is
            // moved to team 2 instead. The code below then reads this rival as game.Players[1] for
            // the description and the HUD.
            if (!game.TwoPlayer)
            {
                String[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                actor = new Human(game, new Vector3(0, -3f, 0f), 1.6f);
                player = new CPUContestant(game, actor, 2, names[0], 3f);
            }
            else
            {
                game.Players[1].Team = 2;
            }

            // The first two actors are placed side by side at z -1 and +1, at height -3, facing
            // the same way.
            game.Scene.Actors[0].Move(new Vector3(0, -3f, -1f), 1.6f);
            game.Scene.Actors[1].Move(new Vector3(0, -3f, 1f), 1.6f);

            description = "Win 5000 supporters before " + game.Players[1].Name;

            #region Actors
            String[] knightNames = game.Chart.GetContestants(ChartItem.Type.DeathKnight, 2);
            const float pi = (float)Math.PI;
            // 0 * pi / 4 evaluates to 0, so both Death Knights face angle 0. One stands 30 units
            // out on +z, the other 30 units out on -x.
            actor = new DeathKnight(game, new Vector3(0.0f, 0.1f, 30.0f), 0 * pi / 4.0f);
            player = new CPUContestant(game, actor, 3, knightNames[0], 1f);
            actor = new DeathKnight(game, new Vector3(-30.0f, 0.1f, 0.0f), 0 * pi / 4.0f);
            player = new CPUContestant(game, actor, 3, knightNames[1], 1f);

            GiveAllRifles();

            //Dinos
            for (int i = 0; i < 4; i++)
            {
                // Each Dino gets i sixths of a full turn (0, 60, 120 and 180 degrees; i = 1 gives
                // about 1.047 radians). The minus sign puts it 27 units out on the opposite side
                // of that direction, and it is raised 4 units.
                float angle = i / 6.0f * MathHelper.TwoPi;
                Vector3 start = -Helper.Rot2Dir(angle) * 27.0f;
                start += Vector3.Up * 4;
                actor = new Actors.Dino(game, start, angle);
                new Players.Dino(game, actor, 3);
            }
            #endregion

            // CamAim is switched on for every camera controller in this challenge.
            for (int i = 0; i < game.CameraControllers.Length; i++)
                game.CameraControllers[i].CamAim = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Damage to the rival before the scheduled start kicks the match off at once; the
            // started check keeps this from repeating.
            if (!started && game.Players[1].Actor.Life < 100)
            {
                KickStart();
            }
            // startedLift stops Move from being called again on every later frame once
            // preGameTimer is below 3000.
            if (preGameTimer < 3000 && !startedLift)
            {
                startedLift = true;
                mainLift.Move(LiftStatus.goingUp, 1f);
            }
        }

        /// <summary>
        /// Overridden with an empty body, so no dynamic lighting runs in this challenge.
        /// </summary>
        protected override void DoDynamicLighting()
        {
        }

        protected override void StartMatch()
        {
            base.StartMatch();
            KickStart();
        }


        public override void Draw()
        {
            base.Draw();
            // Adds the HUD for player index 1, the rival, on top of the base drawing.
            game.HUD.DrawPlayerHUD(1);
        }

        public override bool PermissionToRez(Player player, float rezTimer)
        {
            // No one may respawn before the match has started; after that the base rules decide.
            if (!started)
                return false;
            return base.PermissionToRez(player, rezTimer);
        }
    }
}
