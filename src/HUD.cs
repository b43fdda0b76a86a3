/*
 * Draws the per-player overlay for one or two camera views: life bars, fan counts and the crowd
 * rage meter, gun icon, crosshairs, arrows toward other actors, crowd rage veins and messages,
 * Survival round and lives, and a brief split-screen title. Update advances the shared timers once
 * per frame and reads crowd rage from each player's actor. Draw renders the veins first through a
 * shader in their own sprite batches, then everything else in one batch. Most items are placed
 * from the game's width and height with a 5% margin, and enemy arrows are placed by projecting
 * world points through ScreenPos. Per-camera state arrays are sized for two views, and several
 * loops pair camera i with player i and with scene actor i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
 
using Creed_Arena.Guns;
using Creed_Arena.Players;
using Creed_Arena.Challenges;
 
 
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace Creed_Arena
{
    /// <summary>
    /// Heads Up Display that draws on top of each cam view.
    /// Grabs position data by asking game objects for stuff.
    /// </summary>
    public class HUD
    {
        //Where we get all the stuff we show:
        private CreedArena game;
        
        //The textures we need to show:
        private Texture2D lifeBar;
        private Texture2D lifeMeter;
        private Texture2D crowdIcon;
        private Texture2D rbButton;
        private Texture2D[] crosshairs;
        private Texture2D rifleIcon;
        private Texture2D plasmaIcon;
        private Texture2D shotgunIcon;
        private Texture2D launcherIcon;
        private Texture2D lightningIcon;
        private Texture2D infinity;
        private Texture2D enemyArrow;

        private Texture2D veins;
        private Effect veinEffect;
        
        //To draw them:
        private SpriteBatch spriteBatch;

        //The fonts we use:
        private SpriteFont crowdFont;
        private SpriteFont timerFont;
        private SpriteFont roundFont;
        private SpriteFont nameFont;
        private SpriteFont supporterTitleFont;
        private SpriteFont headingFont;

        //We only show changes, so we cache the string per frame, we need:
        private string crowdString;
        private string timerString;
        private string timerString1;
        private string timerString2;
        private string roundString;
        private string livesString;
        private string fullLivesString;

        //Remember values when making strings
        private int crowdvalue = -1;
        private int timerValue1 = -1;
        private int timerValue2 = -1;
        private int roundValue = -1;
        private int livesLeft = -1;

        //The safe zone we show the life bars in (percentage of screen):
        private float tileSafe = 0.05f;

        /// <summary>
        /// Translucent green shared by the fan count, the FANS caption and the infinity sign next
        /// to the gun icon.
        /// </summary>
        private Color crowdNumColor = new Color(0.3f, 1, 0.3f, 0.7f);

        //Arrows that show cam control changes:
        private bool[] changeViewOn = new bool[2];
        /// <summary>
        /// Time the change-view reminder has been showing for each view; restarted whenever the
        /// reminder turns on in DrawChangeViewReminder.
        /// </summary>
        private float[] changeViewTimer = new float[2];
        /// <summary>
        /// Gun each view's actor held at the last reminder check, so a weapon swap can restart the
        /// reminder.
        /// </summary>
        private Gun[] oldGun = new Gun[2];

        //Crowd Rage appears when a player tops up the meter:
        private bool[] crowdRage = new bool[2];
        /// <summary>
        /// Time since each view's rage message appeared; the message grows and fades over
        /// crowdRageTime and is cleared once past it.
        /// </summary>
        private float[] crowdRageTimer = new float[2];
        /// <summary>
        /// Length of the crowd rage message, in the same units as dt.
        /// </summary>
        private float crowdRageTime = 4000;
        private Texture2D crowdRageMsg;

        //Towards the end of the rage period the veins show: 
        private float[] veinAmount = new float[2];
        /// <summary>
        /// Running clock per view that drives the pulsing in DrawVeins.
        /// </summary>
        private float[] veinTimer = new float[2];

        //We show a arrows that indicate where to find other actors
        public List<Indicator> Indicators;

        //We make the strings only a certain rate:
        private static float makeStringTime = 50;
        /// <summary>
        /// The remainder is carried over in Update, so the flag comes up on average once every
        /// makeStringTime units.
        /// </summary>
        private float makeStringTimer = 0;
        private bool makeString = false;

        // If we changed cam mode from split to joined in the last frame, show title:
        private bool lastJointCam = false;
        /// <summary>
        /// Counts down after a switch from joined to split view; the names title shows while it is
        /// above zero.
        /// </summary>
        private float splitTitleTimer = 0;

        //Show the HUD?
        private bool visible = true;
        public bool Visible
        {
            get { return visible; }
            // Setting Visible also sets every per-part flag, so a later change of Visible
            // overrides any part shown or hidden on its own.
            set 
            {
                LifeVisible = value;
                FansVisible = value; 
                CrowdRageVisible = value;
                NameVisible = value;
                visible = value;
            }
        }

        /// <summary>
        /// Parts are drawn when either Visible or their own flag is set, so these flags only matter
        /// while Visible is false.
        /// </summary>
        public bool LifeVisible = true;
        public bool FansVisible = true;
        public bool CrowdRageVisible = true;
        public bool NameVisible = true;

        /// <summary>
        /// Needs the game's graphics device and content manager ready, since it builds a sprite
        /// batch and loads every texture, font and the vein effect here; crosshair textures are
        /// loaded by index as crosshairs/0 to crosshairs/3.
        /// </summary>
        public HUD(CreedArena game)
        {
            this.game = game;

            //Create some rendering helper objects:
            spriteBatch = new SpriteBatch(game.GraphicsDevice);

            //Load textures and spritefonts:
            lifeBar = game.Content.Load<Texture2D>("textures/lifeBar");
            lifeMeter = game.Content.Load<Texture2D>("textures/life_meter");
            crowdIcon = game.Content.Load<Texture2D>("textures/crowd_icon");
            enemyArrow = game.Content.Load<Texture2D>("textures/enemy_arrow");
            rbButton = game.Content.Load<Texture2D>("textures/controller/RB");

            veins = game.Content.Load<Texture2D>("textures/veins");
            veinEffect = game.Content.Load<Effect>("effects/veins");

            crowdFont = game.Content.Load<SpriteFont>("fonts/crowd");
            timerFont = game.Content.Load<SpriteFont>("fonts/timer");
            roundFont = game.Content.Load<SpriteFont>("fonts/roundCount");
            supporterTitleFont = game.Content.Load<SpriteFont>("fonts/digital");
            nameFont = game.Content.Load<SpriteFont>("fonts/cardBody");
            headingFont = game.Content.Load<SpriteFont>("fonts/cardHeading");

            crowdRageMsg = game.Content.Load<Texture2D>("textures/crowd-rage");

            Indicators = new List<Indicator>();

            rifleIcon = game.Content.Load<Texture2D>("textures/gun icons/rifle");
            plasmaIcon  = game.Content.Load<Texture2D>("textures/gun icons/plasma");
            shotgunIcon = game.Content.Load<Texture2D>("textures/gun icons/shotgun");
            launcherIcon = game.Content.Load<Texture2D>("textures/gun icons/launcher");
            lightningIcon = game.Content.Load<Texture2D>("textures/gun icons/lightning");
            infinity = game.Content.Load<Texture2D>("textures/gun icons/infinity");

            crosshairs = new Texture2D[4];
            for (int i = 0; i < 4; i++)
                crosshairs[i] = game.Content.Load<Texture2D>("textures/crosshairs/" + i);
        }

        /// <summary>
        /// Call once per frame with the elapsed time; the string flag, vein amounts, vein clocks
        /// and split-title countdown all advance here, while the reminder and rage message timers
        /// advance in Draw from game.DT.
        /// </summary>
        public void Update(float dt)
        {
            //Update timers:
            makeStringTimer += dt;
            // Subtracting rather than zeroing keeps the leftover: with a dt of 30 the timer goes
            // 30, then 60 becomes 10 with the flag set, then 40, then 70 becomes 20 with the flag
            // set.
            if (makeStringTimer >= makeStringTime)
            {
                makeStringTimer -= makeStringTime;
                makeString = true;
            }
            else
                makeString = false;

            //Veins increase over time:
            for (int i = 0; i < game.Cameras.Length; i++)
            {
                // Below full rage the veins mirror the meter; at full rage they grow by one whole
                // unit per 3000 dt units, so 0.9 plus a dt of 300 gives 1.0, and the clamp then
                // holds it at 1.
                if (game.Players[i].Actor.CrowdRage >= 1.0f)
                    veinAmount[i] += dt / 3000.0f;
                else
                    veinAmount[i] = game.Players[i].Actor.CrowdRage;
                if (veinAmount[i] > 1.0f)
                    veinAmount[i] = 1.0f;
                veinTimer[i] += dt;
            }

            // The title starts only on the frame the joined view switches to split, and lasts 3000
            // dt units.
            if (game.Renderer.JointCam == false && lastJointCam)
                splitTitleTimer = 3000;

            lastJointCam = game.Renderer.JointCam;
            // Decremented every frame, so it goes negative and the title stays hidden until the
            // next switch.
            splitTitleTimer -= dt;

            // The attract-mode challenge never shows the title.
            if (game.Challenge is Attractor)
                splitTitleTimer = 0.0f;
        }

        /// <summary>
        /// Get the screenpos of the object at worlpos:
        /// </summary>
        public Vector2 ScreenPos(Vector3 worldPos, int player)
        {
            // While the view is joined both players share the main camera, so both project through
            // it.
            Camera cam = game.Cameras[player];
            if (game.Renderer.JointCam)
                cam = game.Renderer.MainCam;

            // worldDir points from the object to the camera; a positive dot with the view
            // direction means the object is behind the camera, reported as Vector2.Zero, which
            // DrawFriendlyArrows treats as off screen.
            Vector3 worldDir = Vector3.Normalize(cam.Position - worldPos);
            if (Vector3.Dot(cam.Direction, worldDir) > 0)
                return Vector2.Zero;

            // Project uses the camera's viewport, so the result is in back-buffer pixels including
            // that viewport's X offset; a negative depth is also reported as Vector2.Zero.
            Vector3 viewPort = cam.Viewport.Project(worldPos, cam.Projection, cam.View, Matrix.Identity);
            if (viewPort.Z < 0)
                return Vector2.Zero;

            Vector2 screenPos = new Vector2(viewPort.X, viewPort.Y);
            return screenPos;
        }

        /// <summary>
        /// An actor has topped up the crowd rage meter so show a message:
        /// </summary>
        public void RegisterCrowdRage(Actor actor)
        {
            // The player's index in game.Players picks the slot, so only players 0 and 1 fit the
            // two-slot arrays; calling again restarts the message at its smallest and most opaque.
            int i = game.Players.IndexOf(actor.Player);
            crowdRage[i] = true;
            crowdRageTimer[i] = 0;
        }

        /// <summary>
        /// Make a new string if needs be:
        /// </summary>
        private bool MakeString(ref int oldNum, int newNum, ref string str)
        {
            // Returns true only when the value changed, so callers add their label only then; the
            // cached text and value are updated through the refs. With one crowdvalue cache for
            // both players, drawing two HUDs rebuilds the fan string each time their counts
            // differ.
            if (oldNum == newNum)
                return false;

            str = newNum.ToString();
            oldNum = newNum;
            return true;
        }
        /// <summary>
        /// Make a new string if needs be:
        /// </summary>
        private bool MakeStringM(ref int oldNum, int newNum, ref string str)
        {
            if (oldNum == newNum)
                return false;

            // The custom format pads to two digits and drops the point for whole numbers: 5 gives
            // "05" and 123 gives "123".
            str = newNum.ToString("00.#");
            oldNum = newNum;
            return true;
        }

        /// <summary>
        /// Draw the HUD for player 0/1
        /// </summary>
        public void DrawPlayerHUD(int player)
        {
            // Opens and closes its own sprite batch, so it must not be called between Begin and
            // End of this HUD's batch; Draw uses the private overload inside its batch instead.
            spriteBatch.Begin();
            DrawPlayerHUD(player, false);
            spriteBatch.End();
        }
        
        /// <summary>
        /// Draw arrows on screen that point towards enemy actors
        /// outside each player's view
        /// </summary>
        private void DrawEnemyArrows(int player)
        {
            // The arrows go into the sprite batch the caller has already begun; a hidden HUD, no
            // controller for this view, or an aiming camera all skip them.
            if (!visible)
                return;

            if (game.CameraControllers.Length <= player)
                return;

            if (game.CameraControllers[player].CamAim)
                return; //we ignore the being-aimed-at edge-case

            //Initialize some variables: 
            float screenW = (float)game.Width;
            if (game.TwoPlayer)
                screenW /= 2;
            float screenH = (float)game.Height; 
            // Distance in world units ahead of the camera for the point the arrows aim at.
            float worldR = 10;
            
            //Draw all arrows for all enemy actors:
            foreach (Actor actor in game.Scene.Actors)
            {
                if (actor.Dead)
                    continue;

                // Teammates are skipped here and drawn green by DrawFriendlyArrows.
                if (actor.Player.Team == game.Players[player].Team)
                    continue;

                //Initialize some more variables:            
                Vector3 screenCenter = game.Cameras[player].Position + game.Cameras[player].Direction * worldR;
                // A ray from the actor toward a point in front of the camera meets the view
                // frustum where the actor would come into sight; a miss or a zero distance gives
                // no arrow.
                Vector3 halfWayDir = Vector3.Normalize(screenCenter - actor.Center);
                Ray ray = new Ray(actor.Center, halfWayDir);
                float? distance = game.Cameras[player].Frustrum.Intersects(ray);
                if (distance == null || distance.Value == 0)
                    continue;

                //Where is the object, and where should we put the arrow?
                Vector3 worldPos = actor.Center + distance.Value * halfWayDir;
                Vector2 objPos = ScreenPos(worldPos, player);
                Vector2 mainScreenCenter = new Vector2(screenW / 2, screenH / 2);
                if (player == 1)
                    mainScreenCenter.X += screenW;
                // The arrow is pulled one arrow width and height toward the view's center so it
                // stays on screen; player 1's center is shifted right by one view width.
                if (objPos.X > mainScreenCenter.X)
                    objPos.X -= enemyArrow.Width;
                else
                    objPos.X += enemyArrow.Width;
                if (objPos.Y > screenH / 2)
                    objPos.Y -= enemyArrow.Height;
                else
                    objPos.Y += enemyArrow.Height;

                //Calulate rotation:
                Vector2 dir = Vector2.Normalize(objPos - mainScreenCenter);
                float rot = -Helper.Dir2Rot(dir);

                //Now draw:
                spriteBatch.Draw(enemyArrow, objPos, null,
                     new Color(Color.Red, 0.5f), rot,
                     new Vector2(enemyArrow.Width / 2, enemyArrow.Height / 2),
                     1.0f, SpriteEffects.None, 0.0f);
            }
        }
        /// <summary>
        /// Draws a translucent green arrow above each living teammate other than the player's own
        /// actor, at 1.15 times the actor's height above its position, using the game's own sprite
        /// batch with a Begin and End for each arrow, apart from this HUD's batch.
        /// </summary>
        private void DrawFriendlyArrows(int player)
        {
            if (!visible)
                return;

            if (game.CameraControllers.Length <= player)
                return;

            // Only for level edit cams
            if (game.CameraControllers[player].SingleCam != -1)
                return;

            Camera cam = game.Cameras[player];

            //draw the arrows now
            foreach (Actor a in game.Scene.Actors)
            {
                if (a == game.Players[player].Actor)
                    continue;

                if (a.Dead)
                    continue;

                // Allies only
                if (a.Player.Team != game.Players[player].Team)
                    continue;

                Vector2 pos = game.HUD.ScreenPos(a.Position + Vector3.Up * a.Height * 1.15f, player);

                // A zero position from ScreenPos means the point is behind the camera.
                if (pos == Vector2.Zero)
                    continue;

                // Check if the actor is on the player viewport
                if (player == 0 && pos.X > cam.Viewport.Width)
                    continue;
                else if (player == 1 && pos.X < cam.Viewport.X)
                    continue;

                Color col = Color.Green;
                col = new Color(col, 0.5f);

                // Centers the arrow on the point and lifts it 20 pixels.
                pos -= new Vector2(enemyArrow.Width / 2, enemyArrow.Height / 2);
                pos.Y -= 20;

                game.SpriteBatch.Begin();
                game.SpriteBatch.Draw(enemyArrow, pos, col);
                game.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Draw the HUD for one player:
        /// </summary>
        private void DrawPlayerHUD(int player, bool alignLeft)
        {
            DrawEnemyArrows(player); //arrows are drawn behind text
            DrawFriendlyArrows(player);

            #region Life bar

            //Use the indicated color
            Color color;

            // The life bar sits 5% in from the left, or at the right edge minus twice the margin
            // and the bar width; at 1280 wide that is x 64 on the left and 1152 minus the bar
            // width on the right, and y leaves room for the gun icon row below.
            int x, y;
            //Get the position:
            if (alignLeft)
                x = (int)(game.Width * tileSafe);
            else
                x = (int)(game.Width - game.Width * tileSafe * 2 - lifeBar.Width);
            y = (int)(game.Height * (1 - tileSafe) - lifeMeter.Height) - infinity.Height;

            if (visible || LifeVisible) {
                //Calculate the current size of the life bar to show:
                float life = game.Players[player].Actor.Life / 100.0f;
                // The source rectangle has the same width as the destination, so the bar is
                // cropped rather than squeezed: a life of 50 shows the left half of the texture,
                // tinted orange since 0.5 lies between 0.3 and 0.7.
                int width = (int)(lifeBar.Width * life);
                Rectangle pos = new Rectangle(x, y, width, lifeBar.Height);
                Rectangle area = new Rectangle(0, 0, width, lifeBar.Height);

                if (life > 0.7f)
                    color = Color.Green;
                else if (life > 0.3f)
                    color = Color.Orange;
                else
                    color = Color.Red;
                // The tint is made half transparent before drawing; the frame over the bar uses a
                // 70% white.
                color = new Color(color, (byte)128);

                //Draw the life bar and the fixture around it:
                spriteBatch.Draw(lifeBar, pos, area, color);
                color = new Color(1, 1, 1, 0.7f);
                spriteBatch.Draw(lifeMeter, new Vector2(x, y), color);
            }
            

            #endregion

            // The fan count string is rebuilt only when the number changes.
            MakeString(ref crowdvalue, game.Crowds.Fans[player], ref crowdString);

            #region Crowd num and icon

            // Take in to account the number of symbols
            int extradist = 0;

            // On the right side the icon moves left 20 pixels per extra digit of the fan count:
            // 250 fans gives (int)2.39, which is 2, so 40 pixels.
            if (!alignLeft)
                extradist = (int)Math.Log10(Math.Abs(game.Crowds.Fans[player])) * 20;


            //Now draw the fans num:
            float crowdRage = game.Crowds.GetCrowdRage(game.Players[player].Actor);
            // From here x and y move from the life bar position to the crowd icon, 10 pixels
            // lower.
            if (alignLeft)
                x += lifeMeter.Width + 30;
            else
                x -= crowdIcon.Width + 5 + 31 + 30 + extradist;
            y += 10;

            if (visible || this.CrowdRageVisible)
            {
                // The icon is drawn in two slices so it fills from the bottom: with a rage of 0.25
                // and a 64-pixel icon, the top 48 rows are grey and rows 48 to 63 are red, drawn
                // 48 pixels lower.
                Rectangle rIn = new Rectangle(0, 0, crowdIcon.Width, (int)(crowdIcon.Height * (1 - crowdRage)));
                Vector2 posIn = new Vector2(x, y);
                spriteBatch.Draw(crowdIcon, posIn, rIn, Color.Gray);
                posIn.Y = y + rIn.Height;
                rIn.Y = rIn.Height;
                rIn.Height = (int)(crowdIcon.Height * crowdRage);
                spriteBatch.Draw(crowdIcon, posIn, rIn, Color.Red);
            }
            // The fan number goes just right of the icon, with the FANS caption above it and 40
            // pixels to the left.
            x += crowdIcon.Width + 5;

            if (visible || this.FansVisible)
            {

                spriteBatch.DrawString(crowdFont, crowdString, new Vector2(x, y), crowdNumColor);
                spriteBatch.DrawString(supporterTitleFont, "FANS", new Vector2(x - 40, y - 25),
                    crowdNumColor);


                // Draw visualisation

                game.Crowds.DrawFansTicker(spriteBatch);
            }
            #endregion

            #region Gun info
            if (visible || this.NameVisible) {
                // The player's name sits 23 pixels above the life bar, ending at the bar's right
                // edge on the left side or at the right margin on the other side, measured with
                // the name font.
                y = (int)(game.Height * (1 - tileSafe) - lifeMeter.Height) - infinity.Height - 23;
                if (alignLeft)
                    x = (int)(game.Width * tileSafe + lifeMeter.Width - nameFont.MeasureString(game.Players[player].Name).X) + 5;
                else
                    x = (int)(game.Width - game.Width * tileSafe * 2 - nameFont.MeasureString(game.Players[player].Name).X);
            
                color = new Color(1, 1, 1, 0.7f);
                spriteBatch.DrawString(nameFont, game.Players[player].Name, 
                    new Vector2(x, y), color);

                // Default icon
                Texture2D gunIcon = rifleIcon;

                Gun gun = game.Players[player].Actor.Gun;

                // Keg doesn't have an icon; the last hit below is drawn all the same.
                if (!(gun is Keg || gun == null))
                {
                    // Later type checks override earlier ones, and a gun with no icon of its own
                    // shows the rifle icon.
                    if (gun is Launcher)
                        gunIcon = launcherIcon;

                    if (gun is PlasmaCannon)
                        gunIcon = plasmaIcon;
                
                    if (gun is Shotgun)
                        gunIcon = shotgunIcon;

                    if (gun is Lightning)
                        gunIcon = lightningIcon;

                    // The icon sits on the bottom margin, with the infinity sign drawn right after
                    // it in the fan colour.
                    y = (int)(game.Height * (1 - tileSafe) - gunIcon.Height);
                    if (alignLeft)
                        x = (int)(game.Width * (tileSafe * 2)) + 10;
                    else
                        x = (int)(game.Width - game.Width * tileSafe * 2 - gunIcon.Width) - infinity.Width;

                    spriteBatch.Draw(gunIcon, new Vector2(x, y), Color.White);
                    spriteBatch.Draw(infinity, new Vector2(x + (float)gunIcon.Width, y), crowdNumColor);
                }
            }
            #endregion
            
            // The last hit display depends on Visible alone, not on a per-part flag.
            if (visible)
                DrawLastHit(player);
        }

        /// <summary>
        /// Draws the veins texture across one view's viewport through the vein shader in its own
        /// sprite batch, so it must be called outside any other Begin of this HUD's batch; nothing
        /// is drawn for a view whose amount is zero.
        /// </summary>
        private void DrawVeins(int player)
        {
            // Little bit of trauma
            if (veinAmount[player] <= 0) return;

            Camera cam = game.Cameras[player];
            
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // The pump value falls from 0.3 to about 0.16 and jumps back every 500 dt units: a
            // clock of 1250 gives 250 % 100 = 50 and 0.3 - 50/700, about 0.23.
            float pump = 0.3f - (veinTimer[player] / 5 % 100) / 700;

            veinEffect.Parameters["amount"].SetValue(veinAmount[player]);
            veinEffect.Parameters["pump"].SetValue(pump);

            // The effect pass must stay open around the Draw; Immediate sorting draws the sprite
            // there, while the pass is on.
            veinEffect.Begin();
            veinEffect.CurrentTechnique.Passes[0].Begin();

            // The rectangle takes the viewport's X offset but a Y of 0, so it covers the full
            // height of a side-by-side view.
            Rectangle pos = new Rectangle(cam.Viewport.X, 0,
                cam.Viewport.Width, cam.Viewport.Height);

            spriteBatch.Draw(veins, pos, Color.White);

            veinEffect.CurrentTechnique.Passes[0].End();
            veinEffect.End();
            
            spriteBatch.End();
        }

        /// <summary>
        /// Draw the HUD for all players:
        /// </summary>
        public void Draw()
        {
            //First draw the crowd rage veins - they are under the gui
            if (!game.Challenge.Finished)
            {
                // Veins come before the main batch so everything else is drawn over them, and they
                // are skipped once the challenge is finished.
                for (int i = 0; i < game.Cameras.Length; i++)
                {
                    DrawVeins(i);
                }
            }

            //Now draw the other juice:
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Each camera gets an equal slice of the screen width, and its crosshair is centred in
            // that slice 15 pixels above the middle.
            float itemWidth = game.Width / game.Cameras.Length;

            //First we draw the crosshair:
            for (int i = 0; i < game.Cameras.Length; i++)
            {            
                // Draw red crosshair
                if (game.CameraControllers[i].CamAim)
                {
                    Gun gun = game.Players[i].Actor.Gun;

                    if (gun != null && !(gun is Keg) && !(gun is Lightning))
                    {
                        // Charge picks one of the four crosshair textures, with 0.1 added before
                        // truncating: 0.67 gives 2.11, so index 2, and 1.0 gives index 3; Charge
                        // must stay within 0 to 1 for the index to stay within the array.
                        int cHItem = (int)(gun.Charge * 3 + 0.1f);

                        spriteBatch.Draw(crosshairs[cHItem], new Vector2(
                            (((float)i + 0.5f) * itemWidth) - crosshairs[i].Width / 2,
                            (game.Height - crosshairs[i].Height)/2 - 15), 
                            Color.White);
                    }
                }
            }

            // Indicators and the change-view reminder are hidden while player 0's camera
            // controller is in the attractor or move_to_door mode, and after the challenge ends.
            if (game.CameraControllers[0].Mode != "attractor" && game.CameraControllers[0].Mode != "move_to_door"
                && !game.Challenge.Finished)
            {
            

                for (int i = 0; i < Indicators.Count; i++)
                {
                    Indicators[i].Draw(spriteBatch);
                }

                DrawChangeViewReminder();
            }

            // Player 0's HUD is left-aligned; player 1's is drawn right-aligned when two players
            // share a team or in two-player mode.
            DrawPlayerHUD(0, true);
            if (game.Players.Count > 1 && game.Players[1].Team == game.Players[0].Team
                || game.TwoPlayer )
                DrawPlayerHUD(1, false);
            //Now the Survival specific items:
            if (game.Challenge is Survival)
                if (visible)
                    DrawSurvivalItems();

            // Render our little crowdrage message
            DrawCrowdRageMessage();

            // Draw title for split screen matches to help people
            // Name of the match should show for each player
            if (splitTitleTimer > 0) {

                // Center text on each side
                Vector2 sizeA = headingFont.MeasureString(game.Players[0].Name);
                Vector2 sizeB = headingFont.MeasureString(game.Players[1].Name);

                // Each name is centred in its half: on a 1280-wide screen a 200-pixel name starts
                // at x 220 on the left and 860 on the right.
                Vector2 left = new Vector2((game.Width * 0.5f - sizeA.X) / 2, 150);
                Vector2 right = new Vector2((game.Width * 0.5f - sizeB.X) / 2 + game.Width * 0.5f,
                    150);

                spriteBatch.DrawString(headingFont, game.Players[0].Name, left,
                    Color.DarkOrange); // Looks a bit odd, but gets the message over

                spriteBatch.DrawString(headingFont, game.Players[1].Name, right,
                    Color.DarkOrange);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// For each view whose actor holds a plasma cannon or launcher while not aiming, shows a
        /// press-RB-to-change-view line that stays opaque for 2000 dt units and fades out by 4000;
        /// scene actor i is taken as the one for camera i.
        /// </summary>
        private void DrawChangeViewReminder()
        {
            for (int i = 0; i < game.Cameras.Length; i++)
            {
                if ((game.Scene.Actors[i].Gun is PlasmaCannon || game.Scene.Actors[i].Gun is Launcher)
                    && game.CameraControllers[i].CamAim == false)
                {
                    // The timer restarts only when the reminder turns on after being off.
                    if (!changeViewOn[i])
                        changeViewTimer[i] = 0f;
                    changeViewOn[i] = true;
                    changeViewTimer[i] += game.DT;
                    //Start showing the reminder:
                    float alpha = Math.Max(Math.Min(1.0f - (changeViewTimer[i]-2000) / 2000, 1), 0);
                    Color color = new Color(Color.White, alpha);
                    // Fixed pixel positions: x 128 for the first view and 850 for the second.
                    Vector2 pos = new Vector2(128, 90);
                    if (i == 1) pos.X = 850;
                    spriteBatch.DrawString(nameFont, "Press ", pos, color);
                    Vector2 size = nameFont.MeasureString("Press ");
                    pos.X += size.X;
                    spriteBatch.Draw(rbButton, pos, color);
                    pos.X += rbButton.Width;
                    spriteBatch.DrawString(nameFont, " to change view", pos, color);
                }
                else
                    changeViewOn[i] = false;

                // A weapon swap turns the reminder off, so on the next frame the timer restarts
                // and the reminder shows again at full strength.
                if (game.Scene.Actors[i].Gun != oldGun[i])
                {
                    changeViewOn[i] = false;
                    oldGun[i] = game.Scene.Actors[i].Gun;
                }
            }
        }

        /// <summary>
        /// Draws the round line and the lives line centred at the top; call it only when the
        /// challenge is a Survival and this HUD's batch is open.
        /// </summary>
        private void DrawSurvivalItems()
        {
            Survival survival = (Survival)game.Challenge;

            // Draw the current round:

            Vector2 size;
            int x, y;
            Color color;
            if (survival.LastRound)
            {
                //Set the position:
                y = (int)(game.Height * tileSafe);

                size = roundFont.MeasureString("LAST ROUND");
                x = (int)((game.Width) * 0.5f - size.X * 0.5f + 5);
                color = new Color(1, 0.5f, 0, 0.7f);

                spriteBatch.DrawString(roundFont, "LAST ROUND", new Vector2(x, y), color);
              
            }
            else
            {

                //Make the strings if neccisary:
                if (MakeString(ref roundValue, survival.RoundNum, ref roundString))
                    roundString = "ROUND    " + roundString;

                //Set the position:
                y = (int)(game.Height * tileSafe);

                size = roundFont.MeasureString(roundString);
                x = (int)((game.Width) * 0.5f - size.X * 0.5f + 5);
                color = new Color(1, 0.5f, 0, 0.7f);
                spriteBatch.DrawString(roundFont, roundString, new Vector2(x, y), color);
            }
            // Draw the number of lives left
            if (MakeString(ref livesLeft, survival.Lives, ref livesString))
                fullLivesString = "LIVES:     " + livesString;
            // The lives line goes just under the round line, 15 pixels tighter than that line's
            // height, in the same colour.
            y += (int)(size.Y - 15);
            x = (int)((game.Width * 0.5f) - timerFont.MeasureString(fullLivesString).X * 0.5f);
            spriteBatch.DrawString(timerFont, fullLivesString, new Vector2(x, y), color);

        }

        /// <summary>
        /// For a human player whose LastHit is set, draws the name of that actor's player at the
        /// top of the player's side, with a small bar below it that is 80 pixels wide at full life,
        /// 10 high, and tinted with the life bar's thresholds.
        /// </summary>
        private void DrawLastHit(int player) {
            int x, y;
            Color color;
            // only for humans
            HumanPlayer hp = game.Players[player] as HumanPlayer;

            if (hp == null) return;

            if (hp.LastHit != null) {
                color = new Color(1, 1, 1, 0.7f);

                string name = hp.LastHit.Player.Name;
                Vector2 size = roundFont.MeasureString(name);
                y = (int)(game.Height * tileSafe);
                if (player == 0) x = (int)(game.Width * (tileSafe * 2));
                else x = (int)(game.Width * (1 - tileSafe * 2) - lifeBar.Width);

                spriteBatch.DrawString(nameFont, name,
                    new Vector2(x, y), color);

                // Below text...

                y += (int)size.Y;
                float life = hp.LastHit.Life / 100.0f;

                if (life > 0.7f)
                    color = Color.Green;
                else if (life > 0.3f)
                    color = Color.Orange;
                else
                    color = Color.Red;
                color = new Color(color, (byte)128);

                Rectangle rect = new Rectangle(x, y, (int)(life * 80), 10);
                // The source is a 2-by-2 patch of the life bar texture, stretched over the whole
                // small bar.
                Rectangle rectIn = new Rectangle(100, 25, 2, 2);

                spriteBatch.Draw(lifeBar, rect, rectIn, color);
            }
        }

        /// <summary>
        /// The rage message grows from 0.1 to 2.1 times its size, divided by the number of cameras,
        /// and fades from opaque to clear over crowdRageTime: at a timer of 2000 with two cameras
        /// the scale is 1.1 / 2 = 0.55 and the alpha 0.5.
        /// </summary>
        private void DrawCrowdRageMessage() {
            float width;

            for (int i = 0; i < game.Cameras.Length; i++) {

                // If the player has topped up the meter in the last few seconds:
                if (crowdRage[i]) {
                    float scale = crowdRageTimer[i] / crowdRageTime * 2 + 0.1f;
                    scale /= game.Cameras.Length;

                    width = game.Cameras[i].Viewport.Width;
                    int camX = game.Cameras[i].Viewport.X;

                    // Centred horizontally in the camera's viewport and vertically at a quarter of
                    // the leftover screen height.
                    Rectangle pos = new Rectangle(
                        (int)(width - crowdRageMsg.Width * scale) / 2 + camX, (int)(game.Height - crowdRageMsg.Height * scale) / 4,
                        (int)(crowdRageMsg.Width * scale), (int)(crowdRageMsg.Height * scale));

                    float alpha = 1.0f - (crowdRageTimer[i] / crowdRageTime);
                    Color color = new Color(Color.White, alpha);
                    spriteBatch.Draw(crowdRageMsg, pos, color);

                    // The timer advances by game.DT here in Draw, so the message lasts
                    // crowdRageTime of drawn frames before its flag is cleared.
                    crowdRageTimer[i] += game.DT;
                    if (crowdRageTimer[i] > crowdRageTime)
                        crowdRage[i] = false;
                }
            }
        }
    }
}
