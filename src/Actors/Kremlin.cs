/*
 * A Humanoid whose name is fixed to "Kremlin", with no behavior of its own.
 */
using Microsoft.Xna.Framework;

namespace Creed_Arena.Actors
{
    public class Kremlin : Humanoid
    {
        public Kremlin(CreedArena game, Vector3 position, float Rotation)
            : base(game, "Kremlin", position, Rotation)
        {
        }
    }
}
