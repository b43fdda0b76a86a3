/*
 * Runs the networked match: it wraps an XNA NetworkSession, throttles sending and reading to a
 * fixed interval, sorts gamers into teams, builds their actors and tracks the ready handshake
 * before play begins. StartLevel builds the challenge. The host then runs AllocateTeams, which
 * first stores an int team number in each gamer's Tag and then replaces it with the gamer's Actor
 * through AddPlayer; clients call ReceiveTeamList instead. During loading, KeepAlive pumps the
 * session until BroadcastReady sets localReady. After that, Update sends local actor data, routes
 * incoming packets to RemoteActor.ReadData and calls CheckForReady. ErrorQuit and Disconnect tear
 * the session down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using Microsoft.Xna.Framework.Net;
using Creed_Arena.Actors;
using Creed_Arena.Challenges;
using Creed_Arena.LevelParts;
using Creed_Arena.Players;

namespace Creed_Arena
{
    public class MultiPlayer
    {
        /// <summary>
        /// The owning game, which gives access to the scene, players, chart, challenge, menus and
        /// storage that every method here reads or changes.
        /// </summary>
        CreedArena game;
        public NetworkSession NetworkSession;
        public LocalNetworkGamer LocalGamer;
        /// <summary>
        /// A single reader and writer are shared by every send and receive in this class, so each
        /// packet is read before the next ReceiveData call.
        /// </summary>
        public PacketWriter PacketWriter = new PacketWriter();
        public PacketReader PacketReader = new PacketReader();
        SpriteFont itemFont;

        /// <summary>
        /// Grows only on Update ticks that pass the broadcast throttle, and then only by that
        /// frame's time; DrawMSG uses it to pulse the text alpha.
        /// </summary>
        float textTimer = 0;
        float oldLife;
        /// <summary>
        /// broadcastTimer collects frame time until it reaches broadcastTime (50 ms), so network
        /// work runs about 20 times a second; with 16.7 ms frames, the third frame reaches 50.1 and
        /// leaves 0.1 carried over.
        /// </summary>
        float broadcastTimer = 0;
        float broadcastTime = 50;
        /// <summary>
        /// Becomes true once every remote actor has reported ready; oldReady holds the previous
        /// tick's value so CheckForReady can detect the change.
        /// </summary>
        bool ready = false;
        bool oldReady = false;
        string msgText;
        /// <summary>
        /// Milliseconds left to show msgText; set to 3000 by the join and leave notices and lowered
        /// by 16 on each Draw.
        /// </summary>
        float msgTimer = 0;
        /// <summary>
        /// One counter per team (teams 1 to 4), cycling 0, 1, 2 so that GetActor shifts successive
        /// spawns on a team by -1, 0 and +1 in X.
        /// </summary>
        int[] placementCounter = new int[4];
        MPLevels currentLevel;
        /// <summary>
        /// Set by BroadcastReady; while true, KeepAlive does nothing and InitiatePlayer is allowed
        /// to send the weapon state.
        /// </summary>
        bool localReady = false;

        /// <summary>
        /// When set, reaching ready calls QuickStart instead of the countdown, and StartLevel marks
        /// every remote actor ready at once.
        /// </summary>
        public bool LateJoiner;
        public bool WaitingForTeamList;

        public float BroadcastTime { get { return broadcastTime; } }
        public bool Ready { get { return ready; } }
        /// <summary>
        /// False outside a network game, so host-only broadcasts are skipped offline before the
        /// session is touched.
        /// </summary>
        public bool Host { get { return game.NetworkGame && game.Multiplayer.NetworkSession.IsHost; } }

        /// <summary>
        /// Level ids stored in session property 0; ChooseNextLevel steps through them in this order
        /// and wraps at COUNT, which is also the bound given to RandomLevel.
        /// </summary>
        public enum MPLevels
        {
            Kegs1,
            Platforms,
            TF4,
            Kegs2,
            TombB,
            Chasm,
            Kegs3,
            Fort2,
            Pyramid,
            TF2,
            Palace,
            Snipers,
            COUNT
        }

        public MultiPlayer(CreedArena game)
        {
            this.game = game;
            itemFont = game.Content.Load<SpriteFont>("Fonts/cardHeading");
        }

        /// <summary>
        /// Resets per-match state; SetUnReady is called only when a session exists because it walks
        /// the session's remote gamers.
        /// </summary>
        public void Initialize()
        {
            ready = false;
            oldReady = false;
            LateJoiner = false;
            msgTimer = 0;
            if (NetworkSession != null)
                SetUnReady();
            localReady = false;
            WaitingForTeamList = false;
        }

        /// <summary>
        /// Walks the actor list backwards so that removing an entry doesn't skip the next one; a
        /// remote actor is dropped when its gamer has left or no gamer holds it in Tag any more,
        /// and its guns are made to fall.
        /// </summary>
        public void RemoveDisconnectedPlayers()
        {
            if (!game.NetworkGame)
                return;
            for (int i = game.Scene.Actors.Count - 1; i >= 0; i--)
            {
                Actor actor = game.Scene.Actors[i];
                if (!(actor is RemoteActor))
                    continue;
                NetworkGamer gamer = GetNetworkGamer(actor);
                if (gamer == null || gamer.HasLeftSession)
                {
                    game.Scene.Actors.Remove(actor);
                    game.Players.Remove(actor.Player);
                    if (actor.Gun != null)
                        actor.Gun.Fall();
                    if (actor.StoreGun != null)
                        actor.StoreGun.Fall();
                    msgTimer = 3000;
                    msgText = actor.Player.Name + " has disconnected";
                    // Score is reinitialised after each removal so it reflects the smaller player
                    // list.
                    game.Score.Initialize();
                    Debug.WriteLine("*** " + msgText);
                }
            }
        }

        /// <summary>
        /// Broadcasts go out through game.Players[0]'s actor, which is cast to LocalActor;
        /// MakeHumanPlayersFirst keeps a local human at index 0 so that this cast works.
        /// </summary>
        public void BroadcastCreateWeapon(Gun gun)
        {
            if (!game.NetworkGame)
                return;
            LocalActor actor = game.Players[0].Actor as LocalActor;
            actor.SendMsgCreateWeapon(LocalGamer, gun);
        }

        /// <summary>
        /// Only the host sends weapon moves, weapon removals and lift moves; other machines apply
        /// what they receive.
        /// </summary>
        public void BroadcastWeaponPosition(Gun gun)
        {
            if (!game.NetworkGame || !Host)
                return;
            LocalActor actor = game.Players[0].Actor as LocalActor;
            actor.SendMsgMoveWeapon(LocalGamer, gun);
        }

        public void BroadcastRemoveWeapon(Gun gun)
        {
            if (!game.NetworkGame || !Host)
                return;
            LocalActor actor = game.Players[0].Actor as LocalActor;
            actor.SendMsgRemoveWeapon(LocalGamer, gun);
        }

        public void BroadcastPickupWeapon(Gun gun, Actor actor)
        {
            if (!game.NetworkGame)
                return;
            LocalActor localActor = game.Players[0].Actor as LocalActor;
            localActor.SendMsgPickupWeapon(LocalGamer, gun, actor);
        }

        /// <summary>
        /// Sends only when the hitter belongs to a local gamer: the as-cast gives null for a remote
        /// gamer, so hits seen on a remote actor are not sent again.
        /// </summary>
        public void BroadcastMeleeHit(Actor hitter, Actor target, float damage)
        {
            if (!game.NetworkGame)
                return;

            LocalNetworkGamer hitGamer = GetNetworkGamer(hitter) as LocalNetworkGamer;
            if (hitGamer == null)
                return;
            LocalActor actor = hitGamer.Tag as LocalActor;
            actor.SendMsgMeleeHit(hitGamer, target, damage);
        }

        public void BroadcastLiftMove(Lift lift, LiftStatus status, float speed)
        {
            if (!game.NetworkGame || !Host)
                return;
            LocalActor actor = game.Players[0].Actor as LocalActor;
            actor.SendMsgLiftMove(LocalGamer, lift, status, speed);
        }

        /// <summary>
        /// Setting localReady here also stops KeepAlive from reading packets, so Update's receive
        /// loop takes over from this point; gamers that have left or have no LocalActor tag are
        /// skipped.
        /// </summary>
        public void BroadcastReady()
        {
            if (!game.NetworkGame)
                return;

            localReady = true;
            foreach (LocalNetworkGamer localGamer in NetworkSession.LocalGamers)
            {
                LocalActor actor = localGamer.Tag as LocalActor;
                if (localGamer.HasLeftSession)
                {
                    continue;
                }
                if (actor == null)
                {
                    continue;
                }
                actor.SendMsgReady(localGamer);
            }
        }

        /// <summary>
        /// Matches by reference between Tag and actor with a linear scan of AllGamers, and returns
        /// null when nothing matches, as while tags still hold team numbers.
        /// </summary>
        public NetworkGamer GetNetworkGamer(Actor actor)
        {
            foreach (NetworkGamer gamer in NetworkSession.AllGamers)
                if (gamer.Tag == actor)
                    return gamer;
            return null;
        }

        /// <summary>
        /// Packs eight flags into one byte, with a as bit 0 (1) through h as bit 7 (128); for
        /// example, only a and c true gives 1 | 4 = 5, and Extract(5) gives back a and c true with
        /// the rest false.
        /// </summary>
        public byte Compact(bool a, bool b, bool c, bool d, bool e, bool f, bool g, bool h)
        {
            byte bitfield = 0;
            if (a) bitfield |= 1 << 0;
            if (b) bitfield |= 1 << 1;
            if (c) bitfield |= 1 << 2;
            if (d) bitfield |= 1 << 3;
            if (e) bitfield |= 1 << 4;
            if (f) bitfield |= 1 << 5;
            if (g) bitfield |= 1 << 6;
            if (h) bitfield |= 1 << 7;
            return bitfield;
        }

        public void Extract(byte bitfield, out bool a, out bool b, out bool c, out bool d, out bool e, out bool f, out bool g, out bool h)
        {
            a = (bitfield & 1 << 0) == 1 << 0;
            b = (bitfield & 1 << 1) == 1 << 1;
            c = (bitfield & 1 << 2) == 1 << 2;
            d = (bitfield & 1 << 3) == 1 << 3;
            e = (bitfield & 1 << 4) == 1 << 4;
            f = (bitfield & 1 << 5) == 1 << 5;
            g = (bitfield & 1 << 6) == 1 << 6;
            h = (bitfield & 1 << 7) == 1 << 7;
        }

        /// <summary>
        /// Any exception from showing the message box is swallowed so the teardown still runs;
        /// WaitForThreads comes before Disconnect so scene threads finish before the session is
        /// disposed.
        /// </summary>
        public void ErrorQuit()
        {
            try
            {
                Guide.BeginShowMessageBox("Sorry", "LIVE has encountered an error, and the game must now end",
                                          new[] { "OK" }, 0, MessageBoxIcon.Alert, EmptyCallback, null);
            }
            catch (Exception) { }
            game.Scene.WaitForThreads();
            Disconnect();
            game.CardCollection.LoadAttractor();            
        }

        /// <summary>
        /// Needs a live NetworkSession. The order within a tick is: leave check, throttle, pregame
        /// pump only, send, session update, score pump, read, then the ready check.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // if a player has quit, we must boot to the main menu
            foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
                if (gamer.HasLeftSession)
                {
                    ErrorQuit();
                    return;
                }            

            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            broadcastTimer += time;
            if (broadcastTimer < broadcastTime)
                return;
            broadcastTimer -= broadcastTime;

            // While the pregame tables show, only the session is pumped; no actor data is sent or
            // read.
            if (game.CardCollection.TablesVisible)  // this is the pregame
            {
                NetworkSession.Update();
                return;
            }

            // send messages
            foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
            {
                LocalActor actor = gamer.Tag as LocalActor;
                // Every local gamer's Tag is expected to hold a LocalActor by this point;
                // AddPlayer sets it.
                actor.SendData(gamer, gameTime);
            }

            // A failed session update triggers the same message box, thread wait, disconnect and
            // return to the attractor as ErrorQuit.
            try
            {
                NetworkSession.Update();
            }
            catch (Exception e)
            {
                Debug.WriteLine(NetworkSession.LocalGamers[0].Gamertag + " network session update " + e.Message);
                Guide.BeginShowMessageBox("Sorry", "LIVE has encountered an error, and the game must now end",
                                          new[] { "OK" }, 0, MessageBoxIcon.Alert, EmptyCallback, null);
                game.Scene.WaitForThreads();
                Disconnect();
                game.CardCollection.LoadAttractor();
                return;
            }

            // PumpScores is given this frame's elapsed milliseconds, not the whole broadcast
            // interval.
            game.Storage.PumpScores(time);

            // read all messages
            foreach (LocalNetworkGamer localGamer in NetworkSession.LocalGamers)
                while (localGamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    localGamer.ReceiveData(PacketReader, out sender);
                    // Packets are taken off every local gamer's queue so none backs up, but only
                    // the first local gamer's copy is applied, so split-screen machines don't
                    // apply the same packet twice.
                    if (sender.IsLocal)     // ignore our own actions
                        continue;
                    if (sender.HasLeftSession)  // ignore departed player messages
                        continue;
                    if (localGamer != NetworkSession.LocalGamers[0])  // only the first local gamer reads the data
                        continue;
                    RemoteActor actor = sender.Tag as RemoteActor;
                    if (actor == null)
                        continue;
                    // Estimated one-way delay: half the round trip plus any simulated latency; for
                    // example, an 80 ms round trip with no simulation gives 40.
                    float latency = (float)sender.RoundtripTime.TotalMilliseconds / 2 + (float)NetworkSession.SimulatedLatency.TotalMilliseconds;
                    actor.ReadData(latency, gameTime);
                }

            CheckForReady();

            textTimer += time;
        }

        void EmptyCallback(IAsyncResult result) { }

        /// <summary>
        /// Once ready is true, the method returns at once until Initialize clears it. Gamers
        /// without a RemoteActor tag are ignored, so with no remote actors allready stays true.
        /// </summary>
        void CheckForReady()
        {
            if (ready)
                return;

            bool allready = true;
            foreach (NetworkGamer gamer in NetworkSession.RemoteGamers)
            {
                RemoteActor actor = gamer.Tag as RemoteActor;
                if (actor == null)
                    continue;
                if (!actor.Ready)
                    allready = false;
            }
            ready = allready;
            // This runs only on the transition from not-ready to ready. oldReady stops the
            // countdown or quick start, and the GamerJoined subscription, from happening again
            // each tick. Initialize resets it; the subscription is removed before it is added
            // again, so it is held once.
            if (ready && !oldReady)
            {
                if (LateJoiner)
                {
                    game.Challenge.QuickStart();
                    LateJoiner = false;
                }
                else if (!(game.Challenge is Collect))
                    game.Crowds.RegisterCountdownStart();

                NetworkSession.GamerJoined -= this.AddLatePlayer;
                NetworkSession.GamerJoined += this.AddLatePlayer;
            }
            oldReady = ready;
        }

        /// <summary>
        /// Clears localReady and each remote actor's Ready flag but leaves the ready field alone;
        /// Initialize resets that itself.
        /// </summary>
        void SetUnReady()
        {
            localReady = false;
            foreach (NetworkGamer gamer in NetworkSession.RemoteGamers)
            {
                RemoteActor actor = gamer.Tag as RemoteActor;
                if (actor == null)
                    continue;
                actor.Ready = false;
            }
        }

        /// <summary>
        /// TF4 is drawn again whenever it comes up, so this method never returns TF4.
        /// </summary>
        public MPLevels RandomLevel()
        {
            int choice;
            do
            {
                choice = game.Random((int)MPLevels.COUNT);
            }
            while (choice == (int)MPLevels.TF4);

            return (MPLevels)choice;
        }

        public void StartLevel()
        {
            StartLevel((MPLevels)NetworkSession.SessionProperties[0]);
        }

        /// <summary>
        /// Throws for COUNT or any unknown value. Session property 2 equal to 1 shrinks the
        /// challenge, which is the value ChooseNextLevel sets for games with fewer than 4 gamers.
        /// </summary>
        public void StartLevel(MPLevels level)
        {

            Challenge challenge;
            switch (level)
            {
                case MPLevels.Kegs1: challenge = new Kegs1MP(game); break;
                case MPLevels.Platforms: challenge = new PlatformsMP(game); break;
                case MPLevels.Kegs2: challenge = new Kegs2MP(game); break;
                case MPLevels.Kegs3: challenge = new Kegs3MP(game); break;
                case MPLevels.TF2: challenge = new TF2MP(game); break;
                case MPLevels.TF4: challenge = new TF4MP(game); break;
                case MPLevels.TombB: challenge = new TombBMP(game); break;
                case MPLevels.Chasm: challenge = new ChasmMP(game); break;
                case MPLevels.Fort2: challenge = new Fort2MP(game); break;
                case MPLevels.Pyramid: challenge = new PyramidMP(game); break;
                case MPLevels.Palace: challenge = new PalaceMP(game); break;
                case MPLevels.Snipers: challenge = new SnipersMP(game); break;
                default : throw new IndexOutOfRangeException();
            }

            if (NetworkSession.SessionProperties[2] == 1)
                challenge.MakeSmall();
           
            game.Scene.WaitForThreads();
            game.InMenu = false;
            // LocalGamer must be set before AllocateTeams, which logs its gamertag and sends the
            // team list through its actor.
            LocalGamer = NetworkSession.LocalGamers[0];
            oldLife = 100;

            // Players, actors and chart entries are cleared before teams are built, because
            // AddPlayer adds new ones for every gamer.
            game.Players.Clear();
            game.Scene.Actors.Clear();
            game.Chart.Players.Clear();
            int teamCount = challenge.TeamCount;
            if (NetworkSession.IsHost)
                AllocateTeams(teamCount);
            else
            {
                game.Menu.Lobby.ReceiveTeamList(teamCount);
                if (!game.NetworkGame)  // might have been set false while checking for a new team list
                    return;
            }            
            // A late joiner marks every remote actor ready so that the next CheckForReady passes
            // and takes the QuickStart path.
            if (LateJoiner)
            {
                Debug.WriteLine(LocalGamer.Gamertag + " joining late");
                foreach (Actor actor in game.Scene.Actors)
                    if (actor is RemoteActor)
                        (actor as RemoteActor).Ready = true;
            }
            else
                Debug.WriteLine(LocalGamer.Gamertag + " joining early");

            game.CardCollection.LoadChallenge(challenge);
            currentLevel = level;
        }

        /// <summary>
        /// Tags are cleared first so that a non-null Tag later means "already given a team". Until
        /// AddPlayer runs, tags hold 1-based team numbers, and players counts team slots filled,
        /// not gamers.
        /// </summary>
        void AllocateTeams(int teamCount)
        {
            Debug.WriteLine(LocalGamer.Gamertag + " host starting");
            int players = 0;
            int humans = 0;
            int lastSingle = -1;
            foreach (NetworkGamer gamer in NetworkSession.AllGamers)
                gamer.Tag = null;
            for (int i = 0; i < NetworkSession.AllGamers.Count; i++)
            {
                NetworkGamer gamer = NetworkSession.AllGamers[i];
                if (gamer.Tag != null)
                    continue;

                // The first gamer of a split-screen machine tags itself and Machine.Gamers[1]
                // together, so the second gamer is skipped when the loop reaches it; lastSingle
                // keeps the index of the last such first gamer.
                if (gamer.Machine.Gamers.Count > 1)  // split screen; so cast both the same; +1 used to skip Neutral
                {
                    gamer.Tag = (players % teamCount) + 1;
                    gamer.Machine.Gamers[1].Tag = (players % teamCount) + 1;
                    players++;
                    humans+=2;
                    lastSingle = i;
                }
            }

            // make sure all teams have two humans
            int gap = ((teamCount - players) % teamCount) * 2;
            Debug.WriteLine("gap is " + gap);
            if (gap/2 > NetworkSession.AllGamers.Count - humans)    // not enough humans to fill each team
            {
                Debug.WriteLine("moving " + lastSingle + " to team " + players % teamCount + 1);
                NetworkSession.AllGamers[lastSingle].Tag = (players % teamCount) + 1;
                players++;
            }

            foreach (NetworkGamer gamer in NetworkSession.AllGamers)
            {
                if (gamer.Tag != null)
                    continue;

                // need to add any other players
                gamer.Tag = FindSmallestTeam(teamCount, true);
                Debug.WriteLine("adding single to team " + gamer.Tag);
                players++;
            }
            
            for (int i = 0; i < NetworkSession.AllGamers.Count; i++)
            {
                NetworkGamer gamer = NetworkSession.AllGamers[i];
                // AddPlayer replaces each int tag with the new Actor, so later code can rely on
                // Tag holding an Actor.
                AddPlayer(gamer, (int)gamer.Tag, teamCount);
            }

            MakeHumanPlayersFirst();

            LocalActor actor = LocalGamer.Tag as LocalActor;
            actor.SendMsgTeamList(LocalGamer, null);
        }

        /// <summary>
        /// Each human is moved to the front, and the chart entry at the same index moves with it so
        /// both lists stay aligned. Example: [R, H1, R, H2] becomes [H1, R, R, H2] at i = 1, then
        /// [H2, H1, R, R] at i = 3.
        /// </summary>
        public void MakeHumanPlayersFirst()
        {
            for (int i = 0; i < game.Players.Count; i++)
            {
                HumanPlayer player = game.Players[i] as HumanPlayer;
                if (player != null)
                {
                    game.Players.RemoveAt(i);
                    game.Players.Insert(0, player);
                    ChartItem item = game.Chart.Players[i];
                    game.Chart.Players.RemoveAt(i);
                    game.Chart.Players.Insert(0, item);
                }
            }
        }

        /// <summary>
        /// A local gamer gets a HumanPlayer bound to its signed-in controller index; a remote gamer
        /// gets a RemotePlayer. The gamer's Tag then points at the new actor.
        /// </summary>
        public Player AddPlayer(NetworkGamer gamer, int team, int teamCount)
        {
            string name = gamer.Gamertag;
            Actor actor = GetActor(team, gamer.IsLocal, teamCount);
            Player player;
            if (gamer.IsLocal)
                player = new HumanPlayer(game, actor, team, (int)(gamer as LocalNetworkGamer).SignedInGamer.PlayerIndex, name);
            else
                player = new RemotePlayer(game, actor, team, name);
            gamer.Tag = actor;
            game.Chart.AddPlayer(name);
            return player;
        }

        /// <summary>
        /// Counts gamers per team, reading the int team from Tag or the team of the actor's player,
        /// and skips untagged gamers. Ties go to the lowest team because the test is a strict &lt;.
        /// Example: counts [2, 1, 1] return team 2.
        /// </summary>
        int FindSmallestTeam(int teamCount, bool useTag)
        {
            int[] team = new int[teamCount];
            for (int i = 0; i < teamCount; i++)
                team[i] = 0;
            foreach (NetworkGamer gamer in NetworkSession.AllGamers)
            {
                if (gamer.Tag == null)
                    continue;
                int index;
                if (useTag)
                    index = (int)gamer.Tag - 1;
                else
                    index = (gamer.Tag as Actor).Player.Team - 1;
                team[index]++;
            }
            int lowIndex = -1;
            int low = 100;
            for (int i = 0; i < teamCount; i++)
                if (team[i] < low)
                {
                    lowIndex = i;
                    low = team[i];
                }
            Debug.WriteLine("team numbers: " + team);
            return lowIndex + 1;
        }

        /// <summary>
        /// Subscribed in CheckForReady once the match is ready. Every gamer without an Actor tag is
        /// placed on the smallest team, so e.Gamer has an actor by the time the notice is built.
        /// </summary>
        public void AddLatePlayer(object sender, GamerJoinedEventArgs e)
        {
            if (e.Gamer.Tag is Actor)    // ignore ourselves
                return;

            foreach (NetworkGamer gamer in e.Gamer.Session.AllGamers)
            {
                if (gamer.Tag is Actor)
                        continue;

                int team = FindSmallestTeam(game.Challenge.TeamCount, false);
                Debug.WriteLine("adding late player to team "+team);
                AddPlayer(gamer, team, game.Challenge.TeamCount);
            }
            msgTimer = 3000;
            msgText = (e.Gamer.Tag as Actor).Player.Name + " is joining the game";
            game.Score.Initialize();

            // The host then sends the team list, passing the joining gamer to SendMsgTeamList.
            if (Host)
            {
                LocalActor actor = LocalGamer.Tag as LocalActor;
                actor.SendMsgTeamList(LocalGamer, e.Gamer);
            }
        }

        /// <summary>
        /// Pumps the session during loading so packets don't pile up. Only the first byte (the
        /// message type) is read; Ready and Fragged are acted on and the rest of any other packet
        /// is left unread.
        /// </summary>
        public void KeepAlive()
        {
            if (localReady)
                return;

            if (WaitingForTeamList)
                return;

            NetworkSession.Update();
            foreach (LocalNetworkGamer localGamer in NetworkSession.LocalGamers)
                while (localGamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    localGamer.ReceiveData(PacketReader, out sender);
                    if (sender.IsLocal)     // ignore our own actions
                        continue;
                    if (sender.HasLeftSession)  // ignore departed player messages
                        continue;
                    if (localGamer != NetworkSession.LocalGamers[0])  // only the first local gamer reads the data
                        continue;
                    if (!(sender.Tag is RemoteActor))
                        continue;
                    byte type = PacketReader.ReadByte();
                    // note that the ready message will likely be accompanied by a now useless position message
                    // we ignore that also
                    if (type == (byte)MsgType.Ready)
                        (sender.Tag as RemoteActor).MakeReady();
                    // The sender's deaths are always counted; a kill goes to the gamer whose id
                    // follows, unless it can't be found or is the sender itself.
                    if (type == (byte)MsgType.Fragged)
                    {
                        (sender.Tag as Actor).Player.Deaths++;
                        byte hitterId = PacketReader.ReadByte();
                        NetworkGamer hitterGamer = NetworkSession.FindGamerById(hitterId);
                        Actor hitter = hitterGamer == null ? null : hitterGamer.Tag as Actor;
                        if (hitter != null && hitter != sender.Tag as Actor)
                            hitter.Player.Kills++;
                        Debug.WriteLine("Received frag message while loading");
                    }
                }
        }

        /// <summary>
        /// Brings a new gamer up to date: it sends each existing gun to that gamer alone, plus a
        /// pickup message for guns that have an owner; if the match is already ready, it hands them
        /// the start gun and broadcasts that as well.
        /// </summary>
        public void InitiatePlayer(NetworkGamer gamer)
        {
            if (!localReady)
                return;

            Debug.WriteLine(LocalGamer.Gamertag + " sending " + game.Scene.Guns.Count + " guns to " + gamer.Gamertag);
            LocalActor actor = LocalGamer.Tag as LocalActor;
            foreach (Gun gun in game.Scene.Guns)
            {
                actor.SendMsgCreateWeapon(LocalGamer, gun, gamer);
                if (gun.Owner != null)
                    actor.SendMsgPickupWeapon(LocalGamer, gun, gun.Owner);
            }
            if (Ready)
            {
                Gun gun = game.Challenge.GetStartGun();
                BroadcastCreateWeapon(gun);
                (gamer.Tag as Actor).TakeGun(gun);
                BroadcastPickupWeapon(gun, gamer.Tag as Actor);
            }
        }

        /// <summary>
        /// The host advances session property 0 in enum order and wraps; for example, Snipers (11)
        /// + 1 = 12 = COUNT goes back to Kegs1. Unlike RandomLevel, this rotation includes TF4.
        /// </summary>
        public void ChooseNextLevel()
        {
            if (!game.NetworkGame)
                return;
            game.Storage.PumpLocalScore();

            if (game.Multiplayer.Host)
            {
                int value = NetworkSession.SessionProperties[0].Value;
                value++;
                if (value >= (int)MPLevels.COUNT)
                    value = (int)MPLevels.Kegs1;
                NetworkSession.SessionProperties[0] = value;

                if (NetworkSession.AllGamers.Count < 4)               
                    NetworkSession.SessionProperties[2] = 1;  // force all new games to small                
            }
        }

        /// <summary>
        /// Spawns on a circle of radius 31 around the origin, with teams spaced π/2 apart (π when
        /// there are two teams), so team 1 sits at angle 0; each actor faces the origin.
        /// </summary>
        Actor GetActor(int team, bool local, float teamCount)
        {
            Actor actor;
            float teamSeed = MathHelper.PiOver2;
            if (teamCount == 2)
                teamSeed = MathHelper.Pi;
            Vector3 pos = Helper.Rot2Dir((team - 1) * teamSeed) * 31;
            // On each team, the first actor sets the counter to 1 (X offset 0), the second to 2
            // (+1) and the third back to 0 (-1), so team-mates don't spawn on top of each other.
            placementCounter[team - 1] = (placementCounter[team - 1] + 1) % 3;
            pos.X += placementCounter[team - 1] - 1;
            float direction = Helper.Dir2Rot(Vector3.Zero - pos);

            if (local)
                actor = new LocalActor(game, pos, direction, team);
            else
                actor = new RemoteActor(game, pos, direction, team);
            return actor;
        }

        /// <summary>
        /// The waiting message takes priority over any notice. msgTimer drops by 16 on every call,
        /// so a 3000 ms notice lasts about 188 draws.
        /// </summary>
        public void Draw()
        {
            if (!ready && !game.Challenge.Started)
                DrawMSG("Waiting for players to load");
            else if (msgTimer > 0)
                DrawMSG(msgText);
            msgTimer -= 16;

        }
        /// <summary>
        /// Centres the text on x = 600 at y = 400 and draws a black shadow offset by 2 pixels;
        /// alpha is sin(textTimer / 300) + 1.2, which swings between 0.2 and 2.2 and repeats every
        /// 2π·300 ≈ 1885 units of textTimer.
        /// </summary>
        void DrawMSG(string text)
        {
            Vector2 size = itemFont.MeasureString(text);
            Vector2 pos = new Vector2(600 - size.X / 2, 400);
            float alpha = (float)Math.Sin(textTimer / 300) + 1.2f;

            game.SpriteBatch.Begin();
            game.SpriteBatch.DrawString(itemFont, text, pos + Vector2.One * 2, new Color(Color.Black, alpha));
            game.SpriteBatch.DrawString(itemFont, text, pos, new Color(Color.DarkRed, alpha));
            game.SpriteBatch.End();
        }

        /// <summary>
        /// NetworkGame is cleared first so that Host and the Broadcast methods stop using the
        /// session; a second call only clears the flag again, because the session is already null.
        /// </summary>
        public void Disconnect()
        {
            game.NetworkGame = false;
            if (NetworkSession != null)
                NetworkSession.Dispose();
            NetworkSession = null;
        }
    }
}
