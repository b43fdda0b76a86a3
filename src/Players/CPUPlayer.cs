/*
 * Base for computer players that holds the current mode string, the target and the difficulty, and
 * supplies helpers that subclasses build behaviour from. KickStart, Wait and Victory switch modes
 * from outside, and the target searches and LineOfSight choose enemies. StartGoAround and
 * GoAroundUpdate steer around obstacles toward a destination. Update runs the player base update,
 * recomputes difficulty and tests the wanted move direction against AI barriers, leaving
 * barrierBlock and barrierDir for subclasses to read after calling it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Players
{
    public class CPUPlayer : Player
    {
        protected Actor target;
        public Actor Target { get { return target; } }
        /// <summary>
        /// mode is a plain string shared with subclasses. It starts as wait, the only mode
        /// KickStart will leave.
        /// </summary>
        protected string mode = "wait";

        protected float difficulty = 1;
        public float BaseDifficulty = 1;

        protected Vector3 lastDir;
        float kickstartTimer = 0;

        //Avoid barrier variables
        protected bool barrierBlock = false;
        protected Vector3 barrierDir;

        //Go around obstacle variables
        float goTimer;
        protected Vector3 goDest;
        float goRotation;
        bool goFree = false;
        float goTurnDir;
        
        public CPUPlayer(CreedArena game, Actor actor, int team)
            : base(game, actor, team)
        { 

        } 
        public virtual void KickStart()
        { 
            if (mode != "wait") return;

            mode = "kickstart";
            kickstartTimer = 0;
        }
        public virtual void Wait()
        {
            mode = "wait";
            actor.WantedMoveDirection = Vector3.Zero;
        }
        public virtual void Victory()
        { 
            mode = "wait";
            actor.WantedMoveDirection = Vector3.Zero;
        }
        protected bool KickStartUpdate( )
        { 
            actor.SetMoveSpeed("run");
            // Runs along the current facing and reports done after more than 1500 units of dt.
            actor.WantedMoveDirection = Helper.Rot2Dir(actor.Rotation);

            kickstartTimer += dt;
            if (kickstartTimer > 1500)
                return true;

            return false;
        }
        protected Actor FindClosestTarget(out float bestDist)
        {
            // bestDist starts at 1000, so farther enemies are ignored and 1000 is returned when
            // none is found. A bot alive for under 1000 units finds nothing, and enemies alive for
            // under 4000 units are skipped.
            bestDist = 1000;

            if (Actor.LifeTimer < 1000)
                return null;

            Actor best = null;
            foreach (Actor a in game.Scene.Actors)
            {
                if (a.Player.Team == Team)
                    continue;
                if (a == actor)
                    continue;
                if (a.Dead)
                    continue;
                if (a.LifeTimer < 4000) 
                    continue;

                float dist = Vector3.Distance(a.Position, actor.Position);

                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = a;
                }
            }

            return best;
        }
        protected Actor FindClosestFrontTarget(out float bestDist, out Vector3 bestDir, Vector3 faceDir)
        {
            Actor best = null;
            bestDist = 1000;
            bestDir = Vector3.Zero;
            for(int i = 0; i < game.Scene.Actors.Count; i++)
            {
                Actor a = game.Scene.Actors[i];
                if (a.Player.Team == Team)
                    continue;
                if (a == actor)
                    continue;
                if (a.Dead)
                    continue;

                if (!LineOfSight(a))
                    continue;

                Vector3 dir = Vector3.Normalize(a.Position - actor.Position);
                float dist = Vector3.Distance(a.Position, actor.Position);
                // Unlike FindClosestTarget, this requires line of sight and a dot product over 0.6
                // with faceDir, about 53 degrees either side when faceDir has unit length; it does
                // not check LifeTimer.
                if (Vector3.Dot(dir, faceDir) > 0.6f && dist < bestDist)
                {
                    bestDist = dist;
                    bestDir = dir;
                    best = a;
                }
            }

            return best;
        }
        protected bool LineOfSight(Actor actor)
        {
            Vector3 myPos;
            // The sight line starts at the gun when the actor has a gun position, and at its
            // centre otherwise.
            if (this.actor.GunPos != Vector3.Zero)
                myPos = this.actor.GunPos;
            else
                myPos = this.actor.Center;
            Vector3 targetPos = actor.Center;

            Ray ray = new Ray(myPos, Vector3.Normalize(targetPos - myPos));

            Vector3? scenePoint = game.Scene.Collision(ray);
            float dist = Vector3.Distance(myPos, targetPos);
            // The line is blocked when scene geometry is hit before the target, or when a living
            // teammate's body box crosses the ray closer than the target.
            if (scenePoint.HasValue && Vector3.Distance(myPos, scenePoint.Value) < dist)
                return false;

            foreach (Actor a in game.Scene.Actors)
            { 
                if (a == Actor)
                    continue;
                if (a.Dead)
                    continue;
                if (a.Player.Team != Team)
                    continue;

                float? intrs = ray.Intersects(a.BodyHitBox);
                if (intrs.HasValue && intrs.Value < dist)
                    return false;
            }

            return true;
        }
        protected bool BlockAhead()
        {
            // Tests a thin slab, the top 0.3 units of the body box moved 4 units along the facing,
            // against the scene.
            BoundingBox box = actor.BodyBox;
            box.Min.Y = box.Max.Y - 0.3f;
            Vector3 moveDir = Helper.Rot2Dir(actor.Rotation);
            Vector3 offset = moveDir * 4;
            box.Max += offset;
            box.Min += offset;
            if (game.Scene.Collision(box, moveDir).HasValue)
                return true;

            return false;
        }
        protected void StartGoAround(Vector3 dest, Vector3 blockDir)
        {
            mode = "go_around";
            goDest = dest;
            // goRotation starts opposite blockDir, so the bot first moves away from whatever
            // blocked it.
            goRotation = Helper.Dir2Rot(-blockDir);
            goTimer = 0;
        }
        protected bool GoAroundUpdate(float dt)
        {
            // While the side is clear, the bot turns toward goTurnDir at 5 radians per 1000 units
            // of dt, and goTurnDir is re-aimed at goDest as the sign of the wrapped angle
            // difference. When the side ray hits within 3.5 units or the bot is blocked, it turns
            // back the other way, keeping to the obstacle's edge.
            goTimer += dt;

            if (goFree)
            {
                float dirRot = Helper.Dir2Rot(Vector3.Normalize(goDest - actor.Center));

                float diff = MathHelper.WrapAngle(dirRot - goRotation);

                goTurnDir = Math.Sign(diff);
            }

            // Flattening goDest to the actor's height makes the arrival test below horizontal.
            goDest.Y = actor.Center.Y;

            Vector3 rightDir = Helper.Rot2Dir(goRotation + MathHelper.PiOver2 * goTurnDir);
            Ray rayRight = new Ray(actor.Center, rightDir);
            Vector3? rightPnt = game.Scene.CollisionAll(rayRight,actor);

            float rightDist = 0;
            if (rightPnt.HasValue)
                rightDist = Vector3.Distance(rightPnt.Value, actor.Center);

            if ((!rightPnt.HasValue || rightDist > 3.5f) && !actor.BodyBlock && !barrierBlock)
            {
                goRotation += goTurnDir * (dt / 1000.0f) * 5;
                goFree = true;
            }
            else
            {
                goRotation -= goTurnDir * (dt / 1000.0f) * 5;
                goFree = false;
            }

            if (actor.FootBlock && !actor.BodyBlock)
                actor.Action("jump");

            actor.WantedMoveDirection = Helper.Rot2Dir(goRotation);

            // The bot gives up after 4000 units with a jump, or finishes within 2 units of goDest;
            // either way true tells the caller to restore its previous mode.
            if (goTimer > 4000)
            {
                actor.Action("jump");
                return true;
            }
            
            if (Vector3.Distance(actor.Center, goDest) < 2)
                return true;
            
            return false;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // difficulty is recomputed every frame, so changes to BaseDifficulty or the game level
            // take effect at once.
            difficulty = BaseDifficulty * game.Difficulty.Level;

            // Only a non-zero wanted move is tested, and it is the direction chosen on the
            // previous frame; barrierDir points from the actor's centre to the hit point.
            if (actor.WantedMoveDirection != Vector3.Zero)
            {
                Vector3? pnt = game.Scene.AIBlock(actor.BodyBox, actor.WantedMoveDirection);
                if (pnt.HasValue)
                {
                    barrierBlock = true;
                    barrierDir = Vector3.Normalize(pnt.Value - actor.Center);
                }
                else barrierBlock = false;
            }
            else barrierBlock = false;
        }
    } 
}
