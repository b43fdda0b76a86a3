/*
 * Drives an on-screen player whose inputs come from another machine in a networked match. ReadData
 * consumes every message in the shared packet reader, each starting with a type byte, and routes
 * status messages through ReadStatus, which decodes position, aim, life, flags and animation and
 * then calls PredictMovement. Update then runs every frame, and DoPredictedMovement blends from
 * where the actor stood to a predicted point before extrapolating further. Nothing moves or draws
 * until a ready message has set Ready, except once the challenge has finished. GunLock guards
 * every access to the held gun.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using XNAnimation.Controllers;
using Creed_Arena.Guns;
using Creed_Arena.LevelParts;
using Creed_Arena.Players;
using XNAnimation.Effects;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using XNAnimation;

namespace Creed_Arena.Actors
{
    public class RemoteActor : Humanoid
    {
        /// <summary>
        /// Indexed by team minus one, so the constructor accepts only teams 1 to 4; any other value
        /// throws IndexOutOfRangeException.
        /// </summary>
        static string[] names = { "WildCat", "Death Knight", "Kremlin", "Android" };

        /// <summary>
        /// Last melee flag received; its fall from true to false triggers the swing sound in
        /// ReadStatus.
        /// </summary>
        bool melee = false;
        bool running = false;
        bool rampage = false;

        PacketReader reader;

        float remoteDT = 0;
        /// <summary>
        /// packetTimer counts frame time since the last status packet, and predictionTime is how
        /// long the blend toward predictedState lasts.
        /// </summary>
        float packetTimer = 0, predictionTime = 0;

        float packetSendTime = 0, oldPacketSendTime = 0, localTime = 0, oldLocalTime = 0;

        /// <summary>
        /// Life from the previous status packet, compared with the new one to detect a respawn.
        /// </summary>
        float oldLife;
        /// <summary>
        /// Index of the clip currently playing; -1 forces the next received index to be applied.
        /// </summary>
        int oldAnim;

        bool offsetAim = false;
        Vector3 shootOffset = Vector3.Zero;

        public bool Ready;

        /// <summary>
        /// oldRemoteState and newRemoteState are the last two received states, oldLocalState is
        /// where this actor stood when the newest arrived, and predictedState is the blend target.
        /// </summary>
        ActorState oldRemoteState, newRemoteState, oldLocalState, predictedState;
        /// <summary>
        /// Rolling average of packet delays, used to separate the constant clock offset from
        /// per-packet jitter.
        /// </summary>
        RollingAverage clockDelta;

        /// <summary>
        /// Status packets left during which a lethal blast keeps the actor dead and animated by
        /// UpdateBlast.
        /// </summary>
        int blasting;

        Actor shootOffsetTarget;

        public RemoteActor(CreedArena game, Vector3 position, float rotation, int team)
            : base(game, names[team - 1], position, rotation)
        {
            reader = game.Multiplayer.PacketReader;

            // All four states start at the spawn point, so the first blend does not pull the actor
            // away from it.
            newRemoteState.position = position;
            oldRemoteState.position = position;
            oldLocalState.position = position;
            predictedState.position = position;
        }

        public override void Initialize()
        {
            base.Initialize();

            oldLife = 100;
            oldAnim = -1;

            Ready = false;

            clockDelta = new RollingAverage(100);

            blasting = 0;
        }

        /// <summary>
        /// Only the Android victory is handled here, by resetting victoryTimer and setting
        /// currentAction directly; every other action goes to the base class.
        /// </summary>
        public override void Action(string action)
        {
            switch (action)
            {
                case "victory":
                    if (Name == "Android")
                    {
                        victoryTimer = 0;
                        currentAction = action;
                    }
                    else
                        base.Action(action);
                    break;
                default:
                    base.Action(action);
                    break;
            }
        }

        /// <summary>
        /// Applies only local effects of a hit: blood, crowd score, the human attacker's LastHit
        /// and blast data. Life is not changed here, because it arrives in status packets.
        /// </summary>
        public override void InflictDamage(float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee)
        {
            if (Dead)
                return;

            BloodSplatter(damage);

            game.Crowds.RegisterHit(aggressor, this, damage);

            meleeHit = melee;

            if (aggressor.Player is HumanPlayer)
                ((HumanPlayer)aggressor.Player).LastHit = this;

            if (blastDir != null)
            {
                blastDamage = true;
                this.blastDir = blastDir.Value;
                this.blastForce = blastForce;
            }

            // A blast whose damage exceeds the remaining life starts the blast death locally.
            // blasting is set to 15 status packets, and oldAnim is reset so the next received
            // animation plays once the blast ends.
            if (blastDir != null && damage > Life)
            {
                Debug.WriteLine("blast");
                Speed = Vector3.Zero;
                currentAction = "idle";
                Action("blast");
                blasting = 15;
                Dead = true;
                oldAnim = -1;
            }
        }


        /// <summary>
        /// Moves only when the body box shifted by the full step hits no actor; otherwise the actor
        /// stays put for this frame.
        /// </summary>
        void TryMove(Vector3 newPos)
        {
            // Move
            Vector3 diff = newPos - Position;
            Vector3 dir = Vector3.Normalize(diff);

            if (game.Scene.CollisionActor(new BoundingBox(BodyBox.Min + diff, BodyBox.Max + diff), dir, this) == null)
                 base.Move(newPos);
        }


        /// <summary>
        /// While packetTimer is below predictionTime, the actor blends linearly from oldLocalState
        /// to predictedState. For example, with predictionTime 150 and packetTimer 75, t is 0.5, so
        /// the target is halfway. After that, ActorState.Step extrapolates beyond the predicted
        /// point.
        /// </summary>
        void DoPredictedMovement(float dt, ref float animSpeed)
        {
            if (game.Challenge.StartedVictory)
                return;

            if (packetTimer < predictionTime)
            {
                float t = packetTimer / predictionTime;

                ActorState interpState = ActorState.Lerp(oldLocalState, predictedState, t);


                // Adjust anim speed to match actual player's
                // Assume run animation with same anim speed as walk anim covers 2x distance
                if (running)
                {
                    // Distance covered toward the blended point this frame; scaling by 1000/dt
                    // turns it into a speed comparable to runSpeed.
                    float moved = Vector3.Distance(Position, interpState.position);
                    float movedSpeed = moved / dt * 1000.0f;

                    // Playback speed follows the real movement. At exactly runSpeed, animSpeed
                    // equals dt; at half that speed, the clip advances half as fast.
                    animSpeed = (movedSpeed / runSpeed) * dt;
                }

                // Move towards our predicted state
                TryMove(interpState.position);

                // With offsetAim set, the facing is computed toward the sender's target rather
                // than copied from the received rotation.
                if (offsetAim)
                    AimAtActor(interpState);
                else
                {
                    rotation = interpState.rotation;
                    VerticalAim = interpState.verticalAim;
                }
            }
            else
            {
                // Predict additional movement since last packet
                ActorState.Step(oldRemoteState, newRemoteState, ref predictedState, running, moveSpeed, remoteDT, dt);

                Vector3 diff = predictedState.position - Position;
                WantedMoveDirection = Vector3.Normalize(diff);

                TryMove(predictedState.position);

                if (offsetAim)
                    AimAtActor(predictedState);
                else
                {
                    rotation = predictedState.rotation;
                    VerticalAim = predictedState.verticalAim;
                }
            }
        }

        /// <summary>
        /// Frame update in milliseconds. packetTimer takes the unscaled dt, while movement uses dt
        /// multiplied by rampageMult. Dead actors only keep their weapon attached and skip
        /// shooting, pickups and rampage.
        /// </summary>
        public override void Update(float dt)
        {
            if (!Ready && !game.Challenge.Finished)
                return;

            packetTimer += dt;

            float animSpeed = dt;

            // Update for carrying star
            dt *= rampageMult;
            this.dt = dt;

            if (blasting <= 0)
                DoPredictedMovement(dt, ref animSpeed);
            else
                UpdateBlast();

            // One millisecond is 10000 ticks, so animSpeed is treated as milliseconds of
            // animation.
            animationController.Update(TimeSpan.FromTicks((long)(animSpeed * 10000)), Matrix.Identity);

            WantedFaceDirection = Helper.Rot2Dir(rotation);

            lock (GunLock)
            {
                if (gun != null)
                    gun.VerticalAim = VerticalAim;

                // A dead actor still updates its weapon placement through the melee path, so a
                // held gun follows the body.
                if (Dead && gun != null)
                    UpdateMeleeWeapon();
            }

            if (Dead)
                return;


            // The melee path is also taken during victory and while meleeTimer is below meleeTime,
            // which is set to zero when a swing ends.
            if (gun is Guns.Melee || melee || currentAction == "victory" || meleeTimer < meleeTime)
                UpdateMeleeWeapon();
            else
                UpdateWeapon();

            lock (GunLock)
            {
                if (shooting && !melee && gun != null && !game.Challenge.Finished)
                    gun.Shoot();
            }

            meleeTimer += dt;

            UpdateStoredWeapon();

            UpdateRampage();

            // Only the host checks gun pickups for remote actors; other machines learn of them
            // through GunTake messages.
            if (game.Multiplayer.Host)
                CheckForGunPickup();
        }

        /// <summary>
        /// Reads a 16-bit half float and divides it by 1000. For example, a packed value decoding
        /// to 2500 yields 2.5.
        /// </summary>
        float ReadPackedFloat()
        {
            HalfSingle hs = new HalfSingle();
            hs.PackedValue = reader.ReadUInt16();
            
            return hs.ToSingle()/1000.0f;
        }
        /// <summary>
        /// Reads three packed floats in X, Y, Z order, matching the sender's layout.
        /// </summary>
        Vector3 ReadPackedVector3()
        {
            Vector3 vec = Vector3.Zero;
            vec.X = ReadPackedFloat();
            vec.Y = ReadPackedFloat();
            vec.Z = ReadPackedFloat();

            return vec;
        }

        /// <summary>
        /// The host answers the ready message by initiating this player's network gamer; every
        /// machine then lets the actor move and draw.
        /// </summary>
        public void MakeReady()
        {
            Debug.WriteLine("RECEIEVED: " + Player.Name + " is ready");
            if (game.Multiplayer.NetworkSession.IsHost)
                game.Multiplayer.InitiatePlayer
                    (game.Multiplayer.GetNetworkGamer(this));

            Ready = true;
        }

        /// <summary>
        /// Reads messages until the reader is exhausted. A ready message is handled before the
        /// Ready check, so it can unlock the rest of the same packet. Until then, all remaining
        /// bytes are dropped by returning. Every field of a message must be read in the sender's
        /// order to keep the stream aligned.
        /// </summary>
        public void ReadData(float latency, GameTime gameTime)
        {
            Gun gun = null;

            while (reader.Position < reader.Length)
            {
                int type = reader.ReadByte();

                if (type == (int)PacketType.ReadyPlayer)
                    MakeReady();

                // If we have not recieved the ready packet, we do not
                // change anything.
                if (!Ready)
                    return;

                switch ((PacketType)type)
                {
                    case PacketType.Status:
                        ReadStatus(latency, gameTime);
                        break;

                    case PacketType.Death:
                        Debug.WriteLine("fragged");
                        // An aggressor id of 255 means no killer is looked up, so no kill is
                        // credited.
                        byte aggressorId = reader.ReadByte();
                        game.Crowds.RegisterDeath(this);

                        // Both the held and the stored gun fall into the scene on death and are
                        // released by this actor.
                        lock (GunLock)
                        {
                            if (this.gun != null)
                            {
                                this.gun.Fall();
                                this.gun = null;
                            }
                            if (this.storeGun != null)
                            {
                                this.storeGun.Fall();
                                this.storeGun = null;
                            }
                        }

                        NetworkGamer aggressorGamer = null;
                        if (aggressorId != 255)
                            aggressorGamer = game.Multiplayer.NetworkSession.FindGamerById(aggressorId);

                        if (aggressorGamer != null)
                        {
                            lastAggressor = aggressorGamer.Tag as Actor;

                            // Self-kills give no kill credit; melee kills are scored separately
                            // from ranged ones.
                            if (lastAggressor != null && lastAggressor != this)
                            {
                                if (meleeHit)
                                    game.Crowds.RegisterMeleeKill(lastAggressor, this);
                                else
                                    game.Crowds.RegisterKill(lastAggressor, this);
                            }
                        }
                        

                        break;

                    case PacketType.GunDrop:
                        // Unlike GunMove, the drop position is a full-precision Vector3 rather
                        // than packed halves.
                        int gunType = reader.ReadByte();
                        ushort gunId = reader.ReadUInt16();
                        Vector3 pos = reader.ReadVector3();

                        Debug.WriteLine("remote "
                            + Player.Name + " CREATE WEAPON gunID=" + gunId + " ");

                        // A gun already known by this ID is moved instead of made again.
                        gun = null;
                        foreach (Gun g in game.Scene.Guns)
                        {
                            if (g.ID == gunId)
                            {
                                gun = g;
                                break;
                            }
                        }

                        // Type bytes 0 to 6 select the recycled gun class. An unknown type with no
                        // existing gun leaves gun null, and the message is skipped.
                        if (gun == null)
                            switch (gunType)
                            {
                                case 0: gun = game.Scene.GetRecycledGun<Club>(); break;
                                case 1: gun = game.Scene.GetRecycledGun<Keg>(); break;
                                case 2: gun = game.Scene.GetRecycledGun<Launcher>(); break;
                                case 3: gun = game.Scene.GetRecycledGun<Lightning>(); break;
                                case 4: gun = game.Scene.GetRecycledGun<PlasmaCannon>(); break;
                                case 5: gun = game.Scene.GetRecycledGun<Rifle>(); break;
                                case 6: gun = game.Scene.GetRecycledGun<Shotgun>(); break;
                            }

                        if (gun == null)
                        {
                            break;
                        }

                        // The sender's id is stamped on the gun, so later GunMove, GunTake and
                        // GunRemove messages can find it.
                        gun.ID = gunId;
                        gun.Move(pos, Quaternion.Identity);

                        Debug.WriteLine(gun.ToString() + " -success");

                        break;
                    case PacketType.GunTake:
                        // The player id names who took the gun, which need not be this actor.
                        byte playerId = reader.ReadByte();
                        gunId = reader.ReadUInt16();

                        Debug.WriteLine("remote "
                            + Player.Name + " PICKUP WEAPON ");

                        gun = null;
                        foreach (Gun g in game.Scene.Guns)
                        {
                            if (g.ID == gunId)
                                gun = g;
                        }

                        if (gun == null)
                        {
                            break;
                        }

                        NetworkGamer gamer = game.Multiplayer.NetworkSession.FindGamerById(playerId);

                        if (gamer == null)
                        {
                            break;
                        }

                        Debug.WriteLine("gamerid:"+game.Multiplayer.NetworkSession.FindGamerById(playerId)
                                + " gunID " + gunId + " " + gun.ToString() + " -success");

                        Actor gamerActor = gamer.Tag as Actor;
                        if (gamerActor == null)
                        {
                            break;
                        }
                        // The gun goes to whichever actor is tagged on that gamer.
                        gamerActor.TakeGun(gun);
                        break;

                    case PacketType.MeleeDamage:
                        // The id names the victim. The damage is inflicted on the victim's actor
                        // with this actor as aggressor, a blast force of 15 and the melee flag
                        // set.
                        playerId = reader.ReadByte();

                        gamer = game.Multiplayer.NetworkSession.FindGamerById(playerId);

                        if (gamer == null)
                            break;

                        // Read how much damage the impact should inflic
                        float meleeDmg = reader.ReadUInt16();

                        // Inflict actual damage on their actor instance
                        Actor actor = gamer.Tag as Actor;
                        if (actor == null)
                            break;
                        actor.InflictDamage(meleeDmg, this, blastDir, 15, true);

                        // Play impact sound on the world in their position
                        game.SoundModule.Play3D(meleeSound, ref meleeSoundI, GunPos);
                        break;

                    case PacketType.GunMove:
                        gunId = reader.ReadUInt16();
                        pos = ReadPackedVector3();

                        gun = null;
                        foreach (Gun g in game.Scene.Guns)
                        {
                            if (g.ID == gunId)
                                gun = g;
                        }

                        if (gun == null)
                        {
                            break;
                        }

                        gun.Move(pos);

                        break;

                    case PacketType.LiftUpdate:
                        // All three lift fields are read before the bounds check, so an
                        // out-of-range index still consumes its bytes.
                        int index = reader.ReadByte();
                        LiftStatus st = (LiftStatus)reader.ReadByte();
                        float height = reader.ReadSingle();

                        if (index < game.Scene.Level.Lifts.Count)
                        {
                            Lift lift = game.Scene.Level.Lifts[index];
                            lift.Move(st, height);
                        }
                        break;

                    case PacketType.GunRemove:
                        gunId = reader.ReadUInt16();

                        Debug.WriteLine("remote "
                            + Player.Name + " REMOVE WEAPON gunID=" + gunId);

                        gun = null;
                        foreach (Gun g in game.Scene.Guns)
                        {
                            if (g.ID == gunId)
                                gun = g;
                        }

                        if (gun == null)
                        {
                            break;
                        }

                        gun.Die();

                        Debug.WriteLine(" -success");
                        break;

                    case PacketType.TeamList:
                        // A team list is only valid before play, so receiving one here aborts the
                        // session and discards the rest of the packet.
                        Debug.WriteLine("Unexpected Team List received. Quitting to menu");
                        game.Multiplayer.ErrorQuit();
                        return;

                    case PacketType.ReadyPlayer:
                        break;
                    case PacketType.Score:
                        game.Storage.ReceiveScore(reader);
                        break;
                    default:
                        // An unknown type byte leaves the stream position meaningless, so reading
                        // stops with an exception.
                        throw new InvalidOperationException();
                }
            }
        }

        private void EmptyCallback(IAsyncResult result) { }

        /// <summary>
        /// Records the received state and snapshots the local one, restarts packetTimer and sets
        /// the blend length to 50 plus the latency. A running actor's target is pushed ahead along
        /// moveRot by runSpeed/1000 times predictionTime. For example, with runSpeed 5 and
        /// predictionTime 150, it moves 0.75 units ahead.
        /// </summary>
        void PredictMovement(Vector3 pos, float rot, float moveRot, float vertAim, float latency, GameTime gameTime)
        {
            // Update state
            oldRemoteState = newRemoteState;
            newRemoteState = new ActorState(pos, rot, moveRot, vertAim);

            oldLocalState = new ActorState(Position, rotation, Helper.Dir2Rot(WantedMoveDirection), VerticalAim);

            packetTimer = 0;

            // Predict movement
            predictionTime = 50.0f + latency;
            predictedState = newRemoteState;

            if(running)
            {
                predictedState.position += Helper.Rot2Dir(predictedState.moveRot) *
                    ((runSpeed/1000.0f)*predictionTime);
            }
            else if (Vector3.Distance(pos, Position) > 5)
            {
                // Hard reset our state to the remote one if we are too far
                oldRemoteState = newRemoteState;
                oldLocalState = newRemoteState;
            }
        }

        /// <summary>
        /// Turns the actor so a gun held gunOffset.Z to the side points at the target, adding
        /// asin(height/distance) to the direct bearing. For example, 0.5 over a distance of 1 adds
        /// about 0.52 radians. When height exceeds distance, asin gives NaN and rotation falls back
        /// to 0.
        /// </summary>
        void AimAtActor(ActorState state)
        {
            if (shootOffsetTarget == null)
                return;

            lock (GunLock)
            {
                if (gun == null)
                    return;

                Vector3 target = shootOffsetTarget.Center + shootOffset;
                float height = gunOffset.Z;

                float baseRot = Helper.Dir2Rot(target - Position);
                float distance = Helper.DistanceXZ(target, Position);

                rotation = baseRot + (float)Math.Asin(height / distance);

                if (float.IsNaN(rotation))
                    rotation = 0;

                // Vertical aim is measured from the barrel height, gunOffset.Y above the position.
                Vector3 barrelPos = Position + (Vector3.Up * gunOffset.Y);

                Vector3 diff = target - barrelPos;
                VerticalAim = Helper.Dir2RotY(diff);
            }
        }

        /// <summary>
        /// Decodes a status message in this order: send time, packed position, rotation, move
        /// rotation, aim, life byte, fan count, flag byte, optional aim-offset vector and target
        /// id, and animation byte. Prediction runs only after everything has been read.
        /// </summary>
        private void ReadStatus(float avgLatency, GameTime gameTime)
        {
            oldPacketSendTime = packetSendTime;
            packetSendTime = reader.ReadSingle();
            oldLocalTime = localTime;
            localTime = (float)gameTime.TotalRealTime.TotalSeconds;

            // Local receive time minus remote send time, both in seconds and scaled by 1000. It
            // mixes the constant clock difference with transit time.
            float packetDelay = (localTime - packetSendTime)*1000.0f;
            clockDelta.AddValue(packetDelay);

            // The deviation from the 100-sample average approximates this packet's extra delay.
            // For example, an average of 3000 and a current 3020 add 20 to the average latency.
            float oscillationDelay = packetDelay - clockDelta.AverageValue;
            float remoteLatency = avgLatency + oscillationDelay;

            Vector3 remotePosition = ReadPackedVector3();

            float remoteRotation = ReadPackedFloat();
            float remoteMoveRotation = ReadPackedFloat();
            float remoteAim = ReadPackedFloat();

            life = reader.ReadByte();

            // While blasting is positive, a living life value counts it down but keeps Dead set,
            // so the blast plays out over several packets.
            if (life <= 0)
                Dead = true;
            else
            {
                blasting--;
                if (blasting <= 0)
                    Dead = false;

                if(blasting > 0) 
                    Debug.WriteLine("blasting: " + blasting + " oldAnim:" + oldAnim);
            }

            // A rise in life is treated as a respawn, ending any blast and reviving the actor.
            if(life > oldLife)
            {
                blasting = 0;
                Dead = false;
            }

            oldLife = life;

            short fans = reader.ReadInt16();
            int playerId = game.Players.IndexOf(Player);
            game.Crowds.UpdateFanCount(playerId, fans);

            byte miscInfo = reader.ReadByte();
            bool shoot, newMelee, gunStop;
            bool spare1, spare2;

            // The flag byte is unpacked into shoot, gunStop, melee, running, rampage and
            // offsetAim, plus two unused bits.
            game.Multiplayer.Extract(miscInfo, out shoot, out gunStop, out newMelee, out running, out rampage,
                out offsetAim, out spare1, out spare2) ;

            if (offsetAim)
            {
                // Read offset vector
                shootOffset = ReadPackedVector3();
                // Read target player
                byte targetId = reader.ReadByte();
                NetworkGamer target = game.Multiplayer.NetworkSession.FindGamerById(targetId);
                if(target != null)
                    shootOffsetTarget = (Actor)target.Tag;
            }

            lock (GunLock)
            {
                Launcher launcher = gun as Launcher;

                // The launcher is told the remote latency plus half the broadcast interval.
                if (launcher != null)
                    launcher.FastTrack = remoteLatency + game.Multiplayer.BroadcastTime / 2;

                if (this.gun != null)
                {
                    // gunStop, combined with the old and new shoot flags, forces a single Shoot
                    // when both are false and a NoShoot when both are true.
                    if (!shooting && !shoot && gunStop && !game.Challenge.Finished)
                        gun.Shoot();
                    if (shooting && shoot && gunStop)
                        gun.NoShoot();
                }
            }

            this.shooting = shoot;

            // trigger melee sound
            if (melee && !newMelee)
            {
                game.SoundModule.Play3D(swingSound, ref swingSoundI, GunPos);
                // prevent stacking sound
                meleeTimer = 0;
            }

            melee = newMelee;

            // A rampageMult of 1 means no rampage is running, so one is started only then and
            // reset only when the multiplier is above 1.
            if (rampage && rampageMult == 1)
                Action("rampage");
            else if (!rampage && rampageMult > 1)
                ResetRampage();
            
            // Update anim
            int anim = reader.ReadByte();

            Debug.WriteLine("anim:" + anim + " oldAnim:" +oldAnim);

            // Animation changes are ignored while a blast plays. An index past the clip list falls
            // back to clip 0.
            if (anim != oldAnim && blasting <= 0)
            {
                if (anim >= skinnedModel.AnimationClips.Values.Count)
                    anim = 0;

                Debug.WriteLine("changing anim");

                animationController.CrossFade(skinnedModel.AnimationClips.Values[anim],
                                TimeSpan.Parse("00:00:00.20"));

                string newAction = skinnedModel.AnimationClips.Values[anim].Name;
                bool looping;
                // Only run clips and Idle loop; other clips play once and stop.
                if (newAction.StartsWith("Run") || newAction == "Idle")
                    looping = true;
                else
                    looping = false;

                animationController.LoopEnabled = looping;

                oldAnim = anim;
            }

            // Predict movement
            if (Ready)
                PredictMovement(remotePosition, remoteRotation, remoteMoveRotation, remoteAim, remoteLatency, gameTime);
        }

        /// <summary>
        /// Hidden until ready, matching Update, except once the challenge has finished.
        /// </summary>
        public override void Draw(SkinnedModelBasicEffect basicEffect, ref Material lastMat)
        {
            if (!Ready && !game.Challenge.Finished)
                return;

            base.Draw(basicEffect, ref lastMat);
        }
    }
}
