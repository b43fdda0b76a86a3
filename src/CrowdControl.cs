/*
 * Keeps per-player fan scores, crowd rage and kill streaks in arrays indexed by each player's
 * position in game.Players, and plays the crowd sounds. Game events arrive through the Register
 * methods, which map an actor to its slot with Index and then credit fans through AddFans or rage
 * through PumpCrowdRage, which fires a rampage when rage reaches 1. Update must run every frame
 * with dt in milliseconds: it ages the streak timers and drains rage. Each sound kind keeps one
 * instance that is restarted on every play, and the mute state is applied through the shared
 * Volume.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    /// <summary>
    /// The crowd: counts kills and deaths, awards fans (indexed like game.Players), fills each
    /// actor's crowd rage up to a rampage and plays the crowd sounds at Options.CrowdVolume.
    /// </summary>
    public class CrowdControl
    {
        /// <summary>
        /// Slots per array; a player at index 32 or beyond gets no fans, rage or streak.
        /// </summary>
        const int Capacity = 32;
        // A kill within this many ms of the killer's previous one extends the streak.
        const float StreakTime = 4000;
        // Rage lost per second; Training pumps 0.1 per second and must still reach 0.6.
        const float RageDecay = 0.01f;

        CreedArena game;
        public int[] Fans = new int[Capacity];
        public Actor LastKilled;
        float[] rage = new float[Capacity];
        float[] streakTimer = new float[Capacity];
        int[] streak = new int[Capacity];
        bool finalised = false, muted = false, tickerDrawn = false;

        FansTicker ticker;
        SoundEffect cheer, boo, background, countdown, countdownShort;
        SoundEffectInstance cheerI, booI, backgroundI, countdownI;

        public CrowdControl(CreedArena game)
        {
            this.game = game;
        }

        public void LoadContent()
        {
            cheer = game.Content.Load<SoundEffect>("sounds/crowd_cheer");
            boo = game.Content.Load<SoundEffect>("sounds/crowd_boo");
            background = game.Content.Load<SoundEffect>("sounds/crowd_background");
            countdown = game.Content.Load<SoundEffect>("sounds/countdown");
            countdownShort = game.Content.Load<SoundEffect>("sounds/countdown_short");
            ticker = new FansTicker(game);
        }

        public void Initialize()
        {
            Array.Clear(Fans, 0, Fans.Length);
            Array.Clear(rage, 0, rage.Length);
            Array.Clear(streak, 0, streak.Length);
            Array.Clear(streakTimer, 0, streakTimer.Length);
            LastKilled = null;
            // Cleared so the next match's CalcFinalFans call takes effect again.
            finalised = false;
            // Rebuilt only when LoadContent has already created a ticker.
            if (ticker != null) ticker = new FansTicker(game);
        }

        public void Update(float dt)
        {
            tickerDrawn = false;
            if (ticker != null) ticker.Update(dt);
            for (int i = 0; i < Capacity; i++)
            {
                streakTimer[i] += dt;
                // A 16 ms frame removes 0.00016 rage, and rage never drops below zero.
                rage[i] = Math.Max(0, rage[i] - RageDecay * dt / 1000);
            }
        }

        // Index into Fans for an actor, or -1 for an actor without a listed player.
        int Index(Actor a)
        {
            if (a == null || a.Player == null) return -1;
            int i = game.Players.IndexOf(a.Player);
            // IndexOf gives -1 for a player not in the list, and that value passes straight
            // through; indices past Capacity are also turned into -1.
            return i < Capacity ? i : -1;
        }

        void AddFans(Actor a, int count, string title, Vector3 pos)
        {
            int i = Index(a);
            if (i == -1) return;
            // count may be negative, as with a team kill, so Fans can fall below zero until
            // CalcFinalFans.
            Fans[i] += count;
            // Pop-ups go to local players' views only (the ticker projects through Cameras[i]).
            if (ticker != null && a.Player is Players.HumanPlayer && game.Cameras != null && i < game.Cameras.Length)
                ticker.AddFans(count, title, pos, i);
        }

        public void RegisterHit(Actor aggressor, Actor victim, float damage)
        {
            if (aggressor == null || victim == null || aggressor == victim || Index(aggressor) == -1) return;
            // Index succeeded, so aggressor.Player is set; hits on actors with no player always
            // count.
            if (victim.Player != null && aggressor.Player.Team == victim.Player.Team) return;
            int fans = (int)damage;
            // A 60-damage hit gives 120 fans with a Big Hit pop-up; a 30-damage hit adds 30 fans
            // straight to Fans with no pop-up.
            if (damage >= 50)
                AddFans(aggressor, fans * 2, "Big Hit", victim.Center);
            else
                Fans[Index(aggressor)] += fans;
            // Rage grows by a thousandth of the damage, so 60 damage adds 0.06.
            PumpCrowdRage(aggressor, damage / 1000);
        }

        public void RegisterKill(Actor killer, Actor victim)
        {
            Kill(killer, victim, 250, "Kill", 0.15f);
        }

        public void RegisterMeleeKill(Actor killer, Actor victim)
        {
            Kill(killer, victim, 500, "Melee Kill", 0.3f);
        }

        void Kill(Actor killer, Actor victim, int award, string title, float rageGain)
        {
            if (killer == null || victim == null || killer == victim || killer.Player == null) return;
            // Kills are counted before the slot check, so team kills and killers without a slot
            // still add a kill.
            killer.Player.Kills++;
            LastKilled = victim;
            int i = Index(killer);
            if (i == -1) return;
            if (victim.Player != null && victim.Player.Team == killer.Player.Team)
            {
                // A team kill costs twice the award, for example -500 fans for a normal kill, and
                // returns before any streak or rage changes.
                AddFans(killer, -award * 2, "Team Kill", victim.Center);
                PlayCrowd(boo, ref booI, false);
                return;
            }
            // Kills in quick succession multiply the award: 250, 500, 750... up to five times.
            streak[i] = streakTimer[i] < StreakTime ? streak[i] + 1 : 1;
            // The window runs from the slot's last kill; because RegisterDeath zeroes streak, the
            // first kill after a death scores 1 even inside the window.
            streakTimer[i] = 0;
            // The count keeps rising past five, but the multiplier stops there. A third kill with
            // 4 s or less between each gives n = 3: 750 fans, "Triple Kill" and 0.15 + 0.2 = 0.35
            // rage.
            int n = Math.Min(streak[i], 5);
            if (n == 2) title = "Double Kill";
            else if (n == 3) title = "Triple Kill";
            else if (n > 3) title = "Killing Spree";
            AddFans(killer, award * n, title, victim.Center);
            PumpCrowdRage(killer, rageGain + 0.1f * (n - 1));
            PlayCrowd(cheer, ref cheerI, false);
        }

        public void RegisterDeath(Actor victim)
        {
            if (victim == null || victim.Player == null) return;
            // Deaths are counted even for a player without a slot; clearing rage means a coming
            // rampage does not carry over a death.
            victim.Player.Deaths++;
            int i = Index(victim);
            if (i == -1) return;
            streak[i] = 0;
            rage[i] = 0;
        }

        public void RegisterSelfKill(Actor a)
        {
            if (a != null) AddFans(a, 1, "Self Kill", a.Center);
        }

        public void RegisterKegCollection(Actor a)
        {
            if (a == null) return;
            AddFans(a, 1000, "Touchdown", a.Center);
            PumpCrowdRage(a, 0.3f);
            PlayCrowd(cheer, ref cheerI, false);
        }

        public void RegisterWinner(Player winner)
        {
            if (winner == null) return;
            // The winner gets 2000 fans and each teammate with an actor gets 1000; players without
            // an actor get nothing.
            foreach (Player p in game.Players)
                if (p.Team == winner.Team && p.Actor != null)
                    AddFans(p.Actor, p == winner ? 2000 : 1000, p == winner ? "Victory" : "Team Victory", p.Actor.Center);
            PlayCrowd(cheer, ref cheerI, false);
        }

        public void RegisterCountdownStart()
        {
            PlayCrowd(countdown, ref countdownI, false);
        }

        public void RegisterCountdownShort()
        {
            PlayCrowd(countdownShort, ref countdownI, false);
        }

        // Called more than once per match: only the first call finalises (no match ends in debt).
        public void CalcFinalFans()
        {
            if (finalised) return;
            finalised = true;
            for (int i = 0; i < Capacity; i++)
                if (Fans[i] < 0) Fans[i] = 0;
        }

        public void UpdateFanCount(int playerIndex, int fans)
        {
            // Overwrites the slot outright; indices outside 0 to 31 are ignored.
            if (playerIndex >= 0 && playerIndex < Capacity) Fans[playerIndex] = fans;
        }

        public float GetCrowdRage(Actor a)
        {
            int i = Index(a);
            // Actors without a slot read as zero rage; the clamp keeps results in 0 to 1.
            return i == -1 ? 0 : MathHelper.Clamp(rage[i], 0, 1);
        }

        public void PumpCrowdRage(Actor a, float amount)
        {
            int i = Index(a);
            if (i == -1) return;
            rage[i] += amount;
            // The overflow is dropped: rage of 0.9 plus 0.35 fires a rampage and leaves 0 rather
            // than 0.25.
            if (rage[i] >= 1)
            {
                rage[i] = 0;
                a.Action("rampage");
            }
        }

        float Volume { get { return muted ? 0 : game.Options.CrowdVolume; } }

        void PlayCrowd(SoundEffect s, ref SoundEffectInstance i, bool loop)
        {
            if (s == null) return;
            // An instance is created from s only when none exists or the old one was disposed;
            // otherwise the existing instance is stopped and played again.
            if (i == null || i.IsDisposed) i = s.CreateInstance();
            i.Stop();
            i.IsLooped = loop;
            i.Volume = Volume;
            i.Play();
        }

        void SetVolume(SoundEffectInstance i)
        {
            if (i != null && !i.IsDisposed) i.Volume = Volume;
        }

        void StopSound(SoundEffectInstance i)
        {
            if (i != null && !i.IsDisposed) i.Stop();
        }

        public void Mute()
        {
            muted = true;
            // Only instances that already exist change here; later plays read Volume themselves.
            SetVolume(cheerI); SetVolume(booI); SetVolume(backgroundI); SetVolume(countdownI);
        }

        public void UnMute()
        {
            muted = false;
            SetVolume(cheerI); SetVolume(booI); SetVolume(backgroundI); SetVolume(countdownI);
        }

        public void StartBackground()
        {
            PlayCrowd(background, ref backgroundI, true);
        }

        public void StopBackground()
        {
            StopSound(backgroundI);
        }

        public void Stop()
        {
            StopSound(cheerI); StopSound(booI); StopSound(backgroundI); StopSound(countdownI);
        }

        // HUD calls this once per player view inside one Begin/End; the ticker is drawn once a frame.
        public void DrawFansTicker(SpriteBatch spriteBatch)
        {
            if (ticker == null || tickerDrawn) return;
            // Update resets the flag, so the second and later calls in the same frame draw
            // nothing.
            tickerDrawn = true;
            ticker.Draw(spriteBatch);
        }
    }
}
