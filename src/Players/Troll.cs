/*
 * A melee AI run as a state machine keyed by a mode string. It idles in wait and searches while
 * walking and turning away from blocks. In attack it roars and runs at a target, strikes within 3
 * units and then pauses in limbo. When blocked, it follows the waypoint route to a target above it
 * or goes around, and oldMode records where go-around returns.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Players
{
    public class Troll : Melee
    {
        float limboTimer;
        Waypoint currentWP;
        WaypointSystem WPSys;
        string oldMode;
        /// <summary>
        /// The route chosen by GetClosestStartPoint, used for every later GetNextPoint call.
        /// </summary>
        int routeNum = 0;
        /// <summary>
        /// Added to the heading toward the current waypoint, and decayed by 0.97 per call while the
        /// troll is not blocked.
        /// </summary>
        float rotationOffset = 0;
        float blockTimer = 0;

        public Troll(CreedArena game, Actor actor, int team) : base(game, actor, team)
        {
            mode = "wait";
        }

        private void StartSearch()
        {
            mode = "search";
            actor.SetMoveSpeed("walk");
            actor.WantedMoveDirection = Helper.Rot2Dir(actor.Rotation);
        }

        private void StartWaypoints()
        {
            mode = "waypoints";
            WPSys = game.Scene.Level.WaypointSystem;
            currentWP = WPSys.GetClosestStartPoint(actor.Position, out routeNum);
        }

        protected void Waypoints()
        {
            // Within 2 units on XZ the waypoint counts as reached. A jump point triggers a jump, a
            // finish point ends the route in search, and any other point advances along the route.
            if (WPSys.DistanceXZ(actor.Position, currentWP.position) < 2)
            {
                if (currentWP.type == WaypointType.jump) actor.Action("jump");
                if (currentWP.type == WaypointType.finish) StartSearch();
                else currentWP = WPSys.GetNextPoint(routeNum, currentWP);
            }

            float wantedRotation = Helper.Dir2Rot(WPSys.DirectionXZ(actor.Position, currentWP.position)) + rotationOffset;
            actor.WantedMoveDirection = Helper.Rot2Dir(wantedRotation);

            // Body blocked? Something's up
            if (actor.BodyBlock)
            {
                blockTimer += dt;
                // After more than 1000 blocked at a start waypoint, it goes around and then
                // returns to waypoints. Otherwise it attacks a known target or searches.
                if (blockTimer > 1000)
                {
                    if (currentWP.type == WaypointType.start)
                    {
                        oldMode = "waypoints";
                        StartGoAround(currentWP.position, actor.WantedMoveDirection);
                    }
                    else if (target != null) mode = "attack";
                    else StartSearch(); // should really not happen
                }
            }
            else
            {
                blockTimer = 0;
                // Now walk over some crates
                if (actor.FootBlock) actor.Action("jump");
                else rotationOffset *= 0.97f;
            }
            

            // See some undead scum? Choke them
            float dist;
            Vector3 dir;
            target = FindClosestFrontTarget(out dist, out dir, Helper.Rot2Dir(actor.Rotation));
            // The target is refreshed on every call, but the troll only leaves the route for it
            // once past the start waypoint.
            if (dist < 10 && currentWP.type != WaypointType.start)
                mode = "attack";
        }

        /// <summary>
        /// Take care of the action :D
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            // Wait returns before base.Update, so nothing runs until the mode is changed
            // elsewhere.
            if (mode == "wait") return;

            base.Update(dt);

            if (mode == "limbo")
            {
                limboTimer += dt;
                // Higher difficulty shortens the pause: difficulty 2 gives 1000 + 650 = 1650.
                if (limboTimer > 1000 + 1300 / difficulty) StartSearch();
            }
            else if (mode == "search")
            {
                if ((this.Actor.BodyBlock || BlockAhead()) && this.Actor.CurrentAction != "turn")
                {
                    // Turns by adding 1 to the rotation. The check skips this while a turn is
                    // still running.
                    actor.WantedFaceDirection = Helper.Rot2Dir(actor.Rotation + 1);
                    actor.Action("turn");
                }
                else if (this.Actor.FootBlock)
                    actor.Action("jump");

                // Being hit overrides searching. The attacker becomes the target, and
                // LastAggressor is cleared so it is used only once.
                if (LastAggressor != null)
                {
                    target = LastAggressor;
                    mode = "attack";
                    actor.Action("roar");
                    actor.SetMoveSpeed("run");
                    actor.WantedMoveDirection = Vector3.Normalize(target.Position - actor.Position);
                    LastAggressor = null;
                }
                else if (actor.CurrentAction != "turn")
                {
                    float dist = 0;
                    Vector3 dir = Vector3.Zero;
                    target = FindClosestFrontTarget(out dist, out dir, Helper.Rot2Dir(actor.Rotation));
                    // Sight range grows with difficulty, for example 20 at difficulty 2.
                    if (dist < 10 * difficulty)
                    {
                        mode = "attack";
                        actor.Action("roar");
                        actor.SetMoveSpeed("run");
                        actor.WantedMoveDirection = dir;
                    }
                }
            }
            else if (mode == "attack")
            {
                if (target == null || target.Dead)
                {
                    StartSearch();
                }
                else
                {
                    actor.WantedMoveDirection = Vector3.Normalize(target.Position - actor.Position);
                    if (this.Actor.BodyBlock)
                    {
                        oldMode = "attack";
                        // A target more than 2 units higher is reached by the waypoint route,
                        // otherwise by going around toward it.
                        if (target.Position.Y - actor.Position.Y > 2)
                            StartWaypoints();
                        else
                            StartGoAround(target.Position, actor.WantedMoveDirection);
                    }
                    else if (this.Actor.FootBlock)
                        actor.Action("jump");
                    else
                    {
                        // Within 3 units it strikes, then waits in limbo with the timer restarted.
                        if (Vector3.Distance(actor.Position, target.Position) < 3)
                        {
                            actor.Action("shoot");
                            mode = "limbo";
                            limboTimer = 0;
                        }
                    }
                }
            }
            else if (mode == "waypoints")
            {
                Waypoints();
            }
            else if (mode == "kickstart")
            {
                if (KickStartUpdate()) StartSearch();
            }
            else if (mode == "go_around")
            {
                if (GoAroundUpdate(dt)) mode = oldMode;
            }
        }
    }
}
