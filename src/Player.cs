/*
 * Base player that binds itself to an actor, registers both with the game and the scene, and
 * resurrects the actor once it has been dead long enough. Subclasses override Update and RezActor
 * but must call base.Update, which stores dt for the helpers that read it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena
{
    public class Player
    {
        protected CreedArena game;
        protected Actor actor;
        public Actor Actor { get { return actor; } }

        public int Team;
        public string Name;
        public bool Blocked = false;
        float rezTimer = 0;

        public Actor LastAggressor;

        public int Kills = 0;
        public int Deaths = 0;
        

        protected float dt;

        protected bool shooting = false;

        public Player(CreedArena game, Actor actor, int team)
        {
            this.game = game;
            this.actor = actor;
            // The back-reference is set before LoadContent, so the actor already knows its player
            // while it loads.
            actor.Player = this;

            actor.LoadContent();

            Team = team;
            Name = actor.Name;

            game.Players.Add(this);
            game.Scene.Actors.Add(this.Actor);
        }
        public virtual void Update(float dt)
        { 
            this.dt = dt;

            UpdateRez();
        }
        protected void UpdateRez()
        {
            if (Actor.Dead)
            {
                rezTimer += dt;
                // Revival needs more than 2000 units of dead time plus the challenge's consent,
                // and the timer keeps counting while consent is refused.
                if (rezTimer > 2000 && game.Challenge.PermissionToRez(this, rezTimer))
                    RezActor();
            }
            else
                rezTimer = 0;
        }
        protected virtual void RezActor()
        {
            Actor.Action("resurrect");
        }

    }
}
