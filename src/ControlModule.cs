using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena
{
    class ControlModule
    {
        CreedArena game;
        int controlIndex;               // id of accurate gamepad
        Actor actor;                                // actor
        private GamePadState currentState;      // current gamepad state that updates every frame
        private GamePadState lastState;         // last state updatest every frame
        Vector3 camAng = Vector3.Zero;                  // camera aiming angle
        public bool Shooting = false;           // are we actually shooting

        float hRot = 0;                 // horizontal rotation of model
        float vRot = 0;                 // vertitical rotation of model

        #region Keyboad & Mouse

        KeyboardState currentKB;        // current keyboard state that updates every frame
        KeyboardState previousKB;       // previous keybooard state updates every frame

        MouseState currentMouse;
        MouseState previousMouse;

        bool shooterMouse;
        #endregion


        public ControlModule(CreedArena game, Actor actor, int controlIndex)
        {
            // Gamepad index -1 is mapped to player one's pad, so a player with no assigned pad
            // still reads gamepad 0.
            if (controlIndex == -1)
                controlIndex = 0;
            this.game = game;
            this.actor = actor;
            this.controlIndex = controlIndex;
            // Seeds the previous gamepad state so the first frame does not report buttons already
            // held as newly pressed.
            lastState = GamePad.GetState((PlayerIndex)controlIndex);
            Initialize();
        }

        public void Initialize()
        {
            Shooting = false;
            vRot = 0;
        }

        // Helper method for checking if a button is pressed ONCE; only works if button is polled each cycle
        public bool JustPressed(Keys key)
        {
            if (currentKB.IsKeyDown(key) && !previousKB.IsKeyDown(key))
                return true;
            return false;
        }

        bool JustUnPressed(Keys key)
        {
            if (!currentKB.IsKeyDown(key) && previousKB.IsKeyDown(key))
                return true;
            return false;
        }

        bool JustPressed(Buttons button)
        {
            if (currentState.IsButtonDown(button) && !lastState.IsButtonDown(button))
                return true;
            return false;
        }

        bool JustUnPressed(Buttons button)
        {
            if (!currentState.IsButtonDown(button) && lastState.IsButtonDown(button))
                return true;
            return false;
        }

        public bool JustClicked(bool left)
        {
            if (left)
            {
                if (currentMouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
                    return true;
            }
            else
            {
                if (currentMouse.RightButton == ButtonState.Pressed && previousMouse.RightButton == ButtonState.Released)
                    return true;
            }
            return false;
        }

        public bool JustJumped = false;
        Vector2 scrollSpeed = Vector2.One;

        // Updates controls and sets actor params based on them; called every frame, duh
        public void Update(float dt, int player)
        {
            currentState = GamePad.GetState((PlayerIndex)controlIndex);
            // Keyboard and mouse history shift every frame, even when the challenge is finished,
            // unlike the gamepad history.
            previousKB = currentKB;
            currentKB = game.KeyboardState;
            previousMouse = currentMouse;
            currentMouse = Mouse.GetState();

            if (game.Challenge.Finished)
            {
                // shoot animation still
                if (Shooting)
                    actor.Action("shoot");
            }
            else
            {
                //-----------
                // Shooting
                //-----------
                #region shooting & aiming
                if (currentState.Triggers.Right > 0.7f || currentMouse.LeftButton == ButtonState.Pressed)
                {
                    actor.Action("shoot");
                    Shooting = true;
                }
                else Shooting = false;

                //-------------------
                // Aiming
                //-------------------
                if (game.CameraControllers[player].CamAim)
                {
                    Camera camera = game.Cameras[player];

                    actor.WantedMoveDirection = RelativeDirection(currentState.ThumbSticks.Left, camera);
                    // A WASD direction replaces the stick direction; other keys leave it.
                    if (currentKB.GetPressedKeys().Length > 0)
                    {
                        Vector2 keyDirection = new Vector2();
                        if (currentKB.IsKeyDown(Keys.A)) keyDirection.X -= 1;
                        if (currentKB.IsKeyDown(Keys.D)) keyDirection.X += 1;
                        if (currentKB.IsKeyDown(Keys.W)) keyDirection.Y += 1;
                        if (currentKB.IsKeyDown(Keys.S)) keyDirection.Y -= 1;
                        if (keyDirection != Vector2.Zero)
                            actor.WantedMoveDirection = RelativeDirection(keyDirection, camera);
                    }

                    Vector2 scrollDirection;
                    scrollDirection = currentState.ThumbSticks.Right;
                    var scrollLen = scrollDirection.Length() ;
                    float diff;
                    // Horizontal rotation gun bottom part
                    diff = scrollDirection.X * (dt / 1000) * 1;
                    diff += game.MousePointer.MouseMvt.X * (dt / 1000) * game.Options.MouseSensitivity * 0.5f;
                    diff *= scrollSpeed.X;

                    // Speed up
                    if (scrollLen > 0.85f  && Math.Abs(scrollDirection.X)>0.6f)
                        scrollSpeed.X += dt / 100;
                    else
                        scrollSpeed.X = 1;

                    if (scrollSpeed.X > 4.0f)
                        scrollSpeed.X = 4;

                    // The new facing is derived from the actor's current rotation, so the turn
                    // accumulates every frame.
                    actor.WantedFaceDirection = Helper.Rot2Dir(actor.Rotation - diff );

                    // Vertical rotation of gun head
                    diff = scrollDirection.Y * (dt / 1000) * 0.5f * game.Options.InvertY;
                    // The mouse term is negated relative to the stick term, so InvertY flips both
                    // but in opposite senses.
                    diff += game.MousePointer.MouseMvt.Y * (dt / 1000) * 0.5f * -game.Options.InvertY * game.Options.MouseSensitivity * 0.5f;
                    diff *= scrollSpeed.Y;

                    // Speed up
                    if (scrollLen > 0.85f && Math.Abs(scrollDirection.Y) > 0.6f)
                        scrollSpeed.Y += dt / 100;
                    else
                        scrollSpeed.Y = 1;

                    if (scrollSpeed.Y > 4.0f)
                        scrollSpeed.Y = 4;

                    vRot -= diff;

                    // Vertical aim is clamped to the range -1 to 1 before it reaches the camera
                    // controller.
                    if (vRot < -1)
                        vRot = -1;
                    if (vRot > 1)
                        vRot = 1;

                    game.CameraControllers[player].VerticalAim = vRot;

                    // Calculate vertical aim, taking collision detection into account
                    float v = vRot;
                    Ray r = new Ray(camera.Position, Helper.Rot2Dir(actor.Rotation, vRot));
                    Vector3? c = game.Scene.CollisionAll(r, actor);
                    if (c != null)
                    {
                        v = Helper.Dir2RotY(c.Value - actor.GunPos);
                    }

                    // A NaN here would come from the direction to the hit point, for example when
                    // the hit lies exactly at the gun position; the unclamped aim is kept then.
                    if (float.IsNaN(v))
                        v = vRot;
                    actor.VerticalAim = v;
                }
                else
                {
                    // Old aimer, faces towards the mouse pointer direction
                    actor.WantedMoveDirection = RelativeDirection(currentState.ThumbSticks.Left, game.Cameras[player]);
                    
                    
                    actor.WantedFaceDirection =  game.MousePointer.TargetDir;

                    #region Keyboard testing

                    if (currentKB.GetPressedKeys().Length > 0)
                    {
                        Vector2 keyDirection = new Vector2();
                        if (currentKB.IsKeyDown(Keys.A)) keyDirection.X -= 1;
                        if (currentKB.IsKeyDown(Keys.D)) keyDirection.X += 1;
                        if (currentKB.IsKeyDown(Keys.W)) keyDirection.Y += 1;
                        if (currentKB.IsKeyDown(Keys.S)) keyDirection.Y -= 1;
                        if (keyDirection != Vector2.Zero)
                            actor.WantedMoveDirection = RelativeDirection(keyDirection, game.Cameras[player]);
                    }
                    #endregion
                }

                //-------------------
                // Edited Controls
                //-------------------
                #region mouse & keyboard controls
                if (JustPressed(Buttons.RightShoulder) || JustClicked(false))
                {
                    game.CameraControllers[player].CamAim = !game.CameraControllers[player].CamAim;
                    // Assumes the controlled player is a HumanPlayer; any other type makes ply
                    // null and the next line throws.
                    var ply = game.Players[player] as Players.HumanPlayer;
                    ply.PreferCamAim = game.CameraControllers[player].CamAim;
                }

                // Dead actors are forced out of camera aim every frame, without changing
                // PreferCamAim.
                if (actor.Dead)
                    game.CameraControllers[player].CamAim = false;

                #endregion
                //-------------------
                // Jumping
                //-------------------
                if (currentState.IsButtonDown(Buttons.A) || currentKB.IsKeyDown(Keys.Space))
                {
                    // The jump action fires once per press; holding the button or space does not
                    // repeat it.
                    if (!JustJumped)
                         actor.Action("jump");
                    JustJumped = true;
                }
                else JustJumped = false;
                
                //---------
                // Menu
                //---------
                if (JustPressed(Buttons.Start) || JustPressed(Keys.Escape))
                {
                    game.InGameMenu.Show();
                }

                // Scoreboard
                if (JustPressed(Buttons.Back) || JustPressed(Keys.Tab))
                    game.Score.Showing = true;
                else if (JustUnPressed(Buttons.Back) || JustUnPressed(Keys.Tab))
                    game.Score.Showing = false;
                #endregion

                // Runs only while the challenge is not finished; once it ends, lastState freezes
                // and the first frame after play resumes compares against that stale state.
                lastState = currentState;
            }
        }


        // Translates controller's thumbstick position into relative vector to camera direction and face direction
        Vector3 RelativeDirection(Vector2 thumb, Camera camera)
        {
            // Inputs shorter than 0.4 count as dead zone; diagonal WASD gives length about 1.41, a
            // single key 1.
            if (thumb.Length() > 0.4f)
            {
                // Inverts X axis since it seems to return mirrored values
                thumb.X = thumb.X * -1;

                // Atan2 of X over Z is the camera's yaw, so stick up moves along the camera's
                // horizontal view direction.
                double camAng = Math.Atan2(camera.Direction.X, camera.Direction.Z); // Compute angle of camera view
                double tempAng = Math.Atan2(thumb.X, thumb.Y) + camAng;             // Combine camera angle with left stick direction angle

                // Create and return vector out of result angle, it's never modified so no copy needed
                return new Vector3((float)Math.Sin(tempAng), 0, (float)Math.Cos(tempAng));
            }
            else
                return Vector3.Zero;
        }
    }
}
