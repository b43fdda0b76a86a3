/*
 * A bullet projectile drawn as a streak stretched along its flight path. Init records the start
 * point. While the bullet flies, Update grows the streak to the distance travelled, capped at
 * maxLength. Once the base class marks it dead, Update shrinks the streak at flight speed and
 * revives the bullet until the length reaches zero, so the tail catches up with the head. Draw
 * centres the stretched mesh half a length behind the head and orients it along Ray.Direction.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;


namespace Creed_Arena
{
    public class Bullet : Projectile
    {
        Model model;
        Effect bulletEffect;
        float length;
        Vector3 startPos;
        /// <summary>
        /// Multiplier from world length to the mesh's X scale.
        /// </summary>
        float size2Scale = 50;
        float maxLength = 7;

        public Bullet(CreedArena game)
            : base(game)
        {
            model = game.Content.Load<Model>("Models/bullet");
            bulletEffect = game.Content.Load<Effect>("Effects/bullet");
            model.Meshes[0].MeshParts[0].Effect = bulletEffect;


            damage = 5;
            velocity = 180;
        }

        public override void Init(Ray ray, Actor owner)
        {
            base.Init(ray, owner);
            length = 0;
            startPos = ray.Position;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Dead)
            {

                // The tail closes at flight speed, e.g. length 7 at velocity 180 shrinks by 2.88
                // per 16 ms frame and disappears within three frames.
                length -= velocity * (dt / 1000);
                if (length > 0) Dead = false;
            }
            else 
            {
                // The streak length equals the distance flown, capped at 7 so long shots don't
                // draw an endless trail.
                length = Vector3.Distance(startPos, Ray.Position);
                if (length > maxLength)
                    length = maxLength;
            }
        }

        protected override void HitScenery(Vector3 position)
        {
            game.Ricochet.Hit(position, true);
        }

        public override void Draw(Camera camera, float exposure, Camera directionalCamera)
        {
            Vector3 pos = Ray.Position - Ray.Direction * (length * .5f);
            Vector2 flatDir = new Vector2(Ray.Direction.X, Ray.Direction.Z);

            // The mesh is stretched along X, then pitched by the angle of Y against the horizontal
            // length, then yawed by the negated XZ heading, then moved to the streak centre.
            Matrix m = Matrix.CreateScale(length * size2Scale, 1, 1)
                * Matrix.CreateRotationZ((float)Math.Atan2(Ray.Direction.Y, flatDir.Length()))
                * Matrix.CreateRotationY(-(float)Math.Atan2(Ray.Direction.Z, Ray.Direction.X))
                * Matrix.CreateTranslation(pos);

            bulletEffect.Parameters["matWorld"].SetValue(m);
            bulletEffect.Parameters["matVP"].SetValue(camera.ViewProjection);
			bulletEffect.Parameters["exposure"].SetValue(exposure);
            bulletEffect.Parameters["baseColor"].SetValue(new Vector4(6, 4, 0, 1));
            bulletEffect.Parameters["fade"].SetValue(true);


            model.Meshes[0].Draw();
        }

    }
}
