/*
 * Draws one tinted rectangle by stretching a texture over Rect; the fields are public so an owner
 * such as Menu can move or recolour it between frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// A tinted texture stretched over a rectangle; drawn inside the caller's Begin/End.
    /// </summary>
    public class Panel
    {
        SpriteBatch spriteBatch;
        Texture2D texture;
        public Rectangle Rect;
        public Vector2 Position;
        public Color Color;

        public Panel(SpriteBatch spriteBatch, Rectangle rect, Vector2 position, Color color, Texture2D texture)
        {
            this.spriteBatch = spriteBatch;
            Rect = rect;
            Position = position;
            Color = color;
            this.texture = texture;
        }

        public void Draw()
        {
            spriteBatch.Draw(texture, Rect, Color);
        }
    }
}
