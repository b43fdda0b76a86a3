/*
 * Shows a full-screen purchase prompt while the game is in trial mode and, on X, sends the player
 * who pressed it toward the Xbox marketplace. Update hides the screen once trial mode ends and
 * waits while the system Guide is open, then handles X and B. PurchaseCheck either asks for
 * sign-in, explains in a message box why buying is not possible, or opens the marketplace.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Menus;
using Microsoft.Xna.Framework.GamerServices;

namespace Creed_Arena
{
    public class PurchaseScreen : SelectorControl
    {
        Texture2D image;

        public bool Visible = false;

        public PurchaseScreen(CreedArena game) : base(game)
        {
            image = game.Content.Load<Texture2D>("textures/purchase");
        }

        public void Update()
        {
            if (!q.TrialMode)
                Visible = false;

            if (!Visible)
                return;

            // Guide calls fail while the Guide is already shown, so input handling waits until it
            // closes.
            if (Guide.IsVisible)
                    return;


            UpdateControls();

            if (JustPressed(Buttons.X))
            {
                PurchaseCheck(WhoJustPressed(Buttons.X));
            }
            else
                if (JustPressed(Buttons.B))
                {
                    Visible = false;
                }
        }

        void PurchaseCheck(int player)
        {
            // The index from WhoJustPressed is cast directly to PlayerIndex, so it must be between
            // 0 and 3.
            PlayerIndex pi = (PlayerIndex)player;
            SignedInGamer Gamer = SignedInGamer.SignedInGamers[pi];
            string notice = "";
            if (Gamer == null)
            {
                if (!Guide.IsVisible)
                {
                    // Opens a one-pane sign-in limited to online profiles; no notice is set, so no
                    // message box follows.
                    Guide.ShowSignIn(1, true);
                }
            }
            else
                if (! Gamer.IsSignedInToLive)
                    notice = "You must be signed in to LIVE";
                else
                    if (!Gamer.Privileges.AllowPurchaseContent)
                        notice = "Your account does not have permission to purchase online content";
                    else
                        if (!Guide.IsVisible)
                            Guide.ShowMarketplace(Gamer.PlayerIndex);
            if (notice != "")
            {
                string[] options = { "OK" };
                // BeginShowMessageBox can throw, for example when the Guide is already visible;
                // any exception is swallowed and the notice is simply not shown.
                try
                {
                    Guide.BeginShowMessageBox("Sorry", notice, options, 0, MessageBoxIcon.Alert, new AsyncCallback(MsgBoxClose), null);
                }
                catch (Exception)
                {
                }
            }
        }

        void MsgBoxClose(IAsyncResult result)
        {
        }

        public void Draw()
        {
            if (! Visible)
                return;

            q.SpriteBatch.Begin();

            q.SpriteBatch.Draw(image, new Rectangle(0, 0, q.Width, q.Height), Color.White);

            q.SpriteBatch.End();
        }

        public void Show()
        {
            Visible = true;
            UpdateControls();
        }
    }
}
