/*
 * A FourDoors level named Palace that sets the renderer's directional light when constructed.
 */
using Microsoft.Xna.Framework;

namespace Creed_Arena.Levels
{
	public class Palace : FourDoors
	{
		public Palace(CreedArena game)
			: base(game)
		{
			name = "Palace";
			game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
		}
	}
}
