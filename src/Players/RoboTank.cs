/*
 * A CPU controller for a RoboTank actor that switches between the "search" and "attack" modes held
 * in the mode string. In search, it drives forward, veering while body-blocked, and looks for the
 * closest target in front of the turret. In attack, it faces the target and shoots until line of
 * sight is lost or the target dies, then goes back to search.
 */
using System;

using Microsoft.Xna.Framework;

using Creed_Arena.Actors;

namespace Creed_Arena.Players
{
    public class RoboTank : CPUPlayer
    {
        /// <summary>
        /// The actor as its concrete type, so members specific to RoboTank can be reached.
        /// </summary>
        Creed_Arena.Actors.RoboTank thisActor;

        public RoboTank(CreedArena game, Actor actor, int team)            
            : base(game, actor, team)
        {
            // The cast throws InvalidCastException if the actor is not a RoboTank actor.
            thisActor = (Creed_Arena.Actors.RoboTank)actor;
            StartSearch();
        }

        private void StartAttack()
        {
            mode = "attack";

            // The tank stops moving while it attacks.
            thisActor.WantedMoveDirection = Vector3.Zero;
        }

        private void StartSearch()
        {
            mode = "search";
        }

        public override void Update(float dt)
        {
            switch (mode)
            {
                case "search":
                    // While blocked, the heading turns 0.2 radians per update until the way is
                    // clear.
                    if (thisActor.BodyBlock)
                        thisActor.WantedMoveDirection = Helper.Rot2Dir(thisActor.Rotation + 0.2f);
                    else
                        thisActor.WantedMoveDirection = Helper.Rot2Dir(thisActor.Rotation);
                    thisActor.WantedFaceDirection = thisActor.WantedMoveDirection;  

                    float dist = 0;
                    Vector3 dir = Vector3.Zero;
                    Vector3 turretDir = Helper.Rot2Dir(thisActor.TurretRotation);

                    // The turret's direction, not the hull's, decides which targets count as in
                    // front.
                    target = FindClosestFrontTarget(out dist, out dir, turretDir);
                    if (target != null)
                        StartAttack();		

                    break;
                case "attack":
                    // Always 0, so the added vector changes nothing.
                    float z = 0;
                    
                    thisActor.WantedFaceDirection = Vector3.Normalize(target.Position - thisActor.Position + new Vector3(z));
                    // The face direction is set before this check, so a dead or hidden target is
                    // still faced for this one frame.
                    if (!LineOfSight(target) || target.Dead)
                        StartSearch();
                    else
                        thisActor.Action("shoot");
                    break;
                default:
                    break;
            }


        }

    }
}
