/*
 * Runs one arena match from setup to results. LoadContent builds the scene and adds the player
 * actors, and Initialize resets the state and places the players. After that, Update runs each
 * frame: it counts down to the start, spawns weapons, totals team scores and looks for a winner,
 * while Draw shows the title card and the end message. Subclasses change the mode through the
 * virtual hooks, chiefly GetLevel, InternalInit, CheckForFinished, WeaponDecision and StartMatch.
 * Once a winner is found, finishedTimer drives a timed sequence: the death shot, then the crowd
 * shot with victory poses and the next level choice, then the results chart.
 */
#region Using Statements

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endregion

namespace Creed_Arena {
    public class Challenge {

        protected CreedArena game;

        public bool Finished = false;  // This means it is truly finished, and shouldn't restart
        /// <summary>
        /// Counts up from zero after the winner is found; the victory stage starts once it passes
        /// 8000 and the results chart once it passes 13000.
        /// </summary>
        protected float finishedTimer = 0;
        public Player Winner = null;

        /// <summary>
        /// Teams are numbered from 1, so team t is kept at index t - 1 of TeamKills and TeamDeaths.
        /// </summary>
        public int TeamCount = 3;

        protected SpriteFont announce;
        protected SpriteFont body;
        protected bool startedChart = false;
        protected bool startedVictory = false;

        protected string skyName;

        protected string title;
        protected string description;
        protected string startTitle;

        /// <summary>
        /// Set to 8000 in Initialize; the match starts when it drops below zero, and Draw shows the
        /// title card while it is above 2000.
        /// </summary>
        protected float preGameTimer;
        protected bool started = false;
        public bool StartedVictory { get { return startedVictory; } }
        public bool Started { get { return started; } }

        protected float placementTimer = 0.0f;
        protected float placementTime = 20000f;  // time between weapon placements

        /// <summary>
        /// Rebuilt from the actors' kills and deaths on every Update, and sized to TeamCount in
        /// Initialize, so Initialize must run before the first Update.
        /// </summary>
        public int[] TeamKills;
        public int[] TeamDeaths;
        public bool TeamGame = true;

        /// <summary>
        /// Ambient colour reached once the match has started; DoDynamicLighting fades towards it
        /// from 1% of this value.
        /// </summary>
        protected Vector3 ambientLight = Vector3.One * 0.06f;

        public Challenge(CreedArena game) {
            this.game = game;
            announce = game.Content.Load<SpriteFont>("Fonts/timer");
            body = game.Content.Load<SpriteFont>("Fonts/cardBody");
            skyName = "sunset8";
        }

        public virtual Challenges.ChallengeCard GetCard(Rectangle cardShape) {
            return new Challenges.ChallengeCard(game, "", "", "", "", "", this, cardShape);
        }

        public virtual Level GetLevel() {
            return new Level(game);
        }

        public virtual Vector3 GetRezPos(Actor actor) {
            return new Vector3(1, 30f, 1f);
        }

        public virtual void MakeSmall() {
        }

        /// <summary>
        /// The order matters: the level and sky go into a new SceneModule, its content is loaded,
        /// and the subclass's Load runs against that scene. Only then are the existing players'
        /// actors added, so they land in the new scene.
        /// </summary>
        public void LoadContent() {
            // unload cards from memory
            game.CardCollection.UnloadScene();
            Level level = GetLevel();
            game.Scene = new SceneModule(game, level, skyName);
            game.Scene.LoadContent();
            Load();
            foreach (Player player in game.Players) {
                game.Scene.Actors.Add(player.Actor);
            }
        }

        protected virtual void Load() {
        }

        /// <summary>
        /// Adds six spaces after each space, so "Team Fortress 2" comes out with seven spaces
        /// between words, which widens the title drawn in the large announce font.
        /// </summary>
        string AddSpaces(string msg) {
            string txt = "";
            for (int i = 0; i < msg.Length; i++) {
                txt += msg[i];
                if (msg[i] == ' ') txt += "      ";
            }
            return txt;
        }

