/*
 * Models a weapon that either lies in the arena or is held by an actor. It loads its skinned
 * model, sound and indicator by the name that Init sets. It fires projectiles at a limited rate,
 * falls under gravity when unowned, and blinks and is removed after lying idle. It draws its body,
 * muzzle flash, depth pass and aim laser. All timers take dt in milliseconds. Owner decides the
 * mode: while it is null, Update drives falling and the ground timers. Fall, Die and Recycle move
 * a gun between held, dropped, dying and reused states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XNAnimation;
using XNAnimation.Effects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Creed_Arena {
    public class Gun {

        public float Value { get { return value; } }

        /// <summary>
        /// Shoot sets shooting to 2 and each Update subtracts one, so this stays true for one
        /// Update after the last Shoot call and turns false on the next unless Shoot is called
        /// again; NoShoot ends it at once.
        /// </summary>
        public bool Shooting { get { return shooting > 0; } }

        /// <summary>
        /// Base guns report a full charge of 1; subclasses may override it.
        /// </summary>
        public virtual float Charge {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Scales the drawn model, and its X and Y parts also scale the muzzle offset used by
        /// Shoot.
        /// </summary>
        public Vector3 CurrentScale = Vector3.One;

        protected CreedArena game;
        private SkinnedModel model;
        public Vector3 Position;
        protected Quaternion rotation;
        public string Name;
        public BoundingBox BoundingBox;
        protected SoundEffect shotSound;
        protected SoundEffectInstance shotSoundI;
        /// <summary>
        /// Shots per second: Shoot requires fireTimer, in milliseconds, to reach 1000 / firingRate,
        /// so 10 gives one shot every 100 ms.
        /// </summary>
        protected float firingRate;
        /// <summary>
        /// Recoil state set by ShakeGun and decayed in Update: posOffset shifts the drawn model and
        /// the barrel origin, rotOffset rolls the drawn model.
        /// </summary>
        private Vector3 posOffset = Vector3.Zero;
        private float rotOffset = 0;
        protected float shakeAmount = 1;
        public float VerticalAim = 0;
        protected float fireTimer = 0;
        public Actor Owner = null;
        protected float barrelLength = 1.1f;
        protected float value = 1;
        protected float size = 1;
        protected Color indicatorColor;
        /// <summary>
        /// Set by Fall when the gun must vanish: it keeps falling, and Update calls Die once it
        /// lands.
        /// </summary>
        private bool fallAndDie = false;
        /// <summary>
        /// Milliseconds left in which DrawMuzzelFlash draws the flash meshes; Shoot sets it to 32.
        /// </summary>
        private float muzzleFlashTimer = 0;
        protected int shooting = 0;

        /// <summary>
        /// One material per mesh part, in the order meshes and parts are enumerated; Draw and
        /// DrawMuzzelFlash index it with a running counter that must follow the same order.
        /// </summary>
        private Material[] materials;

        public bool LazerAim = false;
        private Model lazerModel;
        private Effect bulletEffect;
        /// <summary>
        /// Caps the drawn laser length; size2Scale turns that length into the laser model's x
        /// scale.
        /// </summary>
        private float lazerMaxLength = 11.6f;
        private float lazerLength;
        private float size2Scale = 40;
        /// <summary>
        /// Milliseconds spent unowned; Update uses it for the 10 s blink and 15 s removal
        /// thresholds.
        /// </summary>
        protected float groundTimer = 0;
        private Vector3 lazerPos;
        protected Indicator indicator;
        /// <summary>
        /// Runs from 0 up to 64 and then jumps to -64 once groundTimer passes 10000; while it is
        /// negative the gun and its indicator are hidden, which gives the blink.
        /// </summary>
        private float flashTimer = 0;
        public bool Dead = false;
        public bool Permanent = false;
        protected float fallSpeed = 0;

        /// <summary>
        /// Last position given to Move, from which Move with dt estimates remoteSpeed.
        /// </summary>
        private Vector3 lastRemotePos = Vector3.Zero;
        private Vector3 remoteSpeed = Vector3.Zero;

        /// <summary>
        /// ushort.MaxValue marks a gun with no assigned ID; Init and Recycle restore it.
        /// </summary>
        public ushort ID = ushort.MaxValue;

        /// <summary>
        /// The virtual Init runs first so a subclass can set Name, firingRate, indicatorColor and
        /// similar fields before they are used to load content and build the indicator; the gun
        /// then registers itself with the HUD and the scene's gun list.
        /// </summary>
        public Gun(CreedArena game, Vector3 position) {
            this.game = game;
            rotation = Quaternion.Identity;
            Position = position;
            BoundingBox = new BoundingBox();

            Init();

            model = game.Content.Load<SkinnedModel>("Models/" + Name);
            shotSound = game.Content.Load<SoundEffect>("Sounds/" + Name);

            List<Material> materialList = new List<Material>();
            // Each part's effect gets the renderer's bake camera and light settings, and a
            // Material snapshots them so Draw can restore them part by part.
            foreach (ModelMesh mesh in model.Model.Meshes) {
                foreach (ModelMeshPart part in mesh.MeshParts) {
                    SkinnedModelBasicEffect effect = (SkinnedModelBasicEffect)part.Effect;

                    effect.World = Matrix.Identity;
                    effect.DirectionalBakeViewProjection = game.Renderer.DirectionalBakeCamera.ViewProjection;

                    effect.AmbientLightColor = game.Renderer.AmbientColor;
                    effect.LightEnabled = true;
                    effect.DirectionalLightColor = game.Renderer.DirectionalLightColor;
                    effect.DirectionalLightDirection = game.Renderer.DirectionalLightDirection;

                    Material m = new Material();
                    m.StoreParams(effect);

                    materialList.Add(m);
                }
            }

            materials = materialList.ToArray();

            lazerModel = game.Content.Load<Model>("Models/bullet");
            bulletEffect = game.Content.Load<Effect>("Effects/bullet");

            // The laser is drawn with the bullet effect, whose parameters DrawLazer sets each
            // frame.
            lazerModel.Meshes[0].MeshParts[0].Effect = bulletEffect;

            indicator = new Indicator(game, Name, indicatorColor);
            // Places the indicator beside the starting position with zero elapsed time.
            UpdateIndicator(0);
            game.HUD.Indicators.Add(indicator);

            game.Scene.Guns.Add(this);
        }

        /// <summary>
        /// Resets shared state to unowned, with no laser, not dying and no ID. fireTimer starts at
        /// one full firing interval so the first Shoot is not delayed; Rifle calls this first and
        /// then sets its own values.
        /// </summary>
        protected virtual void Init() {
            LazerAim = false;
            fallSpeed = 0;
            Owner = null;
            fallAndDie = false;
            ID = ushort.MaxValue;

            fireTimer = 1000f / firingRate;
        }

        public virtual void Move(Vector3 position) {
            Move(position, rotation);
        }

        /// <summary>
        /// Also records lastRemotePos and keeps BoundingBox and the indicator in step with the new
        /// position.
        /// </summary>
        public virtual void Move(Vector3 position, Quaternion rotation) {
            Position = position;
            lastRemotePos = position;
            this.rotation = rotation;

            UpdateBB();
            UpdateIndicator(0);
        }

        /// <summary>
        /// Estimates a networked gun's speed as the displacement since the previous Move divided by
        /// dt, then moves and keeps the rotation; a dt of zero gives non-finite components.
        /// </summary>
        public void Move(Vector3 position, float dt) {
            remoteSpeed = (position - lastRemotePos) / dt;
            Move(position, rotation);
        }

        /// <summary>
        /// Chooses between dying and dropping. The dying branch runs only in a local game or on the
        /// host. It sets Owner to the first scene actor, so Update skips its unowned path: the
        /// ground timers stop, UpdateFalling runs only through fallAndDie, and the indicator is
        /// hidden. Otherwise the gun becomes a permanent ground pickup and its position is
        /// broadcast.
        /// </summary>
        public virtual void Fall() {
            System.Diagnostics.Debug.WriteLine("Gun ID " + ID + " is falling");

            // if there's a challenge and the gun shouldn't linger, then destroy the gun instead of falling to the ground
            if (!game.Challenge.GunLinger(this) && !Permanent && (!game.NetworkGame || game.Multiplayer.Host)) {
                fallAndDie = true;
                LazerAim = false;
                indicator.Dead = true;
                // game.Scene.Actors must hold at least one actor here.
                Owner = game.Scene.Actors[0];
            } else {
                fallSpeed = 0;
                LazerAim = false;

                if (Owner != null) {
                    // Takes the same owner lock as Shoot and DrawLazer, so clearing Owner does not
                    // interleave with them.
                    lock (Owner) {
                        Owner = null;
                    }
                }

                indicator.Reset();
                indicator.Permanent = true;
                game.Multiplayer.BroadcastWeaponPosition( this);
            }
        }

        /// <summary>
        /// Marks the gun dead, hides its indicator and tells other players to remove it; Recycle
        /// clears these flags again.
        /// </summary>
        public virtual void Die() {
            indicator.Dead = true;
            Dead = true;
            Owner = null;

            game.Multiplayer.BroadcastRemoveWeapon(this);
        }

        /// <summary>
        /// Returns a dead gun to service: it is parked at (-1000, 1000, -1000), moved from DeadGuns
        /// back into Guns, and its ground, blink and dying state is cleared.
        /// </summary>
        public virtual void Recycle() {
            ID = ushort.MaxValue;
            Move(new Vector3(-1000, 1000, -1000));
            fallSpeed = 0;
            LazerAim = false;
            game.Scene.DeadGuns.Remove(this);
            Dead = false;
            game.Scene.Guns.Add(this);
            indicator.Reset();
            groundTimer = 0;
            flashTimer = 0;
            fallAndDie = false;
        }

        /// <summary>
        /// The barrel points along local -X: with the identity rotation the result is (-1, 0, 0).
        /// </summary>
        public Vector3 GetShootDir() {
            Vector3 dir = Vector3.Left;
            dir = Vector3.Transform(dir, rotation);
            return dir;
        }

        protected virtual void CreateProjectile(Ray ray) {
            game.ParticleManager.AddBullet(ray, Owner);
        }

        protected virtual void PlaySound() {
            game.SoundModule.Play3D(shotSound, ref shotSoundI, Position);
        }

        /// <summary>
        /// shooting is set before the rate check, so holding the trigger keeps Shooting true even
        /// on frames that cannot fire.
        /// </summary>
        public virtual void Shoot() {
            if (Owner == null)
                return;

            lock (Owner) {
                shooting = 2;
                if (fireTimer < (1000f / firingRate))
                    return;

                fireTimer = 0;

                Vector3 dir = GetShootDir();
                PlaySound();

                // Muzzle point is barrelLength along the barrel scaled by CurrentScale.X, plus
                // posOffset, plus 0.15 up scaled by CurrentScale.Y. With identity rotation,
                // barrelLength 1.1 and unit scale it is Position + (-1.1, 0.15, 0) + posOffset.
                Vector3 barrelPos = Position + dir * barrelLength * CurrentScale.X + posOffset + Vector3.Up * 0.15f * CurrentScale.Y;
                Ray ray = new Ray(barrelPos, dir);

                CreateProjectile(ray);

                muzzleFlashTimer = 32;

                // Recoil is applied after the projectile, so it moves the next shot and not this
                // one.
                ShakeGun();
            }
        }

        protected virtual void ShakeGun() {
            // Kicks the model up by 0.01 plus a random part and rolls it by 0.05 radians, both
            // scaled by shakeAmount.
            posOffset = new Vector3(0, game.Random(10) / 1000f + 0.01f, 0) * shakeAmount;
            rotOffset = 0.05f * shakeAmount;
        }

        public virtual void NoShoot() {
            shooting = 0;
        }

        /// <summary>
        /// Axis-aligned cube of side size centred on Position; with size 1 it spans Position ± 0.5.
        /// </summary>
        private void UpdateBB() {
            Vector3 min = Position - new Vector3(size / 2);
            Vector3 max = Position + new Vector3(size / 2);

            BoundingBox.Min = min;
            BoundingBox.Max = max;
        }

        public virtual void Update(float dt) {
            // fireTimer grows without limit, so after any pause the next Shoot fires at once.
            fireTimer += dt;

            if (muzzleFlashTimer > 0)
                muzzleFlashTimer -= dt;

            // While the gun is unowned and not Permanent, groundTimer counts up. Past 10 s
            // flashTimer starts blinking the gun, and past 15 s a local game or the host removes
            // it.
            if (Owner == null) {
                if (!Permanent)
                    groundTimer += dt;

                if (groundTimer > 10000)
                    flashTimer += dt;
                // Wrapping to -64 gives 64 ms hidden and then 64 ms shown.
                if (flashTimer >= 64)
                    flashTimer = -64;

                if (flashTimer < 0)
                    indicator.Dead = true;
                else
                    indicator.Dead = false;

                if (groundTimer > 15000 && (!game.NetworkGame || game.Multiplayer.Host))
                    Die();
            }
            else {
                // Holding the gun clears both timers, so a dropped gun gets the full 15 s again.
                groundTimer = 0;
                flashTimer = 0;
            }

            shooting--;

            UpdateIndicator(dt);

            if (Owner == null)
                UpdateFalling(dt);

            if (fallAndDie) {
                UpdateFalling(dt);
                // fallSpeed is exactly 0 only right after UpdateFalling has snapped the gun onto a
                // surface, because every other path adds gravity first.
                if (fallSpeed == 0)
                    Die();
            }

            // rotOffset drops by 0.0008 per ms, so a 0.05 kick is gone after about 62 ms;
            // posOffset shrinks by 10% per Update, which depends on frame rate.
            if (rotOffset > 0)
                rotOffset -= dt * 0.0008f;
            posOffset *= 0.9f;
        }

        /// <summary>
        /// Speed grows first at 9.8 units/s² and then the gun moves by speed × seconds; at dt 16
        /// one frame adds 0.1568 to fallSpeed. A downward ray finds the surface below: while that
        /// surface is farther than this step the gun moves freely, otherwise it lands on it.
        /// </summary>
        protected void UpdateFalling(float dt) {
            // A dropped gun keeps its indicator permanently; a dying one does not.
            if (!fallAndDie)
                indicator.Permanent = true;

            fallSpeed += dt / 1000f * 9.8f;
            Vector3 fallTarget = Position + fallSpeed * dt / 1000f * Vector3.Down;

            Ray fallRay = new Ray(Position, Vector3.Down);

            Vector3? fallCollision = game.Scene.Collision(fallRay);

            if (fallCollision == null) {
                Move(fallTarget, rotation);
            }
            else {
                Vector3 fall = (Vector3)fallCollision;

                if (Vector3.Distance(fall, Position) > Vector3.Distance(fallTarget, Position)) {
                    Move(fallTarget, rotation);

                    // The gun is nudged 0.03 along -X for each other gun at or below its height
                    // whose box overlaps, so dropped guns do not settle inside one another; Move
                    // refreshes BoundingBox, so later checks use the nudged box.
                    int count = game.Scene.Guns.Count;

                    for (int i = 0; i < count; i++) {
                        Gun gun = game.Scene.Guns[i];
                        if (gun == this) continue;
                        if (gun.Position.Y > Position.Y)
                            continue;
                        if (BoundingBox.Intersects(gun.BoundingBox)) {
                            Move(Position + Vector3.Left * 0.03f, rotation);
                        }
                    }
                }
                else {
                    // Clearing X and Z drops pitch and roll when the gun lands; the rest is
                    // normalised again.
                    rotation.X = 0;
                    rotation.Z = 0;
                    rotation.Normalize();

                    Move(fall, rotation);
                    fallSpeed = 0;
                }
            }

            if (Position.Y < -5) // gun has fallen off the arena
                Die();
        }

        /// <summary>
        /// Hook for per-frame lights; the base gun adds none, and Rifle adds its muzzle light.
        /// </summary>
        public virtual void DoLighting() {

        }

        /// <summary>
        /// Binds the part's vertex layout and stream and draws its triangles; the caller must
        /// already have set the index buffer and committed the effect parameters.
        /// </summary>
        protected void DrawMeshPart(ModelMeshPart meshPart, ModelMesh modelMesh) {
            game.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
            game.GraphicsDevice.Vertices[0].SetSource(modelMesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                meshPart.BaseVertex, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
        }

        /// <summary>
        /// Skipped on the hidden half of the ground blink. The model is rolled by -rotOffset for
        /// recoil, then scaled, rotated and placed at Position plus posOffset.
        /// </summary>
        public virtual void Draw(SkinnedModelBasicEffect basicEffect, ref Material lastMat) {
            if (flashTimer < 0)
                return;

            Quaternion rotQ = rotation * Quaternion.CreateFromYawPitchRoll(0, 0, -rotOffset);

            Matrix world = Matrix.CreateScale(CurrentScale) *  Matrix.Transform(Matrix.Identity, rotQ) * Matrix.CreateTranslation(Position + posOffset);

            basicEffect.World = world;
            basicEffect.CommitChanges();

            // Lights are queried at the first mesh's bounding-sphere centre; lightArray needs a
            // row for every effect point light, with colour in column 0 and position in column 1.
            Vector3[,] lightArray = game.Renderer.GetLights(model.Model.Meshes[0].BoundingSphere.Center);

            for (int i = 0; i < basicEffect.PointLights.Count; i++) {
                basicEffect.PointLights[i].Color = lightArray[i, 0];
                basicEffect.PointLights[i].Position = lightArray[i, 1];
            }

            int count = 0;
            foreach (ModelMesh modelMesh in model.Model.Meshes) {
                // Meshes whose names start with "F_" are muzzle-flash geometry and are drawn only
                // by DrawMuzzelFlash. Material indices follow the order of every mesh part, so a
                // skipped mesh still counts its parts.
                if (modelMesh.Name.StartsWith("F_")) {
                    count += modelMesh.MeshParts.Count;
                    continue;
                }

                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;

                foreach (ModelMeshPart meshPart in modelMesh.MeshParts) {

                    // lastMat is handed on so each SetParams call receives the material applied
                    // just before it, across parts and across draw calls that share it.
                    materials[count].SetParams(basicEffect, ref lastMat);
                    lastMat = materials[count];
                    count++;

                    DrawMeshPart(meshPart, modelMesh);

                }
            }


        }

        /// <summary>
        /// Draws only the "F_" meshes, and only during the 32 ms after a shot. Each flash mesh gets
        /// its own world without CurrentScale: x stays 1, while y and z get 0.8 plus a random term,
        /// so the flash changes size each frame. The blend operation is set to Add and left that
        /// way.
        /// </summary>
        public virtual void DrawMuzzelFlash(SkinnedModelBasicEffect basicEffect, ref Material lastMat) {
            if (flashTimer < 0)
                return;

            Quaternion rotQ = rotation * Quaternion.CreateFromYawPitchRoll(0, 0, -rotOffset);

            Matrix world = Matrix.CreateScale(CurrentScale) *  Matrix.Transform(Matrix.Identity, rotQ) * Matrix.CreateTranslation(Position + posOffset);

            basicEffect.World = world;
            basicEffect.CommitChanges();

            int count = 0;
            foreach (ModelMesh modelMesh in model.Model.Meshes) {
                if (modelMesh.Name.StartsWith("F_")) {
                    if (muzzleFlashTimer <= 0) {
                        count += modelMesh.MeshParts.Count;
                        continue;
                    }

                    game.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;

                    world = Matrix.CreateScale(1.0f, game.Random(100) / 200f + 0.8f, game.Random(100) / 200f + 0.8f) * Matrix.CreateFromQuaternion(rotQ) * Matrix.CreateTranslation(Position + posOffset);
                    basicEffect.World = world;
                    basicEffect.CommitChanges();
                }
                else {
                    count += modelMesh.MeshParts.Count;
                    continue;
                }

                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;

                foreach (ModelMeshPart meshPart in modelMesh.MeshParts) {

                    materials[count].SetParams(basicEffect, ref lastMat);
                    lastMat = materials[count];
                    count++;

                    DrawMeshPart(meshPart, modelMesh);

                }
            }
        }

        /// <summary>
        /// Depth-only variant: no recoil roll, no materials or lights, and the flash meshes are
        /// left out.
        /// </summary>
        public void DrawDepth(SkinnedModelBasicEffect basicEffect) {
            if (flashTimer < 0)
                return;

            Matrix world = Matrix.CreateScale(CurrentScale) *  Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(Position + posOffset);

            basicEffect.World = world;
            basicEffect.CommitChanges();

            foreach (ModelMesh modelMesh in model.Model.Meshes) {
                if (modelMesh.Name.StartsWith("F_"))
                    continue;

                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;

                foreach (ModelMeshPart meshPart in modelMesh.MeshParts) {
                    DrawMeshPart(meshPart, modelMesh);
                }
            }
        }

        /// <summary>
        /// Draws the owner's aim laser only into that owner's own camera or the main camera. It is
        /// not drawn during melee, while the camera aims, or when the owner's player has no camera
        /// controller.
        /// </summary>
        public virtual void DrawLazer(Camera camera, float exposure) {
            if (!LazerAim || !game.MousePointer.DrawTarget)
                return;

            if (Owner == null)
                return;

            lock (Owner) {
                if (Owner.CurrentAction == "melee")
                    return;

                int index = game.Players.IndexOf(Owner.Player);

                if (index >= game.CameraControllers.Length)
                    return;

                if (game.CameraControllers[index].CamAim)
                    return;

                if (camera != game.Cameras[index] && camera != game.Renderer.MainCam)
                    return;


                Vector3 dir = GetShootDir();
                Ray ray = new Ray(Position + dir * 0.7f, dir);

                Vector3? collision = game.Scene.CollisionAll(ray, Owner);

                if (collision != null) {
                    // Length is measured from Position. A hit beyond 0.75 × 11.6 = 8.7 draws the
                    // full 11.6 with fade, so a hit at 9 gives 11.6 faded and a hit at 5 gives 5
                    // unfaded; no hit also gives the full, faded length.
                    lazerLength = Vector3.Distance(Position, (Vector3)collision);
                    if (lazerLength > lazerMaxLength * 0.75f) {
                        lazerLength = lazerMaxLength;
                        bulletEffect.Parameters["fade"].SetValue(true);
                    }
                    else bulletEffect.Parameters["fade"].SetValue(false);
                }
                else {
                    lazerLength = lazerMaxLength;
                    bulletEffect.Parameters["fade"].SetValue(true);
                }

                // The laser is placed at the midpoint of its length from the ray start and
                // stretched on x by lazerLength × size2Scale.
                lazerPos = ray.Position + ray.Direction * (lazerLength * 0.5f);

                // Thickness grows with distance to the main camera: at 10 units it is 0.4 + 0.5 =
                // 0.9.
                float scale = 0.4f + Vector3.Distance(Position, game.Camera.Position) * .05f;
                Matrix world = Matrix.CreateScale(lazerLength * size2Scale, scale, scale) * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(lazerPos);

                bulletEffect.Parameters["matWorld"].SetValue(world);
                bulletEffect.Parameters["matVP"].SetValue(camera.ViewProjection);
                bulletEffect.Parameters["exposure"].SetValue(exposure);
                bulletEffect.Parameters["baseColor"].SetValue(new Vector4(4, 0, 0, 1));

                lazerModel.Meshes[0].Draw();
            }
        }

        /// <summary>
        /// indicator is null until the constructor builds it. A held gun hides it, and a loose gun
        /// keeps it 0.3 along -X from the gun.
        /// </summary>
        protected virtual void UpdateIndicator(float dt) {
            if (indicator == null) return;

            if (Owner != null)
                indicator.Dead = true;
            else indicator.Update(dt, Position + Vector3.Left * 0.3f);
        }
    }
}
