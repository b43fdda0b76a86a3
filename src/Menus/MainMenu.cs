/*
 * Runs the title menu: it lists the entries, reacts to the chosen one, and hosts sub-menus for
 * options, how-to-play, sign-in, multiplayer selection and the lobby, passing input to whichever
 * one is showing. Starting a tournament goes through InitGame, which resets game state and hands
 * InitGameAction to q.Loading; Update then waits for q.Loading.Finished before leaving the menu
 * and starting the card collection. Draw rebuilds the graphics, including the blur used behind How
 * To Play, whenever the window size changes, and Update does nothing until that has happened.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// The main menu
    /// </summary>
    public class MainMenu : Menu
    {
        // dimensions of the underpanel
        private Panel underPanel;
        /// <summary>
        /// Strip drawn 175 pixels below the top of the main panel, 100 pixels tall and as wide as
        /// the panel; set in InitGraphics.
        /// </summary>
        private Rectangle underPanelRect;

        // help options menu
        public HelpOptions HelpOptions;
        // how to play menu
        private HowToPlay howToPlay;
        // lobby for multiplayer games
        public MultiplayerLobby Lobby;
        // menu to select multiplayer games
        private MultiplayerMenu multiplayerMenu;
        // player signin menu
        private MultiSignIn multiSignIn;

        // waiting to start our deck
        // this used to retrieve the players card collection
        private bool waitingToStart = false;

        // the gaussian buffer for blurring the background
        // of the how to play, help and objectives menus
        private Gaussian gaussian;
        private string playerName;
        private int lastController;
        private SpriteFont msgFont;
        private bool twoPlayer = false;
        /// <summary>
        /// Window size the graphics were built for; Draw and Update compare it with the current
        /// size to detect a change.
        /// </summary>
        private Point oldRes;

        private string purchaseMsg = "";
        private int waitingToPurchase = -1;
        private int oldWaitingToPurchase = -1;
        /// <summary>
        /// Accumulates dt in Update and drives the pulsing alpha of the message drawn in Draw.
        /// </summary>
        private float textTimer = 0;
        
        public bool TwoPlayer
        {
            get { return twoPlayer; }
            set { twoPlayer = value; }
        }

        /// <summary>
        /// Construct the menu
        /// </summary>
        /// <param name="game"></param>
        public MainMenu(CreedArena game)
            : base(game)
        {
            // The four entries in display order; SelectItem matches on these exact strings, so
            // renaming one here also means changing its case label.
            items.Add("Solo Tournament");
            items.Add("Options");
            items.Add("How To Play");
            items.Add("Exit");

            size = new Vector2(350,200);
            color = new Color(0, 0, 0, 50);

            fontColor = Color.Gray;

            itemHeight = 40;

            HelpOptions = new HelpOptions(game);
            howToPlay = new HowToPlay(game);
            Lobby = new MultiplayerLobby(game);
            multiplayerMenu = new MultiplayerMenu(game);
            multiSignIn = new MultiSignIn(game);
        }

        public override void Show()
        {
            TwoPlayer = false;
            multiplayerMenu.Hide();
            base.Show();
        }

        /// <summary>
        /// Called from Draw on first use or after a resize. The old blur buffer is disposed before
        /// a new one is built at the current size and format.
        /// </summary>
        private void InitGraphics()
        {
            Helper.Dispose(gaussian);

            gaussian = new Gaussian(q,
                q.Width, q.Height,
                q.GraphicsDevice.DisplayMode.Format,
                q.GraphicsDevice.PresentationParameters.MultiSampleType,
                q.GraphicsDevice.PresentationParameters.MultiSampleQuality);

            gaussian.SetBlur(100);

            // Places the menu 150 pixels from the left with its bottom on the bottom edge, since
            // size.Y is 200; oldRes records the size these values were built for.
            position = new Vector2(150f, q.Height-size.Y);
            oldRes = new Point(q.Width, q.Height);
            base.InitGraphics();

            msgFont = q.Content.Load<SpriteFont>("Fonts/cardHeading");
            underPanelRect = new Rectangle(mainPanelRect.X, mainPanelRect.Y+175, mainPanelRect.Width,
                100);
            underPanel = new Panel(q.SpriteBatch, underPanelRect, position, new Color(0, 0, 0, 100), back);

        }

        /// <summary>
        /// Initialize everything that needs to happen while the loadingclasses loading thread is active
        /// </summary>
        private void InitGameAction()
        {
            Debug.WriteLine("init game action 1");
            // Runs under q.Loading; the card collection, saved progress and chart are initialized
            // in this order.
            q.CardCollection.Initialize();
            q.Storage.StorageOperation(Storage.StorageClass.Operation.LoadProgress);
            q.Chart.Initialize();
            Debug.WriteLine("init game action 4");
        }

        /// <summary>
        /// Initialize game elements
        /// </summary>
        public void InitGame(string playerName, bool needCardCollection)
        {
            Debug.WriteLine("init game start");

            // Scene threads are waited on before any of the shared game state below is reset.
            q.Scene.WaitForThreads();

            q.CardCollection.NeedScene = false;
            q.Storage.PlayerName = playerName;
            q.Players.Clear();

            q.Difficulty.Reset();

            q.TwoPlayer = TwoPlayer;

            // q.Loading runs InitGameAction; waitingToStart makes Update poll q.Loading.Finished
            // and complete the start once loading is done.
            q.Loading.Start(InitGameAction);

            waitingToStart = true;

            Debug.WriteLine("init game end");
        }

        /// <summary>
        /// Select what item in the menu to select
        /// </summary>
        /// <param name="which"></param>
        protected override void SelectItem(int which, int controller)
        {
            string item = items[which];

            switch (item)
            {
                case "Solo Tournament":
                    // create the game mode and start the game
                    q.Input.UpdateControls();
                    TwoPlayer = false;
                    q.NetworkGame = false;
                    // Fallback name used when no gamer is signed in on the selecting controller; a
                    // signed-in gamer's gamertag and invert-Y default replace it, the latter
                    // stored as -1 or 1.
                    playerName = "Apocalypse 5";
                    SignedInGamer gamer = SignedInGamer.SignedInGamers[(PlayerIndex)controller];
                    if (gamer != null)
                    {
                        playerName = gamer.Gamertag;
                        q.Options.InvertY = gamer.GameDefaults.InvertYAxis ? -1 : 1;
                    }

                    // InitGame clears q.Players, so the player actor and HumanPlayer are built
                    // only after it, bound to the controller that made the choice.
                    InitGame(playerName, true);

                    Actor h = new Actors.Human(q, Vector3.Zero, 0);
                    Player p = new Players.HumanPlayer(q, h, 1, controller, playerName);

                    break;
                case "Co-Op Tournament":
                    lastController = controller;
                    TwoPlayer = true;
                    q.NetworkGame = false;
                    multiSignIn.Start(2, false);
                    break;
                case "Live Multiplayer":
                    multiplayerMenu.Show();
                    break;
                case "How To Play":
                    howToPlay.Showing = true;
                    break;
                case "Options":
                    HelpOptions.Show();
                    // Hides the selector by zeroing its alpha while options show; Update restores
                    // selectorColor once the plain menu is updated again.
                    selector.Color = new Color(selectorColor, 0);
                    break;
                case "Exit":
                    q.Exit();
                    break;
            }
        }

        /// <summary>
        /// Update the menu
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {

                
            // check if we are waitining to add two players
            // and we are done loading everything
            if(waitingToStart && q.Loading.Finished)
            {
                Debug.WriteLine("Starting card collection");
                waitingToStart = false;
                q.InMenu = false;
                // Runs once per start: the flag is cleared first, then the menu is left and the
                // chosen name is added to the chart before the card collection starts.
                q.Chart.AddPlayer(playerName);

                q.CardCollection.Start(false);
            }
            else
            {
                // Until Draw has rebuilt the graphics for the current window size, the menu
                // ignores input.
                if (new Point(q.Width, q.Height) != oldRes || gaussian == null)
                    return;


                if (howToPlay.Showing)
                {
                    howToPlay.Update(dt);
                    UpdateControls();
                }
                else
                {
                    multiplayerMenu.Update(dt);

                    // Each open sub-menu takes input on its own: while the multiplayer menu or the
                    // sign-in screen is visible, nothing below runs.
                    if (multiplayerMenu.Visible)
                        return;
                    multiSignIn.Update();
                    if (multiSignIn.Visible) return;
                    if (items[selectedItem] == "Live Multiplayer" && Lobby.Visible)
                    {
                        Lobby.Update(dt);
                        // With the lobby open, the main menu itself is updated only while the
                        // lobby is waiting for a match.
                        if (!Lobby.WaitingForMatch) return;
                        base.Update(dt);
                    }
                    else if (HelpOptions.Showing)
                        HelpOptions.Update(dt);
                    else
                    {
                        if (selector.Color.A == 0)
                            selector.Color = selectorColor;
                        base.Update(dt);
                    }


                    // Co-op starts once sign-in is no longer visible; TwoPlayer is set by the
                    // Co-Op Tournament entry.
                    if(TwoPlayer && !multiSignIn.Visible)
                        StartTwoPlayer();
                    textTimer += dt;
                }
            }
        }

        public void StartTwoPlayer()
        {
            // Builds two human players on controllers 0 and 1 and adds both to the chart, after
            // InitGame has cleared the player list.
            InitGame("PlayerOne", true);
            Actor h = new Actors.Human(q, Vector3.Zero, 0);
            Player p = new Players.HumanPlayer(q, h, 1, 0, "PlayerOne");
            q.Chart.AddPlayer("PlayerOne");

            h = new Actors.Human(q, Vector3.Zero, 0);
            p = new Players.HumanPlayer(q, h, 1, 1, "PlayerTwo");
            q.Chart.AddPlayer("PlayerTwo");
        }


        public override void Draw()
        {
            // The resize check comes first, so a changed window rebuilds the blur buffer and
            // panels before anything is drawn with them.
            if (new Point(q.Width, q.Height) != oldRes || gaussian == null)
            {
                InitGraphics();
                Show();
            }

            // show lobby if we are doing that
            if (items[selectedItem] == "Live Multiplayer" && Lobby.Visible)
            {
                Lobby.Draw();
                if (!Lobby.WaitingForMatch) return;
            }

            if (multiSignIn.Visible)
            {
                multiSignIn.Draw();
            }
            else if (howToPlay.Showing)
            {
                DarkenScreen();
                howToPlay.Draw();
                return;
            }
            else
            {
                base.Draw();
                
                q.SpriteBatch.Begin();
                underPanel.Draw();

                // draw the message


                Vector2 msgSize = msgFont.MeasureString(purchaseMsg);
                // The message is centred on x = 800 at y = 400; a black copy two pixels down and
                // right is drawn first as a shadow.
                Vector2 msgPos = new Vector2(800 - msgSize.X / 2, 400);

                // Alpha swings between 0.2 and 2.2 as textTimer grows, one cycle every 2π × 300,
                // about 1885 units of dt.
                float alpha = (float)Math.Sin(textTimer / 300) + 1.2f;
                q.SpriteBatch.DrawString(msgFont, purchaseMsg, msgPos + Vector2.One*2, new Color(Color.Black, alpha));
                q.SpriteBatch.DrawString(msgFont, purchaseMsg, msgPos, new Color(Color.DarkRed, alpha));
                
                q.SpriteBatch.End();

                multiplayerMenu.Draw(); 
              
                if (HelpOptions.Showing)
                    HelpOptions.Draw();
            }
        }

        private void DarkenScreen()
        {
            // Copies the current frame into resolve, blurs it, then redraws it at half brightness
            // and 0.7 alpha over a black screen as the backdrop for How To Play.
            q.GraphicsDevice.ResolveBackBuffer(resolve);

            gaussian.BlurTexture(resolve);
            q.GraphicsDevice.Clear(Color.Black);

            q.SpriteBatch.Begin();
            q.SpriteBatch.Draw(gaussian.Result, Vector2.Zero, new Color(.5f,.5f,.5f,.7f));
            q.SpriteBatch.End();
        }

        protected override void DrawMenuItems()
        {
            // Items start 5 pixels in from the main panel's left edge and are spaced itemHeight
            // (40) apart.
            Vector2 pos = new Vector2(mainPanelRect.X + 5, mainPanelRect.Y);
            foreach (string item in items)
            {
                // The listed items are drawn white, the others in the grey default.
                fontColor = Color.Gray;
                switch (item)
                {
                    case "Solo Tournament":
                    case "Co-Op Tournament":
                    case "Help & Options":
                    case "Exit":
                        fontColor = Color.White;
                        break;
                }

                q.SpriteBatch.DrawString(itemFont, item, pos, fontColor);
                pos.Y += itemHeight;
            }

           
        }
    }
}
