/*
 * Drives music through the XNA MediaPlayer. Content loads on first use. Title, training and menu
 * songs play through Play at fixed volumes. The match rotation in SongList is played in order by
 * PlayNext. Update checks state only every 200 ms: it lowers the volume while a fade-out is
 * active, and in main mode it moves to the next track once the current one has played and stopped.
 * Every volume change is scaled by Options.MusicVolume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Creed_Arena
{
    public class MusicModule
    {
        CreedArena game;
        List<Song> SongList;

        Song title;
        Song training;
        Song menu;

        float volume = 1;
        bool fadeOut = false;
        int upto = 0;
        public bool Loaded = false;

        bool playingMain = false;
        /// <summary>
        /// Collects elapsed milliseconds. Subtracting 200 rather than resetting to zero carries the
        /// remainder forward.
        /// </summary>
        float updateTimer = 0;
        bool playSuccess = true;

        public MusicModule(CreedArena game)
        {
            this.game = game;
            SongList = new List<Song>();
        }

        public void LoadContent()
        {
            title = game.Content.Load<Song>("Music/Invictus");
            training = game.Content.Load<Song>("Music/Guitarman");
            menu = game.Content.Load<Song>("Music/Gladiator");
            SongList.Add(game.Content.Load<Song>("Music/Out_of_Control"));
            SongList.Add(game.Content.Load<Song>("Music/Run_You_Down"));
            Loaded = true;
        }

        public void Update(float dt)
        {
            if (!Loaded)
                LoadContent();

            updateTimer += dt;
            if (updateTimer < 200)
                return;
            updateTimer -= 200;
            if (fadeOut)
            {
                // The step uses the current frame's dt, not the 200 ms since the last check. With
                // dt of 16 ms, each check removes 0.192, so a volume of 0.4 falls to -0.176 on the
                // third check.
                volume -= (dt / 1000) * 12;
                MediaPlayer.Volume = volume * game.Options.MusicVolume;
                if (volume <= 0)
                    fadeOut = false;
            }
            if (playingMain)
            {
                MediaState state = MediaPlayer.State;
                // PlayNext sets playSuccess to false, so a Stopped state seen before the new track
                // reports Playing does not skip ahead again.
                if (state == MediaState.Playing)
                    playSuccess = true;
                if (playSuccess && state == MediaState.Stopped)
                    PlayNext();
            }
        }

        public void Pause()
        {
            MediaPlayer.Pause();
        }

        public void StartTitle()
        {
            if (!Loaded)
                LoadContent();
            Play(title, 1f);
            // This overrides the repeat that Play just turned on, so the title song plays once.
            MediaPlayer.IsRepeating = false;
        }

        public void StartTraining()
        {
            if (!Loaded)
                LoadContent();
            Play(training, 0.8f);
        }

        public void StartMenu()
        {
            if (!Loaded)
                LoadContent();
            Play(menu, 0.7f);
        }

        private void Play(Song song, float volume)
        {
            MediaPlayer.IsRepeating = true;
            // Clearing playingMain stops Update from advancing the match rotation while this song
            // plays.
            playingMain = false;
            MediaPlayer.Play(song);
            this.volume = volume;
            MediaPlayer.Volume = volume * game.Options.MusicVolume;
            fadeOut = false;
        }

        public void StartMain()
        {
            if (!Loaded)
                LoadContent();
            playingMain = true;
            fadeOut = false;
            volume = 0.4f;
            // A network game uses 0.1 instead of 0.4.
            if (game.NetworkGame)
                volume = 0.1f;
            MediaPlayer.IsRepeating = false;
            MediaPlayer.Volume = volume * game.Options.MusicVolume;
            PlayNext();
        }

        private void PlayNext()
        {
            if (!Loaded)
                LoadContent();
            // The upto index wraps to zero, so with two songs playback alternates 0, 1, 0, and so
            // on.
            MediaPlayer.Play(SongList[upto]);
            upto++;
            if (upto >= SongList.Count)
                upto = 0;
            playSuccess = false;
        }

        public void FadeOut()
        {
            // This only sets the flag. The volume actually drops on later Update checks.
            fadeOut = true;
        }

        public void NoFade()
        {
            fadeOut = false;
        }
    }
}
