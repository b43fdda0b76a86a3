/*
 * A Humanoid built with the "WildCat" model name and no extra behaviour.
 */
namespace Creed_Arena.Actors
{
    public class Human : Humanoid
    {
        public Human(CreedArena game, Microsoft.Xna.Framework.Vector3 position, float Rotation) : base(game, "WildCat", position, Rotation)
        {
        }
    }
}
