using Microsoft.Xna.Framework;

namespace Creed_Arena.Levels
{
	// The training ground: no doors (Training drives it itself); the ground is centred at (34,0,0).
	public class Training : Level
	{
		public Training(CreedArena game)
			: base(game)
		{
			name = "Training";
			game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
		}
	}
}
