/*
 * Computer-controlled contestant driven by a string mode. Each Update first handles barrier
 * avoidance, weapon and keg pickups and a waypoint timer, then dispatches to a per-mode routine.
 * Waypoints follows level routes, circle orbits the target, support escorts a leader teammate,
 * melee closes in to strike, and go_around steers past obstacles before restoring oldMode.
 * Routines switch modes through Start methods that reset their timers, and most end in AimShoot.
 * AimShoot takes the closest enemy on each call and eases the aim toward a noisy rotation. It
 * re-decides whether to shoot only every updateSpeed / difficulty units, while FireBursts splits
 * firing into bursts and pauses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Guns;
using Creed_Arena.Challenges;

namespace Creed_Arena.Players
{
    public class CPUContestant : CPUPlayer
    {
        Waypoint currentWP;
        WaypointSystem WPSys;
        int routeNum = 0;
        float waypointTimer = 0; //how long can you follow waypoints for?
        float rotationOffset = 0;
        float aimRotation = 0;
        float wantedAim = 0;
        float blockTimer = 0;

        float circleDir = 1;//clockwise or anticlockwise

        float updateTimer;//counts up
        float updateSpeed = 400;//accuracy of best action

        float accuracy = 0.4f; //0 to 1, where 1 is not accurate at all

        float burstTimer = 0;

        Keg targetKeg = null;

        /// <summary>
        /// leader is the first other player on the same team at construction time; while it is
        /// alive, StartCircle prefers support over circle.
        /// </summary>
        Actor leader;
        
        bool avoidBarrier = false;

        float timer = 0;
        string oldMode;

        float meleeDist = 1.5f;

        public bool NoSupport = false;

        public CPUContestant(CreedArena game, Actor actor, int team, string name, 
            float difficulty)
            : base(game, actor, team)
        {
            Name = name; 

            // A random start value for updateTimer spreads the aim decisions of several bots
            // across different frames.
            updateTimer = game.Random((int)updateSpeed);
            BaseDifficulty = difficulty;

            if (!(game.Challenge is Popularity)) //leader of team doesn't follow anyone
            {
                // The Player constructor has already added this player to game.Players, which is
                // why it is skipped; only players created earlier can become the leader.
                foreach (Player p in game.Players)
                {
                    if (p.Team == Team && p != this)
                    {
                        leader = p.Actor;
                        break;
                    }
                }
            }

            waypointTimer = game.Random(10000);
        }
        public override void Victory()
        {
            Wait();
            Actor.Action("victory");
        }

        public override void Update(float dt)
        {
            // In wait mode, and once the challenge is finished, the bot returns before
            // base.Update, so its resurrection timer does not advance.
            if (mode == "wait")
            {
                actor.WantedMoveDirection = Vector3.Zero;
                return;
            }

            if (game.Challenge.Finished)
                return;

            // base.Update must run before AvoidBarrierUpdate, because it refreshes the
            // barrierBlock and difficulty values used below.
            base.Update(dt);
            AvoidBarrierUpdate(dt);
            if (!avoidBarrier)
            {
                CheckGroundGuns();//runs for the ground gun if it's a good one
                CheckKegs();//maybe runs for a hole keg
            }

            waypointTimer -= dt;
            // When the timer runs out, the bot returns to route-following unless it holds a
            // Shotgun; StartWaypoints then picks a new random duration.
            if (waypointTimer < 0 && mode != "waypoints" &&
                (actor.Gun == null || !(actor.Gun is Shotgun)))
                StartWaypoints();

            switch (mode)
            { 
                case "circle":
                    Circle();
                    break;
                case "support":
                    Support();
                    break;
                case "waypoints":
                    Waypoints();
                    break;
                
                case "kickstart":
                    // kickstart runs the actor forward until KickStartUpdate reports it is done,
                    // then hands over to circle or support.
                    if (KickStartUpdate())
                        StartCircle(); 
                    break;
                case "go_around":
                    // go_around returns to whatever mode was saved in oldMode before it started.
                    if (GoAroundUpdate(dt))
                        mode = oldMode; 

                    AimShoot();
                    break;
                case "melee":
                    MeleeUpdate(dt);
                    break;
            }
        }
        private void StartMelee()
        {
            oldMode = mode;
            mode = "melee";
            timer = 0;
        }
        /// <summary>
        /// Falls back to waypoints when there is no target or gun. Reach is measured from the gun
        /// position: with meleeDist 1.5 and a target HitWidth of 0.5, the bot attacks within 2
        /// units and stands still, and otherwise walks at the target.
        /// </summary>
        private void MeleeUpdate(float dt)
        { 
            if(target == null || actor.Gun == null)
            {
                StartWaypoints();
                return;
            }

            Vector3 dir = target.Center - actor.Center;
            if (dir == Vector3.Zero)
                dir = Vector3.Forward;
            actor.WantedFaceDirection = Vector3.Normalize(dir);
            float dist = Vector3.Distance(target.Center, actor.GunPos);
                
            bool attack = false;
            if (dist < meleeDist + target.HitWidth)
                attack = true;
            
            if (attack)
                actor.WantedMoveDirection = Vector3.Zero;
            else
                actor.WantedMoveDirection = actor.WantedFaceDirection;

            // Strikes begin only after 100 units in melee. The mode ends after 500 units or when
            // the target is more than 5 units away.
            if (attack && timer > 100)
                actor.Action("shoot");

            timer += dt;
            
            if (timer > 500 || dist > 5)
                mode = oldMode;
        }
        /// <summary>
        /// avoidBarrier stays set only while the bot is in waypoints or go_around; while it is set,
        /// Update skips gun and keg pickups.
        /// </summary>
        private void AvoidBarrierUpdate(float dt)
        {
            if (avoidBarrier)
            {
                if (mode != "waypoints" && mode != "go_around")
                    avoidBarrier = false;

                //Get out of that blast, NOW
                if (barrierBlock && actor.CurrentAction == "blast")
                {
                    // If the bot is still blocked while its own current action is blast, the route
                    // lookup is restarted every frame.
                    StartWaypoints();
                }
            }
            else if (barrierBlock)
            {
                avoidBarrier = true;
                StartWaypoints();
            }
        }
        protected void StartWaypoints()
        {
            mode = "waypoints";
            WPSys = game.Scene.Level.WaypointSystem;

            // Starts from the start point closest to the actor; the call also yields the route
            // number that later GetNextPoint calls follow.
            currentWP = WPSys.GetClosestStartPoint(actor.Position, out routeNum);
            
            waypointTimer = game.Random(20000);
            blockTimer = 0;
        }
        protected void Waypoints()
        { 
            // A routeNum of -1 triggers a fresh route lookup.
            if (routeNum == -1)
                StartWaypoints();

            // The Transported flag is consumed here and ends route-following.
            if (actor.Transported)
            {
                actor.Transported = false;
                StartCircle();
                return;
            }

            float dist = WPSys.DistanceXZ(actor.Position, currentWP.position);
                        
            // A waypoint counts as reached within 1 unit on the XZ plane. Jump points also make
            // the actor jump, and a finish point hands over to circle or support.
            if (dist < 1)
            {
                if (currentWP.type == WaypointType.jump)
                    actor.Action("jump");

                if (currentWP.type == WaypointType.finish)
                {
                    StartCircle();
                }
                else
                {
                    currentWP = WPSys.GetNextPoint(routeNum, currentWP);
                    blockTimer = 0;
                }
            } 
            
            actor.WantedMoveDirection = WPSys.DirectionXZ(actor.Position, currentWP.position);

            // If the bot is body-blocked for more than 1000 units at a start point, it goes around
            // and then resumes waypoints; anywhere else it abandons the route.
            if (actor.BodyBlock)
            {
                blockTimer += dt;
                if (blockTimer > 1000)
                {
                    if (currentWP.type == WaypointType.start)
                    {
                        oldMode = "waypoints";
                        StartGoAround(currentWP.position, actor.WantedMoveDirection);
                    }
                    else
                        StartCircle();
                }

            }
            else
                blockTimer = 0;

            if (actor.FootBlock || actor.BodyBlock)
                actor.Action("jump");

            AimShoot();
        }
        protected void Support()
        {
            if (leader.Dead)
            {
                StartCircle();
                return;
            }

            //Find a position in front of, and relative to, the leader
            Vector3 forwardDir = Helper.Rot2Dir(leader.Rotation);

            Vector3 rightDir = new Vector3(-forwardDir.Z, 0, forwardDir.X);
            Vector3 leftDir = new Vector3(forwardDir.Z, 0, -forwardDir.X);
            
            Vector3 dirToLeader = Vector3.Normalize(leader.Position - actor.Position);
            Vector3 sideDir;

            // -dirToLeader points from the leader to the bot, so its dot product with rightDir
            // tells which side the bot is on.
            if (Vector3.Dot(-dirToLeader, rightDir) > 0)
                sideDir = rightDir;
            else
                sideDir = leftDir;

            sideDir = Vector3.Normalize(sideDir + forwardDir / 2);

            Vector3 protectPoint = leader.Position + sideDir * 3;

            Vector3 toPoint = protectPoint - actor.Position;
            float toPointDist = toPoint.Length();

            // The bot walks when more than 2 units from the point and stops when under 1. Between
            // the two it keeps its last move direction, so it does not start and stop at a single
            // threshold.
            if(toPointDist > 2)
            {
                toPoint.Normalize();
                actor.WantedMoveDirection = toPoint; 

                if (actor.BodyBlock || barrierBlock)
                {
                    oldMode = "support";
                    StartGoAround(protectPoint, actor.WantedMoveDirection);
                }
                else if (actor.FootBlock)
                    actor.Action("jump"); 
            }
            else if (toPointDist < 1) 
            {
                actor.WantedMoveDirection = Vector3.Zero;
            }

            //Find a target
            Vector3 genericDir = Helper.Rot2Dir(leader.Rotation);
            target = null;
            Vector3 dontCare;

            float targetDist;
            // Prefers a visible enemy inside the leader's facing cone (dot over 0.6), then any
            // enemy within 20 units; an enemy closer than 3 units starts melee.
            Actor foundtarget = FindClosestFrontTarget(out targetDist, out dontCare, genericDir);
            if (foundtarget != null)
                target = foundtarget;
            else
            {
                foundtarget = FindClosestTarget(out targetDist);
                if (foundtarget != null && targetDist < 20)
                    target = foundtarget;
            }

            //Attack target
            if (target != null)
            {
                if (Vector3.Distance(target.Position, actor.Position) < 3)
                    StartMelee();
                else
                {
                    if (leader != null)//Only aim when protecting, or it just looks CRAP!
                    {
                        // AimShoot runs only when the bot's facing is not within about 26 degrees
                        // (dot 0.9) of the direction to the leader.
                        Vector3 dirToTarget = Vector3.Normalize(leader.Position - actor.Position);
                        if (Vector3.Dot(Helper.Rot2Dir(actor.Rotation), dirToTarget) < 0.9f)
                            AimShoot();
                    }
                    else
                        AimShoot();               
                }
            }
            else
            {
                // With no target, the bot faces the way its leader faces.
                actor.WantedFaceDirection = genericDir;
            }

            
        }
        private void StartCircle()
        {
            // circleDir gets a random sign here, and support wins over circle whenever a living
            // leader exists and NoSupport is false.
            circleDir = game.Random(2) * 2 - 1;

            if (leader != null && !leader.Dead && !NoSupport)
                mode = "support";
            else
                mode = "circle";
                
            blockTimer = 0;
        }
        protected void Circle()
        {
            if (target == null || target.Dead)
            {
                StartWaypoints();
                return;
            }

            // While body-blocked, the steering offset grows by 0.06 radians per frame; after 1000
            // units blocked, the orbit reverses and the bot jumps. When unblocked, the offset
            // decays by 3% per frame.
            if (Actor.BodyBlock)
            {
                blockTimer += dt;
                if (blockTimer > 1000)
                {
                    circleDir = -circleDir;
                    rotationOffset = 0;
                    blockTimer = 0;
                    Actor.Action("jump"); 
                }
                else
                    rotationOffset += 0.06f;
            }
            else
            {
                rotationOffset *= 0.97f;
                if (Actor.FootBlock)
                    Actor.Action("jump");
            }

            // With a Shotgun the orbit distance ends up as 3; other guns use 10 and switch to
            // melee under 3 units.
            float innerDist = 10;
            float dist = Vector3.Distance(actor.Position, target.Position);

            if (actor.Gun != null && actor.Gun is Shotgun)
                innerDist = 1;

            if (actor.Gun != null && actor.Gun is Shotgun)
                innerDist = 3;
            else if (dist < 3)
            {
                //Kick in the teeth!
                StartMelee();
                return;
            }

            float addRot = rotationOffset;

            Vector3 directionToTarget = Vector3.Normalize(target.Position - actor.Position);

            // There are three bands: beyond innerDist the bot closes in, inside half of it the bot
            // backs off, and between the two it strafes at right angles. With innerDist 10, a
            // distance of 12 approaches, 4 retreats and 7 orbits.
            if (dist > innerDist) //outer
                addRot += Helper.Dir2Rot(directionToTarget);
            else if (dist < innerDist / 2)
                addRot += Helper.Dir2Rot(-directionToTarget);
            else
                addRot += Helper.Dir2Rot(directionToTarget) + MathHelper.PiOver2 * circleDir;


            actor.WantedMoveDirection = Helper.Rot2Dir(addRot);

            lastDir = actor.WantedMoveDirection;

            AimShoot();
        }
        protected void AimShoot()
        {
            float dist;
            target = FindClosestTarget(out dist);

            if (target == null)
                actor.WantedFaceDirection = Vector3.Zero;
            else
            {
                // The actor faces aimRotation, which moves a fraction s of the way toward
                // wantedAim on each call. With difficulty 2, s is 0.1; capping s at 1 stops it
                // from overshooting.
                actor.WantedFaceDirection = Helper.Rot2Dir(aimRotation);
                float s = Math.Min(0.05f  * difficulty, 1);
                aimRotation += (wantedAim - aimRotation) * s;

                if (shooting && FireBursts())
                    actor.Action("shoot");

                // Decisions happen every updateSpeed / difficulty units, for example 400 / 2 =
                // 200. Subtracting rather than zeroing keeps the leftover time.
                updateTimer += dt;
                if (updateTimer < updateSpeed / difficulty)
                    return;

                shooting = false;
                updateTimer -= updateSpeed / difficulty;

                float targetDist = Vector3.Distance(target.Position, actor.Position);

                bool canSee = true;
                if (target == null)
                    canSee = false;

                // A human target counts as unseen when that player is not camera-aiming and this
                // bot lies outside their camera frustum; cameras and controllers are indexed by
                // the player's position in game.Players.
                if (target.Player is HumanPlayer)
                {
                    int contIndex = game.Players.IndexOf(target.Player);
                    if (!game.CameraControllers[contIndex].CamAim &&
                         game.Cameras[contIndex].Frustrum.Contains(actor.BodyBox) == ContainmentType.Disjoint)
                            canSee = false;
                }

                if (canSee)
                {
                    wantedAim = Helper.Dir2Rot(Vector3.Normalize(target.Position - actor.Position));
                    // wantedAim is NaN when the two positions coincide, because normalizing a zero
                    // vector gives NaN; that case throws.
                    if (float.IsNaN(wantedAim))
                        throw new IndexOutOfRangeException();

                    // Aim noise shrinks as difficulty rises: with accuracy 0.4 and difficulty 1,
                    // accModif is 0.4 and the offset is game.Random(40) / 100 minus 0.2.
                    float accModif = accuracy / difficulty;
                    float randomModif = (float)game.Random((int)(accModif * 100)) / 100.0f;
                    randomModif -= accModif / 2;
                    wantedAim += randomModif;

                    bool willShoot = false;
                    // A PlasmaCannon fires at targets within 20 units even without line of sight.
                    if (actor.Gun != null && actor.Gun is PlasmaCannon)
                    {
                        if (Vector3.Distance(target.Position, Actor.Position) < 20)
                            willShoot = true;
                    }
                    if (LineOfSight(target) || willShoot)
                        shooting = true;
                }
                else
                    actor.WantedFaceDirection = Vector3.Zero;

            }
        }
        /// <summary>
        /// burstTimer alternates between a firing phase counting down from game.Random(2000) + 1000
        /// and a pause counting up from -(game.Random(500) + 500), and its sign marks the phase.
        /// Launchers hold fire within 4 units, and Lightning holds fire beyond its MaxRange.
        /// </summary>
        private bool FireBursts()
        {

            bool shoot = true;

            if (burstTimer < 0)
            {
                shoot = false;
                burstTimer += dt;
                if (burstTimer > 0)
                    burstTimer = game.Random(2000) + 1000;
            }
            else
            {
                burstTimer -= dt;
                if (burstTimer < 0)
                    burstTimer = -(game.Random(500) + 500);
            }

            float targetDist = Vector3.Distance(target.Center, actor.Center);

            if (actor.Gun is Launcher && targetDist < 4)
                shoot = false;

            if (actor.Gun is Lightning && targetDist > Lightning.MaxRange)
                shoot = false;

            return shoot;
        }

        private void CheckGroundGuns()
        {
            Gun g = game.Scene.ClosestGroundGun(actor.Position);

            if (g == null)
                return;

            // An unarmed bot goes for the closest ground gun without the distance test. An armed
            // bot goes only for a gun of higher Value that is within 8 units and within 1.5 units
            // of height.
            if (actor.Gun == null ||
                (g.Value > actor.Gun.Value &&
                Vector3.Distance(g.Position, actor.Position) < 8 &&
                Math.Abs(g.Position.Y - actor.Position.Y) < 1.5f))
            {
                if (mode != "go_around")
                {
                    oldMode = mode;
                    // Passing the negated move direction makes go_around start off along the
                    // current move direction. If the bot is already going around, only the
                    // destination changes and oldMode is kept.
                    StartGoAround(g.Position, -actor.WantedMoveDirection);
                }
                else
                {
                    goDest = g.Position;
                }
            }

        }
        private void CheckKegs()
        {
            if (!(game.Challenge is Collect))
                return;

            Gun currentGun = actor.Gun;
            // A bot carrying a keg heads for its home area and afterwards returns to circle. Only
            // bots without a leader chase the closest keg, and that path leaves oldMode as it was.
            if (currentGun != null && currentGun is Keg)
            {
                Vector3 homeAreaPos = ((Collect)game.Challenge).GetHomeAreaPos(actor);
                if (mode != "go_around")
                {
                    oldMode = "circle";
                    StartGoAround(homeAreaPos, -actor.WantedMoveDirection);
                }
                else goDest = homeAreaPos;
            }
            else if (leader == null)
            {
                targetKeg = ((Collect)game.Challenge).GetClosestKeg(actor);

                if (targetKeg != null)
                {
                    if (mode == "go_around")
                    {
                        goDest = targetKeg.Position;
                    }
                    else
                        StartGoAround(targetKeg.Position, -actor.WantedMoveDirection);
                }
            }
        }
    }
}
