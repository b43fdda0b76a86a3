/*
 * Runs the title screen as a deathmatch variant: it fills the arena with computer-controlled
 * fighters so the game plays itself behind a greyed-out backdrop, a scaled title image and a
 * pulsing press-start prompt. A string field, mode, drives the flow. In "attractor" it waits for
 * input; any Start press, key or left click switches it to "menu" and opens the game's menu.
 * StartGame sets "start", after which Update counts startTimer up while Draw fades the screen to
 * black. Load builds content for each actor type and one of each gun, then clears them from the
 * scene.
 */
#region Using statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Players;



#endregion

namespace Creed_Arena.Challenges
{
    /// <summary>
    /// Title screen, on-screen text
    /// </summary>
    public class Attractor : Deathmatch
    {
        #region Fields

        /// <summary>
        /// Accumulates elapsed dt for the press-start pulse; it is never reset, so the sine phase
        /// just keeps advancing.
        /// </summary>
        private float textTimer = 0;

        /// <summary>
        /// Holds a copy of the back buffer so it can be redrawn through greyFilter; Draw checks
        /// every frame that its size still matches game.Width and game.Height.
        /// </summary>
        ResolveTexture2D resolve;
        Effect greyFilter;
        SpriteBatch3 spriteBatch;
        Texture2D titleImage;
        Texture2D blank;
        Texture2D pressStart;
        SpriteFont menuItem;
        Color textColor;
        /// <summary>
        /// Previous Start-button state for each of the four pads, so only a press that was up on
        /// the last Update counts.
        /// </summary>
        bool[] startPressed;
        Texture2D centerBake;
        Matrix centerBakeVP;

        /// <summary>
        /// One of "attractor", "menu" or "start"; the string comparisons in Update and Draw choose
        /// behaviour from it.
        /// </summary>
        string mode = "attractor";
        /// <summary>
        /// Time spent in "start" mode; the fade overlay reaches full opacity and the match starts
        /// once it passes 1000.
        /// </summary>
        float startTimer = 0;
        #endregion

        #region Initialization

        public Attractor(CreedArena game) : base(game)
        {
            startPressed = new bool[4];
            title = "";
            description = "";
        }
        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.Attractor(game);
        }

        public void StartGame()
        {
            mode = "start";
        }
        /// <summary>
        /// Disposes any previous resolve target and sprite batch before creating new ones at the
        /// current game size; Draw calls it lazily, so it runs on the first frame and again after a
        /// resize.
        /// </summary>
        public void InitGraphics()
        {
            Helper.Dispose(resolve);
            resolve = new ResolveTexture2D(game.GraphicsDevice, game.Width, game.Height, 1, SurfaceFormat.Color);

            Helper.Dispose(spriteBatch);
            spriteBatch = new SpriteBatch3(game);
        }

