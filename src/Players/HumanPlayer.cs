/*
 * Human-controlled player that drives a per-controller input module and rumble module each frame.
 * Wait and Victory set a posing flag that stops all further updating until ReInitialize clears it
 * along with the score.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Challenges;

namespace Creed_Arena.Players
{
    public class HumanPlayer : Player
    {
        int controlIndex;
        ControlModule controller;

        public RumbleModule Rumbler;
        public Actor LastHit = null;
        bool deadLastFrame = false, startedLastFrame = false;
        bool posing = false;

        public bool PreferCamAim = true;

        public HumanPlayer(CreedArena game, Actor actor, int team, int controlIndex, string name)
            : base(game, actor, team)       
        {             
            this.controlIndex = controlIndex;
            controller = new ControlModule(game, actor, controlIndex);
            Rumbler = new RumbleModule(game, actor, controlIndex);

            Name = name;
        }
        public void ReInitialize()
        {
            Kills = 0;
            Deaths = 0;
            controller.Initialize();
            posing = false;

            controller.JustJumped = true;
            PreferCamAim = true;
        }
        public void Wait()
        {
            posing = true;
            actor.WantedMoveDirection = Vector3.Zero;
        }
        public void Victory()
        {
            posing = true;
            actor.Action("victory");
            actor.WantedMoveDirection = Vector3.Zero;
        }
        public override void Update(float dt)
        { 
            // base.Update runs before the posing check, so resurrection still proceeds while
            // posing.
            base.Update(dt);

            if (posing)
                return;

            bool tbShowing = false;
            Training tr = game.Challenge as Training;
            if (tr != null)
                tbShowing = tr.TuteBoxShowing;

            // Input is read only outside menus and while no training tutorial box is showing, yet
            // shooting is copied from the controller every frame regardless.
            if(!game.InMenu && !tbShowing)
                controller.Update(dt, game.Players.IndexOf(this));

            shooting = controller.Shooting;

            Rumbler.Update(dt);
            // deadLastFrame and startedLastFrame keep this frame's values for the next Update.
            deadLastFrame = actor.Dead;
            startedLastFrame = game.Challenge.Started;
        } 
        protected override void RezActor()
        {
            base.RezActor();

        }
    }
}
