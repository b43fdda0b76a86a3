namespace Creed_Arena.Players
{
    /// <summary>
    /// Base of the CPU melee players (Troll); the actor brings its own weapon.
    /// </summary>
    public class Melee : CPUPlayer
    {
        public Melee(CreedArena game, Actor actor, int team)
            : base(game, actor, team)
        {
        }
    }
}
