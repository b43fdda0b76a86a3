/*
 * Draws two tutorial text boxes. Slot 0 is a centred message that holds the human players until A
 * or the OK button closes it. Slot 1 is a goal line near the top with a tick box. GoalComplete
 * plays a ding once, and Update sets GoalTicked 1000 later. Text wraps to half the screen width,
 * and a '#' plus a two-letter code places a button icon inside it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Creed_Arena.Players;
using Creed_Arena.Menus;

namespace Creed_Arena
{
    class TutorialBoxes : SelectorControl
    {
        SpriteFont font;
        Texture2D aButton, rbButton, ltButton, rtButton, lsButton, rsButton, tickbox1, tickbox2;
        SoundEffect ding;
        SoundEffectInstance dingI;
        Vector2 aButtonPos;
        /// <summary>
        /// Each two-element array is indexed by box: 0 for the message and 1 for the goal.
        /// </summary>
        string[] text = new string[2];
        Vector2[] textPos = new Vector2[2];
        float[] textWidth = new float[2];
        Rectangle[] textShape = new Rectangle[2];
        Vector2[] textCorner = new Vector2[2];
        bool[] showingBox = new bool[2];
        Texture2D[] icon = new Texture2D[2];
        Vector2[] iconPos = new Vector2[2];
        bool goalComplete;
        float tickTimer;
        Texture2D blur;
        Button OK;

        /// <summary>
        /// Set while a message is up and the left mouse button is down. It is cleared only after
        /// the box is gone and the button is released.
        /// </summary>
        public bool ButtonPressing { get; set; }

        // Time has passed, it is safe to set back to walking
        public bool MessageDone = false;
        // Enough time has passed, after goal is complete, to tick the tick box
        public bool GoalTicked = false;

        public TutorialBoxes(CreedArena game) : base(game)
        {
            font = game.Content.Load<SpriteFont>("fonts/cardBody");
            aButton = game.Content.Load<Texture2D>("textures/controller/A");
            rbButton = game.Content.Load<Texture2D>("textures/controller/RB");
            rtButton = game.Content.Load<Texture2D>("textures/controller/RT");
            ltButton = game.Content.Load<Texture2D>("textures/controller/LT");
            lsButton = game.Content.Load<Texture2D>("textures/controller/LS");
            rsButton = game.Content.Load<Texture2D>("textures/controller/RS");
            tickbox1 = game.Content.Load<Texture2D>("textures/controller/tickbox1");
            tickbox2 = game.Content.Load<Texture2D>("textures/controller/tickbox2");
            ding = game.Content.Load<SoundEffect>("sounds/tick_ding");
            blur = game.Content.Load<Texture2D>("textures/blur_box");

            // Both boxes are centred horizontally. The message is centred vertically, and the goal
            // sits at y 100.
            textPos[0] = new Vector2(game.Width / 2, game.Height / 2);
            textWidth[0] = game.Width / 2;
            textPos[1] = new Vector2(game.Width / 2, 100);
            textWidth[1] = game.Width / 2;

            OK = new Button(game, "OK");
        }

        private void MakeBox(string boxText, int which)
        {
            text[which] = WrapText(boxText, which);
            
            textShape[which] = MakeShape(textPos[which], text[which], out textCorner[which]);
            showingBox[which] = true;
        }

        public void MakeMessage(string message)
        {
            MakeBox(message, 0);
            // Showing a message clears the goal box, so the goal stays hidden until MakeGoal runs
            // again.
            showingBox[1] = false;

            // The OK button sits on the box's bottom edge, 60 left of its right edge.
            aButtonPos = new Vector2(textShape[0].X + textShape[0].Width - 60, textShape[0].Y + textShape[0].Height);

            MessageDone = false;

            // Only the first one or two players are held, and the casts require them to be
            // HumanPlayer instances.
            int playerCount = 1;
            if (game.TwoPlayer) playerCount = 2;
            for (int i = 0; i < playerCount; i++)
            {
                ((HumanPlayer)game.Players[i]).Wait();
                ((HumanPlayer)game.Players[i]).Rumbler.Stop();
            }
        }

        public void MakeGoal(string goal)
        {
            MakeBox(goal, 1);
            // Widening the box and shifting the text by the tick box width leaves room for the
            // tick box that Draw places at the left edge.
            textShape[1].Width += tickbox1.Width;
            textCorner[1].X += tickbox1.Width;
            goalComplete = false;
            GoalTicked = false;
        }

        private string WrapText(string text, int which)
        {
            float width = textWidth[which];
            string result = "";
            int position = 0, before = 0;
            icon[which] = null;
            while (position < text.Length)
            {
                if (text[position] == '#')
                {
                    // The two characters after '#' pick the icon, and all three are dropped from
                    // the output. A later code replaces an earlier one, so each box holds at most
                    // one icon.
                    string cut = text.Substring(position + 1, 2);
                    position += 3;

                    switch (cut)
                    {
                        case "LS": icon[which] = lsButton; break;
                        case "RS": icon[which] = rsButton; break;
                        case "LT": icon[which] = ltButton; break;
                        case "RT": icon[which] = rtButton; break;
                        case "RB": icon[which] = rbButton; break;
                    }

                    Vector2 stringSize = font.MeasureString(result);
                    // The icon is placed at the current width of the text and centred on the line
                    // height.
                    iconPos[which] = new Vector2(stringSize.X, (stringSize.Y - icon[which].Height) / 2);

                    float xpos = stringSize.X;
                    // Spaces are added until they span at least the icon width, so the text
                    // resumes after the icon.
                    while (stringSize.X - xpos < icon[which].Width)
                    {
                        result += " ";
                        stringSize = font.MeasureString(result);
                    }
                    continue;
                }

                result += text[position];
                if (text[position] == ' ') before = result.Length - 1;
                // After a break, result[before] holds '\r', so no second break happens until
                // another space is added.
                if (font.MeasureString(result).X > width && result[before] == ' ')
                {
                    // Only the last space is turned into a line break, so a single word wider than
                    // the line is not split, and one with no space before it stays whole.
                    result = result.Remove(before, 1);
                    result = result.Insert(before, "\r\n");
                }
                position++;
            }

            return result;
        }

        private Rectangle MakeShape(Vector2 pos, string text, out Vector2 corner)
        {
            Vector2 stringSize = font.MeasureString(text);
            // The text is centred on pos, and the rectangle adds 7 on each side and 3 at top and
            // bottom. Text of 200x30 at (640,360) gives corner (540,345) and rectangle
            // (533,342,214,36).
            corner = new Vector2(pos.X - stringSize.X / 2, pos.Y - stringSize.Y / 2);
            stringSize += new Vector2(14, 6);
            Rectangle result = new Rectangle(
                (int)(pos.X - stringSize.X / 2),
                (int)(pos.Y - stringSize.Y / 2),
                (int)stringSize.X,
                (int)stringSize.Y);

            return result;
        }

        public void GoalComplete()
        {
            // Repeat calls do nothing, so the ding plays and the timer starts only once per goal.
            if (goalComplete) return;
            goalComplete = true;
            tickTimer = 0;
            game.SoundModule.Play(ding, ref dingI, false);
        }

        public void Update(float dt)
        {
            UpdateControls();
            if (showingBox[0])
            {
                // If left mouse button is pressing, then skip to next frame where box is destroyed
                // Or the message will be skipped before the player does anything
                if (game.MousePointer.LeftDown)
                    ButtonPressing = true;

                OK.CheckPress();
                // Closing the message sets MessageDone and reinitialises the same one or two
                // players that MakeMessage held.
                if (JustPressed(Buttons.A) || OK.IsPressed)
                {
                    showingBox[0] = false;
                    MessageDone = true;

                    int playerCount = 1;
                    if (game.TwoPlayer) playerCount = 2;
                    for (int i = 0; i < playerCount; i++)
                    {
                        ((HumanPlayer)game.Players[i]).ReInitialize();
                    }
                }

                // Camera controllers are updated here only while the message is showing.
                for (int i = 0; i < game.Cameras.Length; i++)
                    game.CameraControllers[i].Update(dt);
            }
            else
                if (!game.MousePointer.LeftDown)
                    ButtonPressing = false;

            if (goalComplete)
            {
                tickTimer += dt;
                // Once set, GoalTicked stays true until MakeGoal clears it.
                if (tickTimer > 1000)
                {
                    GoalTicked = true;
                }
            }

        }

        public void Draw()
        {
            game.SpriteBatch.Begin();

            // The message box takes priority, and the goal box is drawn only when no message is
            // showing.
            if (showingBox[0])
            {
                DrawBox(0, blur);
                OK.Draw(aButtonPos);
            }
            else if (showingBox[1])
            {
                DrawBox(1, blur);

                Texture2D tickBox;
                if (goalComplete) tickBox = tickbox2; else tickBox = tickbox1;
                // The tick box is drawn at the goal box's left edge, 3 above its top.
                Vector2 tickPos = new Vector2(textShape[1].X, textShape[1].Y - 3);
                game.SpriteBatch.Draw(tickBox, tickPos, Color.White);
            }

            game.SpriteBatch.End();
        }

        private void DrawBox(int which, Texture2D blur)
        {
            // The blur texture is sampled with the same rectangle as the destination, so the box
            // shows the part of the texture that lies under it on screen, at half alpha.
            game.SpriteBatch.Draw(blur, textShape[which], textShape[which], new Color(1, 1, 1, 0.5f));
            game.SpriteBatch.DrawString(font, text[which], textCorner[which], Color.White);
            if (icon[which] != null)
                game.SpriteBatch.Draw(icon[which], textCorner[which] + iconPos[which], Color.White);
        }

    }
}
