using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Challenges;
using Creed_Arena.Menus;

namespace Creed_Arena
{
    /// <summary>
    /// The pause menu: the current challenge's card over the blurred scene, with its in-game
    /// strip QUIT / OPTIONS / BACK. Local games are paused while it shows (SceneModule), so it
    /// reads its own input.
    /// </summary>
    public class InGameMenu : SelectorControl
    {
        public ChallengeCard Card;
        bool showing = false;
        Texture2D blank;

        public bool Showing { get { return showing; } }

        public InGameMenu(CreedArena game)
            : base(game)
        {
            blank = game.Content.Load<Texture2D>("textures/blank");
        }

        public void Show()
        {
            if (Card == null)
                return;
            showing = true;
            // Swallows the Escape or Start press that opened the menu.
            UpdateControls();
        }

        public void Hide()
        {
            showing = false;
        }

        public void Update(float dt)
        {
            if (!showing)
                return;
            HelpOptions options = game.Menu.HelpOptions;
            if (options.Showing)
            {
                options.Update(dt);
                if (!options.Showing)
                    UpdateControls();
                return;
            }

            UpdateControls();
            game.MousePointer.Visible = true;
            Card.CardShape.X = (game.Width - Card.CardShape.Width) / 2;
            Card.CardShape.Y = (game.Height - Card.CardShape.Height) / 2;
            Card.Update(new Vector2(Card.CardShape.X, Card.CardShape.Y), true, true);

            if (Card.ExitClicked)
                Quit();
            else if (Card.OptionsClicked)
                options.Show();
            else if (Card.BackClicked || JustPressed(Keys.Escape) || JustPressed(Buttons.B) || JustPressed(Buttons.Start))
                Hide();
        }

        /// <summary>
        /// A solo game goes back to the cards; a network game leaves the session for the title.
        /// </summary>
        void Quit()
        {
            Hide();
            if (game.NetworkGame)
            {
                game.Scene.WaitForThreads();
                game.Multiplayer.Disconnect();
                game.CardCollection.LoadAttractor();
            }
            else
                game.CardCollection.Start(true);
        }

        public void Draw()
        {
            if (!showing)
                return;
            if (game.Menu.HelpOptions.Showing)
            {
                game.Menu.HelpOptions.Draw();
                return;
            }

            Texture2D backdrop = game.CardCollection.BlurredScene();
            game.SpriteBatch.Begin();
            game.SpriteBatch.Draw(backdrop, new Rectangle(0, 0, game.Width, game.Height), new Color(0.6f, 0.6f, 0.6f, 1));
            game.SpriteBatch.Draw(blank, Card.CardShape, new Color(0, 0, 0, 0.6f));
            game.SpriteBatch.End();
            Card.Draw(true, true);
        }
    }
}
