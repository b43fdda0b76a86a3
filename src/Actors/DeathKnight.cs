using Microsoft.Xna.Framework;

namespace Creed_Arena.Actors
{
    /// <summary>
    /// Humanoid with the fixed name "Death Knight" (with the space the name checks compare).
    /// </summary>
    public class DeathKnight : Humanoid
    {
        public DeathKnight(CreedArena game, Vector3 position, float Rotation)
            : base(game, "Death Knight", position, Rotation)
        {
        }
    }
}
