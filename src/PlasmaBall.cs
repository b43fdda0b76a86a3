/*
 * A projectile with speed 40 instead of 120 and damage 15 instead of 10, which adds a faint blue
 * light at its position after each base update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Creed_Arena
{    
    public class PlasmaBall : Projectile    
    {       
        public PlasmaBall(CreedArena game)
            : base(game)
        {
            velocity = 40;
            damage = 15;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            game.Renderer.AddLight(Ray.Position, new Vector3(0.0f, 0.0f, 0.1f));
        }
    }
}
