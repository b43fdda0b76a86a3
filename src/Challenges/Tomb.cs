/*
 * Runs a single-team survival challenge on the Tomb level, opened by a narrated story slideshow.
 * storyPart drives a small state machine in Update. Parts 0 to 2 each show a story image for a set
 * time while the human players are paused. Part 3 fades the last image out and unpauses them, and
 * part 4 hands each frame to the base Survival update. Several buttons, keys or a click skip
 * straight to part 4. Draw cross-fades the images using fadeTimer. FillActorPool, SetupRound and
 * StartRound decide which enemies appear and which doors open in each of the four rounds.
 */
using System;
using Creed_Arena.Actors;
using Creed_Arena.Guns;
using Creed_Arena.Levels;
using Creed_Arena.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Creed_Arena.Menus;

namespace Creed_Arena.Challenges
{
    public class Tomb : Survival
    {
        /// <summary>
        /// fadeTimer counts up to this value, and Draw divides by it to get an alpha from 0 to 1.
        /// </summary>
        const float fadeTime = 2000;
        /// <summary>
        /// 0 to 2 are the story images, 3 is the fade-out, and 4 is play. InternalInit mutes the
        /// crowd and starts the story only while this is still 0.
        /// </summary>
        int storyPart = 0;
        /// <summary>
        /// previous is the image fading out and current the one fading in; either may be null.
        /// blank is drawn full screen behind each of them.
        /// </summary>
        Texture2D political, arena, waiting, current, previous,  blank;
        SoundEffect story;
        float storyTimer, fadeTimer;
        SelectorControl controls;

        public Tomb(CreedArena game)
            : base(game)
        {
            skyName = "overcast1";
            title = "Debut Appearance";
            description = "Survive 4 rounds of enemies. You have 3 lives.";
            controls = new SelectorControl(game);
            TeamCount = 1;
        }

        public override Level GetLevel()
        {
            return new Creed_Arena.Levels.Tomb(game);
        }


        public override ChallengeCard GetCard(Rectangle cardShape)
        {
            return new ChallengeCard(game, title.ToUpper(), "survival", "two VS the rest", description, "Tomb", this, cardShape);
        }

        protected override void Load()
        {
            political = game.Scene.Content.Load<Texture2D>("textures/story/political");
            arena = game.Scene.Content.Load<Texture2D>("textures/story/arena");
            waiting = game.Scene.Content.Load<Texture2D>("textures/story/waiting");
            blank = game.Scene.Content.Load<Texture2D>("textures/story/blank");

            String soundName = "story";
            // When the game does not control music playback, the _NOMUSIC variant of the story
            // sound is loaded instead.
            if (!MediaPlayer.GameHasControl)
                soundName += "_NOMUSIC";

            story = game.Scene.Content.Load<SoundEffect>("sounds/" + soundName);
        }

        protected override void InternalInit()
        {
            // The crowd is muted before the base init, and only for the first showing. It is
            // unmuted when the story ends or is skipped.
            if (storyPart == 0)
                game.Crowds.Mute();

            base.InternalInit();

            game.Scene.SkyDome.Brightness = 1.5f;

            // Four rounds and three lives. roundTimes is sized from roundCount, so a change to
            // roundCount needs a matching set of entries. Rounds 1 to 3 get 60000 each and the
            // last gets 0.
            roundCount = 4;
            lives = 3;
            roundTimes = new float[roundCount];
            roundTimes[0] = 60000;
            roundTimes[1] = 60000;
            roundTimes[2] = 60000;
            roundTimes[3] = 0;

            // In single-player a CPU Wild Cat joins on team 1 as the player's partner.
            if (!game.TwoPlayer)
            {
                String[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 1);
                Actor actor = new Actors.Human(game, new Vector3(0.0f, 0.1f, -31.0f), 0.0f);
                new Players.CPUContestant(game, actor, 1, names[0], 0.3f);
            }

            GiveAllRifles();

            // The timers are zeroed and there is no previous image, so Draw fades the political
            // image in from black while the narration starts.
            if (storyPart == 0)
            {
                storyTimer = 0;
                fadeTimer = 0;
                previous = null;
                current = political;
                story.Play();
            }
        }

        /// <summary>
        /// Resets both timers and keeps the image just shown as previous, so Draw can fade it out
        /// while the next one fades in.
        /// </summary>
        void NextPart()
        {
            fadeTimer = 0;
            storyTimer = 0;
            previous = current;
            storyPart++;
        }

