/*
 * Shows a scrolling help image framed by scroll-roller art, with on-screen up, down and back
 * buttons. Update reads input and either moves the scroll offset or clears Showing. Draw lays
 * everything out in a 720-pixel-high design space, scales it to the screen height and centers it
 * horizontally. UpdateControls runs in the constructor and at the start of each Update, before any
 * pressed-state checks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
    class HowToPlay : SelectorControl
    {
        Texture2D scroll_top, scroll_bottom, scroll_shadow;
        Texture2D howToPlay;
        Texture2D block;

        Texture2D thumbstick;

        Button backButton;
        Button upButton, downButton;

        public bool Showing = false;

        /// <summary>
        /// The top row of the help image shown in the window; Update keeps it between 0 and 1400.
        /// </summary>
        float scrollPos = 0;

        public HowToPlay(CreedArena game) : base(game)
        {
            scroll_top = game.Content.Load<Texture2D>("textures/help/scroll_top");
            scroll_bottom = game.Content.Load<Texture2D>("textures/help/scroll_bottom");
            scroll_shadow = game.Content.Load<Texture2D>("textures/help/scroll_shadow");
            howToPlay = game.Content.Load<Texture2D>("textures/help/how-to-play");
            block = game.Content.Load<Texture2D>("textures/selector");

            backButton = new Button(game, "Back", Color.DarkRed);
            upButton = new Button(game, "upArrow");
            downButton = new Button(game, "downArrow");

            UpdateControls();
        }

        public void Update(float dt)
        {
            UpdateControls();

            upButton.CheckPress();
            // Holding up or down moves 3 rows per Update call, so covering the whole 1400 range
            // takes about 467 calls.
            if (IsPressedUp() || upButton.IsHeld)
            {
                scrollPos -= 3;
                if (scrollPos < 0)
                    scrollPos = 0;
            }

            downButton.CheckPress();
            if (IsPressedDown() || downButton.IsHeld)
            {
                scrollPos += 3;
                if (scrollPos > 1400)
                    scrollPos = 1400;
            }

            backButton.CheckPress();
            // This only clears Showing; nothing resets scrollPos, so reopening the screen keeps
            // the last scroll position.
            if (JustPressed(Buttons.B) || JustPressed(Buttons.Back) || JustPressed(Keys.Escape) || backButton.IsPressed)
            {
                Showing = false;
            }
        }

        void ScaleRect(ref Rectangle rect, float scale, float xOffset)
        {
            rect.X = (int) (rect.X * scale + xOffset);
            rect.Y = (int)(rect.Y * scale);
            rect.Width = (int)(rect.Width * scale);
            rect.Height = (int)(rect.Height * scale);
        }

        public void Draw()
        {
            // Despite the names, rectSrc is the on-screen destination (design coordinates 270,70,
            // 550 high) and rect is the 550-row window cut from the help image starting at
            // scrollPos, because SpriteBatch.Draw takes the destination before the source.
            Rectangle rectSrc = new Rectangle(270, 70, howToPlay.Width, 550);
            Rectangle rect = new Rectangle(0, (int)scrollPos, howToPlay.Width, 550);
            Rectangle rectShadow = new Rectangle(270, 68, scroll_shadow.Width, scroll_shadow.Height);
            Rectangle rectTop = new Rectangle(250, 0, scroll_top.Width, scroll_top.Height);
            Rectangle rectBottom = new Rectangle(250, 0 + 590, scroll_bottom.Width, scroll_bottom.Height);
            float scale = q.Height / 720f;
            // Centers the scaled image. For example, at a height of 1080 the scale is 1.5, and
            // after ScaleRect the image's X becomes 270*1.5 + xOffset = (q.Width -
            // 1.5*howToPlay.Width)/2.
            float xOffset = (q.Width - howToPlay.Width * scale) / 2 - 270 * scale;

            ScaleRect(ref rectSrc, scale, xOffset);
            ScaleRect(ref rectShadow, scale, xOffset);
            ScaleRect(ref rectBottom, scale, xOffset);
            ScaleRect(ref rectTop, scale, xOffset);

            q.SpriteBatch.Begin();

            q.SpriteBatch.Draw(howToPlay, rectSrc, rect, Color.White);
            q.SpriteBatch.Draw(scroll_shadow, rectShadow, new Color(0.7f, 0.7f, 0.7f, 0.7f));
            q.SpriteBatch.Draw(scroll_top, rectTop, Color.White);
            q.SpriteBatch.Draw(scroll_bottom, rectBottom, Color.White);

            backButton.Draw(new Vector2(300 * scale + xOffset, 630 * scale));
            downButton.Draw(new Vector2(980 * scale + xOffset, 630 * scale));
            upButton.Draw(new Vector2(980 * scale + xOffset, 20 * scale));

            q.SpriteBatch.End();
        }


    }
}