        /// <summary>
        /// Resets every per-match flag and timer, so calling it again restarts the challenge from
        /// its countdown.
        /// </summary>
        public void Initialize() {
            Winner = null;
            Finished = false;
            started = false;
            preGameTimer = 8000f;
            finishedTimer = 0f;

            placementTimer = 0f;
            startedChart = false;
            startedVictory = false;

            game.SoundModule.ChangeVolume(1f);

            game.Crowds.UnMute();

            startTitle = AddSpaces(title);

            // Outside network play, the second local player is put on team 1.
            if (game.TwoPlayer && !game.NetworkGame) game.Players[1].Team = 1;

            // InternalInit runs before the arrays are sized, so the arrays follow TeamCount as it
            // stands after InternalInit.
            InternalInit();

            TeamKills = new int[TeamCount];
            TeamDeaths = new int[TeamCount];

            game.Score.Initialize();
        }

        /// <summary>
        /// With an empty player list, a human actor at (0, 30, 0) is created with a HumanPlayer
        /// named "Player 1", and that name is stored and added to the chart. After that, humans are
        /// placed and every camera controller is reset.
        /// </summary>
        protected virtual void InternalInit() {
            game.Crowds.Initialize();

            // make sure there is at least 1 player
            if (game.Players.Count == 0) {
                Actor player1Actor = new Actors.Human(game, new Vector3(0f, 30f, 0f), 0f);
                string playerName = "Player 1";
                new Players.HumanPlayer(game, player1Actor, 1, 0, playerName);
                game.Storage.PlayerName = playerName;
                game.Chart.Initialize();
                game.Chart.AddPlayer(playerName);
            }

            PlaceHumans();

            game.HUD.Visible = true;
            for (int i = 0; i < game.CameraControllers.Length; i++) game.CameraControllers[i].Initialize();
        }

        /// <summary>
        /// Skips the countdown and starts at once; setting started first keeps the next Update from
        /// calling StartMatch a second time.
        /// </summary>
        public void QuickStart() {
            preGameTimer = 0;
            started = true;
            StartMatch();
        }

        /// <summary>
        /// Lines humans up along z = -32, starting at x = 1 and stepping 2 each time, so the first
        /// three stand at x = 1, -1 and -3, each turned to face the origin. In network games
        /// positions are left alone.
        /// </summary>
        protected virtual void PlaceHumans() {
            if (game.NetworkGame) return;
            float newXPos = 1f;
            foreach (Player player in game.Players) {
                if (player is Players.HumanPlayer) {
                    Vector3 pos = new Vector3(newXPos, 0.5f, -32f);
                    float rot = Helper.Dir2Rot(Vector3.Normalize(-pos));
                    player.Actor.Move(pos, rot);
                    newXPos -= 2f;
                }
            }
        }

        /// <summary>
        /// In network games only the host hands out rifles. Each human and CPU contestant gets one,
        /// and the rifle's creation is broadcast before its pickup, so the pickup refers to a
        /// weapon already announced.
        /// </summary>
        protected void GiveAllRifles() {
            if (game.NetworkGame && !game.Multiplayer.Host) return;
            foreach (Player player in game.Players) {
                if (!(player is Players.HumanPlayer || player is Players.CPUContestant)) continue;
                Gun rifle = new Guns.Rifle(game, Vector3.Zero);
                game.Multiplayer.BroadcastCreateWeapon(rifle);
                player.Actor.TakeGun(rifle);
                game.Multiplayer.BroadcastPickupWeapon(rifle, player.Actor);
            }
        }

        /// <summary>
        /// Camera i follows the i-th actor in the scene, so the scene must hold at least as many
        /// actors as there are cameras.
        /// </summary>
        public virtual void InitCamera() {
            for (int i = 0; i < game.Cameras.Length; i++) {
                game.CameraControllers[i].SetActorTarget(game.Scene.Actors[i]);
                game.CameraControllers[i].Mode = "circle";
            }
        }

        public virtual Player CheckForFinished() { return null; }
        /// <summary>
        /// A network game with more than one player ends when every player shares player 0's team,
        /// and player 0 is reported as the winner.
        /// </summary>
        protected Player CheckForMPFinished() {
            if (game.NetworkGame && game.Players.Count > 1) {
                bool won = true;
                for (int i = 0; i < game.Players.Count; i++) if (game.Players[i].Team != game.Players[0].Team) won = false;
                if (won) return game.Players[0];
            }
            return null;
        }

        /// <summary>
        /// By default no actor respawns; modes override this with their own delay.
        /// </summary>
        public virtual bool PermissionToRez(Player player, float rezTimer) { return false; }