        void PauseActors()
        {
            // One or two entries of game.Players are cast to HumanPlayer. Each is told to wait and
            // has its rumble stopped.
            int playerCount = 1;
            if (game.TwoPlayer)
                playerCount = 2;
            for(int i = 0; i < playerCount; i++)
            {
                ((HumanPlayer)game.Players[i]).Wait();
                ((HumanPlayer)game.Players[i]).Rumbler.Stop();
            }
        }
        void UnpauseActors()
        {
            int playerCount = 1;
            if (game.TwoPlayer)
                playerCount = 2;
            for (int i = 0; i < playerCount; i++)
            {
                ((HumanPlayer)game.Players[i]).ReInitialize();
            }
        }

        public override void Update(float dt)
        {
            // Parts 0 to 2 advance when storyTimer passes 12000, 13000 and 16000, so the three
            // images take 41000 in total. PauseActors is called on every frame of part 0.
            switch(storyPart)
            {
                case 0:
                    PauseActors();
                    current = political;
                    if (storyTimer > 12000)
                        NextPart();
                    break;
                case 1:
                    current = arena;
                    if (storyTimer > 13000)
                        NextPart();
                    break;
                case 2:
                    current = waiting;
                    if (storyTimer > 16000)
                        NextPart();
                    break;
                case 3:
                    // UnpauseActors runs on each frame of part 3. Subtracting dt * 0.25 here while
                    // the end of Update adds dt makes fadeTimer grow at three quarters speed,
                    // which slows the fade-out of the waiting image.
                    UnpauseActors();
                    current = null;
                    fadeTimer -= dt * 0.25f;
                    // After 5000 of storyTimer the crowd returns, the countdown is registered and
                    // NextPart moves on to play.
                    if (storyTimer > 5000)
                    {
                        game.Crowds.UnMute();
                        game.Crowds.RegisterCountdownStart();
                        NextPart();
                    }
                    break;
                case 4:
                    base.Update(dt);
                    break;
            }

            // Skip handling applies only while the story is still running.
            if (storyPart < 4)
            {
                DoDynamicLighting();
                controls.UpdateControls();
                if (controls.JustPressed(Buttons.A) || controls.JustPressed(Buttons.Start) || controls.JustPressed(Keys.Space) || controls.JustPressed(Keys.Escape) || controls.JustClicked(true))
                {
                    // NextPart resets the timers and moves current into previous, then storyPart
                    // is forced to 4 from whatever part was showing. current is cleared so Draw
                    // fades that image out, the story sound is disposed, and a Start press also
                    // hides the in-game menu.
                    NextPart();
                    storyPart = 4;
                    current = null;
                    game.Crowds.UnMute();
                    game.Crowds.RegisterCountdownStart();
                    story.Dispose();
                    if(controls.JustPressed(Buttons.Start))
                        game.InGameMenu.Hide();
                    UnpauseActors();
                }
            }

            // This runs in every part. fadeTimer is clamped at fadeTime, so with dt = 16 it
            // reaches 2000 after 125 frames and stays there. storyTimer keeps growing.
            fadeTimer += dt;
            if (fadeTimer > fadeTime)
                fadeTimer = fadeTime;
            storyTimer += dt;
        }

        public override void Draw()
        {
            base.Draw();


            // Nothing is drawn once no image is current and the last fade has finished.
            if (current == null && fadeTimer >= fadeTime)
                return;
            
            // fadeTimer 500 gives alpha 0.25.
            float alpha = fadeTimer / fadeTime;

            Color preColor;
            // With no previous image, as on the first slide, preColor scales the colour by alpha
            // so the image fades up from black. Otherwise it is white with alpha as transparency,
            // which gives a cross-fade.
            if(previous == null)
                preColor = new Color(alpha, alpha, alpha);
            else
                preColor = new Color(Color.White, alpha);
            Color postColor = Color.White;

            if (current == null)
                postColor = new Color(Color.White, 1.0f - alpha);

            // Fits a 16:9 band to the screen width and centres it vertically. A 1280 by 1024
            // screen gives height 720 and y = (1024 - 720) / 2 = 152.
            float height = game.Width * (9.0f/16.0f);
            Rectangle r = new Rectangle(0, (int)((game.Height-height) / 2.0f), game.Width, (int)height);
            game.SpriteBatch.Begin();
            // previous is drawn first, over a full-screen blank, with postColor. postColor is
            // opaque white unless current is null, in which case it fades out. current is then
            // drawn on top with preColor.
            if (previous != null)
            {
                game.SpriteBatch.Draw(blank, new Rectangle(0, 0, game.Width, game.Height), postColor);
                game.SpriteBatch.Draw(previous, r, postColor);
            }
            if (current != null)
            {
                game.SpriteBatch.Draw(blank, new Rectangle(0, 0, game.Width, game.Height), preColor);
                game.SpriteBatch.Draw(current, r, preColor);
            }
            game.SpriteBatch.End();
        }