        protected override void Load()
        {
            greyFilter = game.Content.Load<Effect>("Effects/greyFilter");
            titleImage = game.Content.Load<Texture2D>("textures/title_large");
            pressStart = game.Content.Load<Texture2D>("textures/press-start");
            blank = game.Content.Load<Texture2D>("textures/blank");
            menuItem = game.Content.Load<SpriteFont>("fonts/menu");

            // Load everything that's needed later
            new Android(game, Vector3.Zero, 0).LoadContent();
            new Actors.Dino(game, Vector3.Zero, 0).LoadContent();
            new DeathKnight(game, Vector3.Zero, 0).LoadContent();
            new Human(game, Vector3.Zero, 0).LoadContent();
            new Kremlin(game, Vector3.Zero, 0).LoadContent();
            new Actors.Troll(game, Vector3.Zero, 0).LoadContent();

            // The actors built above only serve to call LoadContent; clearing Scene.Actors leaves
            // none of them in the arena.
            game.Scene.Actors.Clear();

            // One of each gun is constructed and Scene.Guns is cleared afterwards, so these
            // instances do not remain in the scene.
            new Club(game, Vector3.Zero);
            new Launcher(game, Vector3.Zero);
            new PlasmaCannon(game, Vector3.Zero);
            new Rifle(game, Vector3.Zero);
            new Shotgun(game, Vector3.Zero);
            new Lightning(game, Vector3.Zero);

            game.Scene.Guns.Clear();

            game.Music.LoadContent();
            game.Crowds.LoadContent();
        }
        /// <summary>
        /// Builds the demo population: hides the HUD, sets the sound module's volume to 0, clears
        /// existing actors and players, then creates eight actors on teams 1 to 4. The CPU
        /// contestants each get a gun, the three Dinos get Dino players and no gun, and finally
        /// KickStart runs and the title music starts.
        /// </summary>
        protected override void InternalInit()
        {
            game.HUD.Visible = false;

            game.SoundModule.ChangeVolume(0);

            Vector3 center = new Vector3(0, 0, 0);

            game.Scene.Actors.Clear();
            game.Players.Clear();
            Actor actor;
            Player player;
            Gun gun;
            // Every spawn sits at height 10 above center; small offsets cluster the three Dinos
            // near the origin while the armed fighters are spread around it.
            actor = new Android(game, center + new Vector3(-10, 10, -10), 0);
            player = new CPUContestant(game, actor, 1, "eRobot", 50);
            gun = new PlasmaCannon(game, Vector3.Zero);
            player.Actor.TakeGun(gun);

            actor = new Kremlin(game, center + new Vector3(-14, 10, -14), 0);
            player = new CPUContestant(game, actor, 2, "Biggy", 50);
            gun = new Rifle(game, Vector3.Zero);
            player.Actor.TakeGun(gun);

            actor = new Actors.Dino(game, center + new Vector3(-1, 10, 0), 0);
            player = new Players.Dino(game, actor, 3);

            actor = new Actors.Dino(game, center + new Vector3(1, 10, -1), 0.3f);
            player = new Players.Dino(game, actor, 3);

            actor = new Actors.Dino(game, center + new Vector3(1, 10, 1), -0.3f);
            player = new Players.Dino(game, actor, 3);

            actor = new Human(game, center + new Vector3(12, 10, 21), -3.1f);
            player = new CPUContestant(game, actor, 3, "Old Fart", 1);
            gun = new Rifle(game, Vector3.Zero);
            player.Actor.TakeGun(gun);

            actor = new Human(game, center + new Vector3(10, 10, 20f), -3.1f);
            player = new CPUContestant(game, actor, 3, "Old Fart", 1);
            gun = new Shotgun(game, Vector3.Zero);
            player.Actor.TakeGun(gun);

            actor = new DeathKnight(game, center + new Vector3(-10, 10, 10), -3.1f);
            player = new CPUContestant(game, actor, 4, "Old Fart", 1);
            gun = new Launcher(game, Vector3.Zero);
            player.Actor.TakeGun(gun);
            KickStart();

            game.Music.StartTitle();
        }

        /// <summary>
        /// Indexing Scene.Actors[0] needs at least one actor present, so this must run after
        /// InternalInit has filled the scene.
        /// </summary>
        public override void InitCamera()
        {
            // Start a camera positioner
            game.CameraControllers[0].StartAttractor();
            game.CameraControllers[0].SetActorTarget(game.Scene.Actors[0]);
        }
        /// <summary>
        /// Called only while mode is "attractor", so the menu opens once rather than on every
        /// update while input stays held.
        /// </summary>
        private void StartMenu()
        {
            mode = "menu";
            game.ShowMenu();
        }
        #endregion

        /// <summary>
        /// Respawn point ignores the actor: x and z are game.Random(40) shifted down by 20 so the
        /// spread is centred on the origin, and y is fixed at 10.
        /// </summary>
        public override Vector3 GetRezPos(Actor actor)
        {
            return new Vector3(game.Random(40)-20, 10, game.Random(40)-20);
        }

