/*
 * Keg-collection mode built on Challenge. Kegs are kept in play at a target count that grows over
 * time, teams carry them to their KegZones, and the match ends when a zone reports a winner. Each
 * Update runs the base frame, then restores camera aim after the opening and tops up kegs. In
 * network play it also holds actors on their zones until the match starts.
 */
using System;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges {
    public class Collect : Challenge {
        /// <summary>
        /// Target number of kegs in play; set to 1 in InternalInit and raised by one each time
        /// addKegTime passes.
        /// </summary>
        protected int kegCount = 0;
        protected float addKegTimer;
        public int KegsNeeded = 3;
        protected float addKegTime = 30000f;
        /// <summary>
        /// Set once placementTimer passes 4000, so camera aim is restored only once.
        /// </summary>
        private bool oldStarted = false;

        public Collect(CreedArena game)
            : base(game) {
        }

        /// <summary>
        /// The crowd and music start here because StartMatch is empty in this mode. Twenty kegs are
        /// made, taken out of the live gun list, killed and put in DeadGuns, so later keg spawns
        /// can be recycled.
        /// </summary>
        protected override void InternalInit() {
            base.InternalInit();
            game.Crowds.StartBackground();
            game.Music.StartMain();
            addKegTimer = 0f;
            kegCount = 1;
            for (int i = 0; i < 20; i++) {
                Guns.Keg keg = new Guns.Keg(game, Vector3.Zero);
                game.Scene.Guns.Remove(keg);
                keg.Die();
                game.Scene.DeadGuns.Add(keg);
            }
            oldStarted = false;
            for (int i = 0; i < game.CameraControllers.Length; i++) game.CameraControllers[i].CamAim = false;
        }

        /// <summary>
        /// Each player goes to their team's zone. Consecutive players of the same team are shifted
        /// 2 along X, so teams listed as 1, 1, 2 get offsets 0, 2, 0; all of them face the origin.
        /// </summary>
        protected void StartOnZones() {
            int lastTeam = 0;
            float offset = 0.0f;
            foreach (Player player in game.Players) {
                if (player.Team != lastTeam) offset = 0f;
                else offset += 2f;
                lastTeam = player.Team;
                Vector3 pos = game.Scene.Level.KegZones[player.Team-1].Position;
                pos.X += offset;
                player.Actor.Move(pos, Helper.Dir2Rot(Vector3.Normalize(-pos)));
            }
        }

        /// <summary>
        /// If several zones report a winner, the last one counts. The player of the last touchdown
        /// actor is credited, and with no touchdown the first player of that team. FindPlayerOfTeam
        /// falls back to player 0, so FindBestPlayer is reached only when the touchdown actor has
        /// no player.
        /// </summary>
        public override Player CheckForFinished() {
            Player winner = CheckForMPFinished();
            if (winner != null) return winner;
            int winningTeam = -1;
            for (int i = 0; i < game.Scene.Level.KegZones.Count; i++) {
                LevelParts.KegZone zone = game.Scene.Level.KegZones[i];
                if (zone.Winner) winningTeam = i + 1;
            }
            if (winningTeam != -1) {
                Player winningPlayer = null;
                Actor lastTouchdown = game.Scene.Level.KegZones[winningTeam-1].LastTouchdown;
                if (lastTouchdown != null) winningPlayer = lastTouchdown.Player;
                else winningPlayer = FindPlayerOfTeam(winningTeam);
                if (winningPlayer == null) winningPlayer = FindBestPlayer(winningTeam);
                return winningPlayer;
            }
            return null;
        }

        Player FindPlayerOfTeam(int team) {
            for (int i = 0; i < game.Players.Count; i++) if (game.Players[i].Team == team) return game.Players[i];
            return game.Players[0];
        }

        /// <summary>
        /// Actors respawn once their timer passes 5000.
        /// </summary>
        public override bool PermissionToRez(Player player, float rezTimer) {
            if (rezTimer > 5000f) return true;
            return false;
        }

        public virtual Vector3 GetHomeAreaPos(Actor actor) {
            int actorBelongsToZone = actor.Player.Team - 1;
            return game.Scene.Level.KegZones[actorBelongsToZone].Position;
        }

        public virtual bool InHomeArea(Guns.Keg keg, Actor actor) {
            int actorBelongsToZone = actor.Player.Team - 1;
            if (game.Scene.Level.KegZones[actorBelongsToZone].IsOnZone(keg)) return true;
            else return false;
        }

        // unclaimed kegs only
        public virtual Guns.Keg GetClosestKeg(Actor actor){
            // Returns null when no keg outside the actor's own zone is within 1000 units.
            int actorBelongsToZone = actor.Player.Team - 1;
            Guns.Keg closestKeg = null;
            float closestKegDist = 1000.0f;
            for (int i = 0; i < game.Scene.Guns.Count; i++) {
                Guns.Keg keg = game.Scene.Guns[i] as Guns.Keg;
                if (keg == null) continue;
                if (InHomeArea(keg,actor)) continue; // already in home zone, doesn't count!
                float dist = Vector3.Distance(keg.Position, actor.Position);
                if (dist < closestKegDist){
                    closestKegDist = dist;
                    closestKeg = keg;
                }
            }
            return closestKeg;
        }

        /// <summary>
        /// Allows a new gun after 15000 while the scene holds fewer guns than actors plus kegCount
        /// plus one; with 4 actors and kegCount 2, that means up to 6 guns.
        /// </summary>
        protected override bool WeaponDecision(float dt) {
            placementTimer += dt;
            if (placementTimer > 15000f && game.Scene.Guns.Count < game.Scene.Actors.Count + kegCount + 1) return true;
            else return false;
        }

        public override void Update(float dt) {
            base.Update(dt);
            // Camera controller i gets the aim preference of player i, which is cast to
            // HumanPlayer.
            if (placementTimer > 4000f && !oldStarted) {
                oldStarted = true;
                for (int i = 0; i < game.CameraControllers.Length; i++) game.CameraControllers[i].CamAim = ((Players.HumanPlayer)game.Players[i]).PreferCamAim;
            }
            AddKegUpdate(dt);
            if (game.NetworkGame) LimitMovement();
        }

        private void LimitMovement() {
            // Once the network is ready the countdown is zeroed, so the next base Update starts
            // the match.
            if (game.Multiplayer.Ready) preGameTimer = 0f;
            if (!started) {
                foreach (Actor actor in game.Scene.Actors) {
                    LevelParts.KegZone zone = game.Scene.Level.KegZones[actor.Player.Team - 1];
                    // Before the start, an actor outside its team's zone is moved back to the
                    // zone's edge along the line from the zone's centre.
                    if (!zone.IsOnZone(actor.Position, 0f)) {
                        Vector3 dir = Vector3.Normalize(actor.Position - zone.Position);
                        actor.Move(zone.Position + dir * zone.Radius);
                    }
                }
            }
        }

        /// <summary>
        /// Subtracting addKegTime keeps the remainder: a timer at 30500 with addKegTime 30000
        /// carries 500 forward. Missing kegs are then added until the count meets kegCount.
        /// </summary>
        protected virtual void AddKegUpdate(float dt) {
            int kegsInPlay = 0;
            for (int i = 0; i < game.Scene.Guns.Count; i++) {
                if (game.Scene.Guns[i] is Guns.Keg) kegsInPlay++;
            }
            addKegTimer += dt;
            if (addKegTimer > addKegTime) {
                addKegTimer -= addKegTime;
                kegCount++;
            }
            while (kegsInPlay < kegCount) {
                AddKeg();
                kegsInPlay++;
            }
        }

        protected virtual void AddKeg() {
            if (game.NetworkGame && !game.Multiplayer.Host) return; // only server should do this
            // New kegs appear 2 units from the origin at a random angle, 8 units up.
            Vector3 placement = Helper.Rot2Dir(game.Random(628) / 100.0f) * 2 + Vector3.Up * 8;
            Gun gun = game.Scene.GetRecycledGun<Guns.Keg>();
            gun.Move(placement, Quaternion.Identity);
            game.Multiplayer.BroadcastCreateWeapon(gun);
        }

        /// <summary>
        /// These empty overrides keep the base lighting fade and the door opening out of this mode.
        /// </summary>
        protected override void DoDynamicLighting() {
        }

        protected override void StartMatch() {
        }
    }
}
