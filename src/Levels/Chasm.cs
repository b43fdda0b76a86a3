/*
 * A level built on FourDoors that only sets its name and the directional light's angle when
 * created; loading and updating are left to FourDoors.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Levels
{
	public class Chasm : FourDoors
	{
		public Chasm(CreedArena game) : base(game)
		{
			name = "Chasm";

			game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
		}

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
