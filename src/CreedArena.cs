/*
 * Acts as the game root, owning every module as a public field and driving them. The constructor
 * builds the modules that need no device and picks the default resolution. LoadContent creates an
 * intro loader, and the first Update hands LoadAction to it, so the remaining content loads behind
 * the intro. Once loading finishes, the loader is swapped for a plain Loading object and the first
 * challenge starts. From then on Update and Draw run the scene, cameras, HUD and menus only while
 * CardCollection.NeedScene is true, and always run the card collection, lobby and mouse pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Creed_Arena.Menus;
using Creed_Arena.Storage;

namespace Creed_Arena
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class CreedArena : Microsoft.Xna.Framework.Game
    {
        #region Fields & Properties
        public delegate void UpdateDelegate();
        // Graphics Manager
        GraphicsDeviceManager graphics;
        public SpriteBatch SpriteBatch;
        public bool InMenu = false; // says whether in menu or no
        public int Width;
        public int Height;
        public List<Point> Resolutions;

        // Utility Objects
        Texture2D blank;

        // Camera
        public Camera[] Cameras;
        public Camera Camera;
        public CameraController[] CameraControllers;

        // UI Objects
        public HUD HUD;
        public MainMenu Menu;
        public RenderModule Renderer;
        public SceneModule Scene;
        public List<Player> Players;
        public ParticleManager ParticleManager;
        public SoundModule SoundModule;
        public MusicModule Music;
        public CrowdControl Crowds;
        public Challenge Challenge;
        public PopChart Chart;
        public InGameMenu InGameMenu;
        public Options Options;
        public Score Score;
        public Difficulty Difficulty;
        public Loading Loading;
        public MultiPlayer Multiplayer;
        public PurchaseScreen PurchaseScreen;
        public Ricochet Ricochet;
        public MousePointer MousePointer;

        public KeyboardState KeyboardState;

        public SelectorControl Input;

        private bool twoPlayer = false;
        /// <summary>
        /// Changing the mode rebuilds the cameras, their controllers and the sound module, then the
        /// shadow shaders; assigning the current value does nothing.
        /// </summary>
        public bool TwoPlayer
        {
            get { return twoPlayer; }
            set
            {
                if (twoPlayer != value)
                {
                    ChangePlayerMode(value);
                    Renderer.CreateShadowShaders();
                }
            }
        }

        public CardCollection CardCollection;
        private Random random = new Random();
        public bool NetworkGame = false;

        public StorageClass Storage; // the storage device

        /// <summary>
        /// Multiplier applied to DT for the scene, particles, crowds and challenge; sound, music,
        /// menus, difficulty and the HUD get unscaled DT.
        /// </summary>
        public float Speed = 1f;

        private bool trialMode;
        public bool TrialMode
        {
            get { return Guide.IsTrialMode; }
            set
            { trialMode = value; }
        }

        #endregion

        #region Constructor
        public CreedArena()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            Renderer = new RenderModule(this);
            Players = new List<Player>();

            ParticleManager = new ParticleManager(this);

            Difficulty = new Difficulty(this);
            Storage = new StorageClass(this);

            Chart = new PopChart(this);
            Input = new SelectorControl(this);

            // turn on multi sampling
            graphics.PreferMultiSampling = true;
            // The handler runs while device settings are chosen and turns on 4x multisampling and
            // preserved render-target contents.
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            graphics.IsFullScreen = true;
            Resolutions = new List<Point>();
            // Keeps each distinct size among 60 Hz Bgr32 modes at least 600 pixels tall, in
            // adapter order.
            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (mode.RefreshRate != 60) continue;
                if (mode.Format != SurfaceFormat.Bgr32) continue;
                if (mode.Height < 600) continue;
                Point p = new Point(mode.Width, mode.Height);
                if(!Resolutions.Contains(p))
                    Resolutions.Add(p);
            }
            // The last kept mode becomes the default; at least one mode must pass the filters,
            // since with an empty list this index throws.
            Options = new Options(Resolutions[Resolutions.Count - 1].X, Resolutions[Resolutions.Count - 1].Y);
            Options.InitRes(Resolutions);
            // Passes false because no device exists yet; the preferred sizes take effect when the
            // device is created.
            ChangeRes(false);
        }

        /// <summary>
        /// Returns a value from 0 to max - 1; the lock serializes access because System.Random is
        /// not thread-safe.
        /// </summary>
        public int Random(int max)
        {
            int x;
            lock (random)
            {
                x = random.Next(max);
            }
            return x;
        }
        #endregion

        #region General Methods
        /// <summary>
        /// Creates a new SoundModule, plus one camera and one controller per player, each Camera
        /// told the mode and its index.
        /// </summary>
        private void ChangePlayerMode(bool twoPlayer)
        {
            this.twoPlayer = twoPlayer;

            SoundModule = new SoundModule(this, 10f);

            int cameraCount = 1;
            if (twoPlayer)
                cameraCount = 2;
            Cameras = new Camera[cameraCount];
            CameraControllers = new CameraController[cameraCount];
            for (int i = 0; i < cameraCount; i++)
            {
                Cameras[i] = new Camera(this, twoPlayer, i);
                CameraControllers[i] = new CameraController(Cameras[i], this);
            }
        }

        public void ShowMenu()
        {
            Menu.Show();
            InMenu = true;
        }

        /// <summary>
        /// Copies the resolution and fullscreen choice from Options into the device manager; with
        /// apply false they are only stored until the next device creation or ApplyChanges.
        /// </summary>
        public void ChangeRes(bool apply)
        {
            Width = Options.Resolution.X;
            Height = Options.Resolution.Y;
            graphics.PreferredBackBufferWidth = Width;
            graphics.PreferredBackBufferHeight = Height;
            graphics.IsFullScreen = Options.FullScreen;
            if(apply)
                graphics.ApplyChanges();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            Renderer.FullViewport = GraphicsDevice.Viewport;
            // Called directly rather than through TwoPlayer, because twoPlayer is already false
            // and the setter would do nothing.
            ChangePlayerMode(false);
            Renderer.CreateShadowShaders();

            SoundModule = new SoundModule(this, 10f);
            Music = new MusicModule(this);
            Crowds = new CrowdControl(this);

            // Keeps the renderer's full viewport and the camera viewports in step whenever the
            // device is reset.
            GraphicsDevice.DeviceReset += new EventHandler(GraphicsDevice_DeviceReset);

            base.Initialize();
        }

        /// <summary>
        /// Every camera gets its share of the full viewport: the whole of it, or in split-screen
        /// mode its half, side by side as the Camera constructor lays them out.
        /// </summary>
        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            Renderer.FullViewport = GraphicsDevice.Viewport;
            if (Cameras != null)
            {
                for (int i = 0; i < Cameras.Length; i++)
                {
                    Cameras[i].Viewport = GraphicsDevice.Viewport;
                    // For example, a 1280-wide viewport with two cameras gives each 640 pixels,
                    // and the second starts at X 640.
                    Cameras[i].Viewport.Width /= Cameras.Length;
                    Cameras[i].Viewport.X += i * Cameras[i].Viewport.Width;
                }
            }
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Four samples at quality 0; PreserveContents keeps a render target's contents after
            // another target is set.
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        protected override void LoadContent()
        {
            // The intro loader is started from Update, after the mouse and input have had their
            // first update.
            Loading = new SafariIntro(this);

            SpriteBatch = new SpriteBatch(GraphicsDevice);
            MousePointer = new MousePointer(this);
        }

        int needIntro = 0;
        /// <summary>
        /// Loads the shared texture, renderer, particles, UI modules and the attractor challenge;
        /// it is passed to Loading.Start and not called directly.
        /// </summary>
        private void LoadAction()
        {
            blank = Content.Load<Texture2D>("textures/blank");
            Renderer.Initialize();

            ParticleManager.LoadContent();
            HUD = new HUD(this);
            Menu = new MainMenu(this);
            CardCollection = new CardCollection(this);
            InGameMenu = new InGameMenu(this);
            Score = new Score(this);
            Multiplayer = new MultiPlayer(this);
            PurchaseScreen = new PurchaseScreen(this);

            Ricochet = new Ricochet(this);

            MousePointer.Visible = true;

            Challenge = new Challenges.Attractor(this);
            System.Diagnostics.Debug.WriteLine("attempting to load challenge");
            Challenge.LoadContent();
            System.Diagnostics.Debug.WriteLine("load of challenge complete");
        }

        public float DT = 0;

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // DT is the elapsed frame time in milliseconds.
            DT = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            KeyboardState = Keyboard.GetState();

            MousePointer.Update();
            Input.UpdateControls();

            if (needIntro == 0) // needs to be afterwards due to mousestate =/= null, and needs to be done outside of the loading part
            {
                Loading.Start(LoadAction);
                needIntro++;
            }
            // While loading, only the mouse, input and base.Update run each frame.
            if (!Loading.Finished)
            {
                base.Update(gameTime);
                return;
            }
            // True only on the first frame after loading, because Loading is replaced right away.
            if (Loading is SafariIntro)
            {
                Loading = new Loading(this); // Need a loading object there which has .Finished == true so that LoadAction isn't run again =/
                CardCollection.StartChallenge(); // load up chall 1
            }

            if(InMenu)
                Menu.Update(DT);

            // Scene must be set whenever NeedScene is true; it is used here and in Draw without a
            // null check.
            if (CardCollection.NeedScene)
            {
                Renderer.Update();

                Scene.Update(DT*Speed);

                if (NetworkGame)
                    Multiplayer.Update(gameTime);

                ParticleManager.Update(DT*Speed);

                SoundModule.Update(DT);
                Crowds.Update(DT*Speed);
                Music.Update(DT);

                // In a network game the challenge clock is held at zero until Multiplayer reports
                // Ready or the challenge has started.
                float challengeDT = DT;
                if (NetworkGame && !Multiplayer.Ready && !Challenge.Started)
                    challengeDT = 0;
                Challenge.Update(challengeDT*Speed);

                InGameMenu.Update(DT);
                if (!NetworkGame)
                    Difficulty.Update(DT);

                HUD.Update(DT);
            }

            CardCollection.Update(DT);

            Menu.Lobby.WaitingUpdate(DT);

            // FinishUpdate runs last, after every module and the card collection have updated.
            if (Scene != null)
                Scene.FinishUpdate();
            base.Update(gameTime);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws outside the normal loop with a fresh GameTime whose elapsed time is zero, so the
        /// camera controllers get a zero step.
        /// </summary>
        public void Draw()
        {
            Draw(new GameTime());
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // base.Draw runs before the loading check, so it runs even while loading.
            base.Draw(gameTime);
            if (!Loading.Finished)
            {
                Loading.Draw((float)gameTime.ElapsedGameTime.TotalMilliseconds);
                return;
            }

            if (CardCollection.NeedScene)
            {
                // Scene.WaitForThreads is called before the cameras step and the renderer draws.
                Scene.WaitForThreads();

                float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // Long frames are split into steps of 16.67 ms (one frame at 60 Hz) for every
                // camera; e.g. 40 ms gives two 16.67 ms steps, then the remaining 6.66 ms.
                while (elapsed > 16.67f)
                {
                    for (int i = 0; i < Cameras.Length; i++)
                        CameraControllers[i].Update(16.67f);
                    elapsed -= 16.67f;
                }
                for (int i = 0; i < Cameras.Length; i++)
                    CameraControllers[i].Update(elapsed);


                Renderer.Draw(gameTime);

                // Overlays draw in this order after the 3D scene, and the mouse pointer draws last
                // so it is on top.
                HUD.Draw();
                Challenge.Draw();
                Score.Draw();

                if (NetworkGame)
                    Multiplayer.Draw();

                if (InMenu)
                    Menu.Draw();

                InGameMenu.Draw();
            }
            CardCollection.Draw();

            Menu.Lobby.WaitingDraw();
            MousePointer.Draw();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Scene.KillThreads runs before the base disposal releases the device and content.
            if (Scene != null)
                Scene.KillThreads();
            base.Dispose(disposing);
        }
    }
}
