/*
 * A full-screen controller map help page: Update polls input and clears Showing on B or Back, and
 * Draw paints the loaded image centred.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
	class Controls : SelectorControl
	{
		public bool Showing;

		private Texture2D image;

		public Controls(CreedArena game) : base(game)
		{
			image = game.Content.Load<Texture2D>("textures/help/control-map");
		}

		public void Update()
		{
			UpdateControls();

			if (JustPressed(Buttons.B) || JustPressed(Buttons.Back))
				Showing = false;
		}

		public void Draw()
		{
			q.SpriteBatch.Begin();
			// Offsets are integer halves of the spare space; a 1280-wide screen with a 1024-wide
			// image gives x = 128.
			q.SpriteBatch.Draw(image, new Vector2((q.Width- image.Width)/2, (q.Height - image.Height)/2), Color.White);
			q.SpriteBatch.End();

		}



	}
}
