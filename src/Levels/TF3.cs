/*
 * Defines two arena levels on the FourDoors layout that differ only in their name. Each
 * constructor also sets the renderer's directional light, and the LoadContent and Update overrides
 * just defer to FourDoors.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Creed_Arena.Actors;

namespace Creed_Arena.Levels
{
    public class Kegs1 : FourDoors
    {
        public Kegs1(CreedArena game)
            : base(game)
        {
            name = "Kegs1";
            // The vector (0.25, -0.5, -0.6) has a length of about 0.82, so it is normalized first;
            // this writes shared renderer state as soon as the level object is built.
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

    public class TF3 : FourDoors
    {
        public TF3(CreedArena game)
            : base(game)
        {
            name = "TF3";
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
