/*
 * Adjusts a global difficulty Level, kept between 0.5 and 8, by how the local side is doing. Once
 * per timerInterval, while a started challenge has no winner, it computes a score that depends on
 * the mode and compares it with the previous one. Level rises when the score improves while ahead
 * and falls when it drops while behind.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endregion

namespace Creed_Arena {
    public class Difficulty {

        float timer;
        float timerInterval = 1000;

        public float Level = 1.0f;
        private const float minLevel = 0.5f;
        private const float maxLevel = 8.0f;

        private CreedArena game;

        float lastScore;
        float levelModifier;

        public Difficulty(CreedArena game) {
            this.game = game;
            Reset();
        }

        public void Reset() {
            this.Level = 1.0f;
            lastScore = 0.0f;
            timer = 0.0f;
            levelModifier = 0.0f;
        }

        /// <summary>
        /// The local side is team index 0, or player 0 (averaged with player 1 in two-player mode);
        /// the rival figure is the highest kill count among the others. For example, 5 team kills
        /// with handicap 0.8 against a best rival of 3 gives 1.
        /// </summary>
        float KillsScore(float handicap) {

            int maxOtherKills = 0;
            if (game.Challenge.TeamGame) {
                for (int i = 1; i < game.Challenge.TeamCount; i++) {
                    if (game.Challenge.TeamKills[i] > maxOtherKills) maxOtherKills = game.Challenge.TeamKills[i];
                }
            }
            else {
                for (int i = 1; i < game.Players.Count; i++) {
                    if (game.Players[i].Kills > maxOtherKills) maxOtherKills = game.Players[i].Kills;
                }
            }

            float score;
            if (game.Challenge.TeamGame) {
                score = (((float)game.Challenge.TeamKills[0]) * handicap) - maxOtherKills;
            }
            else {
                int killCount;
                if (game.TwoPlayer) killCount = (game.Players[0].Kills + game.Players[1].Kills) / 2;
                else killCount = game.Players[0].Kills;
                score = (((float)killCount) * handicap) - maxOtherKills;
            }

            return score;
        }

        /// <summary>
        /// Example: 4 kills and 3 deaths with handicap 0.5 give -1; two-player averages use integer
        /// division.
        /// </summary>
        float KillsDeathScore(float handicap) {
            int killCount, deathCount;
            if (game.TwoPlayer) {
                killCount = (game.Players[0].Kills + game.Players[1].Kills) / 2;
                deathCount = (game.Players[0].Deaths + game.Players[1].Deaths) / 2;
            }
            else {
                killCount = game.Players[0].Kills;
                deathCount = game.Players[0].Deaths;
            }
            float score = (((float)killCount) * handicap) - deathCount;
            return score;
        }

        public void Update(float dt) {
            if (game.Challenge.Winner != null) return;  // once a challenge is finished, leave the difficulty settings alone.
            if (!game.Challenge.Started) return;

            timer += dt;

            // Subtracting the interval keeps any remainder, so ticks stay on a 1000 grid.
            if (timer >= timerInterval) {
                timer -= timerInterval;

                float score;
                float levelModifierFactor = 0.04f;

                if (game.Challenge is Challenges.Survival) {

                    Challenges.Survival challenge = (Challenges.Survival)game.Challenge;
                    // The expected number of lives falls by 0.75 per round, so at round 4 the
                    // score is Lives - 1.
                    score = (float)challenge.Lives - (float)Math.Round((4f - (float)challenge.RoundNum * 0.75f));
                    levelModifierFactor = 0.02f;
                }
                else if (game.Challenge is Challenges.Popularity) {
                    // The teammate CPU's BaseDifficulty moves 5% per tick with the fan balance and
                    // is clamped to the same range; the score used for Level is then the
                    // kill/death score.
                    score = ((float)game.Crowds.Fans[0])*0.8f - ((float)game.Crowds.Fans[1]);
                    Players.CPUContestant cpuPlayer = game.Players[1] as Players.CPUContestant;
                    if (cpuPlayer != null) {
                        if (score > 0) cpuPlayer.BaseDifficulty *= 1.05f;
                        else if (score < 0) cpuPlayer.BaseDifficulty /= 1.05f;
                        if (cpuPlayer.BaseDifficulty > maxLevel) cpuPlayer.BaseDifficulty = maxLevel;
                        if (cpuPlayer.BaseDifficulty < minLevel) cpuPlayer.BaseDifficulty = minLevel;
                        System.Diagnostics.Debug.WriteLine("team mate diff: " + cpuPlayer.BaseDifficulty);
                    }
                    score = KillsDeathScore(0.5f);
                }
                else if (game.Challenge is Challenges.Collect) {
                    List<LevelParts.KegZone> zones = game.Scene.Level.KegZones;
                    int maxKegs = 0;
                    for (int i = 1; i < zones.Count; i++) {
                        if (zones[i].KegCount > maxKegs) maxKegs = zones[i].KegCount;
                    }
                    // Adding 0.5 makes a tie count as behind: 2 kegs each gives -0.5.
                    score = (float)zones[0].KegCount - (((float)maxKegs) + 0.5f);
                }
                else {
                    score = KillsScore(0.8f);
                }

                // change in scores since last tick.
                float deltaScore = score - lastScore;

                // A rise while ahead multiplies Level by 1.5 and sets a positive drift; a fall
                // while behind halves it and sets a negative drift; any other change clears the
                // drift. With no change the last drift stays, so Level keeps moving each tick.
                if (deltaScore != 0.0) {
                    if (deltaScore > 0) {
                        if (score > 0) {
                            levelModifier = levelModifierFactor;
                            Level *= 1.5f;
                        }
                        else levelModifier = 0.0f;
                    }
                    if (deltaScore < 0) {
                        if (score < 0) {
                            levelModifier = -levelModifierFactor;
                            Level /= 2.0f;
                        }
                        else levelModifier = 0.0f;
                    }
                    System.Diagnostics.Debug.WriteLine("SCORE DIF: " + deltaScore);
                }

                lastScore = score;

                // Example: Level 1 after a rise with factor 0.04 becomes 1.5, then 1.56 here.
                Level += Level * levelModifier;

                if (Level > maxLevel) Level = maxLevel;
                if (Level < minLevel) Level = minLevel;

                System.Diagnostics.Debug.WriteLine("difficulty " + Level);
            }
        }
    }
}
