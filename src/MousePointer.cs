using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Players;

namespace Creed_Arena
{
    /// <summary>
    /// The game's own mouse cursor (the system one is hidden). Visible and Hand are requests for
    /// the current frame: Update clears them and the screens that want the pointer set them.
    /// During play it also gives the mouse movement for camera aiming and the direction from the
    /// local actor to the point under the cursor for top-down aiming.
    /// </summary>
    public class MousePointer
    {
        CreedArena game;
        Texture2D arrow, hand;
        MouseState mouse;
        Vector2 last;

        public bool Visible = false;
        public bool Hand = false;
        public bool DrawTarget = false;
        public Vector2 Position;
        public Vector2 MouseMvt;
        public Vector3 TargetDir = Vector3.Zero;

        public bool LeftDown { get { return mouse.LeftButton == ButtonState.Pressed; } }

        public MousePointer(CreedArena game)
        {
            this.game = game;
            arrow = game.Content.Load<Texture2D>("Textures/Mouse/pointer");
            hand = game.Content.Load<Texture2D>("Textures/Mouse/hand");
            mouse = Mouse.GetState();
            last = Position = new Vector2(mouse.X, mouse.Y);
        }

        public void Update()
        {
            bool wasVisible = Visible;
            Visible = false;
            Hand = false;

            mouse = Mouse.GetState();
            Position = new Vector2(mouse.X, mouse.Y);
            MouseMvt = Position - last;
            last = Position;

            Actor actor = LocalActor();
            DrawTarget = false;
            if (actor == null || wasVisible)
            {
                TargetDir = Vector3.Zero;
                return;
            }

            if (game.CameraControllers[0].CamAim)
            {
                // Mouse look: the cursor is kept in the middle of the window so it never stops
                // at an edge.
                TargetDir = Vector3.Zero;
                last = new Vector2(game.Width / 2, game.Height / 2);
                Mouse.SetPosition((int)last.X, (int)last.Y);
                return;
            }

            DrawTarget = true;
            // The cursor ray through the first camera meets the plane at gun height.
            Vector3 near = game.Cameras[0].UnProject(new Vector3(Position.X, Position.Y, 0));
            Vector3 far = game.Cameras[0].UnProject(new Vector3(Position.X, Position.Y, 1));
            Vector3 dir = far - near;
            if (Math.Abs(dir.Y) < 0.0001f)
                return;
            Vector3 point = near + dir * ((actor.GunPos.Y - near.Y) / dir.Y);
            Vector3 flat = point - actor.Position;
            flat.Y = 0;
            if (flat.Length() > 0.01f && !float.IsNaN(flat.X) && !float.IsNaN(flat.Z))
                TargetDir = Vector3.Normalize(flat);
        }

        /// <summary>
        /// The first local human's actor while a challenge is being played, else null.
        /// </summary>
        Actor LocalActor()
        {
            if (game.CardCollection == null || !game.CardCollection.NeedScene || game.CardCollection.Showing
                || game.InMenu || game.Challenge == null || game.Challenge.Finished || game.CameraControllers == null
                || (game.InGameMenu != null && game.InGameMenu.Showing) || game.Scene == null)
                return null;
            foreach (Player player in game.Players)
                if (player is HumanPlayer)
                    return player.Actor;
            return null;
        }

        public void Draw()
        {
            if (!Visible)
                return;
            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(Hand ? hand : arrow, Position, Color.White);
            game.SpriteBatch.End();
        }
    }
}
