/*
 * Runs online matchmaking for one or two local players, from sign-in through finding or creating a
 * player-match session to starting the networked game. Show resets state and opens the sign-in
 * control; Update then calls StartNetworking, which searches for sessions, and the async callbacks
 * either join the least-populated session of the same version or create a new one. LIVESearch
 * holds the pending async operation and blocks new searches while it is set, and startedNetworking
 * tells late callbacks whether the user cancelled in the meantime. Once a session exists,
 * CheckForStartGame runs every frame: the host starts the game when everyone is ready, and clients
 * start on receiving a TeamList packet. When a single player creates a session, the lobby hides
 * and WaitingUpdate and WaitingDraw keep polling and showing a banner until a match is found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Creed_Arena.Menus
{
    public class MultiplayerLobby : SelectorControl
    {
        /// <summary>
        /// Drives the status text in Draw; only waiting lets the host start, and error shows
        /// errorMessage instead of fixed text.
        /// </summary>
        enum Status
        {
            searching,
            joining,
            creating,
            waiting,
            startingHost,
            startingClient,
            waitingLive,
            error,
        }

        static string cancelMsg = "Cancel";
        static string waitingMsg = "Waiting for match";
        /// <summary>
        /// Passed to BeginCreate as the session's player limit.
        /// </summary>
        static int maxGamers = 10;
        /// <summary>
        /// Written into session property 1 on creation and compared during search, so only sessions
        /// with the same value are joined.
        /// </summary>
        static int version = 101;

        SpriteFont itemFont;
        SpriteFont cancelFont;

        float textTimer = 0;
        Status status = Status.searching;
        /// <summary>
        /// 1 or 2, taken from the menu's two-player setting; sign-in must produce exactly this many
        /// players or the lobby cancels.
        /// </summary>
        int localGamerCount;
        string errorMessage = "";
        /// <summary>
        /// Cleared by Cancel, Initialize and SessionEnded; async callbacks that finish while it is
        /// false abandon their result.
        /// </summary>
        bool startedNetworking = false;

        NetworkSession networkSession;

        bool visible = false;
        public bool Visible { get { return visible; } }
        bool waitingForMatch = false;
        public bool WaitingForMatch { get { return waitingForMatch; } }

        Texture2D bButton;

        /// <summary>
        /// Non-null while a find, join or create is pending, which stops StartNetworking from
        /// starting a second operation.
        /// </summary>
        IAsyncResult LIVESearch;

        MultiSignIn multiSignIn;
        Panel panel;

        public MultiplayerLobby(CreedArena game)
            : base(game)
        {
            itemFont = game.Content.Load<SpriteFont>("Fonts/cardHeading");
            cancelFont = game.Content.Load<SpriteFont>("Fonts/cardBody");
            bButton = game.Content.Load<Texture2D>("Textures/controller/B");
            multiSignIn = new MultiSignIn(game);
        }
        // Called before each start
        void Initialize()
        {
            // Status stays waitingLive during sign-in until FindSession sets it to searching.
            status = Status.waitingLive;
            startedNetworking = false;
            errorMessage = "";
            textTimer = 0;
            q.Multiplayer.Initialize();
            if (q.Menu.TwoPlayer)
                localGamerCount = 2;
            else localGamerCount = 1;
        }
        void CreateErrorMsg(Exception error)
        {
            status = Status.error;
            // Clearing the pending operation lets a later StartNetworking proceed.
            LIVESearch = null;
            List<string> sel = new List<string>();
            sel.Add("OK");
            string errMsg = error.Message;
            if (error is GamerPrivilegeException && q.Menu.TwoPlayer)
                errMsg = "One of the profiles does not have a gold membership. If you only have one gold membership, the other player may sign in with a guest profile.";
            // Any exception from showing the box is swallowed; in that case no closing callback
            // runs and the lobby stays in the error state.
            try
            {
                Guide.BeginShowMessageBox("Sorry", errMsg,
                    sel, 0, MessageBoxIcon.Error, new AsyncCallback(ErrorMsgBoxClose), null);
            }
            catch (Exception) { }
        }
        void ErrorMsgBoxClose(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

            // Closing the error box resets two-player mode and leaves the lobby entirely.
            q.Menu.TwoPlayer = false;
            Cancel();
        }
        void FindSession()
        {
            status = Status.searching;

            // Search for sessions.
            var availableGamers = multiSignIn.GetLocalGamers();

            LIVESearch = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                                                   availableGamers, null,
                                                   SessionsFound, null);
        }
        /// <summary>
        /// Handles the end of a search. If the user cancelled meanwhile, it stops; if nothing was
        /// found, it creates a session; otherwise it joins the compatible session with the fewest
        /// gamers.
        /// </summary>
        void SessionsFound(IAsyncResult result)
        {
            LIVESearch = null;
            AvailableNetworkSessionCollection searchResults;
            try { searchResults = NetworkSession.EndFind(result); }
            catch (Exception e)
            {
                CreateErrorMsg(e);
                return;
            }
            // The search finished after a cancel, so its results are discarded.
            if (!startedNetworking)
            {
                Cancel();
                return;
            }
            if (searchResults.Count == 0)
            {
                searchResults.Dispose();
                CreateSession();
            }
            else
            {
                status = Status.joining;
                AvailableNetworkSession joinSession = null;
                // Starts above any real count, so if no session matches the version, minGamers
                // stays at 100 and a new session is created.
                int minGamers = 100;
                foreach (AvailableNetworkSession availableSession in searchResults)
                {
                    // A missing property reads as null, which never equals version, so such
                    // sessions are skipped too.
                    int? v = availableSession.SessionProperties[1];
                    if (v != version)
                        continue; // Skip if different version
                    // For example, sessions of version 101 with 5 and 3 gamers and one of version
                    // 100 with 1 gamer lead to joining the 3-gamer session.
                    if (availableSession.CurrentGamerCount < minGamers)
                    {
                        minGamers = availableSession.CurrentGamerCount;
                        joinSession = availableSession;
                    }
                }
                // Only sessions with fewer than 8 gamers are joined, even though created sessions
                // allow maxGamers.
                if (minGamers >= 8)
                {
                    searchResults.Dispose();
                    CreateSession();
                }
                else
                {
                    // The collection is disposed only after BeginJoin has taken joinSession from
                    // it.
                    LIVESearch = NetworkSession.BeginJoin(joinSession,
                                     new AsyncCallback(SessionJoined), null);
                    searchResults.Dispose();
                }
            }
                
        }

        void SessionJoined(IAsyncResult result)
        {
            try { networkSession = NetworkSession.EndJoin(result); }
            catch (Exception e)
            {
                CreateErrorMsg(e);
                return;
            }
            // A cancel during the join leaves a live session that Cancel disposes.
            if (!startedNetworking)
            {
                LIVESearch = null;
                Cancel();
                return;
            }

            if (networkSession == null)
            {
                errorMessage = "Network Session was null";
                status = Status.error;
                LIVESearch = null;
            }
            else
            {
                q.Multiplayer.NetworkSession = networkSession;

                // Hook session events.
                HookSessionEvents();

                // If session hasn't started yet, then we are on the
                // pre-game lobby, so the local players are automatically ready
                if (networkSession.SessionState == NetworkSessionState.Lobby)
                {
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        gamer.IsReady = true;
                }
                else q.Multiplayer.LateJoiner = true;
                // The join is complete, so StartNetworking may run again if this session ends.
                LIVESearch = null;
                status = Status.waiting;
            }
        }
        void CreateSession()
        {
            status = Status.creating;

            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            // Property 0 carries the randomly chosen level that StartGame later reads back on
            // every machine.
            sessionProperties[0] = (int)q.Multiplayer.RandomLevel();
            sessionProperties[2] = 1; // Required

            // Create the session
            var availableGamers = multiSignIn.GetLocalGamers();
            LIVESearch = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch,
                                    availableGamers, maxGamers, 0,
                                    sessionProperties, 
                                    new AsyncCallback(SessionCreated), null);
        }
        void SessionCreated(IAsyncResult result)
        {
            LIVESearch = null;
            try
            {
                networkSession = NetworkSession.EndCreate(result);
                q.Multiplayer.NetworkSession = networkSession;

                // Hook session events.
                HookSessionEvents();
            }
            catch (Exception e)
            {
                CreateErrorMsg(e);
                return;
            }
            if (!startedNetworking)
            {
                Cancel();
                return;
            }
            if (networkSession == null)
            {
                errorMessage = "Network Session was null";
                status = Status.error;
            }
            else
            {
                // Host migration and join-in-progress let players come and go, and writing version
                // after creation is what makes the session findable by matching lobbies.
                networkSession.AllowHostMigration = true;
                networkSession.AllowJoinInProgress = true;
                networkSession.SessionProperties[1] = version;
                status = Status.waiting;
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    gamer.IsReady = true;

                // A lone player is told that campaign can be played while waiting, and
                // waitingForMatch routes polling through WaitingUpdate.
                if (!q.Menu.TwoPlayer)
                {
                    waitingForMatch = true;
                    List<string> sel = new List<string>();
                    sel.Add("OK");
                    try
                    {
                        Guide.BeginShowMessageBox("Waiting For Match", "You are now waiting for a multiplayer match.\n\nYou may play campaign while you wait, your multiplayer game will automatically begin when a match is found.",
                            sel, 0, MessageBoxIcon.None, null, null);
                    }
                    catch (Exception) { }
                }
            }
        }
        void HookSessionEvents()
        {
            networkSession.SessionEnded += SessionEndedEventHandler;
        }
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // The end reason becomes the text Draw shows in the error state.
            errorMessage = e.EndReason.ToString();
            // Disposing makes CheckForStartGame skip the session, and clearing startedNetworking
            // lets Update call StartNetworking to begin a new search.
            networkSession.Dispose();
            startedNetworking = false;
        }
        /// <summary>
        /// A live session is first disposed, and the search itself only starts on a later Update,
        /// once the session reads as disposed and the else branch runs.
        /// </summary>
        void StartNetworking()
        {
            if (LIVESearch != null)
                return;

            if (networkSession != null && !networkSession.IsDisposed)
            {
                networkSession.Dispose();
            }
            else
            {
                networkSession = null;
                startedNetworking = true;
                FindSession();
            }
        }
        public void StartGame()
        {
            visible = false;
            // The match-found notice is shown only when the player is elsewhere, such as on the
            // card collection or in a non-Attractor challenge, and only if no Guide box is already
            // open.
            if (waitingForMatch && (q.CardCollection.Showing || !(q.Challenge is Challenges.Attractor)))
            {
                if (!Guide.IsVisible)
                {
                    List<string> sel = new List<string>();
                    sel.Add("Let's kick butt");
                    try
                    {
                        Guide.BeginShowMessageBox("Match Found", "A multiplayer match has been found, and the game will now begin.",
                            sel, 0, MessageBoxIcon.None, null, null);
                    }
                    catch (Exception) { }
                }
            }
            waitingForMatch = false;
            // The host already set startingHost in CheckForStartGame.
            if (!networkSession.IsHost)
                status = Status.startingClient;
            // Every machine reads the level from session property 0, so host and clients load the
            // same map.
            MultiPlayer.MPLevels level = (MultiPlayer.MPLevels)networkSession.SessionProperties[0];
            q.NetworkGame = true;
            q.Menu.InitGame("MP", true);
            q.TwoPlayer = q.Menu.TwoPlayer;
            Debug.WriteLine("start game pos: " + q.Multiplayer.PacketReader.Position);
            q.Multiplayer.StartLevel(level);
        }
        public void Show(int controller)
        {
            Initialize();
            visible = true;
            UpdateControls();
            // Sign-in starts after Initialize, so localGamerCount already reflects the menu's
            // two-player setting.
            multiSignIn.Start(localGamerCount, true);
        }
        public void Cancel()
        {
            visible = false;
            // Disposing the session also makes any callback that completes later take its own
            // cancel path, because startedNetworking is cleared below.
            if (networkSession != null && !networkSession.IsDisposed)
                networkSession.Dispose();
            q.Menu.TwoPlayer = false;
            startedNetworking = false;
            waitingForMatch = false;
        }
        public void Update(float dt)
        {
            // Sign-in is updated even while the lobby is hidden, so its control keeps working
            // during matchmaking in the background.
            multiSignIn.Update();
            if (!visible) return;
            if (multiSignIn.Visible) return;

            // A player dropping out after sign-in closes cancels the whole lobby.
            if (multiSignIn.JoinedPlayers.Count != localGamerCount)
            {
                Cancel();
                return;
            }
            if (!startedNetworking)
                StartNetworking();

            CheckForStartGame();

            UpdateControls();
            if (JustPressed(Buttons.B)) Cancel();
            textTimer += dt;
        }
        void CheckForStartGame()
        {
            // Runs only while a live session exists and networking has not been cancelled; Update
            // on the session must be pumped every frame for events and packets to arrive.
            if (networkSession != null && !networkSession.IsDisposed && startedNetworking)
            {
                networkSession.Update();
                // The host needs at least one other gamer and a completed create or join before it
                // can start.
                if (networkSession.AllGamers.Count > 1 && status == Status.waiting)
                {
                    if (networkSession.IsHost && networkSession.IsEveryoneReady)
                    {
                        status = Status.startingHost;
                        networkSession.StartGame();
                        StartGame();
                    }
                }

                // If the signed-in count changed, sign-in restarts and Initialize clears
                // startedNetworking, so a later StartNetworking disposes this session and searches
                // again.
                if (multiSignIn.JoinedPlayers.Count != localGamerCount)
                {
                    multiSignIn.Start(localGamerCount, true);
                    Initialize();
                    return;
                }

                if (CheckForTeamList())
                {
                    StartGame();
                }
            }
        }
        /// <summary>
        /// Reads packets for the first local gamer, skipping its own and those from departed
        /// gamers; a TeamList packet makes this return true, leaving the rest of that packet unread
        /// in the shared reader.
        /// </summary>
        public bool CheckForTeamList()
        {
            if (networkSession == null || !startedNetworking) return false;
            LocalNetworkGamer local = networkSession.LocalGamers[0];
            PacketReader reader = q.Multiplayer.PacketReader;
            while (local.IsDataAvailable)
            {
                NetworkGamer sender;
                local.ReceiveData(reader, out sender);
                if (sender.IsLocal) continue;
                if (sender.HasLeftSession) continue;
                int type = reader.ReadByte();
                if (type != (int)PacketType.TeamList)
                    continue;
                // ReceiveTeamList reads the rest of that packet from the same reader, and
                // WaitingForTeamList stays true until it has done so.
                q.Multiplayer.WaitingForTeamList = true;
                return true;
            }
            return false;
        }
        public void ReceiveTeamList(int teamCount)
        {
            PacketReader reader = q.Multiplayer.PacketReader;
            // Layout is a count byte followed by four bytes per player: id, team, kills and
            // deaths. A count of 2 therefore spans 9 bytes.
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                byte playerID = reader.ReadByte();
                int team = reader.ReadByte();
                NetworkGamer gamer = q.Multiplayer.NetworkSession.FindGamerById(playerID);
                if (gamer == null || gamer.HasLeftSession)
                {
                    // The kills and deaths bytes of a skipped gamer are read past, so the reads
                    // after it stay in line.
                    reader.ReadByte();
                    reader.ReadByte();
                    continue;
                }
                Player player = q.Multiplayer.AddPlayer(gamer, team, teamCount);
                // add score
                player.Kills = reader.ReadByte();
                player.Deaths = reader.ReadByte();
                Debug.WriteLine("read playerlist " + playerID + " " + player.Team + " " + player.Kills + " " + player.Deaths);
            }
            // Clearing the flag and reordering the players completes the handoff that
            // CheckForTeamList began.
            q.Multiplayer.WaitingForTeamList = false;
            q.Multiplayer.MakeHumanPlayersFirst();
        }

        public void Draw()
        {
            if (!visible) return;
            multiSignIn.Draw();
            q.SpriteBatch.Begin();
            string text;
            switch (status)
            {
                case Status.searching: text = "Searching for games"; break;
                case Status.joining: text = "Joining game"; break;
                case Status.creating: text = "Creating game"; break;
                case Status.waiting: text = ""; break;
                case Status.startingHost: text = "Starting game (host)"; break;
                case Status.startingClient: text = "Starting game (client)"; break;
                case Status.waitingLive: text = "Waiting for LIVE"; break;
                default: text = errorMessage; break;
            }
            Vector2 size = itemFont.MeasureString(text);
            // The text is centred on x = 600 at y = 400, and the alpha pulses between 0.2 and 2.2
            // as textTimer grows.
            Vector2 pos = new Vector2(600 - size.X / 2, 400);
            float alpha = (float)Math.Sin(textTimer / 300) + 1.2f;
            
            if (!multiSignIn.Visible)
            {
                // While waiting for a match, the status text moves 150 pixels right.
                if (waitingForMatch) pos.X += 150;
                q.SpriteBatch.DrawString(itemFont, text, pos + Vector2.One * 2,
                    new Color(Color.Black, alpha));
                q.SpriteBatch.DrawString(itemFont, text, pos,
                    new Color(Color.DarkRed, alpha));
            }
            string msg = "";
            // The normal lobby shows a plain cancel prompt; during background matchmaking the
            // prompt names matchmaking and is hidden while a Guide box is open.
            if (!waitingForMatch)
            {
                msg = cancelMsg;
                pos = new Vector2(715, 503);
            }
            else if (!Guide.IsVisible)
            {
                msg = "Cancel LIVE Match Making";
                pos = new Vector2(600, 517);
            }
            if (msg != "")
            {
                q.SpriteBatch.DrawString(cancelFont, msg, pos + Vector2.One * 2, Color.Black);
                q.SpriteBatch.DrawString(cancelFont, msg, pos, Color.DarkRed);
                // The B button icon sits 35 pixels left of the prompt text.
                q.SpriteBatch.Draw(bButton, pos + new Vector2(-35, 3), Color.White);
            }

            q.SpriteBatch.End();
        }

        /// <summary>
        /// Called while the lobby is hidden so that a found match still starts the game; textTimer
        /// keeps advancing so the banner pulses.
        /// </summary>
        public void WaitingUpdate(float dt)
        {
            if (!waitingForMatch) return;
            CheckForStartGame();
            textTimer += dt;
        }
        public void WaitingDraw()
        {
            if (!waitingForMatch) return;
            
            // The banner sits near the top of the screen with a one-pixel shadow, in contrast to
            // the two-pixel shadow used in Draw.
            Vector2 pos = new Vector2(500, 36);
            float alpha = (float)Math.Sin(textTimer / 300) + 1.2f;
            q.SpriteBatch.Begin();
            q.SpriteBatch.DrawString(cancelFont, waitingMsg, pos + Vector2.One,
                new Color(Color.Black, alpha));
            q.SpriteBatch.DrawString(cancelFont, waitingMsg, pos,
                new Color(Color.DarkRed, alpha));

            q.SpriteBatch.End();
        }
    }
}
