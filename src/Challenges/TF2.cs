using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Players;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Challenges
{
    /// <summary>
    /// Card 11: TF2MP with the solo side added, a CPU Wild Cat partner (unless two humans play)
    /// against a CPU team of two Kremlins.
    /// </summary>
    public class TF2 : TF2MP
    {
        public TF2(CreedArena game)
            : base(game)
        {
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            Actor actor;
            string[] names;
            if (!game.TwoPlayer)
            {
                names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                actor = new Human(game, new Vector3(0, .1f, -31), 0);
                new CPUContestant(game, actor, 1, names[0], 1);
            }

            names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 2);
            actor = new Kremlin(game, new Vector3(0, .1f, 31), 3.2f);
            new CPUContestant(game, actor, 2, names[0], 2);
            actor = new Kremlin(game, new Vector3(1, .1f, 31), 3.2f);
            new CPUContestant(game, actor, 2, names[1], 2);

            // The humans got their rifles in TF2MP; the CPU players get theirs here.
            foreach (Player player in game.Players)
                if (player is CPUContestant) player.Actor.TakeGun(new Rifle(game, Vector3.Zero));
            StartOnZones();
        }
    }
}
