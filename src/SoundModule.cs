/*
 * Keeps one AudioListener per game camera and starts or repositions sound instances against those
 * listeners. Update must run before any positional call, because the listener array stays empty
 * until Update has seen a non-null Cameras array, and until then Apply3D returns without placing
 * the sound. Play and Play3D reuse the caller's instance through ref and create a new instance
 * only when that instance is null or disposed. Every start passes through Start, so each sound is
 * stopped, set to loop or not, and given a clamped volume before it plays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Creed_Arena
{
    /// <summary>
    /// Plays the game's sound effects, 2-D or placed in the world, heard through one listener per
    /// camera; the volume is the master volume times Options.SoundVolume.
    /// </summary>
    public class SoundModule
    {
        CreedArena game;
        // World units per audio unit, so sounds carry across the arena.
        float distanceScale;
        float volume = 1;
        /// <summary>
        /// Starts empty, so Apply3D does nothing until Update has sized this array to the cameras.
        /// </summary>
        AudioListener[] listeners = new AudioListener[0];
        /// <summary>
        /// One emitter is shared by every Apply3D call, and its position is overwritten each time,
        /// so it only ever holds the position of the last sound placed.
        /// </summary>
        AudioEmitter emitter = new AudioEmitter();

        public SoundModule(CreedArena game, float distanceScale)
        {
            this.game = game;
            this.distanceScale = distanceScale;
        }

        float Volume { get { return volume * game.Options.SoundVolume; } }

        public void Update(float dt)
        {
            if (game.Cameras == null) return;
            // The listeners are rebuilt only when the camera count changes, for example from one
            // camera to two. Otherwise the same listener objects are moved every frame.
            if (listeners.Length != game.Cameras.Length)
            {
                listeners = new AudioListener[game.Cameras.Length];
                for (int i = 0; i < listeners.Length; i++) listeners[i] = new AudioListener();
            }
            for (int i = 0; i < listeners.Length; i++)
            {
                // Camera positions are divided by distanceScale, the same as emitter positions in
                // Apply3D, so both are in audio units. For example, with distanceScale 10, a
                // camera at x = 50 sits at x = 5.
                listeners[i].Position = game.Cameras[i].Position / distanceScale;
                listeners[i].Forward = game.Cameras[i].Direction;
                listeners[i].Up = Vector3.Up;
            }
        }

        public void ChangeVolume(float volume)
        {
            this.volume = volume;
        }

        /// <summary>
        /// Plays in 2-D: Apply3D is not called, and the requested volume factor is 1.
        /// </summary>
        public void Play(SoundEffect sound, ref SoundEffectInstance instance, bool loop)
        {
            Start(sound, ref instance, loop, 1);
            instance.Play();
        }

        public void Play3D(SoundEffect sound, ref SoundEffectInstance instance, Vector3 position)
        {
            Play3D(sound, ref instance, position, false, 1);
        }

        public void Play3D(SoundEffect sound, ref SoundEffectInstance instance, Vector3 position, bool loop, float volume)
        {
            Start(sound, ref instance, loop, volume);
            // Placed before Play, so the sound starts at its position.
            Apply3D(position, instance, true);
            instance.Play();
        }

        void Start(SoundEffect sound, ref SoundEffectInstance instance, bool loop, float volume)
        {
            if (instance == null || instance.IsDisposed) instance = sound.CreateInstance();
            // Stopping first means a sound that is already playing starts again from the beginning
            // when Play follows.
            instance.Stop();
            instance.IsLooped = loop;
            // Clamped to 0..1. For example, a call volume of 2 with master volume 0.8 and an
            // option volume of 0.5 gives 0.8, which is kept; with an option volume of 1 it would
            // give 1.6, which is cut to 1.
            instance.Volume = MathHelper.Clamp(volume * Volume, 0, 1);
        }

        public void Apply3D(Vector3 position, SoundEffectInstance instance)
        {
            Apply3D(position, instance, false);
        }

        // initial: the instance has not been played yet (3-D must be applied before the first Play).
        public void Apply3D(Vector3 position, SoundEffectInstance instance, bool initial)
        {
            // Does nothing for a null or disposed instance, or before Update has created any
            // listener.
            if (instance == null || instance.IsDisposed || listeners.Length == 0) return;
            emitter.Position = position / distanceScale;
            instance.Apply3D(listeners, emitter);
        }
    }
}
