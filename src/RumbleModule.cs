using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena
{
    /// <summary>
    /// Rumbles a human player's pad: the strongest request wins and fades out over its duration.
    /// </summary>
    public class RumbleModule
    {
        CreedArena game;
        int controlIndex;
        float strength, duration, timeLeft, balance;

        public RumbleModule(CreedArena game, Actor actor, int controlIndex)
        {
            // Like ControlModule, a player without a pad (-1) reads pad 0.
            if (controlIndex == -1)
                controlIndex = 0;
            this.game = game;
            this.controlIndex = controlIndex;
        }

        float Current { get { return timeLeft > 0 ? strength * timeLeft / duration : 0; } }

        public void RegisterRumble(float strength, float duration, float balance)
        {
            RegisterRumble(strength, duration, balance, false);
        }

        // strength 0..1 (larger is clamped), duration in seconds, balance -1 (left, heavy motor)
        // to 1 (right, light motor); force replaces a stronger rumble still running.
        public void RegisterRumble(float strength, float duration, float balance, bool force)
        {
            strength = MathHelper.Clamp(strength, 0, 1);
            if (duration <= 0 || (!force && strength < Current)) return;
            this.strength = strength;
            this.duration = duration;
            this.balance = MathHelper.Clamp(balance, -1, 1);
            timeLeft = duration;
        }

        public void Update(float dt)
        {
            if (timeLeft <= 0) return;
            timeLeft -= dt / 1000;
            float s = Current;
            GamePad.SetVibration((PlayerIndex)controlIndex, s * Math.Min(1, 1 - balance), s * Math.Min(1, 1 + balance));
        }

        public void Stop()
        {
            timeLeft = 0;
            GamePad.SetVibration((PlayerIndex)controlIndex, 0, 0);
        }
    }
}
