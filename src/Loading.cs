using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    /// <summary>
    /// Runs a load action on a worker thread while the game loop keeps drawing the loading
    /// screen. A new Loading has nothing to run and is finished.
    /// </summary>
    public class Loading
    {
        protected CreedArena game;
        protected Texture2D blank;
        protected SpriteFont font;
        protected float timer = 0;
        volatile bool finished = true;
        volatile Exception error;

        public Loading(CreedArena game)
        {
            this.game = game;
            blank = game.Content.Load<Texture2D>("textures/blank");
            font = game.Content.Load<SpriteFont>("Fonts/cardHeading");
        }

        /// <summary>
        /// An exception thrown by the action is raised again here, on the game's thread.
        /// </summary>
        public virtual bool Finished
        {
            get
            {
                Exception e = error;
                if (e != null)
                {
                    error = null;
                    throw new InvalidOperationException("Loading failed: " + e.Message, e);
                }
                return finished;
            }
        }

        public void Start(CreedArena.UpdateDelegate action)
        {
            finished = false;
            timer = 0;
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finished = true;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void Draw(float elapsedMs)
        {
            timer += elapsedMs;
            // The other side waits for this machine while it loads.
            if (game.NetworkGame && game.Multiplayer != null)
                game.Multiplayer.KeepAlive();

            game.GraphicsDevice.Clear(Color.Black);
            string text = "LOADING" + new string('.', (int)(timer / 400) % 4);
            Vector2 size = font.MeasureString("LOADING...");
            game.SpriteBatch.Begin();
            game.SpriteBatch.DrawString(font, text, new Vector2(game.Width - size.X - 60, game.Height - size.Y - 40), Color.White);
            game.SpriteBatch.End();
        }
    }
}
