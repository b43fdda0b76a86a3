/*
 * An integer menu slider with left and right arrow buttons and the value centred between them.
 * Update applies a held arrow at most once per 250 ms and clamps Value to MinValue..MaxValue. Draw
 * places the arrows gap pixels apart and prints the text from ValueToString.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
    class Slider
    {
        protected CreedArena game;
        public int Value;
        public int MinValue = 0;
        public int MaxValue = 10;
        protected int increment = 1;

        Button left;
        Button right;

        SpriteFont font;
        protected float gap = 50;
        float timer = 0;

        protected float offset = 0;

        public Slider(CreedArena game, SpriteFont font)
        {
            this.game = game;
            left = new Button(game, "smallLeftArrow");
            right = new Button(game, "smallRightArrow");
            this.font = font;
        }

        public void Update(float dt)
        {
            left.CheckPress();
            right.CheckPress();   

            timer += dt;
            // The timer keeps growing while nothing is pressed, so the first press acts at once
            // and a held arrow repeats every 250 ms.
            if (timer < 250)
                return;

            if (left.IsPressed) { Value -= increment; timer = 0; }
            if (right.IsPressed) { Value += increment; timer = 0; }

            // The clamp runs only when the 250 ms gate has passed.
            if (Value > MaxValue) Value = MaxValue;
            if (Value < MinValue) Value = MinValue;
        }

        public void Draw(Vector2 pos)
        {
            pos.X += offset;

            float w = 22;
            left.Draw(pos + new Vector2(0, 3)); 
            right.Draw(pos + new Vector2(gap + w, 3));  

            // Skips the 22-pixel arrow so the text centres in the gap, e.g. text 20 wide in a 50
            // gap starts 15 pixels after the arrow.
            pos.X += w;   

            string s = ValueToString(Value);
            Vector2 size = font.MeasureString(s);
            game.SpriteBatch.DrawString(font, s, 
                new Vector2((gap - size.X) / 2 + pos.X, pos.Y), Color.White);
        }

        protected virtual string ValueToString(int value)
        {
            // Displays Value times ten, e.g. 7 as "70".
            return (Value * 10).ToString();
        }
    }
}
