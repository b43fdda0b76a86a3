/*
 * Gives resurrected actors a start gun and slowly restores their life: InflictDamage zeroes
 * healTimer, Update adds dt to it while the actor is alive, and once it passes 4000, life rises by
 * 25 per 1000 units of dt while below 100.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Creed_Arena.Guns;
using Creed_Arena.Particles;
using Creed_Arena;

namespace Creed_Arena.Actors
{
    public class Humanoid : Actor
    {
        private float healTimer = 0;

        public Humanoid(CreedArena game, string name, Vector3 position, float rotation)
            : base(game, name, position, rotation)
        {

        }

        public override void Action(string action)
        {
            Gun startGun;

            switch (action)
            {
                case "resurrect":
                    // The base resurrect runs first; the new gun's creation is broadcast before
                    // the actor takes it, and the pickup is broadcast after.
                    base.Action(action);
                    startGun = game.Challenge.GetStartGun();
                    game.Multiplayer.BroadcastCreateWeapon(startGun);
                    TakeGun(startGun);
                    game.Multiplayer.BroadcastPickupWeapon(startGun, this);

                    if (Player is Players.HumanPlayer && !game.Challenge.Finished)
                    {
                        int which = game.Players.IndexOf(Player);
                        game.CameraControllers[which].CamAim = ((Players.HumanPlayer)Player).PreferCamAim;
                    }

                    // Returning here keeps base.Action from running a second time for resurrect.
                    return;
            }

            base.Action(action);
        }

        public override void InflictDamage(float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee)
        {
            base.InflictDamage(damage, aggressor, blastDir, blastForce, melee);

            healTimer = 0;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (!Dead)
            {
                healTimer += dt;

                if (healTimer > 4000 && Life < 100)
                    life += 25 * (dt / 1000);
            }
        }
    }
}
