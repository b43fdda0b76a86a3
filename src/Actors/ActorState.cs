/*
 * Holds an actor's pose as a value type: position, facing, movement direction and vertical aim.
 * Lerp blends every field and uses RotLerp for the three angles so that each one turns the short
 * way round. Step changes only the position of the state passed by ref, moving it along newAS's
 * movement direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Actors
{
    struct ActorState
    {
        public Vector3 position;
        public float rotation;
        public float moveRot;
        public float verticalAim;

        public ActorState(Vector3 position, float rotation, float moveRot,
            float verticalAim)
        {
            this.position = position;
            this.rotation = rotation;
            this.moveRot = moveRot;
            this.verticalAim = verticalAim;
        }

        /// <summary>
        /// Shifts rot2 by whole turns until it is within pi of rot1, then blends linearly. For
        /// example, with rot1 0.1 and rot2 6.2, rot2 becomes about -0.083, so t 0.5 gives about
        /// 0.008 rather than 3.15. The result is not wrapped back into any range.
        /// </summary>
        private static float RotLerp(float rot1, float rot2, float t)
        {
            if (rot2 > rot1)
            {
                while (rot2 - rot1 > MathHelper.Pi)
                {
                    rot2 -= MathHelper.TwoPi;
                }
            }
            else
            {
                while (rot2 - rot1 < -MathHelper.Pi)
                {
                    rot2 += MathHelper.TwoPi;
                }
            }
            return MathHelper.Lerp(rot1, rot2, t);
        }

        public static ActorState Lerp(ActorState start, ActorState end, float t)
        {
            Vector3 position;
            float rotation, moveRot, verticalAim;

            position = Vector3.Lerp(start.position, end.position, t);
            rotation = RotLerp(start.rotation, end.rotation, t);
            moveRot = RotLerp(start.moveRot, end.moveRot, t);
            verticalAim = RotLerp(start.verticalAim, end.verticalAim, t);

            return new ActorState(position, rotation, moveRot, verticalAim);
        }

        public static void Step(ActorState oldAS, ActorState newAS, ref ActorState currAS,
            bool running, float runSpeed, float remoteDT, float dt)
        {
            if (!running)
                // That's all that matters while it is stationary
                return;

            // step position
            Vector3 additionalStep = Helper.Rot2Dir(newAS.moveRot) * (runSpeed / 1000) * dt;
            // Moves the caller's state by runSpeed/1000 per unit of dt along
            // Helper.Rot2Dir(newAS.moveRot); rotation and aim are left unchanged.
            currAS.position += additionalStep;
        }



    }
}
