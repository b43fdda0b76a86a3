/*
 * A player that controls nothing: its Update is empty, so it sends its actor no commands.
 */
using Creed_Arena.Actors;

namespace Creed_Arena.Players
{
    public class Dummy : Player
    {
        public Dummy(CreedArena game, Actor actor, int team)
            : base(game, actor, team)
        { 
        }

        public override void Update(float dt)
        { 
        }
    }
}
