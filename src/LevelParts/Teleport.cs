/*
 * Moves actors between pads. Each Update checks every scene actor against this pad's radius and
 * sends one that steps in to a fixed linked pad or, by default, to a random other pad from the
 * shared list. The destination's Transfer places the actor and records it in its own received
 * list, so the destination does not send it straight back until it walks away.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Creed_Arena.LevelParts
{
    /// <summary>
    /// A level part that transports you to another teleport
    /// </summary>
    public class Teleport
    {
        private CreedArena game;

        private Vector3 position;
        private float radius = 1;

        private List<Teleport> teleports;
        private Teleport link;
        /// <summary>
        /// True until Link is called; a pad with no link and RandomLink false does nothing in
        /// Update.
        /// </summary>
        public bool RandomLink = true;
        private List<Actor> received;
        private SoundEffect teleSound;
        private SoundEffectInstance teleSoundI;

        public Teleport(CreedArena game, Vector3 position, List<Teleport> teleports)
        {
            this.game = game;
            this.position = position;
            this.teleports = teleports;
            received = new List<Actor>();
            teleSound = game.Content.Load<SoundEffect>("sounds/teleport");
        }

        /// <summary>
        /// Link this teleporter with another
        /// </summary>
      
        /// <param name="link"></param>
        public void Link(Teleport link)
        {
            this.link = link;
            RandomLink = false;
        }

        /// <summary>
        /// Transfers an actor
        /// </summary>
        /// <param name="actor"></param>
        private void Transfer(Actor actor)
        {
            // check if theres people where we are arriving at 
            for(int i = 0; i< game.Scene.Actors.Count; i++)
            {
                Actor curActor = game.Scene.Actors[i];
                // Any actor within 1 unit of the arrival point takes 25 damage credited to the
                // arriving actor and is pushed 1.5 units along its facing direction.
                if(Vector3.Distance(position, curActor.Position) < 1)
                {
                    Vector3 direction = Helper.Rot2Dir(curActor.Rotation);

                    // damage the actor
                    curActor.InflictDamage(25, actor);

                    // Shift the actor aside
                    curActor.Move(curActor.Position + (direction * 1.5f));
                }
            }

            actor.Move(position);
            // Registering the actor here makes this pad's Update ignore it until it moves away.
            received.Add(actor);
            actor.Transported = true;

            game.SoundModule.Play3D(teleSound, ref teleSoundI, position);
        }
        
        /// <summary>
        /// Update the teleport
        /// </summary>
        public void Update()
        {
            if (link == null && !RandomLink) return;

            foreach (Actor actor in game.Scene.Actors)
            {
                if (received.IndexOf(actor) != -1)
                {
                    // An arrived actor is forgotten only once it is more than twice the radius
                    // away, 2 units by default, so it cannot bounce back while standing on the
                    // pad.
                    if (Vector3.Distance(actor.Position, position) > radius * 2)
                        received.Remove(actor);
                }
                else if (Vector3.Distance(actor.Position, position) < radius)
                {
                    Teleport dest;

                    if (!RandomLink)
                        dest = link;
                    else
                    {
                        int ind;
                        do
                        {
                            // Redraws until the index differs from this pad, so the list must hold
                            // some other pad for the loop to end.
                            ind = game.Random(teleports.Count);
                        } while (teleports[ind] == this);
                        
                        dest = teleports[ind];
                    }
                    dest.Transfer(actor);
                    game.SoundModule.Play3D(teleSound, ref teleSoundI, position);
                }
            }
            
        }
    }
}
