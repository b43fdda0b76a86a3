/*
 * Edits game.Options through a column of sliders. Show copies the current options into the
 * sliders, with volumes and mouse sensitivity scaled from 0 to 1 into steps of 0 to 10. While the
 * screen shows, Update writes the slider values back every frame. Close applies any resolution or
 * screen-mode change and saves. Update and Draw do nothing until Show is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// The options screen: one slider per setting of Options, edited with the sliders' mouse
    /// arrows. Escape, pad B/Back or the Back button close it; a new resolution or screen mode
    /// is applied then, and the options are saved.
    /// </summary>
    public class HelpOptions : SelectorControl
    {
        class Toggle : Slider
        {
            public Toggle(CreedArena game, SpriteFont font) : base(game, font) { MaxValue = 1; }
            protected override string ValueToString(int value) { return Value == 1 ? "ON" : "OFF"; }
        }

        /// <summary>
        /// Row order here must match the sliders array, because Draw pairs labels[i] with
        /// sliders[i].
        /// </summary>
        string[] labels = { "Resolution", "Full Screen", "Sound Volume", "Crowd Volume", "Music Volume",
            "Mouse Sensitivity", "Invert Y Axis", "Bloom", "Multisampling" };
        Slider[] sliders;
        Button backButton;
        SpriteFont font, headingFont;
        Texture2D blank;
        bool showing = false;

        public bool Showing { get { return showing; } }

        public HelpOptions(CreedArena game)
            : base(game)
        {
            font = game.Content.Load<SpriteFont>("Fonts/cardBody");
            headingFont = game.Content.Load<SpriteFont>("Fonts/cardHeading");
            blank = game.Content.Load<Texture2D>("textures/blank");
            sliders = new Slider[] { new ResSlider(game, font), new Toggle(game, font), new Slider(game, font),
                new Slider(game, font), new Slider(game, font), new Slider(game, font),
                new Toggle(game, font), new Toggle(game, font), new Toggle(game, font) };
            backButton = new Button(game, "Back", Color.DarkRed);
        }

        public void Show()
        {
            Options o = game.Options;
            // A new ResSlider starts at the current resolution.
            sliders[0] = new ResSlider(game, font);
            sliders[1].Value = o.FullScreen ? 1 : 0;
            // Math.Round rounds halves to even, so a volume of 0.25 shows as step 2, and Update
            // then writes it back as 0.2.
            sliders[2].Value = (int)Math.Round(o.SoundVolume * 10);
            sliders[3].Value = (int)Math.Round(o.CrowdVolume * 10);
            sliders[4].Value = (int)Math.Round(o.MusicVolume * 10);
            sliders[5].Value = (int)Math.Round(o.MouseSensitivity * 10);
            // InvertY is stored as -1 or 1; the toggle reads ON for -1.
            sliders[6].Value = o.InvertY == -1 ? 1 : 0;
            sliders[7].Value = o.Bloom ? 1 : 0;
            // NoMultiSample is inverted, so the toggle reads ON when multisampling is used.
            sliders[8].Value = o.NoMultiSample ? 0 : 1;
            showing = true;
            UpdateControls();
        }

        public void Update(float dt)
        {
            if (!showing)
                return;
            UpdateControls();
            foreach (Slider slider in sliders)
                slider.Update(dt);

            // Volumes and controls take effect at once; the screen mode waits for the close.
            Options o = game.Options;
            o.SoundVolume = sliders[2].Value / 10f;
            o.CrowdVolume = sliders[3].Value / 10f;
            o.MusicVolume = sliders[4].Value / 10f;
            o.MouseSensitivity = sliders[5].Value / 10f;
            o.InvertY = sliders[6].Value == 1 ? -1 : 1;
            o.Bloom = sliders[7].Value == 1;
            o.NoMultiSample = sliders[8].Value == 0;

            backButton.CheckPress();
            // Any of the four closes the screen; they are checked after the options are written,
            // so the closing frame's values are the ones saved.
            if (backButton.IsPressed || JustPressed(Keys.Escape) || JustPressed(Buttons.B) || JustPressed(Buttons.Back))
                Close();
        }

        void Close()
        {
            showing = false;
            Options o = game.Options;
            // The resolution slider's value is an index into game.Resolutions.
            Point resolution = game.Resolutions[sliders[0].Value];
            bool fullScreen = sliders[1].Value == 1;
            // ChangeRes is called only when the resolution or screen mode differs; saving happens
            // on every close.
            if (resolution != o.Resolution || fullScreen != o.FullScreen)
            {
                o.Resolution = resolution;
                o.FullScreen = fullScreen;
                game.ChangeRes(true);
            }
            o.Save();
        }

        public void Draw()
        {
            if (!showing)
                return;
            // Nine rows of 40 plus 130 for the heading and button give a 640 by 490 panel, centred
            // on the screen.
            int rowHeight = 40, width = 640, height = labels.Length * rowHeight + 130;
            Vector2 corner = new Vector2((game.Width - width) / 2, (game.Height - height) / 2);

            game.SpriteBatch.Begin();
            // Black at 80% opacity behind the text.
            game.SpriteBatch.Draw(blank, new Rectangle((int)corner.X, (int)corner.Y, width, height), new Color(0, 0, 0, 0.8f));
            game.SpriteBatch.DrawString(headingFont, "OPTIONS", corner + new Vector2(30, 15), Color.White);
            Vector2 pos = corner + new Vector2(30, 75);
            for (int i = 0; i < labels.Length; i++)
            {
                game.SpriteBatch.DrawString(font, labels[i], pos, Color.LightGray);
                // Each slider sits 400 pixels to the right of its label on the same row.
                sliders[i].Draw(pos + new Vector2(400, 0));
                pos.Y += rowHeight;
            }
            // The Back button goes just below the last row.
            backButton.Draw(pos + new Vector2(0, 10));
            game.SpriteBatch.End();
        }
    }
}
