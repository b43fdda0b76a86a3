/*
 * A two-item menu that opens the lobby in full-screen or split-screen mode for the controller that
 * made the choice. In trial mode a purchase screen takes over selection, updates and drawing until
 * it closes, and the menu will not open while the lobby is waiting for a match.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Net;

namespace Creed_Arena.Menus
{
    class MultiplayerMenu : Menu
    {
        public MultiplayerMenu(CreedArena game)
            : base(game)
        {
            

            // Add all the items on the multiplayer menu
            items.Add("Full Screen");
            items.Add("Split Screen");

            position = new Vector2(520, game.Height - 200);
            size = new Vector2(200, 85);
            color = new Color(0, 0, 0, 50);
            fontColor = Color.White;
            itemHeight = 40;
            itemYOffset = 0;
        }

        /// <summary>
        /// Either item sets TwoPlayer before showing the lobby, then hides this menu.
        /// </summary>
        protected override void SelectItem(int which, int controller)
        {
            // Show Purchase screen
            if (q.TrialMode) {
                
                q.PurchaseScreen.Show();
                return;
            }

            // user selected from selectable options
            string selectedItem = items[which];
            SignedInGamer s;
            switch (selectedItem)
            {
                case "Full Screen":
                    q.Menu.TwoPlayer = false;
                    q.Menu.Lobby.Show(controller);

                    // Full screen also copies the signed-in gamer's invert-Y default for that
                    // controller: not inverted gives 1, inverted gives -1; with no gamer signed
                    // in, the option keeps its value.
                    s = Gamer.SignedInGamers[(PlayerIndex)controller];
                    if (s != null) {
                        q.Options.InvertY = s.GameDefaults.InvertYAxis == false ? 1 : -1;
                    }

                    Hide();
                    break;
                case "Split Screen":
                    q.Menu.TwoPlayer = true;
                    q.Menu.Lobby.Show(controller);
                    Hide();
                    break;
            }
        }

        public override void Show()
        {
            if (q.Menu.Lobby.WaitingForMatch)
                return;

            base.Show();
        }

        public override void Update(float dt)
        {
            // While the purchase screen is up it alone is updated; if it closes during this frame,
            // the controls are refreshed and the normal menu update runs in the same frame.
            if (q.PurchaseScreen.Visible)
            {
                q.PurchaseScreen.Update();

                // Re-update controls if we have cancelled from the screen
                if(!q.PurchaseScreen.Visible)
                    UpdateControls();
                else
                    return;
            }

            base.Update(dt);

            // B or a left press closes the menu.
            if (JustPressed(Buttons.B) || JustPressedLeft())
                Hide();
        }

        public override void Draw()
        {

            // Draw the purchase screen overlay if we need to
            if (q.PurchaseScreen.Visible)
            {
                // While visible, the purchase overlay is drawn in place of the menu.
                q.PurchaseScreen.Draw();
                return;
            }

            base.Draw();
        }
    }
}
