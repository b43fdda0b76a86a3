/*
 * Builds one challenge card with a title, game type, teams line, picture, and either a wrapped
 * description or a padlock, plus a status strip along the bottom from y 462 down. Draw paints the
 * card at CardShape's origin. Bake runs Draw into a card-sized render target and copies the pixels
 * into the Baked texture, redoing this only when the selection or Status changes. Update hit-tests
 * the bottom strip at the card's on-screen position and raises click flags that last one frame.
 * Outside a game it raises Clicked; inside one it raises ExitClicked, OptionsClicked or
 * BackClicked for three equal thirds of the strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Challenges
{
    public class ChallengeCard
    {
        protected CreedArena game;
        Texture2D image, bButton, xButton, yButton, blank, padlock;
        SpriteFont headingFont, bodyFont, boldFont;
        /// <summary>
        /// Pale red used for the labels, the in-game button texts and the COMPLETED status text.
        /// </summary>
        Color boldColor = new Color(255,150,150);
        Button button;
        public Rectangle CardShape;
        string title, gameType, teams, desc, name;
        RenderTarget2D renderTarget;
        DepthStencilBuffer DSB;

        public bool Clicked {get;set;}
        public bool BackClicked { get; set; }
        public bool ExitClicked { get; set; }
        public bool OptionsClicked { get; set; }

        public Challenge Challenege;

        /// <summary>
        /// Draw and Bake compare this with the exact strings "LOCKED", "AVAILABLE" and "COMPLETED";
        /// any other value is drawn in red, as written, in the status strip.
        /// </summary>
        public string Status = "LOCKED";
        public int SupportersWon = 0;
        Color cardColor = Color.White;

        public Vector2 OldPos, NewPos;
        public float OldSize, NewSize;

        /// <summary>
        /// Selection and status seen at the last bake; oldStatus starts null, so the first Bake
        /// always renders.
        /// </summary>
        bool oldSelected;
        string oldStatus;

        public Texture2D Baked { get; set; }

        public ChallengeCard(CreedArena game, string title, string gameType, string teams, string desc, string name, Challenge challenge, Rectangle cardShape)
        {
            this.game = game;

            this.title = title;

            this.gameType = gameType;
            this.teams = teams;
            this.name = name;
            Challenege = challenge;

            // The shape is moved to (0,0) so Draw paints into the render target's top-left corner;
            // only the width and height of the passed rectangle are kept, and Update receives the
            // on-screen position separately.
            CardShape = new Rectangle(0, 0, cardShape.Width, cardShape.Height);

            image = game.Content.Load<Texture2D>("textures/cards/" + name);
            // The render target and depth buffer match the card size and are used only by Bake.
            renderTarget = new RenderTarget2D(game.GraphicsDevice, cardShape.Width, cardShape.Height, 1, SurfaceFormat.Color);
            DSB = new DepthStencilBuffer(game.GraphicsDevice, cardShape.Width, cardShape.Height, DepthFormat.Depth24);

            headingFont = game.Content.Load<SpriteFont>("Fonts/cardHeading");
            bodyFont = game.Content.Load<SpriteFont>("Fonts/cardBody");
            boldFont = game.Content.Load<SpriteFont>("Fonts/cardBold");
            bButton = game.Content.Load<Texture2D>("textures/controller/B");
            xButton = game.Content.Load<Texture2D>("textures/controller/X");
            yButton = game.Content.Load<Texture2D>("textures/controller/Y");
            blank = game.Content.Load<Texture2D>("textures/blank");
            padlock = game.Content.Load<Texture2D>("textures/padlock");

            // Wrapping runs last because it needs bodyFont loaded and CardShape's width already
            // set.
            this.desc = WrapText(desc);
        }

        /// <summary>
        /// Breaks text to fit bodyFont within CardShape.Width - 4 pixels. It grows line one
        /// character at a time, and when the measured width passes the limit it replaces the last
        /// recorded space with "\r\n". MeasureString reports the widest line of a multi-line
        /// string, so lines already broken stay within the limit. Empty text returns an empty
        /// string.
        /// </summary>
        private string WrapText(string text)
        {
            float maxLineWidth = CardShape.Width - 4;
            string line = "";
            int i = 0;
            int lastSpace = 0;
            while(i < text.Length)
            {
                line +=  text[i];
                if (text[i] == ' ')
                    lastSpace = line.Length-1;
                if(bodyFont.MeasureString(line).X > maxLineWidth)
                {
                    // Swapping the one-character space for the two-character break lengthens line
                    // by one, which is why lastSpace is recomputed below.
                    line = line.Remove(lastSpace,1);
                    line = line.Insert(lastSpace, "\r\n");
                }

                // Recorded again after a possible insert, so the index still points at this space
                // in the lengthened string.
                if (text[i] == ' ')
                    lastSpace = line.Length-1;

                i++;
            }
            return line;
        }

        public void Update(Vector2 screenPos, bool selected, bool inGame)
        {
            // The hit area is the strip from 462 pixels below screenPos down to the card's bottom,
            // at full card width.
            Rectangle buttonBounds = new Rectangle((int)(screenPos.X), (int)(screenPos.Y) + 462, CardShape.Width, CardShape.Height - 462);
            MouseState ms = Mouse.GetState();

            // The flags are cleared on every call, so a true value lasts only for the frame of the
            // click.
            Clicked = false;
            ExitClicked = false;
            BackClicked = false;
            OptionsClicked = false;

            // Outside a game only the selected card reacts, and the whole strip acts as one
            // button.
            if (selected && !inGame)
            {
                if (buttonBounds.Contains(ms.X, ms.Y))
                {
                    game.MousePointer.Hand = true;
                    if (game.Input.JustClicked(true))
                        Clicked = true;
                }
            }
            else if (inGame)
            {
                // For example, a 600-pixel card gives thirds of 198 pixels at X offsets 0, 198 and
                // 396; left to right they match the QUIT, OPTIONS and BACK labels that Draw lays
                // out.
                buttonBounds.Width = (int)(buttonBounds.Width * 0.33f);
                if (buttonBounds.Contains(ms.X, ms.Y))
                {
                    if (game.Input.JustClicked(true))
                        ExitClicked = true;
                    game.MousePointer.Hand = true;
                }
                buttonBounds.X += buttonBounds.Width;
                if (buttonBounds.Contains(ms.X, ms.Y))
                {
                    if (game.Input.JustClicked(true))
                        OptionsClicked = true;
                    game.MousePointer.Hand = true;
                }
                buttonBounds.X += buttonBounds.Width;
                if (buttonBounds.Contains(ms.X, ms.Y))
                {
                    if (game.Input.JustClicked(true))
                        BackClicked = true;
                    game.MousePointer.Hand = true;
                }
            }
        }

        /// <summary>
        /// Opens and closes its own SpriteBatch, so it must not be called inside another Begin/End
        /// pair.
        /// </summary>
        public void Draw(bool selected, bool inGame)
        {
            game.SpriteBatch.Begin();

            Vector2 pos = new Vector2(CardShape.X, CardShape.Y);
            Vector2 buttonPlace = pos + new Vector2(0, 462);
            Rectangle r = new Rectangle((int)(buttonPlace.X), (int)(buttonPlace.Y) - 2, CardShape.Width, 2);
            game.SpriteBatch.Draw(blank, r, new Color(250, 250, 250, 150));
            // A dark strip between two 2-pixel light rules; its height ends 2 pixels above the
            // card bottom, e.g. a 700-tall card at y 0 gives 700 - 462 - 2 = 236.
            r = new Rectangle((int)(buttonPlace.X), (int)(buttonPlace.Y), CardShape.Width, CardShape.Height + CardShape.Y - (int)(buttonPlace.Y) - 2);
            game.SpriteBatch.Draw(blank, r, new Color(0, 0, 0, 100));
            r = new Rectangle(r.X, r.Y + r.Height, CardShape.Width, 2);
            game.SpriteBatch.Draw(blank, r, new Color(250, 250, 250, 150));

            Color c;
            if (Status == "COMPLETED")
                c = boldColor;
            else if (Status == "AVAILABLE")
                c = Color.LightGreen;
            else
                c = Color.Red;

            buttonPlace = pos + new Vector2(5, 465);
            if(inGame)
            {
                // Label positions here are fixed offsets; the clickable thirds in Update come from
                // the card width instead.
                buttonPlace += new Vector2(20, 0);
                game.SpriteBatch.DrawString(boldFont, "  QUIT", buttonPlace, boldColor);
                buttonPlace += new Vector2(150, 0);
                buttonPlace += new Vector2(20, 0);
                game.SpriteBatch.DrawString(boldFont, "  OPTIONS", buttonPlace, boldColor);
                buttonPlace += new Vector2(200, 0);
                buttonPlace += new Vector2(20, 0);
                game.SpriteBatch.DrawString(boldFont, "  BACK", buttonPlace, boldColor);
            }
            else if(Status == "AVAILABLE" && selected)
            {
                buttonPlace += new Vector2(105, 0);
                game.SpriteBatch.DrawString(bodyFont, "  BEGIN   CHALLENGE", buttonPlace, c);
            }
            else if(Status == "COMPLETED")
            {
                game.SpriteBatch.DrawString(bodyFont, "Supporters Won: " + SupportersWon.ToString("N0"), buttonPlace, c);
                buttonPlace += new Vector2(350, 0);
                buttonPlace += new Vector2(35, 0);
                game.SpriteBatch.DrawString(bodyFont, "REPLAY", buttonPlace, Color.LightGreen);
                
            }
            else
                game.SpriteBatch.DrawString(bodyFont, Status, buttonPlace, c);

            buttonPlace = pos + new Vector2(5, 5);

            game.SpriteBatch.DrawString(headingFont, title, buttonPlace, Color.White);

            r = new Rectangle((int)(buttonPlace.X) - 5, (int)(buttonPlace.Y) + 48, CardShape.Width, 2);
            game.SpriteBatch.Draw(blank, r, new Color(250, 250, 250, 150));

            buttonPlace += new Vector2(0, 60);
            game.SpriteBatch.DrawString(boldFont, "Game Type", buttonPlace, boldColor);
            game.SpriteBatch.DrawString(bodyFont, gameType, buttonPlace + new Vector2(220, 0), Color.LightGray);
            buttonPlace += new Vector2(0, 30);
            game.SpriteBatch.DrawString(boldFont, "Teams", buttonPlace, boldColor);
            game.SpriteBatch.DrawString(bodyFont, teams, buttonPlace + new Vector2(220, 0), Color.LightGray);

            buttonPlace = pos + new Vector2(5, 140);
            game.SpriteBatch.Draw(image, buttonPlace, Color.White);

            if (Status == "LOCKED")
            {
                // Sized from the card dimensions alone, not from pos; e.g. a 600x700 card puts the
                // padlock at (225, 483) with size 150x157.
                r = new Rectangle((int)(CardShape.Width * 0.375f), (int)(CardShape.Height * 0.69f),
                    (int)(CardShape.Width * 0.25f), (int)(CardShape.Height * 0.225f));
                game.SpriteBatch.Draw(padlock, r, Color.White);
            }
            else
            {
                // The description starts 205 pixels below the picture's top edge and 5 pixels
                // further right.
                buttonPlace += new Vector2(5, 205);
                game.SpriteBatch.DrawString(bodyFont, desc, buttonPlace, Color.LightGray);
            }

            game.SpriteBatch.End();
        }

        /// <summary>
        /// Re-renders only when selected or Status differs from the last bake, and always draws
        /// with inGame false, so the baked card never shows the in-game buttons.
        /// </summary>
        public void Bake(bool selected)
        {
            if (selected == oldSelected && Status == oldStatus)
                return;
            
            oldSelected = selected;
            oldStatus = Status;
            
            // The device's depth buffer is saved here and put back afterwards, so later drawing
            // uses the original buffer.
            DepthStencilBuffer backup = game.GraphicsDevice.DepthStencilBuffer;
            game.GraphicsDevice.SetRenderTarget(0, renderTarget);
            game.GraphicsDevice.DepthStencilBuffer = DSB;
            game.GraphicsDevice.Clear(Color.TransparentBlack);

            Draw(selected, false);

            // Setting target 0 to null returns drawing to the back buffer.
            game.GraphicsDevice.SetRenderTarget(0, null);
            game.GraphicsDevice.DepthStencilBuffer = backup;

            // The previous Baked texture is released before it is replaced.
            Helper.Dispose(Baked);
            Baked = new Texture2D(game.GraphicsDevice, renderTarget.Width, renderTarget.Height, 0, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);

            // The pixels are copied into a new texture, so Baked stays independent of later
            // drawing into renderTarget.
            Color[] data = new Color[renderTarget.Width * renderTarget.Height];
            renderTarget.GetTexture().GetData<Color>(data);
            Baked.SetData<Color>(data);
        }

    }
}
