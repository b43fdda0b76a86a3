/*
 * Holds one entry of a supporters chart: a name, a type, current and wanted supporter counts, a
 * randomly tinted color and a timestamp. CompareItem gives the sort order, with the most
 * supporters first.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    public class ChartItem
    {
        public enum Type
        {
            WildCat,
            DeathKnight,
            Android,
            Kremlin
        }

        public string name;
        public float supporters;
        public int wantedSupporters;
        public Type type;
        public Color color;
        public DateTime TimeStamp;


        public ChartItem(CreedArena game, string name, Type type)
        {
            this.name = name;
            supporters = 0;
            wantedSupporters = 0;
            this.type = type;

            // Each channel is game.Random(100) divided by 256 and the alpha is fixed, so items
            // differ only in red, green and blue.
            float red = game.Random(100) / 256f;
            float green = game.Random(100) / 256f;
            float blue = game.Random(100) / 256f;

            color = new Color(red, green, blue, .46875f);
            TimeStamp = new DateTime(0);
        }

        /// <summary>
        /// Compare two chart items
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareItem(ChartItem a, ChartItem b)
        {

            // Returns -1 when a has more supporters, so sorting puts larger counts first; ties
            // fall back to the red channel, lower red first, so R 10 comes before R 20.
            if (a.supporters > b.supporters)
                return -1;
            else if (b.supporters > a.supporters)
                return 1;
            else
            {
                if (a.color.R > b.color.R)
                    return 1;
                else if (a.color.R < b.color.R)
                    return -1;
                else
                    return 0;
            }
        }
    }
}
