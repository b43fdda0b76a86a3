/*
 * Sets up a free-for-all deathmatch for four players in which every weapon is either a rocket
 * launcher or a plasma cannon. The constructor sets the frag limit, sky and menu text, and
 * GetLevel builds the Snipers level with dim blue lighting. On the host only, InternalInit gives
 * each actor in the scene a randomly chosen gun and broadcasts its creation and pickup. Respawn
 * and replacement weapons come from GetStartGun, which draws recycled guns of the same two types,
 * and dropped guns never linger.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Guns;
using Creed_Arena.Players;
using Creed_Arena.Levels;


namespace Creed_Arena.Challenges
{
    /// <summary>
    /// A Multiplayer game variant where 4 players battle with launchers and plasma cannons
    /// </summary>
    public class SnipersMP : Deathmatch
    {
        public SnipersMP(CreedArena game)
            : base(game)
        {
            // The description and the card text also say 20 kills, so changing fragLimit alone
            // leaves those strings out of step.
            fragLimit = 20;
            TeamGame = false;

            skyName = "midnight";
            title = "Death from Afar";
            description = "First to 20 kills wins.";
            TeamCount = 4;
        }
        public override Level GetLevel()
        {
            Level level = new Levels.Snipers(game);
            // The 1.5 factor scales the whole blue tint evenly, so ambient becomes (0.045, 0.045,
            // 0.135).
            ambientLight = new Vector3(0.03f, 0.03f, 0.09f) * 1.5f;
            game.Renderer.DirectionalLightDirection = Vector3.Normalize(new Vector3(0.15f, -0.3f, -0.6f));
            game.Renderer.DirectionalLightColor = new Vector3(0.1f, 0.1f, 0.3f) * 1.5f;

            return level;
        }
        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "deathmatch", "four",
                "First to 20 kills. Rocket launchers and plasma cannons.", "Snipers", this, cardShape);
        }
        protected override void InternalInit()
        {
            base.InternalInit();
            game.Scene.SkyDome.Brightness = 0.5f;

            // Only the host hands out weapons; the broadcasts below carry each choice to the other
            // machines.
            if (!game.Multiplayer.Host) return;
            Gun gun;
            foreach (Actor actor in game.Scene.Actors)
            {
                if (game.Random(2) == 0)
                    gun = new Launcher(game, Vector3.Zero);
                else gun = new PlasmaCannon(game, Vector3.Zero);
                // The creation is broadcast before the pickup, so the pickup message names a gun
                // the other machines have already been told about.
                game.Multiplayer.BroadcastCreateWeapon(gun);
                actor.TakeGun(gun);
                game.Multiplayer.BroadcastPickupWeapon(gun, actor);
            }
        }
        /// <summary>
        /// Any request for a random weapon yields one of the two sniper weapons, never the base
        /// pool.
        /// </summary>
        protected override Gun ChooseRandomWeapon()
        {
            return GetStartGun();
        }
        public override Gun GetStartGun()
        {
            Gun gun;
            if (game.Random(2) == 0)
                gun = game.Scene.GetRecycledGun<Launcher>();
            else gun = game.Scene.GetRecycledGun<PlasmaCannon>();
            return gun;
        }
        public override bool GunLinger(Gun gun)
        {
            return false;
        }
        public override Vector3 GetRezPos(Actor actor)
        {
            Vector3 pos;
            switch (game.Random(3))
            {
                case 0: pos = new Vector3(-23, 30, 0); break;
                case 1: pos = new Vector3(17, 30, 17); break;
                default: pos = new Vector3(17, 30, -17); break;
            }
            // Integer jitter is added to X and Z. For example, spawn case 1 with jitter rolls of 3
            // and 0 gives (17 + 1, 30, 17 - 2) = (18, 30, 15).
            pos += new Vector3(game.Random(4) - 2, 0, game.Random(4) - 2);
            return pos;
        }
    }
}
