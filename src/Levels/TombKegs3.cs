/*
 * Two FourDoors levels that differ only in their name and, for Kegs3, an octree resize that runs
 * before the base content loads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Effects;

namespace Creed_Arena.Levels
{
    public class Tomb : FourDoors
    {
        public Tomb(CreedArena game) : base(game)
        {
            name = "Tomb";
            // The renderer's directional light is set when the level object is constructed, before
            // any content loads, so creating the level changes it.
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

    public class Kegs3 : FourDoors
    {
        public Kegs3(CreedArena game) : base(game)
        {
            name = "Kegs3";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
        }

        public override void LoadContent(ContentManager content)
        {
            // This runs before base.LoadContent, so base loading sees the resized octree.
            game.Scene.ResizeOcttree(73, 25, 73, 1);
            base.LoadContent(content);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

    }
}
