/*
 * Melee is a Gun whose CreateProjectile does nothing, so firing spawns no projectile. Club marks
 * itself Permanent, then sets its name and a firing rate of 1.0 after base.Init.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Guns
{
    public class Melee : Gun
    {
        public Melee(CreedArena game, Vector3 position)
            : base(game, position)
        {
            
        }

        protected override void CreateProjectile(Ray ray)
        {
        }
    }

    public class Club : Melee
    {
        public Club(CreedArena game, Vector3 position)
            : base(game, position)
        {
            Permanent = true;
        }

        protected override void Init()
        {
            base.Init();
            Name = "Club";
            firingRate = 1.0f;
        }
    }
}
