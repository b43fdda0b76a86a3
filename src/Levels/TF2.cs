/*
 * Sets the level name, which Level.LoadContent uses for the model and waypoints, and a light
 * direction applied after the base constructor's Renderer.InitValues call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Levels
{
	// TF2
	public class TF2 : FourDoors
	{
		public TF2(CreedArena game)
			: base(game)
		{
			name = "TF2";
			game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
		}

		// load content
		public override void LoadContent(ContentManager content)
		{
			base.LoadContent(content);
		}

		public override void Update(float dt)
		{
			base.Update(dt);
		}
	}
}
