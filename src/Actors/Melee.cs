using System;
using Microsoft.Xna.Framework;
using XNAnimation;
using XNAnimation.Controllers;

namespace Creed_Arena.Actors
{
    /// <summary>
    /// Base of the creatures (dino, troll, dummy): no start gun, no healing, a single run clip, and
    /// the "roar" and "turn" actions of the CPU melee players.
    /// </summary>
    public class Melee : Actor
    {
        // Only a club carrier (the troll) picks up a weapon, and then only a melee one.
        protected bool carriesClub = false;
        bool turning;
        float turnTimer;

        public Melee(CreedArena game, string name, Vector3 position, float rotation)
            : base(game, name, position, rotation)
        {
        }

        public override bool TakeGun(Gun newGun)
        {
            if (!carriesClub || !(newGun is Guns.Melee)) return false;
            return base.TakeGun(newGun);
        }

        public override void Action(string action)
        {
            if (Dead || currentAction == action)
            {
                base.Action(action);
                return;
            }

            switch (action)
            {
                case "roar":
                    animationController.LoopEnabled = false;
                    animationController.CrossFade(skinnedModel.AnimationClips["Roar"], TimeSpan.Parse("00:00:00.20"));
                    currentAction = action;
                    break;
                case "turn":
                    // The player has set WantedFaceDirection (Actor.Update snaps to it); walk that
                    // way once turned.
                    if (WantedMoveDirection != Vector3.Zero && WantedFaceDirection != Vector3.Zero) WantedMoveDirection = WantedFaceDirection;
                    turning = true;
                    turnTimer = 0;
                    currentAction = action;
                    break;
                case "move":
                    // Movement neither cuts a roar short nor ends a turn.
                    if (currentAction != "roar" && currentAction != "turn") base.Action(action);
                    break;
                default:
                    base.Action(action);
                    break;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // A turn ends by itself after 400 ms, even when a jump or blast replaced it.
            if (turning && (turnTimer += dt) > 400)
            {
                turning = false;
                WantedFaceDirection = Vector3.Zero;
                if (currentAction == "turn") Action("idle");
            }
            if (currentAction == "roar" && animationController.HasFinished) Action("idle");
        }

        protected override void ChooseRunAnimation()
        {
            AnimationClip clip = skinnedModel.AnimationClips["Run"];
            if (clip != animationController.AnimationClip && clip != animationController.CrossFadeAnimationClip)
                animationController.CrossFade(clip, TimeSpan.Parse("00:00:00.20"));
            animationController.PlaybackMode = PlaybackMode.Forward;
        }
    }
}
