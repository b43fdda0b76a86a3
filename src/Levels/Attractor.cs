/*
 * A level named Attractor whose constructor sets the renderer's directional light direction and
 * bake scale. Initialize only calls the base.
 */
using System;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Levels
{
    public class Attractor : Level
    {
        public Attractor(CreedArena game) : base(game)
        {
            name = "Attractor";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -.6f));
            game.Renderer.BakeScale = 0.015f;
        }

        public override void Initialize()
        {            
            base.Initialize();
        }
    }
}
