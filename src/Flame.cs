/*
 * Simulates one flame particle: Dead starts true, Initialize sets start values and clears it, and
 * each Update ages the flame, recomputes its colour and fade, and moves it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    class Flame
    {
        public Vector3 Position;
        public Vector3 Direction;
        public Color Color;
        public bool Dead = true;

        private float V0;
        private float Scale;
        private float LifeSpan;

        private float alpha;
        private float velocity;
        private float acceleration;
        private float lifeTime;
        private float Rotation;
        private float RotDirection;

        public Flame()
        {
            Dead = true;
        }

        public void Initialize(float v0, float scale, Vector3 position, Vector3 direction, float lifeSpan, float rotation, float rotDirection)
        {
            velocity = v0;
            V0 = v0;
            Scale = scale;
            Position = position;
            Direction = direction;
            Rotation = rotation;
            RotDirection = rotDirection;
            LifeSpan = lifeSpan;
            Scale = 1;
            lifeTime = 0;
            velocity = V0;
            alpha = 0;
            Dead = false;
        }

        public Vector3 Update(float dt)
        {            
            lifeTime += dt;
            // Dead is set once LifeSpan is passed, but that frame still moves the flame.
            if (lifeTime > LifeSpan)
                Dead = true;

            // step runs from 0 at birth to 1 at LifeSpan; alpha = 4·step·(1−step) rises to 1 at
            // step 0.5 and back to 0, giving 0.75 at step 0.25.
            float step = lifeTime / LifeSpan;

            alpha = 4*step * (1 - step);
            float SatY = 0.5f + (step * 0.5f);

            // Rotation / 2π fills the red channel and SatY the green, which climbs from 0.5 to 1;
            // blue stays 1.
            Color = new Color(new Vector4(Rotation / MathHelper.TwoPi, SatY, 1.0f, alpha));

            // Drag grows with age: velocity loses velocity·step·dt/30 each call, while the upward
            // drift grows with step and V0.
            acceleration = -velocity * step;
            velocity += acceleration * (dt / 30);

            Position += Direction * velocity * (dt / 100) + Vector3.Up * step * (dt / 100) * (V0 / 10);

            return Position;
        }
    }
}
