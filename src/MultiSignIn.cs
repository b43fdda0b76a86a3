/*
 * Shows a join panel where local gamers sign in for a session, up to a given number of players.
 * Start shows it and resets the list of joined controller indices. Each frame, Update lets an A
 * press add that controller's signed-in gamer, or opens the sign-in guide if that controller has
 * none. A B press removes a gamer or closes the panel, and the panel closes once enough gamers
 * have joined. Platform sign-in and sign-out events keep the list and the profile pictures in step
 * while the panel is visible, and pictures are fetched asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Menus;

namespace Creed_Arena
{
    /*
     * Shows a list of people to sign in.
     */
    class MultiSignIn : SelectorControl
    {

        Texture2D back;
        public bool Visible;
        Rectangle size;
        int players;
        bool online;
        /// <summary>
        /// Controller indices (PlayerIndex as int) in join order. GetLocalGamers and Draw read them
        /// in this order, and Hide may move the first entry to the end.
        /// </summary>
        public List<int> JoinedPlayers;
        /// <summary>
        /// Indexed by PlayerIndex 0 to 3. A slot stays null until a profile fetch succeeds, and
        /// Draw then shows emptyBox.
        /// </summary>
        Texture2D[] profilePics = new Texture2D[4];
        Texture2D aButton, bButton;
        Texture2D emptyBox;
        SpriteFont arial;
        /// <summary>
        /// Set by AddPlayer when the pressing controller has no signed-in gamer. Update opens the
        /// sign-in guide on a frame when no guide is showing.
        /// </summary>
        bool needGuide = false;

        public MultiSignIn(CreedArena game)
            : base(game)
        {
            // Subscribed for the object's lifetime; both handlers ignore events while the panel is
            // hidden.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedOutEvent);
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInEvent);
            back = game.Content.Load<Texture2D>("textures/blank");
            emptyBox =  game.Content.Load<Texture2D>("textures/blankProfile");
            arial = game.Content.Load<SpriteFont>("fonts/cardBody");
            aButton =  game.Content.Load<Texture2D>("textures/controller/A");
            bButton =  game.Content.Load<Texture2D>("textures/controller/B");
        }

        /// <summary>
        /// Clears the picture even for a gamer who never joined. The result tells whether the index
        /// was in the list, which Update uses to decide whether B closes the panel.
        /// </summary>
        bool RemoveGamer(PlayerIndex which)
        {
            int index = (int)which;
            profilePics[index] = null;
            if (JoinedPlayers.Contains(index))
            {
                JoinedPlayers.Remove(index);
                return true;
            }
            return false;
        }

        void SignedOutEvent(object sender, SignedOutEventArgs e)
        {
            if (!Visible)
                return;
            RemoveGamer(e.Gamer.PlayerIndex);
        }
        void SignedInEvent(object sender, SignedInEventArgs e)
        {
            if (!Visible)
                return;
            int index = (int)e.Gamer.PlayerIndex;
            // A gamer who signs in while the panel is open joins at once without pressing A,
            // unless already listed.
            if (!JoinedPlayers.Contains(index))
                JoinedPlayers.Add(index);
            e.Gamer.BeginGetProfile(EndGetProfile, e.Gamer);
        }
        /// <summary>
        /// Completion callback for BeginGetProfile. If EndGetProfile throws, the picture stays
        /// null.
        /// </summary>
        void EndGetProfile(IAsyncResult result)
        {
            SignedInGamer gamer = result.AsyncState as SignedInGamer;
            try
            {
                GamerProfile profile = gamer.EndGetProfile(result);
                profilePics[(int)gamer.PlayerIndex] = profile.GamerPicture;
            }
            catch (Exception)
            {
                //Not allowed, probably a guest account.
            }
        }

        public void Start(int players, bool online)
        {
            Visible = true;
            this.players = players;
            this.online = online;
            // JoinedPlayers is first created here, so GetLocalGamers depends on Start having run.
            JoinedPlayers = new List<int>() { };

            // If A already reads as just pressed here and only one player is wanted, that
            // controller is added straight away.
            UpdateControls();
            // One slot fits in a 400-wide box and two in an 800-wide box, matching the 400-pixel
            // step between slots in Draw.
            if (players == 1)
                size = new Rectangle(400, 380, 400, 120);
            else 
                size = new Rectangle(200, 380, 800, 120);
            if (JustPressed(Buttons.A) && players == 1)
                AddPlayer();
            
        }

        public List<SignedInGamer> GetLocalGamers()
        {

            List<SignedInGamer> ret = new List<SignedInGamer>();
            // The returned list follows JoinedPlayers order.
            for (int i = 0; i < JoinedPlayers.Count; i++)
            {
                ret.Add(SignedInGamer.SignedInGamers[(PlayerIndex)JoinedPlayers[i]]);
            }
            return ret;
        }

        void AddPlayer()
        {
            // WhoJustPressed gives the controller index used both to look up the gamer and as the
            // key in JoinedPlayers.
            int index = WhoJustPressed(Buttons.A);
            SignedInGamer gamer = SignedInGamer.SignedInGamers[(PlayerIndex)index];
            if (gamer != null)
            {
                if (!JoinedPlayers.Contains(index))
                {
                    JoinedPlayers.Add(index);
                    // The fetch starts only for a newly added index, so repeated A presses do not
                    // start duplicate fetches.
                    gamer.BeginGetProfile(EndGetProfile, gamer);
                }
            }
            else
                needGuide = true;
        }

        void Hide()
        {
            Visible = false;

            // With two or more joined, a first gamer who is a guest or lacks the online-session
            // privilege is moved once to the end. For example, [2, 0] with gamer 2 a guest becomes
            // [0, 2].
            if (JoinedPlayers.Count > 1)
            {
                SignedInGamer gamer = SignedInGamer.SignedInGamers[(PlayerIndex)JoinedPlayers[0]];
                if (gamer != null && (!gamer.Privileges.AllowOnlineSessions || gamer.IsGuest))
                {
                    int player = JoinedPlayers[0];
                    JoinedPlayers.RemoveAt(0);
                    JoinedPlayers.Add(player);
                }
                
            }
            game.Menu.UpdateControls(); 
        }

        public void Update()
        {
            if (!Visible)
                return;

            // The guide is opened only when none is showing. On every other frame, including
            // frames while the guide is up, input is read below.
            if (needGuide && !Guide.IsVisible)
            {
                // Asks for one sign-in pane, limited to online-enabled profiles when online is
                // true.
                Guide.ShowSignIn(1, online);
                needGuide = false;
            }
            else
            {
                UpdateControls();
                if (JustPressed(Buttons.A))
                {
                    AddPlayer();
                }
                // B from a joined controller removes that gamer. B from any other controller
                // closes the panel.
                if (JustPressed(Buttons.B))
                {
                    int id = WhoJustPressed(Buttons.B);
                    if (!RemoveGamer((PlayerIndex)id))
                        Hide();
                }
                // The panel closes as soon as the joined count reaches the requested number,
                // including right after an A press on the same frame.
                if (JoinedPlayers.Count >= players)
                    Hide();
            }
        }

        public void Draw()
        {

            if (!Visible)
                return;
            
            game.SpriteBatch.Begin();
            Vector2 pos = new Vector2((float)size.X + 10, (float)size.Y + 10);
            game.SpriteBatch.DrawString(arial,"Join Session", pos + new Vector2(5,-45), Color.White);
            Color c = new Color(Color.Black, 0.5f);
            game.SpriteBatch.Draw(back, size, c);
            for (int i = 0; i < players; i++)
            {
                // Slot i shows the i-th joined gamer in list order, not controller i. Slots past
                // the joined count show emptyBox with a join prompt.
                bool joined = (i < JoinedPlayers.Count);
                Texture2D tex;
                if (joined)
                {
                    int gamerIndex = JoinedPlayers[i];
                    tex = profilePics[gamerIndex];
                    String name = SignedInGamer.SignedInGamers[(PlayerIndex)JoinedPlayers[i]].Gamertag;
                    game.SpriteBatch.DrawString(arial,name, pos + new Vector2(70,20), Color.White);
                }
                else
                {
                    tex = emptyBox;
                }

                // Covers joined gamers whose picture has not arrived or could not be read.
                if (tex == null)
                    tex = emptyBox;
                game.SpriteBatch.Draw(tex, pos, Color.White);

                Texture2D button;
                if (joined) button = bButton;
                else button = aButton;
                game.SpriteBatch.Draw(button, pos + new Vector2(0, 70), Color.White);
                String s;
                if (joined) s = "leave";
                else s = "join";
                game.SpriteBatch.DrawString(arial, s, pos + new Vector2(30, 70), Color.White);

                // Each slot sits 400 pixels to the right of the previous one.
                pos.X += 400.0f;
            }

            game.SpriteBatch.End();
        }

    }

}
