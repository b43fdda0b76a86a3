/*
 * Implements an instant-hit beam projectile. Init tests the firing ray against the body hit box of
 * every living actor and damages each one it crosses within 200 units, all at the moment of
 * firing, since velocity is zero. Update then shrinks the beam's thickness over a 500-unit
 * lifespan and marks it dead. Draw stretches a cylinder model along the ray using the PlasmaRay
 * effect assigned in the constructor.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Creed_Arena
{
    public class PlasmaRay : Projectile
    {
        #region Fields
        private Model model;
        private Effect bulletEffect;
        private float length;
        private float lifeTimer;
        private float size;
        private float size2Scale = 50;
        private float lifeSpan = 500;
        #endregion
        #region Initialization

        public PlasmaRay(CreedArena game) : base(game)
        {
            model = game.Content.Load<Model>("Models/cylinder");
            bulletEffect = game.Content.Load<Effect>("Effects/PlasmaRay");
            model.Meshes[0].MeshParts[0].Effect = bulletEffect;
            damage = 45;
            velocity = 0;
        }
        #endregion
        #region Public methods
        public override void Init(Ray ray, Actor owner)
        {
            base.Init(ray, owner);
            lifeTimer = 0;
            length = 200;
            foreach (Actor actor in game.Scene.Actors)
            {
                if (actor.Dead) continue;
                // A null distance means the ray misses this actor; hits at or beyond length are
                // ignored.
                float? dist = Ray.Intersects(actor.BodyHitBox);
                if (dist != null && dist < length)
                {
                    InflictDamage(actor);
                }
            }
        }
        #endregion

        #region Internal methods
        protected override void InflictDamage(Actor actor)
        {
            // Applies the 45 damage from the owner along the ray direction, triggers the "blast"
            // action, and registers a rumble when the victim is a human player.
            actor.InflictDamage(damage, owner, Ray.Direction, 10, false);
            actor.Action("blast");
            if(actor.Player is Players.HumanPlayer)
                ((Players.HumanPlayer)actor.Player).Rumbler.RegisterRumble(1, 0.5f, 1, true);
        }
        #endregion

        #region Update and Draw

        public override void Update(float dt)
        {
            base.Update(dt);
            // Thickness falls linearly: 15 at lifeTimer 0, 7.5 at 250 and 0 at 500. It is computed
            // before the timer advances, so the first frame draws at full size.
            size = (1 - lifeTimer / lifeSpan) * 15;
            lifeTimer += dt;
            if (lifeTimer > lifeSpan) Dead = true;
        }

        public override void Draw(Camera camera, float exposure, Camera directionalCamera)
        {
            // Centres the model halfway along the beam. The Z rotation by pitch tilts the model's
            // x axis up toward the ray. The yaw is negated because a positive Y rotation turns x
            // toward -z; together the two rotations map x onto the ray direction.
            Vector3 pos = Ray.Position + Ray.Direction * (length * 0.5f);
            Vector2 flatDir = new Vector2(Ray.Direction.X, Ray.Direction.Z);
            float pitch = (float) Math.Atan2(Ray.Direction.Y, flatDir.Length());
            float yaw = -(float) Math.Atan2(Ray.Direction.Z, Ray.Direction.X);
            Matrix world = Matrix.CreateScale(length * size2Scale, size, size) * Matrix.CreateRotationZ(pitch) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(pos);
            bulletEffect.Parameters["matWorld"].SetValue(world);
            bulletEffect.Parameters["matVP"].SetValue(camera.ViewProjection);
            bulletEffect.Parameters["exposure"].SetValue(exposure);
            bulletEffect.Parameters["baseColor"].SetValue(new Vector4(0.05f, 0, 6, 0.3f));
            model.Meshes[0].Draw();
        }
        #endregion
    }
}
