/*
 * A circular scoring zone for the keg challenge. Each Update first gives a "touchdown" action to
 * any player who stands well inside their own team's zone while carrying a keg. It then counts the
 * unheld kegs lying inside the zone and sets Winner when that count reaches the challenge's
 * KegsNeeded. Zones are matched to teams by index, KegZones[team - 1].
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNAnimation;
using XNAnimation.Effects;

using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Challenges;
using Creed_Arena.Players;

namespace Creed_Arena.LevelParts
{
    public class KegZone : MovingPart
    {
        CreedArena game;

        float radius;
        public float Radius
        {
            get { return radius;  }
        }
        public int KegCount;

        public bool Winner = false;
        public Actor LastTouchdown = null;


        public KegZone(CreedArena game, Vector3 position, float size)
            : base(position, size)
        {
            this.game = game;
            radius = size;

            KegCount = 0;
        }

        /// <summary>
        /// loadcontent
        /// </summary> 
        public void Initialize()
        { 
        }

        /// <summary>
        /// update
        /// Since this is a moving target...
        /// </summary> 
        public void Update(float dt)
        {
            /////////////////////////////////////
            // PLAYER STUFF

            for (int i = 0; i < game.Players.Count; i++)
            {
                Actor a = game.Players[i].Actor;

                // Actor receives touchdown (if scored self)
                if (IsOnZone(a.Position, 1) 
                    && game.Scene.Level.KegZones[a.Player.Team - 1] == this 
                    && a.Gun is Keg)
                {
                    // This repeats on every frame the condition holds, not only once per arrival.
                    a.Action("touchdown");
                    LastTouchdown = a;
                }
            }

            /////////////////////////////////////
            // KEG STUFF

            int count = game.Scene.Guns.Count;
            int total = 0;
            for (int i = 0; i < count; i++)
            {
                Keg keg = game.Scene.Guns[i] as Keg;
                if (keg == null) continue;

                if (IsOnZone(keg))
                    total += 1;
            }
 
            // The cast requires the current challenge to be a Collect; any other challenge throws
            // InvalidCastException here.
            if (total >= ((Collect)game.Challenge).KegsNeeded)
                Winner = true;
            else
                Winner = false;

            KegCount = total;
        }

        /// <summary>
        /// IsOnZone
        /// </summary>
        /// <param name="keg"></param>
        /// <returns></returns>
        public bool IsOnZone(Keg keg)
        {
            // A keg someone is holding never counts, even while it is inside the zone.
            return IsOnZone(keg.Position, 0) && keg.Owner == null;
        }

        public bool IsOnZone(Vector3 checkPos, float reducer)
        {
            // The comparison is strict, so a point exactly on the reduced edge counts as outside.
            if (Vector3.Distance(checkPos, position) <
                radius - reducer)
                return true;
            return false;
        }
    }
}
