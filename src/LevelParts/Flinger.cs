/*
 * Launch pad that, on each Update, flings every actor within 0.75 of its position along an
 * upward-tilted direction and plays its sound; actors in the "blast" action are skipped.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Creed_Arena.LevelParts {
    public class Flinger {

        private CreedArena game;
        private Vector3 position;
        private Vector3 direction;
        private SoundEffect flingSound;
        private SoundEffectInstance flingSoundI;

        private float radius = 0.75f;
        public float Power = 20;

        public Flinger(CreedArena game, Vector3 position, Vector3 direction) {
            this.game = game;
            this.position = position;
            // Adding Up before normalising tilts the launch, so (1, 0, 0) becomes about (0.707,
            // 0.707, 0).
            this.direction = Vector3.Normalize(direction + Vector3.Up);
            flingSound = game.Content.Load<SoundEffect>("sounds/flinger");
        }

        public void Update() {
            foreach (Actor actor in game.Scene.Actors) {
                if (actor.CurrentAction == "blast")
                    continue;
                // An actor is flung again, with the sound, on every Update while it stays inside
                // the radius.
                if (Vector3.Distance(actor.Position, position) < radius) {
                    System.Diagnostics.Debug.WriteLine("flinger- force:" + Power + ", dir:" + direction);
                    actor.Fling(direction, Power);
                    game.SoundModule.Play3D(flingSound, ref flingSoundI, position);
                }
                    
            }
        }

    }
}