        /// <summary>
        /// Before the start the scene is kept dark with exposure at 20. After the start, each call
        /// lowers exposure by 0.2 until it is at most 3 (about 85 calls from 20). Each call also
        /// adds 2.5% of the target ambient until its length reaches the target's, about 40 calls.
        /// The steps are per call, so the fade speed follows the frame rate.
        /// </summary>
        protected virtual void DoDynamicLighting() {
            if (!started) {
                game.Renderer.AmbientColor = ambientLight * 0.01f;
                game.Renderer.Exposure = 20f;
            } else {
                if (game.Renderer.Exposure > 3f) game.Renderer.Exposure -= 0.2f;
                if (game.Renderer.AmbientColor.Length() < ambientLight.Length()) game.Renderer.AmbientColor += ambientLight * 0.025f;
            }
        }

        public virtual void Update(float dt) {
            DoDynamicLighting();
            preGameTimer -= dt;
            if (preGameTimer < 0.0f && !started) {
                started = true;
                StartMatch();
            }

            RandomWeapon(dt);
            UpdateTeamTotals();

            // Once Finished is set, Winner is no longer recomputed and stays fixed for the rest of
            // the sequence.
            if (!Finished) Winner = CheckForFinished();

            // This branch runs once, on the frame a winner first appears: it fades the music,
            // credits the crowd, records a card completion and points every camera at the winner.
            if (!Finished && Winner != null) {
                System.Diagnostics.Debug.WriteLine("FINISHED level");
                Finished = true;
                finishedTimer = 0;
                game.Music.FadeOut();
                game.Crowds.RegisterWinner(Winner);

                // A completion is recorded only offline, and only when the winner is player 0,
                // player 1 in two-player mode, or, in a team game, anyone on player 0's team.
                if (!game.NetworkGame) {
                    if (Winner == game.Players[0]) game.CardCollection.RegisterCompletion(true);
                    else if (game.TwoPlayer && Winner == game.Players[1]) game.CardCollection.RegisterCompletion(true);
                    else if (TeamGame && Winner.Team == game.Players[0].Team) game.CardCollection.RegisterCompletion(true);
                }

                for (int i = 0; i < game.Cameras.Length; i++) {
                    game.CameraControllers[i].SetActorTarget(Winner.Actor);
                    game.CameraControllers[i].CamAim = false;
                }

                game.HUD.Visible = false;
                // Collect mode uses a team shot at 0.1 game speed instead of the death shot.
                if (!(this is Challenges.Collect)) {
                    for (int i = 0; i < game.Cameras.Length; i++) game.CameraControllers[i].StartDeathShot();
                    dt = 0;
                }
                else {
                    for (int i = 0; i < game.Cameras.Length; i++) game.CameraControllers[i].Mode = "team-shot";
                    game.Speed = 0.1f;
                }
                for (int i = 0; i < game.Scene.Actors.Count; i++) game.Scene.Actors[i].StopHeartBeat();
                for (int i = game.Scene.Guns.Count - 1; i >= 0; i--) {
                    if (game.Scene.Guns[i] is Guns.Rifle) ((Guns.Rifle)game.Scene.Guns[i]).Silence();
                }
            }
            // Runs on every frame after the finish and advances the timer by game.DT rather than
            // dt; the flags make each stage fire only once.
            if (Finished) {
                finishedTimer += game.DT;
                // The chart check comes first in the chain, but its higher threshold means the
                // victory stage normally fires first, at 8000, and the chart at 13000.
                if (finishedTimer > 13000 && !startedChart) {
                    System.Diagnostics.Debug.WriteLine("starting chart");
                    startedChart = true;
                    game.CardCollection.StartChart();
                }
                else if (finishedTimer > 8000 && !startedVictory) {
                    System.Diagnostics.Debug.WriteLine("starting victory");
                    startedVictory = true;
                    for (int i = 0; i < game.Cameras.Length; i++) game.CameraControllers[i].Mode = "crowd-shot";
                    game.Speed = 0.1f;
                    // Players on losing teams are told to wait, then the winners celebrate; any
                    // player that is not a CPUPlayer is cast to HumanPlayer here.
                    for (int i = 0; i < game.Players.Count; i++) {
                        Player player = game.Players[i];
                        if (player.Team == Winner.Team) continue;
                        Players.CPUPlayer cpuPlayer = player as Players.CPUPlayer;
                        if (cpuPlayer != null) cpuPlayer.Wait();
                        else ((Players.HumanPlayer)player).Wait();
                    }
                    for (int i = 0; i < game.Players.Count; i++) {
                        Player player = game.Players[i];
                        if (player.Team != Winner.Team) continue;
                        Players.CPUPlayer cpuPlayer = player as Players.CPUPlayer;
                        if (cpuPlayer != null) cpuPlayer.Victory();
                        else ((Players.HumanPlayer)player).Victory();
                    }
                    // Multiplayer state is reset and the next level chosen at the start of the
                    // victory stage, about 5000 before the chart.
                    game.Multiplayer.Initialize();
                    game.Multiplayer.ChooseNextLevel();
                }
                // Rumble is stopped and the walls dropped on every finished frame, not just once.
                for (int i = 0; i < game.Players.Count; i++) {
                    if (game.Players[i] is Players.HumanPlayer) ((Players.HumanPlayer)game.Players[i]).Rumbler.Stop();
                }
                game.Scene.Level.DropWalls();
            }
        }

