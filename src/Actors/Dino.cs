/*
 * A dinosaur melee enemy that bites a target, gets knocked back when hurt and screeches once at a
 * randomized moment. Action handles "bite" by playing a non-looping crossfade, and it ignores
 * "move" while a bite is under way. Update drives the shared state. knockVelocity is added to by
 * InflictDamage and decays every frame. The bite timer makes one hit attempt per bite, about 200
 * ms after the bite starts. Target must be set before a bite reaches that point, because Update
 * reads it without a null check.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;


using Creed_Arena.Guns;
using Creed_Arena.Players;
using Creed_Arena.Levels;

namespace Creed_Arena.Actors
{
    public class Dino : Melee
    {
        /// <summary>
        /// Accumulated knockback in units per second. It points toward the attacker and is
        /// subtracted from Position, so the dino moves away. Update halves it every frame.
        /// </summary>
        Vector3 knockVelocity = Vector3.Zero;
        /// <summary>
        /// Milliseconds elapsed since the current bite began. It is reset to 0 whenever the dino is
        /// not biting.
        /// </summary>
        float bightTime;
        /// <summary>
        /// Set after the first hit check of a bite, so each bite resolves damage at most once.
        /// </summary>
        bool bitten;
        public Actor Target;

        SoundEffect screech1;
        SoundEffect screech2;  
        SoundEffect dieSound;   

        SoundEffectInstance screech1I;
        SoundEffectInstance screech2I;        
        SoundEffectInstance dieSoundI;

        /// <summary>
        /// Starts negative. The single screech plays on the frame it first rises above zero.
        /// </summary>
        float soundTimer;

        public Dino(CreedArena game, Vector3 position, float Rotation)
            : base(game, "Dino", position, Rotation)
        {
            runSpeed = 6;
            walkSpeed = .8f;
            turnSpeed = .2f;
            height = .8f;

            // A negative start delays the screech, e.g. -3200 gives roughly 3.2 seconds of updates
            // before soundTimer passes zero.
            soundTimer = -game.Random(5000);

            bodyWidth = .7f;
            hitWidth = 1.4f;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            screech1 = game.Content.Load<SoundEffect>("sounds/dino1");
            screech2 = game.Content.Load<SoundEffect>("sounds/dino2"); 
            dieSound = game.Content.Load<SoundEffect>("sounds/dino_die");
        }

        public override void Action(string action)
        {
            // A dead dino passes every action to the base class, skipping the bite, move and die
            // handling below.
            if (Dead)
            { 
                base.Action(action);
                return;
            }

            switch (action)
            {
                case "bite":
                    // Looping is turned off so the bite clip plays once instead of repeating.
                    animationController.LoopEnabled = false;
                    animationController.CrossFade(skinnedModel.AnimationClips["Bite"], TimeSpan.Parse("00:00:00.20"));
                    currentAction = action; 
                    break;
                case "move":
                    // While biting, move requests are dropped so they cannot replace the bite
                    // animation.
                    if (currentAction != "bite")
                        base.Action(action);
                    break;
                case "die":
                    game.SoundModule.Play3D(dieSound, ref dieSoundI, Position);
                    base.Action(action);
                    break;
                default:
                    base.Action(action);
                    break;
            }
        }

        public override void InflictDamage(float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee)
        {
            base.InflictDamage(damage, aggressor, blastDir, blastForce, melee);

            // Self-inflicted damage gets no knockback.
            if (aggressor == this) return;

            // The knock direction has a fixed size of 10, whatever the damage or blastForce.
            Vector3 kvel = Vector3.Normalize(aggressor.Position - Position) * 10;

            // If the aggressor stands exactly on the dino, normalizing the zero difference gives
            // NaN components, and the method throws instead of storing them in knockVelocity.
            if (float.IsNaN(kvel.X) || float.IsNaN(kvel.Y) || float.IsNaN(kvel.Z))
                throw new IndexOutOfRangeException();
            knockVelocity += kvel; 
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Dead)
                return;

            soundTimer += dt;
            // This is true only on the frame where soundTimer first becomes positive. E.g. with dt
            // 16, -10 becomes 6, which is at most 16, so it plays; on the next frame 22 exceeds
            // 16, so it doesn't.
            if (soundTimer > 0 && soundTimer <= dt)
            {
                int rand = game.Random(2);
                if(rand == 0)
                    game.SoundModule.Play3D(screech1, ref screech1I, Position);
                else
                    game.SoundModule.Play3D(screech2, ref screech2I, Position);
            }

            // Converts the knockback to this frame's displacement, using dt in milliseconds, and
            // zeroes Y so knockback stays horizontal.
            Vector3 vel = knockVelocity * dt / 1000;
            vel.Y = 0;
            // The body box is shifted to the post-move spot and tested before moving. Any
            // collision cancels the whole knockback.
            BoundingBox box = new BoundingBox(BodyBox.Min - vel, BodyBox.Max - vel);

            if (game.Scene.Collision(box, vel) == null)
                Move(Position - vel);
            else 
                knockVelocity = Vector3.Zero;
            // Halving every frame fades a push quickly, e.g. 10, then 5, then 2.5, whatever the
            // frame length.
            knockVelocity *= .5f;

            if (currentAction == "bite")
            {
                bightTime += dt;

                // The hit is checked once, as soon as more than 200 ms of the bite have passed.
                if (!bitten && bightTime > 200)
                {
                    WantedMoveDirection = Vector3.Zero;
                    // The bite point lies 1.5 units in front of the dino's facing, and the target
                    // must be within 1 unit of it.
                    Vector3 pos = Position + Helper.Rot2Dir(Rotation) * 1.5f;

                    if (Vector3.Distance(Target.Position, pos) < 1)
                    {
                        Target.InflictDamage(30, 
                            this, Vector3.Normalize(Target.Center - Center), 5, false);
                        Target.Action("blast");

                        if (Target.Player is HumanPlayer)
                            ((HumanPlayer)Target.Player).Rumbler.RegisterRumble(.3f, .2f, 1);
                    }

                    bitten = true;
                }
            }
            else
            {
                // Leaving the bite action re-arms the next bite.
                bitten = false;
                bightTime = 0;
            }
        }
    }
}