        /// <summary>
        /// Pools seven enemies on team 2: four Dinos and two Trolls at x = ±31, turned ±1.6 to face
        /// the middle, plus a CPU Kremlin at z = 30. Rounds 2 to 4 draw from this pool through
        /// RetreiveActors and RetreiveActor.
        /// </summary>
        protected override void FillActorPool()
        {
            Actor actor;
            Player player;

            actor = new Actors.Dino(game, new Vector3(31.0f, 0.1f, -1.0f), -1.6f);
            player = new Players.Dino(game, actor, 2);
            AddActorToPool(actor, player);
            actor = new Actors.Dino(game, new Vector3(31.0f, 0.1f, 1.0f), -1.6f);
            player = new Players.Dino(game, actor, 2);
            AddActorToPool(actor, player);
            actor = new Actors.Dino(game, new Vector3(-31.0f, 0.1f, -1.0f), 1.6f);
            player = new Players.Dino(game, actor, 2);
            AddActorToPool(actor, player);
            actor = new Actors.Dino(game, new Vector3(-31.0f, 0.1f, 1.0f), 1.6f);
            player = new Players.Dino(game, actor, 2);
            AddActorToPool(actor, player);
            actor = new Actors.Troll(game, new Vector3(31.0f, 0.1f, 0.0f), -1.6f);
            player = new Players.Troll(game, actor, 2);
            AddActorToPool(actor, player);

            actor = new Actors.Troll(game, new Vector3(-31.0f, 0.1f, 0.0f), 1.6f);
            player = new Players.Troll(game, actor, 2);
            AddActorToPool(actor, player);

            String[] names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 1);
            actor = new Actors.Kremlin(game, new Vector3(0, 0.1f, 30f), 3.1f);
            player = new Players.CPUContestant(game, actor, 2, names[0], 0.5f);
            AddActorToPool(actor, player);
        }

        protected override void SetupRound(int round)
        {
            Actor actor;
            Player player;

            // Round 1 creates two fresh Dinos outside the pool. Rounds 2 and 3 take 4 and 2 actors
            // from the pool. Round 4 takes one more and arms it with a recycled rifle.
            switch (round)
            {
                case 1:  //Intro
                    actor = new Actors.Dino(game, new Vector3(-5.0f, 3.0f, -9.0f), 3.2f);
                    player = new Players.Dino(game, actor, 2);
                    actor = new Actors.Dino(game, new Vector3(3.0f, 3.0f, -9.0f), 3.2f);
                    player = new Players.Dino(game, actor, 2);
                    break;
                case 2:
                    RetreiveActors(4);
                    break;
                case 3:
                    RetreiveActors(2);
                    break;
                case 4:
                    actor = RetreiveActor();
                    actor.TakeGun(game.Scene.GetRecycledGun<Rifle>());
                    break;
            }        
        }

        protected override void StartRound(int round)
        {
            /*
             *  Function - Start a round of play
             *  Preconditions - 
             *  Postconditions - the round begins
             */

            switch (round)
            {
                case 1:  //Intro

                    // Round 1 opens door 2, rounds 2 and 3 open doors 1 and 3, and round 4 opens
                    // door 0. KickStart runs after the doors open in rounds 1 and 2 and before
                    // them in rounds 3 and 4.
                    game.Scene.Level.OpenDoors(2);
                    KickStart();
                    break;
                case 2:
                    game.Scene.Level.OpenDoors(1);
                    game.Scene.Level.OpenDoors(3);
                    KickStart();
                    break;
                case 3:
                    KickStart();
                    game.Scene.Level.OpenDoors(1);
                    game.Scene.Level.OpenDoors(3);
                    break;
                case 4:
                    KickStart();
                    game.Scene.Level.OpenDoors(0);

                    break;
            }
        }

        public override Vector3 GetRezPos(Actor actor)
        {
            // Every actor respawns at the same point, 10 units up and 20 units toward -z.
            return new Vector3(0, 10, -20);
        }

        protected override Vector3 GetWeaponPlacementPos()
        {
            return base.GetWeaponPlacementPos();
        }    
    }
}
