/*
 * A four-door level named Pyramid with a fixed directional light and a resized scene octtree.
 */
using System;
 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Creed_Arena.LevelParts;

namespace Creed_Arena.Levels
{
    /// <summary>
    /// This level has doors facing towards each degree.
    /// </summary>
    public class Pyramid : FourDoors
    {
        public Pyramid(CreedArena game)
            : base(game)
        {
            name = "Pyramid";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
        }

        public override void LoadContent(ContentManager content)
        {
            // Resizing comes before base.LoadContent, so the octtree already has its new size when
            // the level content is loaded.
            game.Scene.ResizeOcttree(73, 25, 73, 1);
            base.LoadContent(content);
        }
       

        public override void Update(float dt)
        {
            base.Update(dt);
        }
    }
}
