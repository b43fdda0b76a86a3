/*
 * An Android humanoid that handles the "victory" action itself and passes every other action on to
 * Humanoid.Action.
 */
using System;
using XNAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Creed_Arena.Actors
{
    public class Android : Humanoid
    {
        public Android(CreedArena game, Vector3 position, float Rotation)
            : base(game, "Android", position, Rotation)
        {
        }

        public override void Action(string action)
        {
            switch (action)
            {
                case "victory":
                    // Resetting victoryTimer and returning early keeps the base Action from seeing
                    // "victory".
                    victoryTimer = 0;
                    currentAction = action;
                    return;
            }
            base.Action(action);
        }
    }
}
