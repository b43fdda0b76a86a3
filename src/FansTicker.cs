/*
 * Shows floating two-line labels, a title over a signed fan count, at world positions for one
 * player's view. They are kept in a fixed ring of ten slots where new labels overwrite the oldest.
 * AddFans folds the count of a live "Big Hit" label within one unit into the new label, then
 * chooses font and color by size and sign. Update ages each live label, and Draw projects it
 * through the HUD, centers it and fades it out over its last second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Creed_Arena
{
    public class FansTicker
    {
        CreedArena game;
        FansItem[] items;
        SpriteFont smallFont;
        SpriteFont largeFont;
        int upto = 0;
        Vector3 direction = Vector3.One;

        public FansTicker(CreedArena game)
        {
            this.game = game;
            items = new FansItem[10];

            smallFont = game.Content.Load<SpriteFont>("fonts/cardBody");
            largeFont = game.Content.Load<SpriteFont>("fonts/cardHeading");
        }

        private int FindBigHit(Vector3 position)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].LifeLeft > 0.0f && items[i].Title == "Big Hit" && Vector3.Distance(items[i].Position, position) < 1.0f)
                    return i;
            }

            return -1;
        }

        public void AddFans(int count, string title, Vector3 position, int player)
        {
            // The merged count goes under the new title and the old label is hidden by zeroing its
            // life; for example, a live Big Hit of 120 plus 100 gives 220 and the large font.
            int index = FindBigHit(position);
            if (index != -1)
            {
                count += items[index].Count;
                items[index].LifeLeft = 0.0f;
            }                

            const float life = 3000.0f;
            SpriteFont font;
            if (Math.Abs(count) <= 200)
                font = smallFont;
            else
                font = largeFont;

            // Negative counts show light blue; positive ones run from yellow toward red as green
            // falls by count/300, so 150 is orange and 300 or more is red.
            Color color;
            if (count < 0)
                color = Color.LightBlue;
            else
                color = new Color(1.0f, 1.0f - (float)count / 300.0f, 0.0f);

            string countString = (count > 0 ? "+" : "") + count.ToString("N0") + " Fans";
            Vector2 size = font.MeasureString(title + "\n" + countString);

            // X and Z flip sign on every call, so consecutive labels get opposite horizontal
            // directions.
            direction.X *= -1.0f;
            direction.Z *= -1.0f;

            FansItem item = new FansItem
            {
                Count = count,
                CountString = countString,
                LifeLeft = life,
                Position = position,
                Title = title,
                Color = color,
                Font = font,
                Size = size,
                Direction = direction,
                Player = player
            };
            // The running counter modulo 10 picks the slot, so the eleventh label replaces the
            // first whether it has faded or not.
            items[(upto++) % items.Length] = item;
        }

        public void Update(float dt)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].LifeLeft <= 0.0f) continue;

                items[i].Update(dt);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].LifeLeft <= 0.0f) continue;

                Vector2 screenPos = game.HUD.ScreenPos(items[i].Position, items[i].Player);
                // Size was measured from both lines in the count's font, so centering is
                // approximate when the title uses the small font.
                screenPos -= items[i].Size / 2.0f;

                float alpha = 1.0f;
                // Alpha scales linearly over the last 1000 ms, so 500 ms left draws at half
                // opacity.
                if (items[i].LifeLeft < 1000.0f)
                    alpha = items[i].LifeLeft / 1000.0f;

                Color color = new Color(items[i].Color, alpha);
                spriteBatch.DrawString(smallFont, items[i].Title, screenPos, color);
                screenPos.Y += smallFont.LineSpacing;
                spriteBatch.DrawString(items[i].Font, items[i].CountString, screenPos, color);
            }
        }
    }
}
