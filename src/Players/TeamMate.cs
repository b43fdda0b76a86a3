/*
 * A contestant that starts in support mode instead of wait, so KickStart, which acts only on
 * waiting bots, leaves it unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Guns;

namespace Creed_Arena.Players
{
    public class TeamMate : CPUContestant
    {
        public TeamMate(CreedArena game, Actor actor, int team, string name, 
            float difficulty)
            : base(game, actor, team, name, difficulty)
        {
            mode = "support";
        }
    }
}