        /// <summary>
        /// After a finish, the end message is centred until the chart starts; with a width of 1280
        /// and text 400 wide, x = 440. Otherwise, while preGameTimer is above 2000, the spaced
        /// title is drawn at y = 200 with the description 30 below it, both centred.
        /// </summary>
        public virtual void Draw() {
            if (Winner != null && !startedChart) {
                Vector2 bounds;
                Vector2 pos;
                string finish;
                // The victory stage switches the cameras to crowd-shot, so from 8000 onward the
                // message changes from Complete/Failed to "Victory to ...".
                if (game.CameraControllers[0].Mode == "crowd-shot") {
                    if (TeamGame) finish = "Victory       to       the       " + Winner.Actor.Name + "s";
                    else finish = "Victory       to       " + Winner.Name;
                }
                else {
                    // The challenge counts as complete if the winner shares a team with any local
                    // player: player 0, plus player 1 in two-player mode.
                    bool playerWon = false;
                    int playerCount = 1;
                    if (game.TwoPlayer) playerCount = 2;
                    for (int i = 0; i < playerCount; i++) if (Winner.Team == game.Players[i].Team) playerWon = true;
                    if (playerWon) finish = "Challenge      Complete";
                    else finish = "Challenge      Failed";
                }
                bounds = announce.MeasureString(finish);
                pos = new Vector2((game.Width - bounds.X) / 2, (game.Height - bounds.Y) / 2);
                game.SpriteBatch.Begin();
                game.SpriteBatch.DrawString(announce, finish, pos, Color.White);
                game.SpriteBatch.End();
            }
            else if (preGameTimer > 2000f) {
                Vector2 bounds = announce.MeasureString(startTitle);
                Vector2 pos = new Vector2(0, 200);
                pos.X = (game.Width - bounds.X) / 2;
                game.SpriteBatch.Begin();

                game.SpriteBatch.DrawString(announce, startTitle, pos, Color.White);
                pos.Y += bounds.Y + 30;

                bounds = body.MeasureString(description);
                pos.X = (game.Width - bounds.X) / 2;

                game.SpriteBatch.DrawString(body, description, pos, Color.LightGray);
                game.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Totals are summed over scene actors, not the player list, and only for human players and
        /// CPU contestants; team numbers above TeamCount are skipped.
        /// </summary>
        protected virtual void UpdateTeamTotals() {

            // reset total kills for each team
            for (int i = 0; i < TeamKills.Length; i++) TeamKills[i] = 0;
            for (int i = 0; i < TeamKills.Length; i++) TeamDeaths[i] = 0;

            // calculate team totals
            for (int i = 0; i < game.Scene.Actors.Count; i++) {
                Actor actor = game.Scene.Actors[i];
                if (actor.Player.Team > TeamKills.Length) continue;  // don't count spectators
                if (!(actor.Player is Players.CPUContestant || actor.Player is Players.HumanPlayer)) continue;
                TeamKills[actor.Player.Team - 1] += actor.Player.Kills;
                TeamDeaths[actor.Player.Team - 1] += actor.Player.Deaths;
            }
        }

        // picks the player of the team with the most kills; if players are tied in kills, the one with the least deaths is used.
        protected Player FindBestPlayer(int team) {
            // Returns null if nobody is on the team. Starting bestKills at -1 lets the first team
            // member count even with 0 kills. For example, with A on 3 kills and 2 deaths and B on
            // 3 kills and 1 death, B is returned.
            Player bestPlayer = null;
            int bestKills = -1;
            int bestDeaths = 1000;
            for (int i = 0; i < game.Players.Count; i++) {
                Player player = game.Players[i];
                if (player.Team != team) continue;
                if (player.Kills > bestKills || player.Kills == bestKills && player.Deaths < bestDeaths) {
                    bestKills = player.Kills;
                    bestDeaths = player.Deaths;
                    bestPlayer = player;
                }
            }
            return bestPlayer;
        }

        protected virtual void PrepareLift(int round) { }

        /// <summary>
        /// The first scene actor's team is taken as the own side. The method returns true when
        /// every actor on any other team is dead, whatever the state of the first team.
        /// </summary>
        protected bool AllEnemiesDead() {
            int firstTeam = game.Scene.Actors[0].Player.Team;
            foreach (Actor actor in game.Scene.Actors) {
                if (actor.Player.Team != firstTeam && !actor.Dead) return false;
            }
            return true;
        }

        /// <summary>
        /// Calls KickStart on each CPUPlayer and skips all other players.
        /// </summary>
        protected void KickStart() {
            for (int i = 0; i < game.Players.Count; i++) {
                Players.CPUPlayer cpuPlayer = game.Players[i] as Players.CPUPlayer;
                if (cpuPlayer == null) continue;
                cpuPlayer.KickStart();
            }
        }

        /// <summary>
        /// Opens door groups 0 to 3 and starts the crowd and the main music; Collect overrides this
        /// with an empty method.
        /// </summary>
        protected virtual void StartMatch() {
            game.Scene.Level.OpenDoors(0);
            game.Scene.Level.OpenDoors(1);
            game.Scene.Level.OpenDoors(2);
            game.Scene.Level.OpenDoors(3);

            game.Crowds.StartBackground();
            game.Music.StartMain();
        }

        public virtual Gun GetStartGun() {
            return game.Scene.GetRecycledGun<Guns.Rifle>();
        }

        /// <summary>
        /// Rifles return false; every other gun returns true.
        /// </summary>
        public virtual bool GunLinger(Gun gun) {
            if (gun is Guns.Rifle) return false;
            return true;
        }

        /// <summary>
        /// Uses a random gun spawn point when the scene has any. Otherwise it takes an angle of
        /// game.Random(628) / 100 radians (628 / 100 is about 2π) and a distance of
        /// game.Random(28), and lifts the point 6 units up.
        /// </summary>
        protected virtual Vector3 GetWeaponPlacementPos() {
            Vector3 placement;
            if (game.Scene.GunSpawnPoints.Count > 0) {
                int index = game.Random(game.Scene.GunSpawnPoints.Count);
                placement = game.Scene.GunSpawnPoints[index];
            } else placement = Helper.Rot2Dir(game.Random(628) / 100.0f)
                * game.Random(28) + Vector3.Up * 6;

            return placement;
        }

        // uses placement timer to determine if it's the right time to put down a new weapon
        protected virtual bool WeaponDecision(float dt) {
            // The timer is not reset here. Once placementTime has passed, this returns true on
            // every call while fewer than two guns other than rifles, clubs and kegs are in the
            // scene; RandomWeapon is what resets the timer.
            placementTimer += dt;
            if (placementTimer > placementTime) {
                int count = 0;
                for (int i = 0; i < game.Scene.Guns.Count; i++) {
                    if (!(game.Scene.Guns[i] is Guns.Rifle) && !(game.Scene.Guns[i] is Guns.Club)
                        && !(game.Scene.Guns[i] is Guns.Keg)) count++;
                }
                if (count < 2) return true;
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Host-only in network games: when WeaponDecision agrees, it resets the timer, moves a
        /// recycled random gun to a placement point and broadcasts its creation.
        /// </summary>
        protected virtual Gun RandomWeapon(float dt) {
            if (game.NetworkGame && !game.Multiplayer.Host) return null; // only server should do this
            if (WeaponDecision(dt)) {
                placementTimer = 0.0f;
                Vector3 placement = GetWeaponPlacementPos();
                Gun gun = ChooseRandomWeapon();
                gun.Move(placement, Quaternion.Identity);
                game.Multiplayer.BroadcastCreateWeapon(gun);
                return gun;
            }
            else return null;
        }

        protected virtual Gun ChooseRandomWeapon() {
            return game.Scene.GetRecycledRandomGun();
        }
    }
}
