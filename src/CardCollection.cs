/*
 * Runs the challenge-card screen between matches. It builds the ordered list of challenge cards,
 * tracks which are unlocked and selected, and lets the player scroll and pick one with pad,
 * keyboard or mouse. A string state in fadeStatus drives both Update and Draw through the stages
 * of a transition: the last scene frame darkens (sceneOut), the sky dome brightens (skyIn), the
 * chosen card grows off screen (cardsOut), a short wait hands loading to game.Loading, and the new
 * scene fades in (sceneIn) until showing turns false. After a match, StartScore and StartChart
 * show the score and chart tables, and Start then returns to the cards. Cards slide between
 * placements computed by CalcCardPlacement, each is drawn over a blurred copy of the frame beneath
 * it, and GetProgress and SetProgress move unlock and completion state to and from storage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Creed_Arena.Challenges;
using Creed_Arena.Players;
using Creed_Arena.Menus;
using Creed_Arena.Storage;

namespace Creed_Arena
{
    /// <summary>
    /// Update and Draw do nothing beyond their early checks while showing is false, but Draw still
    /// checks the window size first.
    /// </summary>
    public class CardCollection : SelectorControl
    {
        #region Vars

        /// <summary>
        /// Challenge cards in the fixed order built by Initialize. Indexes into this list are what
        /// selected, unlocked and the saved ChallengeData entries refer to.
        /// </summary>
        private List<ChallengeCard> cards;
        /// <summary>
        /// Sky dome position, scaled by ten to (-1400, -200, -200).
        /// </summary>
        private Vector3 skyPos = new Vector3(-140, -20, -20) * 10;

        /// <summary>
        /// Public flag. StartScore, StartChart and StartChallenge set it true. It is false while
        /// the card screen or a load is showing.
        /// </summary>
        public bool NeedScene = false;

        private ChartDraw chart;

        /// <summary>
        /// resolve holds the current frame at window size, used for blurring behind cards and
        /// tables. sceneResolve holds the last frame of the finished scene at back buffer size,
        /// used for the fade-out.
        /// </summary>
        protected ResolveTexture2D resolve, sceneResolve;

        private SkyDome sky;
        private Camera camera;

        /// <summary>
        /// Sky camera rotation. Its first component drops by 0.002 on every Update, so the sky
        /// turns at a rate tied to the number of updates, not to dt.
        /// </summary>
        private Vector3 camRot;

        private Gaussian gaussian;

        private RenderTarget2D renderTarget;
        private DepthStencilBuffer DSB;

        private Texture2D blank, bButton, leftArrow, rightArrow;
        private Vector2 leftArrowPos, rightArrowPos;
        private SpriteFont cardFont;

        /// <summary>
        /// Screen rectangle of the selected card at full size: 500 by 500, centred horizontally and
        /// within the top 90 percent of the window. It is set by InitGraphics.
        /// </summary>
        private Rectangle cardShape;

        private bool showing = false;

        /// <summary>
        /// unlocked counts the cards opened from the start of the list. selected is the card at the
        /// centre of the row.
        /// </summary>
        private int selected = 0, unlocked = 0;
        private bool drawChart = false, drawScore = false;

        private float fadeTimer = 0;
        /// <summary>
        /// Current stage of the screen transition. Update and Draw both branch on the same strings:
        /// sceneOut, skyIn, noFade, cardsOut, waitForLoad, sceneIn and skyOut.
        /// </summary>
        private string fadeStatus = "sceneOut";

        /// <summary>
        /// scrollTimer runs from 0 up to scrollTime (200 ms). Dividing it by scrollTime gives the 0
        /// to 1 lerp factor that moves cards from OldPos to NewPos.
        /// </summary>
        private float scrollTimer = 0, scrollTime = 200;
        /// <summary>
        /// Counts Update calls spent in waitForLoad.
        /// </summary>
        private int waitCount = 0;

        private float chartTimer = 0;

        /// <summary>
        /// Set by StartChallenge and cleared only by Initialize. While it is true, each Start saves
        /// progress and chart.
        /// </summary>
        private bool needSave = false;

        /// <summary>
        /// Length of the sceneOut fade in milliseconds. Start sets it to 3500.
        /// </summary>
        private float fadeOutTime = 2000;

        private Button leaveButton;

        public bool Showing { get { return showing; } }
        /// <summary>
        /// True while the score or chart table is on screen.
        /// </summary>
        public bool TablesVisible { get { return (drawChart || drawScore) && showing; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Loads textures, the font and the sky dome, and sets up a camera whose projection uses
        /// the window aspect ratio. Resources sized to the window are made later, when the first
        /// Draw finds resolve null and calls InitGraphics.
        /// </summary>
        public CardCollection(CreedArena game) : base(game)
        {
            blank = game.Content.Load<Texture2D>("textures/blank");
            bButton = game.Content.Load<Texture2D>("textures/controller/B");
            cardFont = game.Content.Load<SpriteFont>("fonts/cardBody");

            leftArrow = game.Content.Load<Texture2D>("textures/Mouse/left-arrow");
            rightArrow = game.Content.Load<Texture2D>("textures/Mouse/right-arrow");

            sky = new SkyDome(game, "challengeBack", true);
            sky.LoadContent(game.Content);
            // The sky starts dark so that skyIn can raise its brightness from zero.
            sky.Brightness = 0;
            camera = new Camera(game, false, 0);
            camera.InitializeProj(Vector3.Zero, Vector3.One, 1, (float)game.Width / (float)game.Height);
            camRot = new Vector3(0, 0, -0.3f);

            leaveButton = new Button(game, "Leave Tournament", Color.Red);
        }

        /// <summary>
        /// Rebuilds every window-sized resource. Draw calls this whenever resolve is missing or the
        /// window size no longer matches, so each earlier instance goes to Helper.Dispose before it
        /// is replaced.
        /// </summary>
        private void InitGraphics()
        {
            // Example: a 1280 by 720 window gives X = (1280 - 500) / 2 = 390 and Y = (648 - 500) /
            // 2 = 74.
            cardShape = new Rectangle((game.Width - 500) / 2, (int)(game.Height * 0.9f - 500) / 2, 500, 500);

            // sets up resolve texture
            Helper.Dispose(resolve);
            resolve = new ResolveTexture2D(game.GraphicsDevice, game.Width, game.Height, 1, game.GraphicsDevice.DisplayMode.Format);

            // set up resolve texture for challenge scene
            Helper.Dispose(sceneResolve);
            sceneResolve = new ResolveTexture2D(game.GraphicsDevice,
            game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight,
            1, game.GraphicsDevice.PresentationParameters.BackBufferFormat);

            // sets up render target for drawing charts
            MultiSampleType mult = MultiSampleType.None;
            int quality = game.GraphicsDevice.PresentationParameters.MultiSampleQuality;

            Helper.Dispose(renderTarget);
            renderTarget = new RenderTarget2D(game.GraphicsDevice,
            cardShape.Width, cardShape.Height, 0,
            game.GraphicsDevice.DisplayMode.Format, mult, quality, RenderTargetUsage.PreserveContents);

            Helper.Dispose(DSB);
            DSB = new DepthStencilBuffer(game.GraphicsDevice,
            cardShape.Width, cardShape.Height, DepthFormat.Depth24, mult, quality);

            // sets up gaussian blur class
            Helper.Dispose(gaussian);
            // The blur target matches the window size, so its Result can be sampled with the same
            // rectangles the cards are drawn at.
            gaussian = new Gaussian(game, game.Width, game.Height, game.GraphicsDevice.DisplayMode.Format,
            game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality);
            gaussian.SetBlur(5);

            // sets up charting class
            Helper.Dispose(chart);
            chart = new ChartDraw(game, cardShape);

            // set arrow positions
            leftArrowPos = new Vector2(cardShape.X - leftArrow.Width - 40, cardShape.Y + 40);
            // The arrows sit 40 pixels outside each side of the selected card and 40 pixels below
            // its top.
            rightArrowPos = new Vector2(cardShape.X + cardShape.Width + 40, cardShape.Y + 40);
        }

        /// <summary>
        /// Copies each card's status and supporters in list order into a ProgressData, along with
        /// the unlock count, the selection and the difficulty level.
        /// </summary>
        public ProgressData GetProgress()
        {
            ProgressData data = new ProgressData();

            foreach (ChallengeCard card in cards)
            {
                ChallengeData cData = new ChallengeData();
                cData.Status = card.Status;
                cData.SupportersWon = card.SupportersWon;
                data.Challenges.Add(cData);
            }

            data.Unlocked = unlocked;
            data.Selected = selected;
            data.Level = game.Difficulty.Level;

            return data;
        }

        /// <summary>
        /// Needs cards already built by Initialize and at least cards.Count entries in
        /// data.Challenges, matched by index to the order GetProgress writes. Placement is
        /// recomputed so the row shows the restored selection.
        /// </summary>
        public void SetProgress(ProgressData data)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].Status = data.Challenges[i].Status;
                cards[i].SupportersWon = data.Challenges[i].SupportersWon;
            }

            unlocked = data.Unlocked;
            selected = data.Selected;

            CalcCardPlacement();
            game.Difficulty.Level = data.Level;
        }

        /// <summary>
        /// Starts a fresh tournament. It rebuilds all 17 cards in the fixed order, each from its
        /// challenge's GetCard with the current cardShape, clears the selection and unlock count,
        /// then opens the first two cards.
        /// </summary>
        public void Initialize()
        {
            needSave = false;
            cards = new List<ChallengeCard>();
            cards.Add(new Training(game).GetCard(cardShape));
            cards.Add(new Tomb(game).GetCard(cardShape));
            cards.Add(new Chasm(game).GetCard(cardShape));
            cards.Add(new Platforms(game).GetCard(cardShape));
            cards.Add(new Kegs1(game).GetCard(cardShape));
            cards.Add(new Fort(game).GetCard(cardShape));
            cards.Add(new Cargo(game).GetCard(cardShape));
            cards.Add(new Kegs2(game).GetCard(cardShape));
            cards.Add(new Pyramid(game).GetCard(cardShape));
            cards.Add(new Palace(game).GetCard(cardShape));
            cards.Add(new Fort2(game).GetCard(cardShape));
            cards.Add(new TF2(game).GetCard(cardShape));
            cards.Add(new Kegs3(game).GetCard(cardShape));
            cards.Add(new TF3(game).GetCard(cardShape));
            cards.Add(new TF4(game).GetCard(cardShape));
            cards.Add(new Snipers(game).GetCard(cardShape));
            cards.Add(new TombB(game).GetCard(cardShape));

            selected = 0;
            unlocked = 0;
            UnlockCards(2);
            NeedScene = false;
        }

        /// <summary>
        /// Marks the next count cards after those already unlocked as AVAILABLE, stopping at the
        /// end of the list. Example: with unlocked 2 and count 2, cards 2 and 3 open and unlocked
        /// becomes 4. The counter still grows by the full count when the loop is cut short at the
        /// list end.
        /// </summary>
        private void UnlockCards(int count)
        {
            int last = unlocked + count;
            if (last > cards.Count) last = cards.Count;

            for (int i = unlocked; i < last; i++)
            {
                cards[i].Status = "AVAILABLE";
            }
            
            unlocked += count;
        }

        /// <summary>
        /// Records a win on the selected challenge. It marks the card COMPLETED, stores the fans
        /// from the crowd tally (both players' fans added in two-player), optionally opens two more
        /// cards, and advances the selection only when the next card is AVAILABLE.
        /// </summary>
        public void RegisterCompletion(bool unlockCards)
        {
            cards[selected].Status = "COMPLETED";

            game.Crowds.CalcFinalFans();

            cards[selected].SupportersWon = game.Crowds.Fans[0];
            if (game.TwoPlayer) cards[selected].SupportersWon += game.Crowds.Fans[1];

            if (unlockCards) UnlockCards(2);

            // Example: finishing card 1 with unlocked 2 opens cards 2 and 3; card 2 is AVAILABLE,
            // so selected becomes 2. A next card that is LOCKED or already COMPLETED leaves the
            // selection where it is.
            int checkSelected = selected + 1;
            if (checkSelected < cards.Count && cards[checkSelected].Status == "AVAILABLE")
                selected = checkSelected;
        }

        /// <summary>
        /// Begins the post-match sequence with the score table. Update switches to StartChart when
        /// game.Score reports Finished, or after 10 s in a network game.
        /// </summary>
        public void StartScore()
        {
            fadeStatus = "noFade";
            fadeTimer = 0;
            showing = true;
            NeedScene = true;
            drawScore = true;
            drawChart = false;

            UpdateControls();
        }

        /// <summary>
        /// Shows the chart over the live scene. noFade keeps the screen stage still while
        /// chart.Start runs its own animation.
        /// </summary>
        public void StartChart()
        {
            fadeStatus = "noFade";
            fadeTimer = 0;
            showing = true;
            NeedScene = true;
            drawChart = true;
            drawScore = false;
            chart.Start();

            UpdateControls();

            // scrollTimer is set to its end value, so the cards appear at their targets without
            // sliding.
            if (!game.NetworkGame) CalcCardPlacement();
            scrollTimer = scrollTime;
        }

        /// <summary>
        /// Only when a scene exists does this restore normal game speed, stop crowd audio, unload
        /// scene content, stop scene threads and drop the scene. Score.Showing is cleared in either
        /// case.
        /// </summary>
        public void UnloadScene()
        {
            NeedScene = false;
            if (game.Scene != null)
            {
                game.Speed = 1;
                game.Crowds.StopBackground();
                game.Scene.Content.Unload();
                game.Scene.KillThreads();
                game.Scene = null;
            }
            game.Score.Showing = false;
        }

        public void SaveProgress()
        {
            game.Storage.StorageOperation(Storage.StorageClass.Operation.SaveProgress);
            game.Storage.StorageOperation(Storage.StorageClass.Operation.SaveChart);
        }

        /// <summary>
        /// Returns to the card screen. With fadeOut true it fades from the last scene frame before
        /// showing the sky; with false it goes straight to skyIn.
        /// </summary>
        public void Start(bool fadeOut)
        {
            // Draws one more frame and captures it into sceneResolve. DrawFadeOut darkens this
            // image over fadeOutTime.
            game.Draw();
            game.GraphicsDevice.ResolveBackBuffer(sceneResolve);
            fadeTimer = 0;
            if (fadeOut) fadeStatus = "sceneOut"; else fadeStatus = "skyIn";
            fadeOutTime = 3500;
            showing = true;
            NeedScene = false;
            drawChart = false;

            game.Music.StartMenu();

            // needSave is first set by StartChallenge, so no save happens here until a challenge
            // has been started since Initialize.
            if (needSave) SaveProgress();

            // Walks the list backwards so that removing computer players does not skip the next
            // entry. Human players are reset for the next challenge.
            for (int i = game.Players.Count - 1; i >= 0; i--)
            {
                Player p = game.Players[i];
                if (!(p is HumanPlayer)) game.Players.Remove(p);
                else
                {
                    ((HumanPlayer)p).ReInitialize();
                    ((HumanPlayer)p).Rumbler.Stop();
                    p.Actor.Initialize();
                }
            }
 
            UpdateControls();
            CalcCardPlacement();
            scrollTimer = scrollTime;
        }

        /// <summary>
        /// Begins loading a chosen challenge. From the card screen, the cards first animate out;
        /// otherwise the load wait begins at once.
        /// </summary>
        public void LoadChallenge(Challenge challenge)
        {
            game.HUD.Indicators.Clear();

            game.Challenge = challenge;

            if (showing)
            {
                fadeStatus = "cardsOut";
                CalcCardsOutPlacement();
            }
            else
            {
                fadeStatus = "waitForLoad";
                waitCount = 0;
            }

            fadeTimer = 0;
            // scrollTimer restarts at 0 so the cardsOut lerp begins from the positions saved by
            // CalcCardsOutPlacement.
            scrollTimer = 0;
            showing = true;
            NeedScene = false;

            game.Music.FadeOut();
        }

        /// <summary>
        /// Finishes a load and switches to sceneIn so the new scene fades up over 2 s. Before that
        /// it picks the card the in-game menu shows, resets renderer shadow state, signals
        /// readiness to network players, and initialises the scene and challenge.
        /// </summary>
        public void StartChallenge()
        {
            fadeStatus = "sceneIn";
            fadeTimer = 0;

            // When no card list exists or in a network game, the card comes from the loaded
            // challenge and is marked AVAILABLE. The Attractor challenge gets no card here.
            if (cards != null && !game.NetworkGame) game.InGameMenu.Card = cards[selected];
            else if (!(game.Challenge is Attractor))
            {
                game.InGameMenu.Card = game.Challenge.GetCard(cardShape);
                game.InGameMenu.Card.Status = "AVAILABLE";
            }

            game.Renderer.ShadowPos = Vector3.Zero;
            game.Renderer.DeviceReset = true;

            game.Multiplayer.BroadcastReady();
            game.Scene.Initialize();
            game.Challenge.Initialize();
            game.Challenge.InitCamera();

            GC.Collect();

            showing = true;
            NeedScene = true;
            needSave = true;
        }

        /// <summary>
        /// Runs as the game.Loading callback: loads the challenge content, then starts the
        /// challenge with the fade timer reset.
        /// </summary>
        private void LoadLevel()
        {
            game.Challenge.LoadContent();
            fadeTimer = 0;
            StartChallenge();
        }

        #endregion

        #region Update

        /// <summary>
        /// Advances the current stage by dt milliseconds. While the purchase screen is up, only
        /// that screen is updated, and the controls refresh once it closes.
        /// </summary>
        public void Update(float dt)
        {
            if (!showing) return;

            if (game.PurchaseScreen.Visible)
            {
                game.PurchaseScreen.Update();
                if (!game.PurchaseScreen.Visible) UpdateControls(); 
                else return;
            }

            fadeTimer += dt;
            if (game.Music.Loaded) game.Music.Update(dt);

            if (fadeStatus == "waitForLoad")
            {
                waitCount++;
                // On the third Update in waitForLoad, loading is handed to game.Loading and this
                // Update ends early. Every place that sets waitForLoad also resets waitCount.
                if (waitCount == 3)
                {
                    game.Loading.Start(LoadLevel);
                    return;
                }
            }

            if (fadeStatus == "sceneOut")
            {
                // With fadeOutTime at 3500, sceneOut becomes skyIn after 3.5 s, and fadeTimer
                // restarts for the sky.
                if (fadeTimer > fadeOutTime)
                {
                    fadeStatus = "skyIn";
                    fadeTimer = 0;
                }
            }
            else if (fadeStatus == "skyOut")
            {
                if (fadeTimer > 2000)
                {
                    StartChallenge();
                }
            }

            if (fadeStatus == "sceneIn")
            {
                // Two seconds after StartChallenge the overlay is gone, and this screen stops
                // updating and drawing.
                if (fadeTimer > 2000) showing = false;
            }

            float fadeIn;
            if (fadeStatus == "skyIn")
            {
                // Brightness climbs by one unit per 600 ms up to a cap of 3, reached at 1800 ms.
                // From then on, every skyIn frame calls game.Crowds.Stop.
                fadeIn = fadeTimer / 600f;
                fadeIn = Math.Min(fadeIn, 3f);
                sky.Brightness = fadeIn;
                if (fadeIn == 3f) game.Crowds.Stop();
            }

            // While the new scene fades in, or the sky fades out, no input or card motion is
            // handled.
            if (fadeStatus != "sceneIn" && fadeStatus != "skyOut")
            {
                scrollTimer += dt;
                // The clamp keeps the lerp factor at or below 1. It also lets a held mouse button
                // on an arrow repeat only after a slide has finished.
                if (scrollTimer > scrollTime) scrollTimer = scrollTime;

                float cardTransition = 650f;

                if (fadeStatus == "cardsOut")
                {
                    if (fadeTimer > cardTransition)
                    {
                        fadeStatus = "waitForLoad";
                        waitCount = 0;
                    }
                    // While cards go out, the scroll lerp is driven by fadeTimer, so the grow and
                    // slide take the 650 ms of the transition rather than scrollTime.
                    scrollTimer = Math.Min(fadeTimer, cardTransition) / cardTransition * scrollTime;
                    // Sky brightness falls from 1 to 0 over the same 650 ms. The cards themselves
                    // fade faster, over 500 ms, in DrawCard.
                    fadeIn = 1 - fadeTimer / cardTransition;
                    fadeIn = Math.Max(fadeIn, 0);
                    sky.Brightness = fadeIn;
                }
                else
                {
                    UpdateControls();
                    chart.Update(dt);

                    if (drawChart)
                    {
                        // A click, Space or Escape during the chart's story only ends the story;
                        // the other exits wait until the story is over.
                        if ((JustClicked(true) || game.Input.JustPressed(Keys.Space) || game.Input.JustPressed(Keys.Escape)) && chart.InStory)
                        {
                            chart.StopStory();
                        }
                        else
                        {
                            // In a local game, A or a finished chart settles the final supporters
                            // and returns to the card screen with the scene fading out.
                            if ((JustPressed(Buttons.A) || chart.Finished) && !game.NetworkGame && !chart.InStory)
                            {
                                game.Chart.CalcFinalSupporters();
                                showing = false;
                                Start(true);
                                return;
                            }                    
                            else if (game.NetworkGame && fadeTimer > 10000)
                            {
                                // In a network game the chart stays for at least 10 s. After that
                                // the host starts the next level, and a client waits until the
                                // lobby reports the team list.
                                bool start = false;
                                if (game.Multiplayer.Host) start = true;
                                else if (game.Menu.Lobby.CheckForTeamList()) start = true;

                                if (start)
                                {
                                    game.Chart.CalcFinalSupporters();
                                    showing = false;
                                    game.Storage.StorageOperation(Storage.StorageClass.Operation.SaveChart);
                                    game.Multiplayer.StartLevel();
                                    return;
                                }
                            }
                        }
                    }
                    else if (drawScore)
                    {
                        game.Score.Showing = true;
                        game.Score.Update();
                        if (game.Score.Finished || (game.NetworkGame && fadeTimer > 10000))
                        {
                            drawScore = false;
                            game.Score.Showing = false;
                            StartChart();
                        }
                    }
                    else
                    {
                        game.MousePointer.Visible = true;

                        MouseState mouse = Mouse.GetState();
                        bool left = false, right = false;

                        Rectangle rect = new Rectangle((int)leftArrowPos.X, (int)leftArrowPos.Y, leftArrow.Width, leftArrow.Height);
                        // An arrow reacts only when a move that way is possible. A fresh click
                        // moves once, and a held button repeats each time a 200 ms slide
                        // completes.
                        if (rect.Contains(mouse.X, mouse.Y) && selected > 0)
                        {
                            game.MousePointer.Hand = true;
                            if (JustClicked(true)) left = true;
                            else if (mouse.LeftButton == ButtonState.Pressed && scrollTimer == scrollTime) left = true;
                        }
                        if (game.Input.JustPressed(Keys.Left)) left = true;

                        rect = new Rectangle((int)rightArrowPos.X, (int)rightArrowPos.Y, rightArrow.Width, rightArrow.Height);
                        if (rect.Contains(mouse.X, mouse.Y) && selected < cards.Count - 1)
                        {
                            game.MousePointer.Hand = true;
                            if (JustClicked(true)) right = true;
                            else if (mouse.LeftButton == ButtonState.Pressed && scrollTimer == scrollTime) right = true;
                        }
                        if (game.Input.JustPressed(Keys.Right)) right = true;

                        // The selection is clamped at both ends. Placement is recomputed and the
                        // slide restarted only if the selection actually moved.
                        if (JustPressedLeft() || left)
                        {
                            selected--;
                            if (selected < 0) selected = 0;
                            else
                            {
                                scrollTimer = 0;
                                CalcCardPlacement();
                            }
                        }
                        if (JustPressedRight() || right)
                        {
                            selected++;
                            if (selected >= cards.Count) selected = cards.Count - 1;
                            else
                            {
                                scrollTimer = 0;
                                CalcCardPlacement();
                            }
                        }

                        // Locked cards cannot be started. In trial mode only indexes 0 to 3 load;
                        // higher ones open the purchase screen.
                        if ((JustPressed(Buttons.A) || cards[selected].Clicked || game.Input.JustPressed(Keys.Space) || game.Input.JustPressed(Keys.Enter)) && cards[selected].Status != "LOCKED")
                        {
                            if (game.TrialMode && selected > 3) game.PurchaseScreen.Show();
                            else LoadChallenge(cards[selected].Challenege);
                        }

                        Vector2 pos;
                        foreach (ChallengeCard card in cards)
                        {
                            // Each card is updated at the same interpolated position DrawCard
                            // uses. The second argument is true only for the selected card.
                            pos = Vector2.Lerp(card.OldPos, card.NewPos, scrollTimer / scrollTime);
                            card.Update(pos, selected == cards.IndexOf(card), false);
                        }

                        leaveButton.CheckPress();
                        // B, the Leave button or Escape ends the tournament and loads the
                        // attractor challenge.
                        if (JustPressed(Buttons.B) || leaveButton.IsPressed || game.Input.JustPressed(Keys.Escape))
                        {
                            LoadAttractor();
                        }
                    }
                }
            }

            // Runs in every Update that gets past the early returns, including the fade stages.
            camRot -= new Vector3(0.002f, 0, 0);
            camera.MoveRotate(Vector3.Zero, camRot);
        }

        /// <summary>
        /// Loading callback for LoadAttractor. It swaps in the Attractor challenge, drops
        /// two-player mode and starts it like any other challenge.
        /// </summary>
        private void LoadAttractorAction()
        {
            NeedScene = false;
            game.Challenge = new Attractor(game);
            game.Music.FadeOut();
            game.Challenge.LoadContent();
            game.TwoPlayer = false;
            StartChallenge();
        }

        public void LoadAttractor()
        {
            game.Loading.Start(LoadAttractorAction);
        }

        /// <summary>
        /// Sets the targets for the cardsOut animation. Neighbours slide 200 pixels further outward
        /// at their current size, and the selected card grows to three times full size.
        /// </summary>
        private void CalcCardsOutPlacement()
        {
            for (int i = selected - 1; i >= 0; i--)
            {
                cards[i].OldPos = cards[i].NewPos;
                cards[i].NewPos -= new Vector2(200, 0);
                cards[i].OldSize = cards[i].NewSize;
            }

            for (int i = selected + 1; i < cards.Count; i++)
            {
                cards[i].OldPos = cards[i].NewPos;
                cards[i].NewPos += new Vector2(200, 0);
                cards[i].OldSize = cards[i].NewSize;
            }

            cards[selected].OldPos = cards[selected].NewPos;
            // Keeps the card's centre fixed. At size 3 the card is 1500 wide, so its corner moves
            // to X + 250 - 750 = X - 500, and the same holds for Y.
            cards[selected].NewPos = new Vector2(cardShape.X + (cardShape.Width / 2 - cardShape.Width * 1.5f), 
            cardShape.Y + (cardShape.Height / 2 - cardShape.Height * 1.5f));
            cards[selected].OldSize = cards[selected].NewSize;
            cards[selected].NewSize = 3;
        }

        /// <summary>
        /// Lays out the row around selected. Each card's old position and size are saved first so
        /// Draw and Update can lerp between old and new.
        /// </summary>
        private void CalcCardPlacement()
        {
            float leftEdge = cardShape.X, rightEdge = cardShape.X + cardShape.Width;

            float cardEdge = leftEdge;
            for (int i = selected - 1; i >= 0; i--)
            {
                // Cards shrink with distance d from the selection as 1.6 / (4 + d). For d = 1 that
                // is 0.32, or 160 pixels of a 500-pixel card; for d = 2 it is about 0.27.
                float scale = 4.0f / (4 + Math.Abs(i - selected)) * 0.4f;
                float width = cardShape.Width * scale;
                // Left cards are placed right to left, each with a gap of a tenth of its width. y
                // puts each bottom at 600 minus 40 per step, so the d = 1 card spans y 400 to 560
                // and its left edge is 176 pixels left of the selected card.
                float x = cardEdge - width * 1.1f, y = 600 - Math.Abs(i - selected) * 40 - cardShape.Height * scale;
                cardEdge = x;

                cards[i].OldPos = cards[i].NewPos;
                cards[i].NewPos = new Vector2(x, y);
                cards[i].OldSize = cards[i].NewSize;
                cards[i].NewSize = scale;
            }

            cardEdge = rightEdge;
            for (int i = selected + 1; i < cards.Count; i++)
            {
                float scale = 4.0f / (4 + Math.Abs(i - selected)) * 0.4f;
                float width = cardShape.Width * scale;
                // Right cards are placed left to right, each starting a tenth of its width past
                // the previous card's right edge. The d = 1 card starts 16 pixels after the
                // selected card.
                float x = cardEdge + width * 0.1f, y = 600 - Math.Abs(i - selected) * 40 - cardShape.Height * scale;
                cardEdge = x + width;

                cards[i].OldPos = cards[i].NewPos;
                cards[i].NewPos = new Vector2(x, y);
                cards[i].OldSize = cards[i].NewSize;
                cards[i].NewSize = scale;
            }

            cards[selected].OldPos = cards[selected].NewPos;
            cards[selected].NewPos = new Vector2(cardShape.X, cardShape.Y);
            cards[selected].OldSize = cards[selected].NewSize;
            cards[selected].NewSize = 1;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Checks the window-sized resources first, even when hidden, then draws the layer for the
        /// current stage. The chart or card screen goes on top in the stages that show one, except
        /// while the score table is active.
        /// </summary>
        public void Draw()
        {
            // just in case
            if (resolve == null || game.Width != resolve.Width || game.Height != resolve.Height) InitGraphics();

            if (!showing) return;

            game.PurchaseScreen.Draw();
            if (game.PurchaseScreen.Visible) return;

            // sceneOut and skyOut dim the captured scene, sceneIn covers the live scene with a
            // fading overlay, and skyIn and cardsOut redraw the sky.
            if (fadeStatus == "sceneOut" || fadeStatus == "skyOut") DrawFadeOut();
            else if (fadeStatus == "sceneIn") DrawSceneIn();
            else if (fadeStatus == "skyIn" || fadeStatus == "cardsOut") DrawSky();

            if (fadeStatus == "skyIn" || fadeStatus == "cardsOut" || fadeStatus == "sceneOut" || fadeStatus == "noFade")
            {
                // The score table is drawn elsewhere, so nothing more is drawn here.
                if (drawScore) return;
                if (drawChart)
                {
                    DrawChart();
                }
                else DrawScreen();
            }
        }

        private void DrawFadeOut()
        {
            game.GraphicsDevice.Clear(Color.Black);

            // The grey level drops linearly from 1 to 0. With fadeOutTime at 3500, it is 0.5 at
            // 1750 ms.
            float fade = 1 - fadeTimer / fadeOutTime;
            Color newColor = new Color(fade, fade, fade, 1);

            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(sceneResolve, Vector2.Zero, newColor);
            game.SpriteBatch.End();
        }

        private void DrawSceneIn()
        {
            // The black overlay's alpha falls from 1 to 0 over 2000 ms, the same point at which
            // Update hides this screen.
            Color newColor = new Color(0, 0, 0, 1 - fadeTimer / 2000f);

            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(blank, new Rectangle(0, 0, game.Width, game.Height), newColor);
            game.SpriteBatch.End();
        }

        private void DrawSky()
        {
            game.GraphicsDevice.Clear(Color.Black);
            sky.Draw(camera, 0.1f, skyPos, false);
        }

        /// <summary>
        /// Captures the frame and blurs it, draws the sharp frame back, then draws the blurred copy
        /// inside cardShape as a light grey backing for the chart.
        /// </summary>
        private void DrawChart()
        {
            game.GraphicsDevice.ResolveBackBuffer(resolve);
            gaussian.BlurTexture(resolve);

            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(resolve, Vector2.Zero, Color.White);
            game.SpriteBatch.Draw(gaussian.Result, cardShape, cardShape, Color.LightGray);
            game.SpriteBatch.End();

            chart.Draw();
        }

        /// <summary>
        /// Draws the card row, then the bottom status strip with the Leave button, rank and
        /// supporters, then the scroll arrows.
        /// </summary>
        private void DrawScreen()
        {
            game.MousePointer.Visible = true;

            game.GraphicsDevice.ResolveBackBuffer(resolve);
            gaussian.BlurTexture(resolve);

            // Only cards within three places of the selection are baked and drawn; for selected 1,
            // that is cards 0 to 4.
            int start = selected - 3;
            if (start < 0) start = 0;
            int end = selected + 3;
            if (end >= cards.Count) end = cards.Count - 1;

            for (int i = start; i <= end; i++) cards[i].Bake(i == selected);

            game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            game.SpriteBatch.Draw(resolve, Vector2.Zero, Color.White);

            for (int i = start; i <= end; i++) DrawCard(i);
     
            // Positions assume a 1280-pixel-wide layout. The strip sits at 90 percent of the
            // window height and is a 30-pixel-tall band of half-transparent black.
            float scale = game.Width / 1280.0f;
            Vector2 textPos = new Vector2(850 * scale, game.Height * 0.9f);
            Rectangle shade = new Rectangle(0, (int)(textPos.Y - 3), game.Width, 30);
            game.SpriteBatch.Draw(blank, shade, new Color(0, 0, 0, 0.5f));

            textPos += new Vector2(35, -5);
            // X is replaced outright, so the Leave button sits 250 pixels from the right edge and
            // 5 pixels above the strip's text line.
            textPos.X = game.Width - 250;
            leaveButton.Draw(textPos);

            if (game.Chart != null)
            {
                textPos.X = (game.Width - 200) / 2;
                int rank = game.Chart.GetRank(0);
                // In two-player, the larger of the two rank values is shown, and both players'
                // supporters are added together.
                if (game.TwoPlayer) rank = Math.Max(rank, game.Chart.GetRank(1));
                string rankString = "RANK: " + rank + " / " + game.Chart.Items.Count;
                game.SpriteBatch.DrawString(cardFont, rankString, textPos, Color.White);

                textPos.X = 40;
                int playerSupporters = game.Chart.PlayerSupporters(0);
                if (game.TwoPlayer) playerSupporters += game.Chart.PlayerSupporters(1);
                game.SpriteBatch.DrawString(cardFont, "Supporters: " + playerSupporters.ToString("N0"), textPos, 
                new Color(255, 150, 150));
            }

            if (fadeStatus != "cardsOut")
            {
                // An arrow drawn black marks the end of the row. Both arrows are hidden while the
                // cards leave.
                Color arrowColor = (selected > 0) ? Color.White : Color.Black;
                game.SpriteBatch.Draw(leftArrow, leftArrowPos, arrowColor);
                arrowColor = (selected < cards.Count - 1) ? Color.White : Color.Black;
                game.SpriteBatch.Draw(rightArrow, rightArrowPos, arrowColor);
            }         

            game.SpriteBatch.End();
        }

        /// <summary>
        /// Draws card i at its interpolated place and size. First comes the blurred frame over
        /// exactly that rectangle (same source and destination, because the blur is window-sized),
        /// then the baked card image.
        /// </summary>
        private void DrawCard(int i)
        {
            Vector2 pos = Vector2.Lerp(cards[i].OldPos, cards[i].NewPos, scrollTimer / scrollTime);
            float size = MathHelper.Lerp(cards[i].OldSize, cards[i].NewSize, scrollTimer / scrollTime);

            Rectangle position = new Rectangle((int)pos.X, (int)pos.Y, (int)(cardShape.Width * size), (int)(cardShape.Height * size));

            float alpha = 1;
            if (fadeStatus == "cardsOut")
            {
                // During cardsOut, the cards vanish over 500 ms, before the 650 ms slide ends.
                alpha = Math.Max(1 - fadeTimer / 500f, 0);
            }

            Color exColor = new Color(0.8f, 0.8f, 0.8f, alpha);
            game.SpriteBatch.Draw(gaussian.Result, position, position, exColor);

            Color newColor = new Color(1, 1, 1, alpha);
            game.SpriteBatch.Draw(cards[i].Baked, position, newColor);
        }

        #endregion

        /// <summary>
        /// Returns a blurred copy of the current frame and draws the sharp frame back, so the
        /// screen keeps showing the scene.
        /// </summary>
        public Texture2D BlurredScene()
        {
            game.GraphicsDevice.ResolveBackBuffer(resolve);
            gaussian.BlurTexture(resolve);

            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(resolve, Vector2.Zero, Color.White);
            game.SpriteBatch.End();

            return gaussian.Result;
        }
    }
}
