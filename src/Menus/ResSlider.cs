/*
 * A menu slider over indices into game.Resolutions that shows each entry as width x height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Creed_Arena.Menus
{
    class ResSlider : Slider
    {
        public ResSlider(CreedArena game, SpriteFont font) : base(game, font)
        {
            MaxValue = game.Resolutions.Count - 1;

            gap = 130f;
            offset = -80;

            Value = MaxValue;
            // Starts at the last entry and steps down until that entry's pixel count is no more
            // than the saved option's, stopping at 0. For example, 1920x1080 is skipped for a
            // saved 1280x720.
            while (game.Resolutions[Value].X * game.Resolutions[Value].Y > game.Options.Resolution.X * game.Options.Resolution.Y && Value > 0)
                Value--;
        }

        protected override string ValueToString(int value)
        {
            Point resolution = game.Resolutions[value];
            return string.Format("{0}x{1}", resolution.X, resolution.Y);
        }
    }
}
