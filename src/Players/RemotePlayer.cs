using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Players
{
    // This player is a real person on another computer

    public class RemotePlayer : CPUContestant
    {
        /// <summary>
        /// The 1.0f value is passed through to the CPUContestant constructor.
        /// </summary>
        public RemotePlayer(CreedArena game, Actor actor, int team, string name)
            : base(game, actor, team, name, 1.0f)
        {
            Name = name;
        }

        /// <summary>
        /// Left empty so no local AI drives this contestant.
        /// </summary>
        public override void Update(float dt)
        {

        }
    }
}
