/*
 * Runs one arena fighter each frame: walking, stepping and falling, blast knock-back, rampage
 * boosts, damage and death, weapon handling and skinned-model drawing. Update is reached through
 * Work. It scales frame time by the rampage multiplier and lets the Player set wants and call
 * Action. It then runs physics, turning, movement, gun pickup, weapon posing, melee hit checks and
 * life. Action is a string-keyed state machine kept in currentAction, and most other methods
 * change state by calling it. InflictDamage only queues damage, which UpdateLife applies on the
 * actor's own update before it clears the per-frame hit info. LoadContent must run before
 * Initialize, Update or Draw, because those use the materials, bone indices and animation
 * controller it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Controllers;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Players;
using Creed_Arena.Guns;
using XNAnimation.Effects;

namespace Creed_Arena
{
    /// <summary>
    /// Work is the entry point that runs Update with the scene's frame time. GunLock guards gun and
    /// storeGun, which Action, TakeGun and the weapon-posing methods read and replace.
    /// </summary>
    public class Actor : ThreadWork
    {
        /// <summary>
        /// Top rampage multiplier. CrowdRage maps rampageMult from 1 up to this value onto 0 to 1,
        /// because 1.65 - 1 = 0.65.
        /// </summary>
        const float rampageMultMax = 1.65f;
        protected CreedArena game;
        public Player Player = null;
        public float VerticalAim = 0f;
        public Vector3 Speed = Vector3.Zero;
        public bool Dead = false;
        public bool FootBlock = false;
        public bool BodyBlock = false;
        public bool Transported = false;
        public float LifeTimer = 0f;
        protected bool airbourne = false;
        private bool lieingDown = false;
        protected Vector3 currentScale = Vector3.One;
        /// <summary>
        /// Scales frame time, damage resistance, jump height and melee damage. Exactly 1 means no
        /// rampage, and UpdateRampage and the rampage action test for it with ==.
        /// </summary>
        protected float rampageMult = 1f;
        private float rampageTimer = 0f;
        /// <summary>
        /// Rampage length in ms of real time. The multiplier holds at its maximum for the first 80
        /// percent and fades during the last 20 percent.
        /// </summary>
        private float rampageTime = 10000f;

        protected float rotation;
        public float Rotation { get { return rotation; } }

        protected float runSpeed = 5f;
        protected float walkSpeed = 2.5f;
        /// <summary>
        /// Sizes in world units at scale 1; Move multiplies them by currentScale when it builds the
        /// boxes.
        /// </summary>
        protected float stepSize = 0.35f;
        protected float turnSpeed = 0.07f;
        protected float bodyWidth = 0.35f;
        protected float height = 1.6f; 
        protected float hitWidth = 0.7f;
        /// <summary>
        /// Incoming damage is divided by toughness times rampageMult, and blast speed is divided by
        /// weight.
        /// </summary>
        protected float toughness = 1f;
        protected float weight = 1f;
        protected float meleeDist = 1.5f;
        private string moveType = "run";
        protected string currentAction = "idle";
        /// <summary>
        /// Melee cooldown in ms. Shoot only fires or starts a melee once meleeTimer reaches this,
        /// and until then Update poses the gun as a melee weapon.
        /// </summary>
        protected float meleeTime = 800f;
        protected Vector3 gunOffset;

        /// <summary>
        /// A non-zero value makes Update snap rotation to this direction every frame. Setting a
        /// vector whose X is NaN throws IndexOutOfRangeException.
        /// </summary>
        public Vector3 WantedFaceDirection 
        { 
            get { return wantedFaceDirection; } 
            set { 
                wantedFaceDirection = value;
                if (float.IsNaN(value.X)) throw new IndexOutOfRangeException();
            } 
        }
        public Vector3 WantedMoveDirection;
        public Vector3 Position;
        
        public Vector3 Center;
        public string Name;
        private float currHeight;
        protected float moveSpeed;
        protected float meleeTimer;
        
        public XNAnimation.SkinnedModel skinnedModel;
        protected Material[] materials;
        protected Matrix[] finalBoneTransform;
        public AnimationController animationController;
        protected int handBoneIndex;
        protected int wristBoneIndex;
        protected int backBoneIndex;

        private Actor meleeTarget;
        
        protected SoundEffect meleeSound;
        protected SoundEffect swingSound;
        protected SoundEffect rampageSound;
        protected SoundEffect heartSound;

        protected SoundEffectInstance meleeSoundI;
        protected SoundEffectInstance swingSoundI;
        protected SoundEffectInstance rampageSoundI;
        protected SoundEffectInstance heartSoundI;

        protected BoundingBox footBox;
        public BoundingBox BodyBox;
        public BoundingBox BodyHitBox;
        public Gun Gun { get { return gun; } }
        public Gun StoreGun { get { return storeGun; } }
        public bool Shooting { get { return shooting; } }
        
        /// <summary>
        /// Reading truncates the float life toward zero. Writing sets life directly and skips
        /// pendingDamage and the death check in UpdateLife.
        /// </summary>
        public int Life
        {
            get { return (int)life; }
            set { life = value; }
        }
        public object GunLock = new object();
        public Vector3 GunPos;
        protected Gun gun = null;
        protected Gun storeGun = null;
        protected bool shooting = false;
        /// <summary>
        /// Holds the previous frame's shooting flag, so shoot can tell a fresh press (false) from a
        /// held button (true).
        /// </summary>
        private bool oldShooting = false;
        private Vector3 wantedFaceDirection;
        protected float life = 100f;
        /// <summary>
        /// Queued by InflictDamage and subtracted from life in UpdateLife, so damage from other
        /// actors lands during this actor's own update.
        /// </summary>
        private float pendingDamage = 0f;
        protected bool tookDamage = false;
        protected bool meleeHit = false;
        protected bool blastDamage = false;
        protected Vector3 blastDir = Vector3.Zero;
        protected float blastForce = 0;
        protected float victoryTimer = 0;

        private string blastClip;
        private float groundFriction = 0.96f;
        private float airFriction = 0.99f;
        protected float dt;

        /// <summary>
        /// Box around the spot of the last pickup. CheckForGunPickup does nothing while BodyBox
        /// still overlaps it, so a dropped gun is not picked straight back up.
        /// </summary>
        private BoundingBox lastGunPickup;
        protected Actor lastAggressor;
        
        public Actor TargetActor = null;

        /// <summary>
        /// Finds this actor's camera by the Player's index in game.Players. It returns false for a
        /// player that is not listed or has no matching controller.
        /// </summary>
        public bool CamAim {
            get {
                int ix = game.Players.IndexOf(Player);
                if (ix == -1) return false;
                if (ix >= game.CameraControllers.Length) return false;
                return game.CameraControllers[ix].CamAim;
            }
        }

        public float CrowdRage
        {
            // Normalises the rampage to 0..1. For example, 1.65 gives (0.65)/0.65 = 1, and a
            // fading 1.325 gives 0.5.
            get { return (rampageMult - 1) / 0.65f; }
        }

        public float RampageMult
        {
            get { return rampageMult; }
        }        

        public float Height
        {
            get { return currHeight; }
        }

        public float HitWidth
        {
            get { return hitWidth; }
        }

        public string CurrentAction
        {
            get { return currentAction; }
        }

        /// <summary>
        /// Only sets the pose and builds the collision boxes through Move. Model, materials and
        /// animation stay null until LoadContent.
        /// </summary>
        public Actor(CreedArena game, string name, Vector3 position, float Rotation)
        {
            this.game = game;
            Name = name;
            Position = position;
            rotation = Rotation;
            footBox = new BoundingBox();
            BodyBox = new BoundingBox();
            BodyHitBox = new BoundingBox();
            Move(position);
        }

        /// <summary>
        /// Restores a fresh spawn state. It needs materials and animationController, which
        /// LoadContent creates, because ResetRampage and the animation speed touch them.
        /// </summary>
        public virtual void Initialize()
        {
            life = 100f;
            pendingDamage = 0f;
            ResetRampage();
            lieingDown = false;
            airbourne = false;
            WantedMoveDirection = Vector3.Zero;
            SetMoveSpeed("run");
            // Action ignores a request that equals currentAction, so on an actor already in "idle"
            // this call does not restart the clip.
            Action("idle");
            Dead = false;
            // Starts the melee timer full, so a melee or shot is available at once.
            meleeTimer = meleeTime;
            animationController.Speed = 1.3f;
            LifeTimer = 0f;
            // The held gun is dropped from the reference without Fall, and storeGun is left as it
            // is.
            lock (GunLock) {
                gun = null;
            }
        }

        public virtual void Move(Vector3 position, float rotation)
        {
            this.rotation = rotation;
            Move(position);
        }

        /// <summary>
        /// Recomputes Center and the three boxes from the position and scale. At scale 1 the foot
        /// box spans ±0.35 and rises 0.35, the body box runs from 0.35 up to 1.6 at ±0.35, and the
        /// hit box reaches ±0.7 and 1.92 high.
        /// </summary>
        public virtual void Move(Vector3 position)
        {
            if (float.IsNaN(position.X) || float.IsNaN(position.Y) || float.IsNaN(position.Z)) throw new InvalidOperationException();
            Position = position;
            currHeight = height * currentScale.Y;
            float stepSize = this.stepSize * currentScale.X;
            float bodyWidth = this.bodyWidth * currentScale.X;
            float hitWidth = this.hitWidth * currentScale.X;

            Center = Position + Vector3.Up * (currHeight / 2f);
            footBox.Min = position + new Vector3(-stepSize, 0f, -stepSize);
            footBox.Max = position + new Vector3(stepSize, stepSize, stepSize);
            BodyBox.Min = position + new Vector3(-bodyWidth, stepSize, -bodyWidth);
            BodyBox.Max = position + new Vector3(bodyWidth, currHeight, bodyWidth);
            BodyHitBox.Min = position + new Vector3(-hitWidth, stepSize, -hitWidth);
            BodyHitBox.Max = position + new Vector3(hitWidth, currHeight * 1.2f, hitWidth);
        }

        /// <summary>
        /// Walks every effect of every mesh in order, so materials[i] lines up with the i-th mesh
        /// part that Draw visits. Any effect that is not a SkinnedModelBasicEffect makes the
        /// foreach cast throw.
        /// </summary>
        protected void StoreEffectParams(Model model)
        {
            List<Material> mats = new List<Material>();
            foreach (ModelMesh modelMesh in model.Meshes)
            {
                foreach (SkinnedModelBasicEffect effect in modelMesh.Effects)
                {
                    Material mat = new Material();
                    mat.StoreParams(effect);
                    mats.Add(mat);
                }
            }
            materials = mats.ToArray();
        }

        /// <summary>
        /// Loads the model named after the actor, sets up cubic and spherical bone interpolation,
        /// and starts the Idle clip.
        /// </summary>
        public virtual void LoadContent()
        {
            skinnedModel = game.Content.Load<SkinnedModel>("Models/" + Name);
            finalBoneTransform = new Matrix[skinnedModel.SkeletonBones.Count];
            StoreEffectParams(skinnedModel.Model);

            animationController = new AnimationController(skinnedModel.SkeletonBones);
            animationController.TranslationInterpolation = InterpolationMode.Cubic;
            animationController.OrientationInterpolation = InterpolationMode.Spherical; 
            animationController.ScaleInterpolation = InterpolationMode.Cubic;
            animationController.PlayClip(skinnedModel.AnimationClips["Idle"]);
            // A zero-length update poses the skeleton right away, so the bone transforms are valid
            // before the first frame.
            animationController.Update(new TimeSpan(0, 0, 0, 0, 0), Matrix.Identity);

            // Looks up the hand and chest bones by name. If a name is missing, the index stays 0,
            // the root bone.
            foreach (SkinnedModelBone bone in skinnedModel.SkeletonBones)
            {
                if (bone.Name == "bn_r_Wrist") handBoneIndex = bone.Index;
                if (bone.Name == "bn_Chest") backBoneIndex = bone.Index;
            }

            meleeSound = game.Content.Load<SoundEffect>("sounds/melee1");
            swingSound = game.Content.Load<SoundEffect>("sounds/melee_swing");
            rampageSound = game.Content.Load<SoundEffect>("sounds/crowd rage");
            heartSound = game.Content.Load<SoundEffect>("sounds/heart_beat");
            
            // Runs last because it resets rampage colours on materials and uses the animation
            // controller, both created above.
            Initialize();
        }

        /// <summary>
        /// Knocks the actor away without damage. It faces the blast direction, enters the blast
        /// state that UpdateBlast then flies, and nudges the actor 0.2 units along the direction.
        /// </summary>
        public virtual void Fling(Vector3 blastDir, float blastForce)
        {
            rotation = Helper.Dir2Rot(blastDir);
            this.blastDir = blastDir;
            this.blastForce = blastForce;
            Action("blast");
            Transported = true;
            Move(Position + blastDir * 0.2f);
        }

        public void InflictDamage(float damage, Actor aggressor) { InflictDamage(damage, aggressor, null, 0, false); }

        /// <summary>
        /// Queues damage and records who caused it for this frame. aggressor must not be null,
        /// because its Player is read. Blast details are kept only when blastDir is given.
        /// </summary>
        public virtual void InflictDamage(float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee)
        {
            if (Dead) return;
            // Gives 2000 ms of immunity after spawn or resurrect, since both reset LifeTimer.
            if (LifeTimer < 2000) return;
            // For example, 30 damage on toughness 1 in full rampage queues 30 / 1.65 ≈ 18.2.
            pendingDamage += damage / (toughness * rampageMult);
            if (aggressor.Player is HumanPlayer) ((HumanPlayer)aggressor.Player).LastHit = this;
            lastAggressor = aggressor;
            Player.LastAggressor = aggressor;
            if (blastDir != null)
            {
                blastDamage = true;
                this.blastDir = blastDir.Value;
                this.blastForce = blastForce;
            }
            // Hits where the aggressor is this actor are not reported to the crowd.
            if (lastAggressor != this) game.Crowds.RegisterHit(aggressor, this, damage);
            this.meleeHit = melee;
            BloodSplatter(damage);
        }

        protected void BloodSplatter(float damage)
        {
            // Draws at least one splat, and roughly one per 2 damage after that. For example, 5
            // damage runs i = 0, 1, 2 (i < 2.5), giving 3 splats.
            for (int i = 0; i < Math.Max(1f, damage / 2f); i++)
            {
                Vector3 pos = new Vector3(game.Random(20) / 40f - 0.25f,
                                          game.Random(20) / 30f - 0.33f,
                                          game.Random(20) / 40f - 0.25f);
                game.ParticleManager.AddBloodSplat(Center + pos);
            }
        }

        /// <summary>
        /// Accepts only "run" or "walk"; any other string leaves the speed unchanged.
        /// </summary>
        public void SetMoveSpeed(string speed)
        {
            if (speed == "run")
            {
                moveSpeed = runSpeed;
                moveType = "run";
            }

            if (speed == "walk")
            {
                moveSpeed = walkSpeed;
                moveType = "walk";
            }
        }

        /// <summary>
        /// Changes state by name. Some cases recurse into other actions, and "jump", "shoot",
        /// "touchdown" and "rampage" do not set currentAction. Unknown names do nothing.
        /// </summary>
        public virtual void Action(string action)
        {
            if (currentAction == action) return;
            // A dead actor accepts only "resurrect".
            if (Dead && action != "resurrect") return;

            switch (action)
            {
                case "move":
                    // A running melee swing cannot be cut short by walking.
                    if (currentAction == "melee") return;
                    animationController.LoopEnabled = true;
                    if (moveType == "run") ChooseRunAnimation();
                    else animationController.CrossFade(skinnedModel.AnimationClips["Walk"], TimeSpan.Parse("00:00:00.20"));
                    currentAction = action;
                    break;

                case "idle":
                    animationController.LoopEnabled = true;
                    animationController.CrossFade(skinnedModel.AnimationClips["Idle"], TimeSpan.Parse("00:00:00.40"));
                    currentAction = action;
                    break;

                case "jump":
                    if (!airbourne)
                    {
                        // Upward speed in units per second: 5.8 × 1.35 = 7.83 normally, and about
                        // 12.9 at a rampage of 1.65.
                        Speed.Y = 5.8f * rampageMult * 1.35f;
                        Action("airbourne");
                    }
                    break;

                case "airbourne":
                    animationController.LoopEnabled = false;
                    animationController.PlaybackMode = PlaybackMode.Forward;
                    animationController.CrossFade(skinnedModel.AnimationClips["Jump"], TimeSpan.Parse("00:00:00.20"));
                    currentAction = action;
                    airbourne = true;
                    break;

                case "die":
                    // With pending blast damage, the death plays as a blast flight, and
                    // UpdateBlast lays the body down when it lands.
                    life = 0f;
                    if (blastDamage)
                    {
                        Action("blast");
                    }
                    else
                    {
                        animationController.CrossFade(skinnedModel.AnimationClips["Die"], TimeSpan.Parse("00:00:00.20"));
                        animationController.PlaybackMode = PlaybackMode.Forward;
                        animationController.LoopEnabled = false;
                        currentAction = action;
                    }

                    // Both the hand and the back weapon fall to the ground, so a corpse holds no
                    // gun.
                    lock (GunLock)
                    {
                        if (gun != null)
                        {
                            System.Diagnostics.Debug.WriteLine("  dropping gun from Actor die call");
                            gun.Fall();
                            gun = null;
                        }
                        if (storeGun != null)
                        {
                            storeGun.Fall();
                            storeGun = null;
                        }
                    }

                    // Melee kills are reported separately. A self-caused death, such as falling
                    // with no aggressor, earns no kill credit.
                    game.Crowds.RegisterDeath(this);
                    if (meleeHit) game.Crowds.RegisterMeleeKill(lastAggressor, this);
                    else if (lastAggressor != this) game.Crowds.RegisterKill(lastAggressor, this);

                    ResetRampage();
                    // Dead is set only at the end, so the nested Action("blast") above still ran
                    // its alive-only checks.
                    Dead = true;
                    break;

                case "blast":
                    airbourne = true;

                    // When aiming through the camera, a weak blast (force 10 or less) skips the
                    // flight clip but still pushes the actor through Speed below. Melee hits use
                    // force 15, so they always play the clip.
                    if (CamAim && blastForce <= 10)
                    {//don't do Blastanimation, only 'shock'
                        ;
                    }
                    else
                    {
                        // If the actor already faces along the blast, it flies forward facing that
                        // way. Otherwise it flies backward, facing back toward the blast.
                        if (Vector3.Dot(Helper.Rot2Dir(rotation), blastDir) > 0)
                        {
                            blastClip = "FlyForward";
                            rotation = Helper.Dir2Rot(blastDir);
                        }
                        else
                        {
                            blastClip = "FlyBackward";
                            rotation = Helper.Dir2Rot(-blastDir);
                        }
                        animationController.CrossFade(skinnedModel.AnimationClips[blastClip], TimeSpan.Parse("00:00:00.10"));
                        animationController.PlaybackMode = PlaybackMode.Forward;
                        animationController.LoopEnabled = false;
                        
                    }
                    // Sets Speed in units per second. For example, force 15 on weight 1 gives
                    // speed 15 along blastDir.
                    Speed = blastDir * blastForce / weight;
                    System.Diagnostics.Debug.WriteLine("blast - action.");
                    lieingDown = false;
                    currentAction = action;
                    break;

                // Restores life, clears queued damage and respawns at the position the challenge
                // gives.
                case "resurrect":
                    Dead = false;
                    life = 100f;
                    pendingDamage = 0f;
                    Vector3 target = game.Challenge.GetRezPos(this);
                    // The rotation comes from -target, the vector from the spawn point back to the
                    // world origin.
                    Move(target, Helper.Dir2Rot(-target));
                    Speed = Vector3.Zero;
                    Action("idle");
                    Transported = true;
                    // Restarts the 2000 ms damage immunity in InflictDamage.
                    LifeTimer = 0f;
                    break;

                case "shoot":
                    // Update clears shooting each frame, so it stays true only while the player
                    // keeps calling shoot.
                    shooting = true; 
                    if (currentAction == "melee") break;
                    // Nothing fires until the melee cooldown has passed. With no gun, shooting is
                    // still flagged but nothing else happens.
                    if (meleeTimer >= meleeTime)
                    {//attempt shot, checking for nearby enemy for melee
                        lock (GunLock)
                        {
                            if (gun == null) break;
                            if (gun is Guns.Melee)
                            {
                                gun.Shoot();
                                Action("swing");
                                break;
                            }
                            // Only on a fresh press and never with a shotgun does a nearby enemy
                            // turn the shot into a bare melee.
                            if (!oldShooting && !(gun is Shotgun))
                            {//only shoot on LBdown, not on LBhold
                                float dist = -1;
                                Actor act = null;
                                foreach (Actor actr in game.Scene.Actors)
                                {
                                    if (actr == this) continue;
                                    if (actr.Player.Team == Player.Team) continue;
                                    if (actr.Dead) continue;
                                    Vector3 vec = actr.Center - GunPos;
                                    Vector3 normal = Vector3.Normalize(vec);
                                    // A dot product above 0.5 keeps enemies within 60 degrees of
                                    // the facing direction.
                                    if (Vector3.Dot(normal, Helper.Rot2Dir(rotation)) > 0.5f)
                                    {
                                        float cdist = vec.Length();
                                        // Keeps the nearest enemy within reach of GunPos. With
                                        // meleeDist 1.5 and a hit width of 0.7, reach is 2.2.
                                        if ((cdist < dist || act == null) && cdist < meleeDist + actr.HitWidth)
                                        {//good candidate!
                                            dist = cdist;
                                            act = actr;
                                        }
                                    }
                                }
                                if (act != null)
                                {
                                    Action("melee");
                                    meleeTarget = act;
                                    break;
                                }
                            }
                            // Fires whenever no melee target was found, including on every frame
                            // the button is held.
                            gun.Shoot();
                        }
                    }
                    break;

                case "melee":
                    animationController.CrossFade(skinnedModel.AnimationClips["Melee"], TimeSpan.Parse("00:00:00.10"));
                    animationController.PlaybackMode = PlaybackMode.Forward;
                    animationController.LoopEnabled = false;
                    game.SoundModule.Play3D(swingSound, ref swingSoundI, GunPos);

                    // Restarts the timer that Update uses for the 300 ms hit delay and the 800 ms
                    // cooldown.
                    meleeTimer = 0f;
                    currentAction = action;
                    break;

                case "swing":
                    // A melee weapon swings at the nearest enemy in front, as the bare melee does.
                    meleeTarget = null;
                    // Each match overwrites meleeTarget, so of several qualifying enemies the last
                    // one in game.Scene.Actors is kept. Distance and angle are measured from
                    // Center, not GunPos.
                    foreach (Actor actr in game.Scene.Actors)
                        if (actr != this && !actr.Dead && actr.Player.Team != Player.Team && Vector3.Distance(actr.Center, Center) < meleeDist + actr.HitWidth
                            && Vector3.Dot(Vector3.Normalize(actr.Center - Center), Helper.Rot2Dir(rotation)) > 0.5f) meleeTarget = actr;
                    Action("melee");
                    break;

                case "touchdown":
                    lock (GunLock)
                    {
                        // Scoring a keg drops it and moves the back weapon into the hand.
                        if (gun is Keg)
                        {
                            gun.Fall();
                            gun = storeGun;
                            storeGun = null;
                            if (Player is HumanPlayer && gun != null) gun.LazerAim = true;
                        }
                    }
                    // This is reported even when the actor holds no keg.
                    game.Crowds.RegisterKegCollection(this);
                    break;

                case "rampage":
                    // Sounds and the HUD start only when entering rampage. A repeat trigger during
                    // rampage just restarts it.
                    if (rampageMult == 1) //not while already in rampage
                    {
                        if (this.Player is HumanPlayer)
                        {//since only 1 human allowed
                            game.SoundModule.Play(rampageSound, ref rampageSoundI, false);
                            game.SoundModule.Play(heartSound, ref heartSoundI, true);
                            game.HUD.RegisterCrowdRage(this);
                        }
                    }
                    // Resets the timer, the multiplier and life to full each time.
                    rampageTimer = 0f;
                    rampageMult = rampageMultMax;
                    life = 100;
                    break;

                case "victory":
                    // Each actor starts the win pose at its own speed, which UpdateVictory then
                    // slows.
                    animationController.Speed = (20 + game.Random(10)) / 25f;
                    animationController.CrossFade(skinnedModel.AnimationClips["WinPose"], TimeSpan.Parse("00:00:00.30"));
                    animationController.PlaybackMode = PlaybackMode.Forward;
                    animationController.LoopEnabled = true;
                    victoryTimer = 0f;
                    currentAction = action;
                    break;
            }
        }

        /// <summary>
        /// Picks an enemy straight ahead and sets the gun's vertical aim. Remote actors return
        /// without changes, and a keg is held level.
        /// </summary>
        private void CalcVerticalAim()
        {
            if (this is Actors.RemoteActor) return;
            if (gun is Keg)
            {
                gun.VerticalAim = 0f;
            }
            else
            {
                int ix = game.Players.IndexOf(Player);
                // Horizontal ray along sin and cos of rotation from the gun. Only enemies whose
                // box it crosses count as targets.
                Ray r = new Ray(gun.Position, new Vector3((float)Math.Sin(rotation),
                                                          0,
                                                          (float)Math.Cos(rotation)));
                Vector3? target = null;
                TargetActor = null;
                // Target boxes are 6 wide and 40 tall around each enemy's feet, so height
                // differences barely matter for the hit test.
                Vector3 bbdims = new Vector3(3f, 20, 3);
                int actorCount = game.Scene.Actors.Count;
                float minDist = 1000;
                for (int i = 0; i < actorCount; i++)
                {
                    Actor act = game.Scene.Actors[i];
                    if (act == this) continue;
                    if (act.Dead) continue;
                    if (act.Player.Team == Player.Team) continue;
                    float dist = Vector3.Distance(act.Position, Position);
                    if (dist > minDist) continue;
                    minDist = dist;
                    Vector3 rel = act.Position - Position;
                    if (Vector3.Dot(Helper.Rot2Dir(rotation), rel) < 0) continue;
                    if (rel.Y / (rel.X + rel.Z) > 2) continue;
                    BoundingBox bb = new BoundingBox(act.Position - bbdims, act.Position + bbdims);
                    if (r.Intersects(bb) != null)
                    {
                        target = act.Position;
                        TargetActor = act;
                        if (!(gun is Launcher))
                        {
                            // Aims at 65 percent of the target's height. Launchers keep aiming at
                            // the feet.
                            target = target + Vector3.Up * (act.height * 0.65f);
                        }
                        if (float.IsNaN(target.Value.X)) throw new IndexOutOfRangeException();
                    }
                }

                // The vertical aim is worked out here only when the camera is neither aiming nor
                // in its PlayerInBox state. Otherwise VerticalAim keeps whatever value it already
                // has.
                if (ix < game.CameraControllers.Length && !game.CameraControllers[ix].CamAim && !game.CameraControllers[ix].PlayerInBox)
                {
                    if (target != null)
                    {
                        Vector3 rel = target.Value - gun.Position;
                        Vector2 rel2 = new Vector2(rel.X, rel.Z);
                        // Negative elevation angle to the target. For example, a target 1 unit
                        // higher and 10 away horizontally gives -atan2(1, 10) ≈ -0.0997 rad.
                        VerticalAim = -(float)Math.Atan2(rel.Y, rel2.Length());
                    }
                    else VerticalAim = 0;
                }
                // Copied to the gun on every path, even when it was not recomputed.
                gun.VerticalAim = VerticalAim;

            }
        }

        /// <summary>
        /// Turns actual toward wanted by at most one frame step, taking the shorter way round.
        /// </summary>
        protected void Rotate(ref float wanted, ref float actual, float speed)
        {
            if (actual == wanted) return;
            // The step is scaled by dt / 16. At 16 ms per frame this gives exactly the speed.
            speed *= dt / 16.0f;
            // WrapAngle keeps diff in -π..π. For example, at dt 32 the step is 0.07 × 2 = 0.14
            // rad, so a 1 rad gap takes about 8 frames.
            float diff = MathHelper.WrapAngle(wanted - actual);
            if (Math.Abs(diff) <= speed)
            {
                actual = wanted;
                return;
            }
            float sign = Math.Sign(diff);
            actual += sign * speed;
        }

        /// <summary>
        /// Picks a run clip from the angle between facing and move direction, so the actor can
        /// strafe or run backward while aiming.
        /// </summary>
        protected virtual void ChooseRunAnimation()
        {

            AnimationClip clip;
            PlaybackMode mode = PlaybackMode.Forward;
            float diff = MathHelper.WrapAngle(rotation - Helper.Dir2Rot(WantedMoveDirection));
            
            // |diff| ≤ π/4 runs forward, -3π/4..-π/4 runs left and π/4..3π/4 runs right. Anything
            // beyond ±3π/4 plays Run in reverse. At exactly ±π/4 the forward branch wins.
            if (diff >= -MathHelper.Pi / 4f && diff <= MathHelper.Pi / 4f)
            {
                clip = skinnedModel.AnimationClips["Run"];
            }
            else if (diff <= -MathHelper.Pi / 4f && diff >= -3f * MathHelper.Pi / 4f)
            {
                clip = skinnedModel.AnimationClips["RunLeft"];
            }
            else if (diff >= MathHelper.Pi / 4f && diff <= 3f * MathHelper.Pi / 4f)
            {
                clip = skinnedModel.AnimationClips["RunRight"];
            }
            else
            {
                clip = skinnedModel.AnimationClips["Run"];
                mode = PlaybackMode.Backward;
            }

            // Cross-fades only to a clip that is neither playing nor fading in. Switching between
            // forward and reversed Run just flips PlaybackMode below.
            if (clip != animationController.AnimationClip && clip != animationController.CrossFadeAnimationClip)
            {
                animationController.CrossFade(clip, TimeSpan.Parse("00:00:00.20"));
            }
            animationController.PlaybackMode = mode;

        }

        public override void Work()
        {
            Update(game.Scene.DT);
        }

        /// <summary>
        /// Puts newGun in the hand and returns false when it refuses. A keg pushes the current gun
        /// to the back slot, and any other gun drops it.
        /// </summary>
        public virtual bool TakeGun(Gun newGun)
        {
            lock (GunLock)
            {
                if (newGun == null) return false;
                
                if (newGun is Keg)
                {
                    if (gun is Keg) return false;            //no 2 keggers
                    // Offering a keg requires game.Challenge to be a Challenges.Collect, or the
                    // cast throws. A keg already in the home area is refused.
                    if (((Challenges.Collect)game.Challenge).InHomeArea((Keg)newGun, this)) return false;       // don't take back scored Keg
                }
                if (storeGun != null)
                {
                    storeGun.Fall();
                    storeGun = null;
                }
                // The previous back weapon was dropped above, so carrying a keg holds at most one
                // stored gun.
                if (newGun is Keg) storeGun = gun;
                else if (gun != null) gun.Fall();
                gun = newGun;
                gun.Owner = this;
                if (Player is HumanPlayer) gun.LazerAim = true;
                // Box from 1 below to 2 above the position and ±1 sideways, which blocks further
                // pickups until the actor walks clear.
                lastGunPickup = new BoundingBox(Position - Vector3.One, Position + new Vector3(1, 2, 1));
            }
            return true;
        }

        /// <summary>
        /// Applies gravity and resolves landing, head bumps and ground following. Dead bodies
        /// collide only with the scene; living actors also collide with other actors.
        /// </summary>
        protected void StepsAndFalling(float dt)
        {
            // Speed is in units per second and dt in ms, so this is 19.6 units/s². For example, at
            // Speed.Y -5 and dt 16, dh = -0.08.
            Speed.Y += -0.0098f * dt * 2f;
            float dh = Speed.Y / 1000f * dt;
            Vector3 stepOffset = Vector3.Up * stepSize;
            Vector3? coll = null;
            if (airbourne || Dead)
            {
                if (Speed.Y < 0)
                {
                    Vector3 heightOffset = Vector3.Up * dh;
                    // The probe reaches from the foot box lowered by this frame's fall up to one
                    // step above, so a landing within the step is caught.
                    BoundingBox box = new BoundingBox(footBox.Min + heightOffset, footBox.Max + stepOffset);
                    if (Dead) coll = game.Scene.Collision(box, Vector3.Down);
                    else coll = game.Scene.CollisionAll(box, Vector3.Down, this);
                    Vector3 pos = Position + heightOffset;
                    if (coll != null)
                    {
                        airbourne = false;
                        pos.Y = coll.Value.Y;
                        if (WantedMoveDirection.Length() > 0) Action("move");
                        else Action("idle");
                    }
                    Move(pos);
                    // Falling below Y -5 kills. With no recorded aggressor the death is
                    // self-caused, so no kill is credited.
                    if (Position.Y < -5f)
                    {
                        if (lastAggressor == null) lastAggressor = this;
                        Action("die");
                    }
                }
                else if (Speed.Y > 0)
                {
                    Vector3 heightOffset = Vector3.Up * dh;
                    // The body box is moved up by dh. A hit stops the rise by zeroing Speed.Y, and
                    // the actor does not move up this frame.
                    BoundingBox box = new BoundingBox(BodyBox.Min + heightOffset, BodyBox.Max + heightOffset);
                    if (Dead) coll = game.Scene.Collision(box, Vector3.Down);
                    else coll = game.Scene.CollisionAll(box, Vector3.Down, this);
                    if (coll != null) Speed.Y = 0;
                    else Move(Position + Vector3.Up * dh);
                }
            }
            else
            {
                // On the ground, the probe extends one step below and above the feet, so the actor
                // follows stairs and slopes within stepSize.
                BoundingBox box = new BoundingBox(footBox.Min - stepOffset, footBox.Max + stepOffset);
                coll = game.Scene.Collision(box, Vector3.Down);
                if (coll != null)
                {
                    Speed.Y = 0;
                    Move(new Vector3(Position.X, coll.Value.Y, Position.Z));
                }
                else
                {
                    coll = game.Scene.CollisionActor(box, Vector3.Down, this);
                    // Standing on another actor is allowed only if its top is no more than 0.1
                    // above the feet. Otherwise, with no support, the actor starts falling.
                    if (coll != null && coll.Value.Y < Position.Y + 0.1f)
                    {
                        Speed.Y = 0;
                        Move(new Vector3(Position.X, coll.Value.Y, Position.Z));
                    }
                    else
                    {
                        Action("airbourne");
                    }
                }
            }

        }

        /// <summary>
        /// Grows and tints the actor during rampage and fades the multiplier near the end.
        /// </summary>
        protected void UpdateRampage()
        {
            if (rampageMult == 1) return;
            // dt was already multiplied by rampageMult in Update, so dividing here makes the timer
            // run in real time.
            rampageTimer += dt / rampageMult;
            float size = rampageMult - 1;
            // At the maximum, size 0.65 gives a scale of 1.325 wide and 1.195 tall.
            currentScale = new Vector3(1f + size * 0.5f,
                                       1f + size * 0.3f,
                                       1f + size * 0.5f);
            Vector3 rageColor = new Vector3(4f,
                                              0.3f,
                                              0.3f);
            float sinerp = (float)(Math.Sin(rampageTimer / 50) * 0.5 + 0.5);
            // Pulses the tint with sin(timer/50), a period of about 314 ms. The blend weight is
            // (rampageMult - 0.65) × sinerp, so it reaches 1 at full rampage and 0.6 at a
            // multiplier of 1.25.
            Vector3 color = Vector3.Lerp(Vector3.One, rageColor, (rampageMult - 0.65f) * sinerp);
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].DiffuseColor = color;
            }
            // After 8000 ms the multiplier follows 1 + (1 - (t - 8000)/2000) × 0.5. That is 1.5 at
            // 8000, 1.25 at 9000 and 1 at 10000. Once it falls below 1, ResetRampage runs.
            if (rampageTimer > rampageTime * 0.8f)
            {
                rampageMult = 1f + (1f - (rampageTimer - rampageTime * 0.8f) / (rampageTime * 0.2f)) * 0.5f;
                if (rampageMult < 1f) ResetRampage();
            }
        }

        public void StopHeartBeat()
        {
            if (heartSoundI != null && heartSoundI.State == SoundState.Playing) heartSoundI.Stop();
        }

        /// <summary>
        /// Restores normal speed, size and colour and stops the heartbeat. materials must already
        /// exist.
        /// </summary>
        protected void ResetRampage()
        {
            rampageMult = 1f;
            currentScale = Vector3.One;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].DiffuseColor = Vector3.One;
            }
            StopHeartBeat();
        }

        /// <summary>
        /// Moves along WantedMoveDirection unless the feet or body would collide. It records the
        /// result in FootBlock and BodyBlock and keeps Speed in step with the move.
        /// </summary>
        protected void Movement(float dt)
        {
            if (WantedMoveDirection.Length() > 0)
            {
                if (!airbourne) Action("move");

                // For example, running at 5 units/s with a unit direction and dt 16 moves 0.08
                // units.
                Vector3 posChange = WantedMoveDirection * moveSpeed / 1000f * dt;
                Vector3 height = Vector3.Up * stepSize * currentScale.Y;
                // The foot probe is raised by one step, so small ledges do not block, and
                // StepsAndFalling then lifts the actor onto them.
                Vector3? collF = game.Scene.CollisionAll(new BoundingBox(footBox.Min + posChange + height,
                                                                        footBox.Max + posChange + height),
                                                        WantedMoveDirection, this);
                // The body probe looks five frames ahead, so walls stop the actor before it
                // touches them.
                Vector3? collB = game.Scene.CollisionAll(new BoundingBox(BodyBox.Min + posChange * 5,
                                                                        BodyBox.Max + posChange * 5),
                                                        WantedMoveDirection, this);
                if (collF == null) FootBlock = false;
                else FootBlock = true;
                if (collB == null) BodyBlock = false;
                else BodyBlock = true;
                if (!FootBlock && !BodyBlock)
                {
                    Move(Position + posChange);
                    // Converts back to units per second. For example, 0.08 × 1000 / 16 = 5.
                    Speed.X = posChange.X * 1000 / dt;
                    Speed.Z = posChange.Z * 1000 / dt;
                }
                else
                {
                    Speed.X = 0f;
                    Speed.Z = 0f;
                }
            }
            else
            {
                FootBlock = false;
                BodyBlock = false;
                if (currentAction == "move") Action("idle");
            }
        }

        /// <summary>
        /// One frame for this actor. A blast flight takes its own branch. Otherwise gravity runs
        /// first, then, if alive, rampage, turning, movement, pickup, weapon posing, melee hits,
        /// life and victory.
        /// </summary>
        public virtual void Update(float dt)
        {
            LifeTimer += dt;
            // In rampage, time runs faster for animation, movement and timers. LifeTimer and
            // Player.Update still get the real frame time.
            dt *= rampageMult;
            this.dt = dt;
            animationController.Update(TimeSpan.FromTicks((long)(dt * 10000)), Matrix.Identity );
            oldShooting = shooting;
            shooting = false;

            Player.Update(dt / rampageMult);        //update player after shooting, because player needs the info

            // During a blast flight there is no steering or turning, and the gun follows the hand
            // as a melee pose.
            if (CurrentAction == "blast")
            {
                UpdateBlast();
                UpdateLife();
                UpdateMeleeWeapon();
                UpdateStoredWeapon();
            }
            else
            {
                StepsAndFalling(dt);

                if (!Dead)
                {
                    UpdateRampage();
                    if (float.IsInfinity(rotation)) throw new OverflowException();
                    float wantedRotation;
                    // A facing wish sets rotation at once, so Rotate then has nothing left to do.
                    // A move wish alone turns gradually at turnSpeed.
                    if (WantedFaceDirection != Vector3.Zero)
                    {
                        wantedRotation = Helper.Dir2Rot(WantedFaceDirection);
                        rotation = Helper.Dir2Rot(WantedFaceDirection);
                    }
                    else if (WantedMoveDirection != Vector3.Zero)
                    {
                        wantedRotation = Helper.Dir2Rot(WantedMoveDirection);
                    }
                    else
                    {
                        wantedRotation = rotation;
                    }
                    Rotate(ref wantedRotation, ref rotation, turnSpeed);

                    Movement(dt);
                    if (currentAction == "move" && moveType == "run") ChooseRunAnimation();
                    
                    CheckForGunPickup();
                    
                    // meleeTimer counts up from the last melee start; shoot compares it with
                    // meleeTime.
                    meleeTimer += dt;
                    if (gun != null)
                    {
                        // The gun is posed in the hand as a melee weapon for melee guns, during a
                        // swing or victory, and for 800 ms after a melee. Otherwise it is posed
                        // and aimed by UpdateWeapon.
                        if (gun is Guns.Melee || currentAction == "melee" || currentAction == "victory" || meleeTimer < meleeTime)
                        {
                            UpdateMeleeWeapon();
                        }
                        else
                        {
                            UpdateWeapon();
                        }
                        UpdateStoredWeapon();
                        if (currentAction == "melee")
                        {//check for hit
                            // The hit lands only after 300 ms into the swing, and only if the
                            // target is still in reach and within 60 degrees in front of GunPos.
                            if (meleeTimer > 300f
                                && meleeTarget != null
                                && Vector3.Distance(GunPos, meleeTarget.Center) < meleeDist + meleeTarget.HitWidth
                                && Vector3.Dot(Vector3.Normalize(meleeTarget.Center - GunPos), Helper.Rot2Dir(rotation)) > 0.5f)
                            {
                                Vector3 rotDir = Vector3.Normalize(Helper.Rot2Dir(rotation + (float)Math.PI / 2));
                                // 60 × (2 × rampageMult - 1) gives 60 normally and 138 at the 1.65
                                // maximum. The blast pushes sideways to the facing with force 15.
                                float damage = 60f * (rampageMult * 2 - 1);
                                meleeTarget.InflictDamage(damage, this, rotDir, 15f, true);
                                game.Multiplayer.BroadcastMeleeHit(this, meleeTarget, damage);
                                // Clearing the target allows only one hit per swing.
                                meleeTarget = null;
                                game.SoundModule.Play3D(meleeSound, ref meleeSoundI, GunPos);
                                if (Player is HumanPlayer) ((HumanPlayer)Player).Rumbler.RegisterRumble(.3f, 1f, .5f, false);
                            }
                            if (animationController.HasFinished) Action("idle");
                        }
                    }

                    UpdateLife();
                    UpdateVictory(dt);
                }
                else
                {
                    // Each frame moves Center toward the feet by a fraction equal to the current
                    // animation time in seconds, so the body's centre sinks as the death clip
                    // plays.
                    Center += (Position - Center) * (float)(animationController.Time.TotalMilliseconds / 1000);
                }

            }
        }

        /// <summary>
        /// The pose slows down once it has run for 250 ms.
        /// </summary>
        private void UpdateVictory(float dt)
        {//slow Victory dance
            if (currentAction != "victory") return;
            victoryTimer += dt;
            // Speed is multiplied by 0.96 for every 1.6 ms. For example, a 16 ms frame gives
            // 0.96^10 ≈ 0.665.
            if (victoryTimer > 250) animationController.Speed *= (float)Math.Pow(0.96, dt / 1.6);
        }

        /// <summary>
        /// Flies the knocked-back actor with gravity and friction until it lands. A living actor
        /// gets back up when it slows below 5, and a dead one lies down.
        /// </summary>
        protected virtual void UpdateBlast()
        {
            // Half the gravity of StepsAndFalling: 9.8 units/s² with dt in ms.
            Speed.Y += -0.0098f * dt;
            float dh = Speed.Y / 1000f * dt;
            if (Speed.Y < 0)
            {
                Vector3 heightOffset = Vector3.Up * dh;
                BoundingBox box = new BoundingBox(footBox.Min + heightOffset, footBox.Max);
                Vector3? coll = game.Scene.Collision(box, Vector3.Down);
                if (coll != null)
                {
                    Move(new Vector3(Position.X, coll.Value.Y, Position.Z));
                    Speed.Y = 0;
                    // Ground friction of 0.96 per 16.66 ms frame, independent of the frame rate.
                    Speed *= (float)Math.Pow(groundFriction, dt / 16.66);
                    if (!Dead  && Speed.Length() < 5) GetUp();
                    else if (Dead)
                    {
                        // This sets currentAction without calling Action, so death is not reported
                        // again. Update then leaves the blast branch for the dead branch.
                        if (Speed.Length() < 0.1f) currentAction = "die";
                        LieDown();
                    }
                }
                else
                {
                    Move(Position + heightOffset);
                }
                if (Position.Y < -5f)
                {
                    if (lastAggressor == null) lastAggressor = this;
                    Action("die");
                }
            }
            else
            {
                Move(Position + Vector3.Up * dh);
            }
            // Air drag grows with speed. Lerp(1, 0.99, v/15) gives 1 at rest and 0.99 at speed 15
            // per 16.66 ms, and at 30 the factor is 0.98.
            float airFriction = MathHelper.Lerp(1f, this.airFriction, Speed.Length() / 15f);
            airFriction = (float)Math.Pow(airFriction, dt / 16.66);
            Speed.X *= airFriction;
            Speed.Z *= airFriction;
            if (Speed.Y > 0) Speed.Y *= airFriction;
            Vector3 speed = Speed;
            speed.Y = 0;
            Vector3 posC = speed / 1000f * dt;
            // Horizontal flight stops at walls. Hitting one makes a living actor stand up, and a
            // dead one lies down where it is.
            if (game.Scene.CollisionAll(new BoundingBox(BodyBox.Min + posC, BodyBox.Max + posC), WantedMoveDirection, this) == null)
                Move(Position + posC);
            else
            {
                if (!Dead) GetUp();
                else LieDown();
            }
        }

        /// <summary>
        /// Runs once per flight, guarded by lieingDown. A forward flight ends in DeadForward; any
        /// other clip, including the shock case with no clip, ends in DeadBackward.
        /// </summary>
        private void LieDown()
        {
            if (lieingDown) return;
            string clip;
            if (blastClip == "FlyForward") clip = "DeadForward";
            else clip = "DeadBackward";
            animationController.LoopEnabled = false;
            animationController.CrossFade(skinnedModel.AnimationClips[clip],
                                          TimeSpan.Parse("00:00:00.40"));
            lieingDown = true;
        }

        private void GetUp()
        {
            Action("idle");
        }

        /// <summary>
        /// Takes the first unowned, live gun that touches the body or feet. Each gun is locked
        /// while it is checked.
        /// </summary>
        protected virtual void CheckForGunPickup()
        {
            if (!BodyBox.Intersects(lastGunPickup))
            {
                // The actor has left the last pickup area, so the area is cleared to an empty box.
                lastGunPickup = new BoundingBox();
                int count = game.Scene.Guns.Count;
                for (int i = 0; i < count; i++)
                {
                    Gun g = game.Scene.Guns[i];

                    lock (g)
                    {
                        if (g.Owner != null) continue;
                        if (g.Dead) continue;
                        if (!BodyBox.Intersects(g.BoundingBox) && !footBox.Intersects(g.BoundingBox)) continue;

                        if (TakeGun(g)) game.Multiplayer.BroadcastPickupWeapon(g, this);
                        // The search stops at the first touching gun, even when TakeGun refuses
                        // it, and only a successful pickup is broadcast.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Applies all damage queued since the last frame. It dies at zero or below, and otherwise
        /// flags a hit tint for Draw.
        /// </summary>
        protected void UpdateLife()
        {
            if (pendingDamage > 0f)
            {
                life -= pendingDamage;
                pendingDamage = 0f;
                if (life <= 0f) Action("die");
                else tookDamage = true;
            }

            // Clears the per-hit details every frame, so a death counts as a blast, melee or
            // credited kill only if caused by damage that landed this frame.
            blastDamage = false;
            lastAggressor = null;
            meleeHit = false;
        }

        /// <summary>
        /// Places the held gun at the hand, aimed along the body's facing with vertical tilt, and
        /// updates GunPos and gunOffset for other code.
        /// </summary>
        protected virtual void UpdateWeapon()
        {
            Matrix trans;
            Vector3 pos, scale;
            Quaternion rot;

            lock (GunLock)
            {
                if (gun == null) return;
                CalcVerticalAim();
                // Hand position relative to Position: the bone's bind pose times its animated
                // transform, scaled and turned by the body yaw.
                trans = Matrix.Invert(skinnedModel.SkeletonBones[handBoneIndex].InverseBindPoseTransform) *
                                     animationController.SkinnedBoneTransforms[handBoneIndex] *
                                     Matrix.CreateScale(currentScale) *
                                     Matrix.CreateRotationY(rotation);
                trans.Decompose(out scale, out rot, out pos);

                // The hand's own rotation is discarded. The gun yaws with the body, a quarter turn
                // offset, and tilts by VerticalAim.
                rot = Quaternion.CreateFromYawPitchRoll(rotation + (float)Math.PI / 2f,
                                                        0,
                                                        gun.VerticalAim);
                Vector3 gunPos = pos;
                // A keg is held 0.7 units in front and 0.3 lower. GunPos keeps the plain hand
                // position.
                if (gun is Keg) gunPos += Helper.Rot2Dir(rotation) * 0.7f + Vector3.Down * 0.3f;
                gun.Move(gunPos + Position, rot);
                gun.CurrentScale = currentScale;
                GunPos = pos + Position;

                // The same hand position without the body yaw, stored as gunOffset in model
                // orientation.
                trans = Matrix.Invert(skinnedModel.SkeletonBones[handBoneIndex].InverseBindPoseTransform) *
                                      animationController.SkinnedBoneTransforms[handBoneIndex] *
                                      Matrix.CreateScale(currentScale);
                trans.Decompose(out scale, out rot, out pos);
                gunOffset = pos;
            }
        }

        /// <summary>
        /// Hangs the stored weapon on the chest bone with a fixed slant, 0.4 behind and 0.2 to the
        /// side.
        /// </summary>
        protected void UpdateStoredWeapon()
        {
            Matrix trans;
            Vector3 pos, scale;
            Quaternion rot;
            lock (GunLock)
            {
                if (storeGun == null) return;
                trans = Matrix.Invert(skinnedModel.SkeletonBones[backBoneIndex].InverseBindPoseTransform) *
                                     animationController.SkinnedBoneTransforms[backBoneIndex] *
                                     Matrix.CreateScale(currentScale) *
                                     Matrix.CreateRotationY(rotation);
                trans.Decompose(out scale, out rot, out pos);

                rot = Quaternion.CreateFromYawPitchRoll(rotation + (float)Math.PI / 2f,
                                                        1,
                                                        (float)Math.PI / 2f);
                Vector3 shift = -Helper.Rot2Dir(rotation) * 0.4f + Helper.Rot2Dir(rotation + (float)Math.PI / 2f) * 0.2f;
                storeGun.Move(pos + Position + shift, rot);
                storeGun.CurrentScale = currentScale;
            }
        }

        /// <summary>
        /// Puts the gun exactly in the hand with the bone's full animated rotation, for melee poses
        /// and blast flights, and updates GunPos.
        /// </summary>
        protected void UpdateMeleeWeapon()
        {
            Matrix trans;
            Vector3 pos, scale;

            Quaternion rot;
            lock (GunLock)
            {
                if (gun == null) return;
                if (gun is Guns.Melee)
                {
                    trans = Matrix.CreateRotationX((float)Math.PI / 2f) *
                            Matrix.Invert(skinnedModel.SkeletonBones[handBoneIndex].InverseBindPoseTransform) *
                            animationController.SkinnedBoneTransforms[handBoneIndex] *
                            Matrix.CreateScale(currentScale) *
                            Matrix.CreateRotationY(rotation);
                }
                else
                {
                    // Non-melee guns get a half turn about Y before the bone transform, except on
                    // two named models, where the offset is zero.
                    float offset = (float)Math.PI;
                    if (Name == "Android" || Name == "Death Knight") offset = 0;
                    trans = Matrix.CreateRotationY(offset) *
                            Matrix.Invert(skinnedModel.SkeletonBones[handBoneIndex].InverseBindPoseTransform) *
                            animationController.SkinnedBoneTransforms[handBoneIndex] *
                            Matrix.CreateScale(currentScale) *
                            Matrix.CreateRotationY(rotation); 

                }
                trans.Decompose(out scale, out rot, out pos);
                gun.Move(pos + Position, rot);
                GunPos = pos + Position;
            }
            
        }

        /// <summary>
        /// Draws one mesh part from stream 0 of its mesh's vertex buffer. The caller must already
        /// have bound the index buffer and applied effect settings.
        /// </summary>
        protected void DrawMeshPart(ModelMeshPart meshPart, ModelMesh modelMesh)
        {
            // assign VertexBuffer
            game.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
            game.GraphicsDevice.Vertices[0].SetSource(
                modelMesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);

            // and render
            game.GraphicsDevice.DrawIndexedPrimitives(
                Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                meshPart.BaseVertex, 0, meshPart.NumVertices,
                meshPart.StartIndex, meshPart.PrimitiveCount);
        }

        /// <summary>
        /// Skips actors whose hit box is fully outside the view. It then sets world, bone and light
        /// parameters, applies each part's material and draws the parts in order.
        /// </summary>
        public virtual void Draw(SkinnedModelBasicEffect basicEffect, ref Material lastMat)
        {
            ContainmentType culler = game.Camera.Frustrum.Contains(BodyHitBox);
            if (culler == ContainmentType.Disjoint) return;
            bool firstBasic = true;
            
            basicEffect.World =  Matrix.CreateScale(currentScale) *
                                 Matrix.CreateRotationY(rotation) *
                                 Matrix.CreateTranslation(Position);
                                 
            basicEffect.Bones = animationController.SkinnedBoneTransforms;

            // Lights are looked up once per actor at the first mesh's bounding sphere centre and
            // copied into as many point-light slots as the effect has.
            Vector3[,] lights = game.Renderer.GetLights(skinnedModel.Model.Meshes[0].BoundingSphere.Center);

            for (int j = 0; j < basicEffect.PointLights.Count; j++)
            {
                basicEffect.PointLights[j].Color = lights[j, 0];
                basicEffect.PointLights[j].Position = lights[j, 1];
            }
            
            int i = 0;
            // render the mesh
            foreach (ModelMesh modelMesh in skinnedModel.Model.Meshes)
            {
                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                {
                    // lastMat carries the previous material across parts and actors. firstBasic is
                    // true only for the first part of this actor.
                    materials[i].SetParams(basicEffect, ref lastMat, firstBasic);
                    lastMat = materials[i];
                    i++;
                    firstBasic = false;

                    // A hit this frame tints every part and turns off the specular map, and the
                    // tint is also written to lastMat.
                    if (tookDamage)
                    {
                        basicEffect.SpecularMapEnabled = false;
                        basicEffect.Material.EmissiveColor = new Vector3(0.05f, 0.0f, 0.1f);
                        basicEffect.CommitChanges();
                        lastMat.EmissiveColor = new Vector3(0.1f, 0.0f, 0.0f);
                        
                    }

                    DrawMeshPart(meshPart, modelMesh);
                }
            }
            // Cleared after drawing, so a hit tint lasts for one drawn frame.
            tookDamage = false;
        }

        /// <summary>
        /// Depth-only pass with the same world and bone transforms as Draw, but without culling,
        /// materials or lights. Changes are committed once for all parts.
        /// </summary>
        public virtual void DrawDepth(SkinnedModelBasicEffect basicEffect)
        {
            basicEffect.World = Matrix.CreateScale(currentScale) *
                                 Matrix.CreateRotationY(rotation) *
                                 Matrix.CreateTranslation(Position);
            basicEffect.Bones = animationController.SkinnedBoneTransforms;
            basicEffect.CommitChanges();
            foreach (ModelMesh modelMesh in skinnedModel.Model.Meshes)
            {
                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                {
                    DrawMeshPart(meshPart, modelMesh);
                }
            }
        }
    }
}
