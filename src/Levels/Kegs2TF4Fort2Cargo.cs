/*
 * Defines four arena levels, Kegs2, TF4, Fort2 and Cargo, each built on FourDoors. Each
 * constructor sets the level name and the renderer's directional light direction; all four use the
 * same direction. Kegs2 alone changes behaviour after the base Initialize: it links teleports 1 to
 * 3 to teleport 0 and passes null for teleport 0's own link. The other overrides only call the
 * base method.
 */
using System;
using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Creed_Arena.Levels
{
    public class Kegs2 : FourDoors
    {
        public Kegs2(CreedArena game)
            : base(game)
        {
            name = "Kegs2";
            // The light direction is written to the shared renderer when the level is constructed,
            // so any later level or challenge code that sets it wins.
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f, -0.6f));
        }
    
        public override void Initialize()
        {
            // The teleports are linked after base.Initialize, which is where the array is filled
            // before it is used here.
            base.Initialize();
            teleports[1].Link(teleports[0]);
            teleports[2].Link(teleports[0]);
            teleports[3].Link(teleports[0]);
            // Three entries lead to teleport 0, and teleport 0 is given a null link.
            teleports[0].Link(null);
        }
    }
    public class TF4 : FourDoors
    {
        public TF4(CreedArena game)
            : base(game)
        {
            name = "TF4";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f , -0.6f));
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
    public class Fort2 : FourDoors
    {
        public Fort2(CreedArena game)
            : base(game)
        {
            name = "Fort2";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f , -0.6f));
        }
        
        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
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
    public class Cargo : FourDoors
    {
        public Cargo(CreedArena game)
            : base(game)
        {
            name = "Cargo";
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.25f, -0.5f , -0.6f));
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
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
