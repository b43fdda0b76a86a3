/*
 * A four-door level named Fort with a fixed directional light, which raises all four of its walls
 * once the base class has loaded its content.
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
    public class Fort : FourDoors
    {
        public Fort(CreedArena game)
            : base(game)
        {
            name = "Fort";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            // The walls are set after base.LoadContent, which must have filled indices 0 to 3;
            // each gets 2.0f and the up status.
            walls[0].Initialize(2.0f, WallStatus.up);
            walls[1].Initialize(2.0f, WallStatus.up);
            walls[2].Initialize(2.0f, WallStatus.up);
            walls[3].Initialize(2.0f, WallStatus.up);
        }
        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
        }
    }
}
