using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Menus;

namespace Creed_Arena
{
    /// <summary>
    /// The opening splash shown while the game loads: the title fades in, holds and fades out.
    /// It is finished when both the load and the splash are done; a key, a click or pad A/Start
    /// cuts the splash short. Made before the SpriteBatch exists, so the constructor only loads.
    /// </summary>
    public class SafariIntro : Loading
    {
        const float introTime = 4000, fade = 1000;
        Texture2D title;
        bool skipped = false;

        public SafariIntro(CreedArena game)
            : base(game)
        {
            title = game.Content.Load<Texture2D>("textures/title_large");
        }

        public override bool Finished
        {
            get { return base.Finished && (skipped || timer >= introTime); }
        }

        public override void Draw(float elapsedMs)
        {
            SelectorControl input = game.Input;
            if (input.JustPressed(Keys.Escape) || input.JustPressed(Keys.Space) || input.JustPressed(Keys.Enter)
                || input.JustClicked(true) || input.JustPressed(Buttons.A) || input.JustPressed(Buttons.Start))
                skipped = true;
            if (skipped || timer >= introTime)
            {
                // The splash is over but the load is not.
                base.Draw(elapsedMs);
                return;
            }
            timer += elapsedMs;

            float alpha = System.Math.Max(0, System.Math.Min(1, System.Math.Min(timer, introTime - timer) / fade));
            game.GraphicsDevice.Clear(Color.Black);
            game.SpriteBatch.Begin();
            // The title keeps its shape and fills at most 80% of the screen width.
            float scale = System.Math.Min(1f, game.Width * 0.8f / title.Width);
            Rectangle rect = new Rectangle((int)(game.Width - title.Width * scale) / 2, (int)(game.Height - title.Height * scale) / 2,
                (int)(title.Width * scale), (int)(title.Height * scale));
            game.SpriteBatch.Draw(title, rect, new Color(Color.White, alpha));
            game.SpriteBatch.End();
        }
    }
}
