/*
 * Makes a clickable screen region that shows either a texture loaded from content or a text
 * caption. Draw moves the hit rectangle to wherever the button was last drawn, and CheckPress then
 * tests the mouse pointer against that rectangle, so Draw must run before CheckPress can register
 * a hit. Every CheckPress call also makes the pointer visible and turns it into the hand cursor
 * while it hovers over the button.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    class Button
    {
        CreedArena game;
        Texture2D image;
        /// <summary>
        /// For image buttons this stays an empty rectangle until the first Draw, so CheckPress
        /// cannot hit before then.
        /// </summary>
        Rectangle shape;

        string caption;
        SpriteFont font;
        Color fontColor;

        public bool IsPressed { get; private set; }
        public bool IsHeld { get; private set; }

        Button(CreedArena game)
        {
            this.game = game;
        }

        public Button(CreedArena game, string buttonName)
            : this(game)
        {
            image = game.Content.Load<Texture2D>("Textures/Mouse/" + buttonName);
        }

        public Button(CreedArena game, string caption, Color color)
            : this(game)
        {
            this.caption = caption;
            font = game.Content.Load<SpriteFont>("Fonts/CardBody");

            Vector2 size = font.MeasureString(caption);
            // The caption is measured once here, and Draw only moves X and Y, so the hit area
            // always keeps the text's measured size.
            shape = new Rectangle(0, 0, (int)size.X, (int)size.Y);
            fontColor = color;
        }

        public bool CheckPress()
        {
            game.MousePointer.Visible = true;

            Point point = new Point((int)game.MousePointer.Position.X, (int)game.MousePointer.Position.Y);
            if (shape.Contains(point))
                game.MousePointer.Hand = true;

            // IsPressed needs a fresh click this frame over the button. IsHeld only needs the left
            // button down over it, even if the press began elsewhere.
            IsPressed = shape.Contains(point) && game.Input.JustClicked(true);
            IsHeld = shape.Contains(point) && game.MousePointer.LeftDown;

            return IsPressed;
        }

        public void Draw(Vector2 position)
        {
            if (caption == null)
            {
                // Image buttons rebuild the whole rectangle on each draw from the texture's width
                // and height.
                shape = new Rectangle((int)position.X, (int)position.Y, image.Width, image.Height);
                game.SpriteBatch.Draw(image, position, Color.White);
            }
            else
            {
                shape.X = (int)position.X;
                shape.Y = (int)position.Y;
                game.SpriteBatch.DrawString(font, caption, position, fontColor);
            }
        }
    }
}
