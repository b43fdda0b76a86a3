// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Audio and .Media (written from the game's call sites): silent; sounds and songs keep their state and run for a fixed length in real time.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    // Plays for Elapsed time while running; Stopwatch based so that pausing holds the position.
    internal sealed class PlayClock
    {
        readonly Stopwatch watch = new Stopwatch();
        public TimeSpan Elapsed { get { return watch.Elapsed; } }
        public void Restart() { watch.Reset(); watch.Start(); }
        public void Pause() { watch.Stop(); }
        public void Resume() { watch.Start(); }
        public void Stop() { watch.Reset(); }
    }

    public class SoundEffect : IDisposable
    {
        // Length of every placeholder sound.
        public static readonly TimeSpan PlaceholderDuration = TimeSpan.FromSeconds(1);

        internal SoundEffect(string name) { Name = name; Duration = PlaceholderDuration; }
        public string Name { get; set; }
        public TimeSpan Duration { get; private set; }
        public bool IsDisposed { get; private set; }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(this); }
        public bool Play() { return Play(1, 0, 0); }
        /// <summary>
        /// Volume, pitch and pan are ignored here, and the result is always true. XNA plays the
        /// sound with those settings and can return false when too many sounds are already playing.
        /// </summary>
        public bool Play(float volume, float pitch, float pan) { CreateInstance().Play(); return true; }
        public void Dispose() { IsDisposed = true; }
    }

    // A non-looped instance is Stopped once its sound's Duration has played.
    public class SoundEffectInstance : IDisposable
    {
        readonly PlayClock clock = new PlayClock();
        SoundState state = SoundState.Stopped;

        internal SoundEffectInstance(SoundEffect sound) { Sound = sound; Volume = 1; }
        internal SoundEffect Sound { get; private set; }
        public float Volume { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }
        public bool IsLooped { get; set; }
        public bool IsDisposed { get; private set; }
        public SoundState State
        {
            get
            {
                if (state != SoundState.Stopped && !IsLooped && clock.Elapsed >= Sound.Duration) Stop();
                return state;
            }
        }

        public void Play()
        {
            if (IsDisposed) throw new ObjectDisposedException("SoundEffectInstance");
            if (State == SoundState.Playing) return;
            if (state == SoundState.Paused) { Resume(); return; }
            clock.Restart();
            state = SoundState.Playing;
        }
        public void Pause() { if (State == SoundState.Playing) { clock.Pause(); state = SoundState.Paused; } }
        public void Resume() { if (State == SoundState.Paused) { clock.Resume(); state = SoundState.Playing; } }
        public void Stop() { clock.Stop(); state = SoundState.Stopped; }
        public void Stop(bool immediate) { Stop(); }
        /// <summary>
        /// Both Apply3D overloads do nothing. XNA pans and attenuates the instance from the
        /// listener and emitter positions.
        /// </summary>
        public void Apply3D(AudioListener listener, AudioEmitter emitter) { }
        public void Apply3D(AudioListener[] listeners, AudioEmitter emitter) { }
        public void Dispose() { Stop(); IsDisposed = true; }
    }

    public class AudioListener
    {
        public AudioListener() { Forward = Vector3.Forward; Up = Vector3.Up; }
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
    }

    public class AudioEmitter
    {
        public AudioEmitter() { Forward = Vector3.Forward; Up = Vector3.Up; DopplerScale = 1; }
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
        public float DopplerScale { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song : IDisposable
    {
        // Length of every placeholder song.
        public static readonly TimeSpan PlaceholderDuration = TimeSpan.FromMinutes(2);
        internal Song(string name) { Name = name; Duration = PlaceholderDuration; }
        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }

    // The game always has control of the music; a song not repeating is Stopped once its Duration has played.
    public static class MediaPlayer
    {
        static readonly object sync = new object();
        static readonly PlayClock clock = new PlayClock();
        static MediaState state = MediaState.Stopped;
        static float volume = 1;

        public static bool GameHasControl { get { return true; } }
        public static bool IsRepeating { get; set; }
        public static float Volume { get { return volume; } set { volume = MathHelper.Clamp(value, 0, 1); } }
        public static Song Song { get; private set; }
        public static MediaState State
        {
            get
            {
                lock (sync)
                {
                    if (state != MediaState.Stopped && !IsRepeating && Song != null && clock.Elapsed >= Song.Duration) { clock.Stop(); state = MediaState.Stopped; }
                    return state;
                }
            }
        }

        public static void Play(Song song) { lock (sync) { Song = song; clock.Restart(); state = MediaState.Playing; } }
        public static void Pause() { lock (sync) if (State == MediaState.Playing) { clock.Pause(); state = MediaState.Paused; } }
        public static void Resume() { lock (sync) if (State == MediaState.Paused) { clock.Resume(); state = MediaState.Playing; } }
        public static void Stop() { lock (sync) { clock.Stop(); state = MediaState.Stopped; } }
    }
}
