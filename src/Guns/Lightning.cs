/*
 * Implements a short-range beam weapon that damages every enemy actor in a wide forward cone each
 * time it fires, and draws a bent arc to each one. CreateProjectile collects the actors it hits
 * into targets and switches between two looping sounds depending on whether anything was hit.
 * DrawLazer and DoLighting then read that same list to draw arcs and add a flash light, so what is
 * drawn reflects the most recent shot. Update keeps the sounds positioned or paused and
 * periodically changes offsetIndex, which selects both the arc model and the random bend used for
 * each target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using XNAnimation.Controllers;


namespace Creed_Arena.Guns
{
    /// <summary>
    /// A weapon which leaps forth from enemy to enemy
    /// </summary>
    public class Lightning : Gun
    {
        /// <summary>
        /// Static, so it sets the reach of every Lightning gun at once; an enemy whose centre is
        /// farther than this from the gun tip is ignored.
        /// </summary>
        public static float MaxRange = 8.0f;

        Vector3 flashColor = new Vector3(0.1f, 0.03f, 0);

        /// <summary>
        /// Set on each shot to one unit along the firing ray; DoLighting places its light here.
        /// </summary>
        Vector3 flashPos;
        Model[] arcs;
        /// <summary>
        /// Refilled by every CreateProjectile call and read by DrawLazer and DoLighting; an empty
        /// list means the last shot hit nothing.
        /// </summary>
        List<Actor> targets;
        Effect arcEffect;
        SoundEffect fizzle;
        SoundEffectInstance fizzleI;
        /// <summary>
        /// Converts arc length into the X scale of the arc model; for example, a 5-unit arc gets an
        /// X scale of 2.95.
        /// </summary>
        float size2Scale = 0.59f;

        /// <summary>
        /// offsetIndex picks the starting entry in both offsets and arcs, so arcs to different
        /// targets get different bends and models.
        /// </summary>
        int offsetIndex = 0;
        Vector3[] offsets;
        /// <summary>
        /// Accumulates dt only while shooting and is reset to zero once it reaches 16.
        /// </summary>
        float offsetTimer = 0;

        /// <param name="game">The Game class</param>
        /// <param name="position">The weapon's position</param>
        public Lightning(CreedArena game, Vector3 position)
            : base(game, position)
        {
            fizzle = game.Content.Load<SoundEffect>("sounds/lightning2");
            arcs = new Model[3];
            arcs[0] = game.Content.Load<Model>("models/arc1");
            arcs[1] = game.Content.Load<Model>("models/arc2");
            arcs[2] = game.Content.Load<Model>("models/arc3");
            arcEffect = game.Content.Load<Effect>("Effects/arc");
            // Every mesh part of the three arc models uses the one shared arcEffect, so DrawArc
            // only needs to set that effect's parameters before drawing.
            foreach (var arc in arcs)
                foreach (var part in arc.Meshes[0].MeshParts)
                    part.Effect = arcEffect;
            // Each looped instance is started and then paused at once, leaving it paused so that
            // later code can switch it with Resume and Pause alone.
            shotSoundI = shotSound.CreateInstance();
            game.SoundModule.Apply3D(Position, shotSoundI, true);
            shotSoundI.IsLooped = true;
            shotSoundI.Play();
            shotSoundI.Pause();
            fizzleI = fizzle.CreateInstance();
            game.SoundModule.Apply3D(Position, fizzleI, true);
            fizzleI.IsLooped = true;
            fizzleI.Play();
            fizzleI.Pause();
        }
        protected override void Init()
        {
            base.Init();
            Name = "Lightning";
            firingRate = 10;
            barrelLength = 0.9f;
            value = 50;
            indicatorColor = Color.Aqua;
            targets = new List<Actor>();
            offsets = new Vector3[10];
            for (int i = 0; i < offsets.Length; i++)
            {
                // Each component is Random(100) / 50 - 1; a roll of 75 gives 0.5, so the vectors
                // are small random directions used to bend the arcs.
                offsets[i] = new Vector3(game.Random(100) / 50f - 1, game.Random(100) / 50f - 1, game.Random(100) / 50f - 1);
            }
            shakeAmount = 0;

        }
        /// <summary>
        /// Pauses both loops so a dead gun falls silent even while Shooting is still set.
        /// </summary>
        public override void Die()
        {
            base.Die();
            shotSoundI.Pause();
            fizzleI.Pause();
        }
        /// <summary>
        /// Left empty because sound comes from the two looped instances rather than a per-shot
        /// sound.
        /// </summary>
        protected override void PlaySound() { }
        public override void Update(float dt)
        {
            // When not firing, both loops are paused here every frame, so releasing the trigger
            // stops the sound without waiting for another shot.
            if (!Shooting)
            {
                if (shotSoundI == null) return;
                if (shotSoundI.State == SoundState.Playing)
                    shotSoundI.Pause();
                if (fizzleI.State == SoundState.Playing)
                    fizzleI.Pause();
            }
            else
            {
                // While firing, the 3D position of both loops is refreshed every frame so the
                // sound follows the moving gun.
                game.SoundModule.Apply3D(Position, shotSoundI, false);
                game.SoundModule.Apply3D(Position, fizzleI, false);
            }
            base.Update(dt);
            if (Shooting)
            {
               offsetTimer += dt;
               // Each time accumulated dt reaches 16, a new offsetIndex is drawn, which changes
               // the bend and the model of every arc on the next DrawLazer.
               if (offsetTimer >= 16)
               {
                   offsetTimer = 0;
                   offsetIndex = game.Random(offsets.Length);
               }
            }
        }
        protected override void CreateProjectile(Ray ray)
        {
            flashPos = ray.Position + ray.Direction * 1.0f;
            if (Owner == null) return;
            Vector3 dir = GetShootDir();
            // The tip lies barrelLength along the aim, scaled by the gun's X scale, and is raised
            // slightly by its Y scale; DrawLazer computes the same point so arcs start where hits
            // were measured.
            Vector3 gunTip = Position + dir * barrelLength * CurrentScale.X + Vector3.Up * 0.1f * CurrentScale.Y;
            targets.Clear();
            for (int i = 0; i < game.Scene.Actors.Count; i++)
            {
                Actor actor = game.Scene.Actors[i];
                // Teammates are skipped, so they are neither damaged nor drawn to.
                if (actor.Player.Team == Owner.Player.Team) continue;
                if (actor.Center == actor.Position) continue;
                float dist = Vector3.Distance(gunTip, actor.Center);
                if (dist > MaxRange) continue;
                Vector3 diff = Vector3.Normalize(actor.Center - gunTip);
                // A dot product below 0.2 means the target lies more than about 78 degrees off the
                // aim, so the hit cone is very wide.
                if (Vector3.Dot(diff, dir) < 0.2f) continue;

                // Every enemy inside the cone takes 2.5 damage on each call; there is no limit on
                // how many are hit at once.
                actor.InflictDamage(2.5f, Owner, null, 0, false);
                targets.Add(actor);
            }

            // A miss plays the fizzle loop and silences the hit loop, and a hit does the reverse,
            // so only one of the two loops sounds while firing.
            if (targets.Count == 0)
            {
                if (fizzleI.State != SoundState.Playing)
                    fizzleI.Resume();
                if (shotSoundI.State == SoundState.Playing)
                    shotSoundI.Pause();
            }
            else
            {
                if (shotSoundI.State != SoundState.Playing)
                    shotSoundI.Resume();
                if (fizzleI.State == SoundState.Playing)
                    fizzleI.Pause();
            }
            // Only human owners get rumble feedback.
            if (Owner.Player is Players.HumanPlayer)
                ((Players.HumanPlayer)(Owner.Player)).Rumbler.RegisterRumble(0.1f, 0.1f, 0f);
        }

        public override void DrawLazer(Camera camera, float exposure)
        {
            if (!Shooting || Owner == null) return;
            Vector3 dir = GetShootDir();
            Vector3 gunTip = Position + dir * barrelLength * CurrentScale.X + Vector3.Up * 0.1f * CurrentScale.Y;
            // With no targets, a short arc is drawn from the tip back 0.9 units along the aim,
            // using a freshly chosen random model each frame so that it flickers.
            if (targets.Count == 0)
            {
                DrawArc(gunTip, gunTip - dir * 0.9f, game.Random(3), camera, exposure);
            }
            else
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    Actor actor = targets[i];
                    // Each arc is split at the midpoint, which is pushed sideways by an offset
                    // scaled by 0.3 of the distance. For example, a target 5 units away with
                    // offset (0.5, -0.2, 0) moves the midpoint by (0.75, -0.3, 0).
                    Vector3 middleish = (actor.Center + gunTip) / 2;
                    Vector3 dirOffset = offsets[(offsetIndex + i) % offsets.Length];
                    dirOffset *= Vector3.Distance(actor.Center, gunTip) * 0.3f;
                    middleish += dirOffset;
                    // Both halves of one target's arc share a model, and the next target uses the
                    // next model in turn.
                    int which = (offsetIndex + i) % arcs.Length;
                    DrawArc(gunTip, middleish, which, camera, exposure);
                    DrawArc(middleish, actor.Center, which, camera, exposure); 
                }
            }


        }
        private void DrawArc(Vector3 source, Vector3 dest, int which, Camera camera, float exposure)
        {
            Vector3 dir = dest - source;
            float length = dir.Length();
            dir.Normalize();
            Quaternion quat = Quaternion.CreateFromYawPitchRoll(Helper.Dir2Rot(dir) + 1.6f, 0, Helper.Dir2RotY(dir));
            // The start is pulled back by 3% of the length so each arc overlaps its source point,
            // which hides the seam between the two halves of a split arc.
            source -= dir * length * 0.03f;
            // The model's X axis is stretched to match the arc length while Y and Z stay at 0.7,
            // and the result is then rotated and moved to the source.
            Matrix mat = Matrix.CreateScale(length * size2Scale, 0.7f, 0.7f) * Matrix.CreateFromQuaternion(quat) * Matrix.CreateTranslation(source);
            arcEffect.Parameters["matWorld"].SetValue(mat);
            arcEffect.Parameters["matVP"].SetValue(camera.ViewProjection);
            arcEffect.Parameters["exposure"].SetValue(exposure);
            Model model = arcs[which];
            model.Meshes[0].Draw();
        }
        public override void DoLighting()
        {
            if (Shooting)
            {
                // The flash is ten times brighter when the beam is hitting something than when it
                // fizzles.
                if (targets.Count > 0)
                    game.Renderer.AddLight(flashPos, Vector3.One * 0.5f);
                else
                    game.Renderer.AddLight(flashPos, Vector3.One * 0.05f);
            }
        }
    }
}
