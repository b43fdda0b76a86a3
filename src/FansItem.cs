/*
 * Holds the data for one drifting on-screen item: Update counts LifeLeft down by dt and moves
 * Position along Direction scaled by dt/1000, so with dt in milliseconds Direction is a per-second
 * velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    struct FansItem
    {
        public int Count;
        public string CountString;
        public Vector3 Position;
        public float LifeLeft;
        public string Title;
        public Color Color;
        public SpriteFont Font;
        public Vector2 Size;
		public Vector3 Direction;
		public int Player;
		
		public void Update (float dt)
		{
			LifeLeft -= dt;
			Position += Direction * (dt / 1000);
		}
    }
}
