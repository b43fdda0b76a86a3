using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Creed_Arena.Levels
{
	public class Platforms : FourDoors
	{
		// The central lift the contestants start on; it travels 3 units and starts down.
		public Lift MainLift { get; private set; }

		public Platforms(CreedArena game)
			: base(game)
		{
			name = "Platforms";
			game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
		}

		public override void LoadContent(ContentManager content)
		{
			base.LoadContent(content);
			// A model without a lift mesh still gets a (part-less) lift, so the challenge can drive it.
			if (Lifts.Count == 0) Lifts.Add(new Lift(game, Vector3.Down * 3, 3f));
			MainLift = Lifts[0];
			MainLift.Initialize(3f, LiftStatus.down);
		}
	}
}
