using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Creed_Arena.Guns;

namespace Creed_Arena.Actors
{
    /// <summary>
    /// Big, slow club carrier. Players.Troll makes it roar, turn and strike ("shoot" swings the club).
    /// </summary>
    public class Troll : Melee
    {
        Club club;
        SoundEffect roarSound;
        SoundEffectInstance roarSoundI;

        public Troll(CreedArena game, Vector3 position, float Rotation)
            : base(game, "Troll", position, Rotation)
        {
            runSpeed = 4.5f;
            walkSpeed = 1.5f;
            turnSpeed = 0.05f;
            height = 2.6f;
            bodyWidth = 0.6f;
            hitWidth = 1.1f;
            toughness = 2.5f;
            weight = 3f;
            meleeDist = 2.5f;
            carriesClub = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            roarSound = game.Content.Load<SoundEffect>("sounds/troll_roar");
            club = new Club(game, Position);
            TakeGun(club);
        }

        public override void Action(string action)
        {
            if (action == "roar" && !Dead && currentAction != action) game.SoundModule.Play3D(roarSound, ref roarSoundI, Position);
            base.Action(action);
            // Back from the dead with the club, its own if nobody holds it.
            if (action == "resurrect" && !Dead && gun == null) TakeGun(club.Owner == null ? club : new Club(game, Position));
        }
    }
}