        /// <summary>
        /// Polls all four gamepads every update. A Start press opens the menu only on the change
        /// from up to down: if pad 2 was held on the last update, startPressed[2] is still true and
        /// nothing happens until it is released and pressed again.
        /// </summary>
        public override void Update(float dt)
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState padState = GamePad.GetState((PlayerIndex)i);
                if (padState.IsButtonDown(Buttons.Start))
                {
                    if (!startPressed[i])
                    {
                        if (mode == "attractor") StartMenu();
                    }
                }
                // Stored after the check so the next update compares against this update's state.
                startPressed[i] = padState.IsButtonDown(Buttons.Start);
            }
            // Any key held or the left mouse button also opens the menu; this test is
            // level-triggered, and only the mode check stops it repeating once the menu is shown.
            if (game.KeyboardState.GetPressedKeys().Length > 0 || Mouse.GetState().LeftButton == ButtonState.Pressed)
                if(mode == "attractor") StartMenu();
            textTimer += dt;
            if (mode == "start")
            {
                startTimer += dt;
                // Example: at startTimer 1000.5 the card collection starts and TwoPlayer is copied
                // from the menu's setting; at that point the fade in Draw is already fully black.
                if (startTimer > 1000)
                {
                    game.CardCollection.Start(false);
                    game.TwoPlayer = game.Menu.TwoPlayer;
                }
            }
        }

        public override void Draw()
        {
            // Rebuilds when no target exists yet or the window size changed, so the copied back
            // buffer always matches the current screen size.
            if (resolve == null || game.Width != resolve.Width || game.Height != resolve.Height)
                InitGraphics();
            if (mode == "attractor" || mode == "menu")
            {
                // Copies what has been rendered so far into resolve and draws it back full-screen
                // through the first pass of greyFilter, forming the backdrop for the title in both
                // "attractor" and "menu".
                game.GraphicsDevice.ResolveBackBuffer(resolve);
                spriteBatch.Begin();
                greyFilter.Begin();
                greyFilter.CurrentTechnique.Passes[0].Begin();
                spriteBatch.Draw(resolve);
                greyFilter.CurrentTechnique.Passes[0].End();
                greyFilter.End();
                spriteBatch.End();
            }
            game.SpriteBatch.Begin();
            if (mode == "attractor" || mode == "menu")
            {
                // Scales the title by screen width relative to 1280: at 1920 wide size is 1.5, so
                // the image is drawn at 1.5 times its pixel size, centred horizontally with its
                // top at 30% of the screen height.
                float size = game.Width / 1280f;
                Rectangle backRect = new Rectangle((int)(game.Width - titleImage.Width * size) / 2, (int)(game.Height * 0.3f), (int)(titleImage.Width * size), (int)(titleImage.Height * size));
                game.SpriteBatch.Draw(titleImage, backRect, Color.White);

            }
            if (mode == "attractor")
            {
                // Adding one to the sine keeps the alpha between 0 and 2 and pulses the prompt as
                // textTimer grows; one full cycle takes about 3142 dt units (2π × 500).
                float alpha = (float)Math.Sin(textTimer / 500) + 1;
                textColor = new Color(255, 255, 255, alpha);

                game.SpriteBatch.Draw(pressStart, new Vector2((game.Width - pressStart.Width) / 2, game.Height * 0.8f), textColor);
            }

            if (mode == "start")
            {
                // Black overlay whose alpha is startTimer / 1000: 0 when StartGame is called, 0.5
                // at 500, fully covering at 1000.
                Color fadeColor = new Color(0, 0, 0, startTimer / 1000);
                game.SpriteBatch.Draw(blank, new Rectangle(0, 0, game.Width, game.Height), fadeColor);
            }
            game.SpriteBatch.End();

            // The base drawing runs after the overlays above.
            base.Draw();
        }

        /// <summary>
        /// Left empty, so no dynamic lighting runs while the title screen is active.
        /// </summary>
        protected override void DoDynamicLighting()
        {
            // Overrided to prevent slowdown
        }
    }
}
