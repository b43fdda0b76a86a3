/*
 * Shows the gladiator ranking after a match. Start must come first: it resets state and calls
 * CalcFinalFans, and until it runs Update does nothing. Update waits about one second, then feeds
 * every CPU contestant's fans and player 0's fans into the chart. It lets the chart animate, and
 * in two-player games it moves on to player 1 once player 0's total stops changing. If a local
 * player reaches the top entry, a growing, fading champion banner plays with a crowd sound.
 * Offline, and only once per ChartDraw, a story picture with its own sound follows. Draw renders a
 * window of rows around the current player's rank. Dispose releases the story sound instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Creed_Arena.Players;

namespace Creed_Arena
{
    class ChartDraw : IDisposable
    {
        CreedArena game;
        Rectangle cardShape;
        Color boldColor = new Color(255, 150, 150);
        Color cardColor = Color.White;
        SpriteFont headingFont;
        SpriteFont bodyFont;
        SpriteFont boldFont;
        Texture2D blank;
        Button button;
        float chartTimer = 0;
        int currPlayer;
        bool updating = false;
        // Update scores nothing before the first Start: the fans still held then are the title demo's.
        bool done = true;
        /// <summary>
        /// doneStory is never cleared by Start, so the story plays at most once for each ChartDraw
        /// object.
        /// </summary>
        bool doneStory = false;

        public bool InStory = false;
        private int storyStage = 0;
        private bool startedStory = false;
        private bool startedChamp = false;
        private bool drawChamp = false;

        private Texture2D crowdRageMsg, scene, black;
        /// <summary>
        /// crowdRageTime is the banner's length in the same units as dt. DrawChamp also divides by
        /// it to grow and fade the banner.
        /// </summary>
        private static float crowdRageTime = 8000;
        private float crowdRageTimer;
        private float storyTimer;

        /// <summary>
        /// Finished follows the OK button, which Draw shows only offline and outside the story.
        /// </summary>
        public bool Finished
        {
            get { return button.IsPressed; }
        }

        SoundEffect rageSound;
        SoundEffect storySound;
        SoundEffectInstance storyI;

        public ChartDraw(CreedArena game, Rectangle cardShape)
        {
            this.game = game;
            this.cardShape = cardShape;
            headingFont = game.Content.Load<SpriteFont>("Fonts/cardHeading");
            bodyFont = game.Content.Load<SpriteFont>("Fonts/digital");
            // bodyFont and boldFont load the same font asset, so bold text is set apart only by
            // boldColor.
            boldFont = game.Content.Load<SpriteFont>("Fonts/digital");
            blank = game.Content.Load<Texture2D>("textures/blank");
            button = new Button(game, "OK");
            scene = game.Content.Load<Texture2D>("textures/story/political");
            black = game.Content.Load<Texture2D>("textures/story/blank");
            crowdRageMsg = game.Content.Load<Texture2D>("textures/champion");
            rageSound = game.Content.Load<SoundEffect>("sounds/crowd rage");
        }

        public void Start()
        {
            chartTimer = 0;
            currPlayer = 0;
            updating = false;
            done = false;
            // Fans are finalized here so that game.Crowds.Fans already holds the values that
            // Update submits and Draw prints.
            game.Crowds.CalcFinalFans();

            InStory = false;
            storyStage = 0;
            startedStory = false;
            startedChamp = false;
            drawChamp = false;
            storyTimer = 0;
            crowdRageTimer = 0;
        }

        void UpdatePlayerScore(int player)
        {
            // Index player is used for both game.Players and game.Crowds.Fans, so the two lists
            // must share ordering.
            game.Chart.UpdateScore(game.Players[player].Name, game.Crowds.Fans[player]);
        }

        public void Update(float dt)
        {
            if (done) return;

            // The button is polled every update, even during the one-second wait.
            button.CheckPress();

            chartTimer += dt;

            if (!updating)
            {
                // In the first phase nothing reaches the chart until chartTimer passes 1000. Then
                // CPU fans and player 0's fans are submitted in one step, and the timer is reused
                // for nothing else.
                if (chartTimer > 1000)
                {
                    updating = true;
                    chartTimer = 0;

                    for (int i = 0; i < game.Players.Count; i++)
                    {
                        Player p = game.Players[i];
                        if (!(p is CPUContestant))
                            continue;
                        game.Chart.UpdateScore(p.Name, game.Crowds.Fans[i]); 
                    }

                    // Player 0 is submitted with the CPUs. In two-player games player 1 waits for
                    // the second phase.
                    UpdatePlayerScore(0);
                }
            }
            else
            {
                int sups = game.Chart.PlayerSupporters(currPlayer);
                game.Chart.Update(dt);

                // If player 0's total is the same before and after Chart.Update, the chart has
                // finished moving it. Two-player games then switch to player 1 and submit that
                // score. The currPlayer == 0 test stops this from ever going past player 1.
                if (sups == game.Chart.PlayerSupporters(currPlayer) && currPlayer == 0 && game.TwoPlayer)
                {
                    currPlayer++;
                    UpdatePlayerScore(currPlayer);
                }
            }

            bool champ = false;

            // Champion means a local player's chart entry is the same object as Items[0], the top
            // rank.
            if (game.Chart.Players[0] == game.Chart.Items[0] || (game.TwoPlayer && game.Chart.Players[1] == game.Chart.Items[0]))
                champ = true;

            // startedChamp keeps the banner and rageSound to one start per Start call.
            if (champ && !startedChamp)
            {
                startedChamp = true;
                drawChamp = true;
                rageSound.Play();
            }

            // The story is only armed offline, and only before it has started or been seen. Losing
            // the top spot disarms it.
            if (champ && !game.NetworkGame && !startedStory && !doneStory)
                InStory = true;
            else if (!champ)
                InStory = false;

            if (drawChamp)
            {
                crowdRageTimer += dt;
                if (crowdRageTimer > crowdRageTime)
                {
                    drawChamp = false;

                    // The story starts when the banner ends, if it is still armed.
                    if(InStory)
                    {
                        startedStory = true;
                        doneStory = true;

                        string songMusic = "end_story";
                        // MediaPlayer.GameHasControl is false while the user's own music plays. In
                        // that case the "_NOMUSIC" variant of the story sound is loaded.
                        if (!MediaPlayer.GameHasControl)
                            songMusic += "_NOMUSIC";

                        // This sound loads through game.Scene.Content, not game.Content.
                        storySound = game.Scene.Content.Load<SoundEffect>("sounds/" + songMusic);
                        storyI = storySound.CreateInstance();
                        storyI.Play();
                       
                        game.Crowds.Stop();
                    }
                }
            }

            if (startedStory)
            {
                storyTimer += dt;
                // Stage 0 lasts 26000, and DrawStory fades the picture in over its first 3000.
                // Stage 1 resets the timer at once. Stage 2 ends InStory after 2000, with the
                // fade-out at alpha 1 - 2000/3000, about 0.33. Stage 3 has no case, so the timer
                // just keeps growing.
                switch (storyStage)
                {
                    case 0:
                        if (storyTimer > 26 * 1000)
                        {
                            storyTimer = 0;
                            storyStage++;
                        }
                        break;
                    case 1:
                        storyTimer = 0;
                        storyStage++;
                        break;
                    case 2:
                        if (storyTimer > 2 * 1000)
                        {
                            InStory = false;
                            storyStage++;
                        }
                        break;
                }
            }

            // The pointer is hidden while the story is shown. Nothing in this class shows it
            // again.
            if (InStory)
                game.MousePointer.Visible = false;

        }

        public void StopStory()
        {
            if (storyI != null && !storyI.IsDisposed && storyI.State == SoundState.Playing)
                storyI.Stop();

            // Jumping to stage 3 with the timer at 5000 makes DrawStory's fade 1 - 5000/3000,
            // which is below zero. The picture then draws invisible while startedStory keeps it in
            // the draw path.
            storyStage = 3;
            storyTimer = 5000f;
            InStory = false;
        }

        void MsgBoxDone(IAsyncResult result)
        {
            // Its IAsyncResult parameter fits it to an async completion callback, and all it does
            // is advance storyStage.
            storyStage++;
        }

        public void Draw()
        {
            game.SpriteBatch.Begin();

            // The heading sits 5 right and 2 above the card corner. The column titles sit 39 lower
            // at x offsets 0, 100 and 339.
            Vector2 drawPos = new Vector2(5, -2) + new Vector2(cardShape.X, cardShape.Y);
            game.SpriteBatch.DrawString(headingFont, "GLADIATOR   RANKING", drawPos, Color.White);
            drawPos += new Vector2(0, 39);
            game.SpriteBatch.DrawString(boldFont, "Rank", drawPos, boldColor);
            drawPos += new Vector2(100, 0);
            game.SpriteBatch.DrawString(boldFont, "Contestant", drawPos, boldColor);
            drawPos += new Vector2(239, 0);
            game.SpriteBatch.DrawString(boldFont, "Supporters", drawPos, boldColor);

            int itemHeight = 31;
            int halfItemCount = 12;

            // Normally the window runs from rank - 6 to rank + 6, which is 13 rows; at either end
            // it is clamped to 12 rows. For example, rank 3 gives a start of -3, so rows 1 to 12
            // are shown. Rank 50 of 52 gives an end of 56, which is cut to 52 with a start of 41.
            // Rank 20 of 100 shows ranks 14 to 26.
            int playerRank = game.Chart.GetRank(currPlayer);
            int startRank = playerRank - (int)Math.Floor((float)halfItemCount / 2);
            int endRank = playerRank + (int)Math.Ceiling((float)halfItemCount / 2);
            if (startRank < 1)
            {
                startRank = 1;
                endRank = startRank + (halfItemCount - 1);
            }
            else if (endRank > game.Chart.Items.Count)
            {
                endRank = game.Chart.Items.Count;
                startRank = endRank - (halfItemCount - 1);
            }

            int heightOffset = 68;
            for (int r = startRank; r < endRank + 1; r++)
            {
                // Ranks are 1-based and Items is 0-based.
                ChartItem item = game.Chart.Items[r - 1];
                
                drawPos = new Vector2(0, heightOffset) + new Vector2(cardShape.X, cardShape.Y);
                Rectangle itemRec = new Rectangle((int)drawPos.X, (int)drawPos.Y, cardShape.Width, itemHeight);
                // The row fill uses item.color as stored. The two 2-pixel rules use the same
                // colour made opaque, and they sit at y + 1 and y + 29 inside the 31-pixel row.
                game.SpriteBatch.Draw(blank, itemRec, item.color);
                Color itemColor = new Color(item.color, (byte)255);
                itemRec.Y += 1;
                itemRec.Height = 2;
                game.SpriteBatch.Draw(blank, itemRec, itemColor);
                itemRec.Y += itemHeight - 3;
                game.SpriteBatch.Draw(blank, itemRec, itemColor);

                drawPos += new Vector2(5, 0);
                game.SpriteBatch.DrawString(bodyFont, r.ToString(), drawPos, Color.White);
                drawPos += new Vector2(100, 0);
                game.SpriteBatch.DrawString(bodyFont, item.name, drawPos, Color.White);
                drawPos += new Vector2(240, 0);
                // "N0" prints the count with group separators and no decimals.
                string itemFans = item.supporters.ToString("N0");
                game.SpriteBatch.DrawString(bodyFont, itemFans, drawPos, Color.White);

                // Rows are 32 apart, leaving a 1-pixel gap between them.
                heightOffset += itemHeight + 1;
            }

            drawPos = new Vector2(5, heightOffset - 4) + new Vector2(cardShape.X, cardShape.Y);
            game.SpriteBatch.DrawString(boldFont, "New Supporters: " + game.Crowds.Fans[currPlayer].ToString("N0"), drawPos, boldColor);
            drawPos += new Vector2(0, 22);
            game.SpriteBatch.DrawString(boldFont, "Total Supporters: " + game.Chart.PlayerSupporters(currPlayer).ToString("N0"), drawPos, boldColor);

            // Network games print rank out of total in place of the OK button.
            if (game.NetworkGame)
            {
                string rank = "Rank: " + game.Chart.GetRank(currPlayer).ToString("N0") + " / " + game.Chart.Items.Count.ToString("N0");
                game.SpriteBatch.DrawString(boldFont, rank, drawPos + Vector2.UnitY * 24f, boldColor);
            }

            // The button is hidden during the story so it cannot be seen over the picture.
            if (!game.NetworkGame && !InStory)
            {
                drawPos += new Vector2(435, -6);                
                button.Draw(drawPos);
            }

            if (drawChamp)
                DrawChamp();

            if (startedStory)
                DrawStory();

            game.SpriteBatch.End();
        }

        private void DrawChamp()
        {
            // Over crowdRageTime the scale grows from 0.1 to 2.1 and alpha falls from 1 to 0.
            // Halfway, at 4000, the banner is 1.1 times its size at half opacity, and it stays
            // centred throughout.
            float sca = (crowdRageTimer / crowdRageTime) * 2 + 0.1f;
            Rectangle destination = new Rectangle((int)(game.Width - crowdRageMsg.Width * sca) / 2, (int)(game.Height - crowdRageMsg.Height * sca) / 2, (int)(crowdRageMsg.Width * sca), (int)(crowdRageMsg.Height * sca));
            float alpha = 1f - (crowdRageTimer / crowdRageTime);
            Color col = new Color(Color.White, alpha);
            game.SpriteBatch.Draw(crowdRageMsg, destination, col);
        }

        private void DrawStory()
        {
            float alpha;
            if (storyStage == 0)
                alpha = storyTimer / 3000;
            else
                alpha = 1f - storyTimer / 3000;

            // The picture is fitted to the full width at 16:9 and centred vertically, so a
            // 1280-wide screen gets a 720-high band. A black fill and the picture share the same
            // alpha.
            float newHeight = game.Width * (9f / 16);
            Rectangle dest = new Rectangle(0, (int)(game.Height - newHeight) / 2, game.Width, (int)newHeight);

            game.SpriteBatch.Draw(blank, new Rectangle(0, 0, game.Width, game.Height), new Color(Color.Black, alpha));
            game.SpriteBatch.Draw(scene, dest, new Color(Color.White, alpha));
        }

        public void Dispose()
        {
            // Only the story instance is disposed. The fonts, textures and sounds were loaded
            // through content managers.
            if (storyI != null && !storyI.IsDisposed)
                storyI.Dispose();
        }
    }
}
