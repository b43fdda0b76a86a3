/*
 * Builds and draws the end-of-match scoreboard. Initialize collects a ScoreItem for each CPU or
 * human player whose team is within the challenge's TeamCount. Draw copies the current team kill
 * and death totals into those items, sorts them and renders a centred panel over the blurred
 * scene, row by row from a computed start point, with an extra heading row per team in team games.
 * An OK button appears once the challenge has a winner, and Finished reports its state as
 * refreshed by Update; Initialize must run before Draw, which reads the items list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// Pairs a player with a snapshot of its team's kill and death totals, refreshed by Score.Draw
    /// before each sort.
    /// </summary>
    class ScoreItem
    {
        public int TeamKills;
        public int TeamDeaths;
        public Player Player;
        /// <summary>
        /// Orders the board by more team kills, then fewer team deaths, then the higher team
        /// number, then more personal kills, fewer deaths and finally name. Members of a team share
        /// team totals and team number, so they always end up adjacent, which the team headings in
        /// Draw rely on. Example: two teams both on 10 kills and 4 deaths sort team 3 before team
        /// 2.
        /// </summary>
        public static int CompareItem(ScoreItem a, ScoreItem b)
        {
            if (a.TeamKills > b.TeamKills) return -1;
            if (a.TeamKills < b.TeamKills) return 1;
            if (a.TeamDeaths < b.TeamDeaths) return -1;
            if (a.TeamDeaths > b.TeamDeaths) return 1;
            if (a.Player.Team > b.Player.Team) return -1;
            if (a.Player.Team < b.Player.Team) return 1;
            if (a.Player.Kills > b.Player.Kills) return -1;
            if (a.Player.Kills < b.Player.Kills) return 1;
            if (a.Player.Deaths < b.Player.Deaths) return -1;
            if (a.Player.Deaths > b.Player.Deaths) return 1;
            return String.Compare(a.Player.Name, b.Player.Name);
        }
    }
    public class Score
    {
        #region Fields

        CreedArena game;

        Texture2D blank;
        SpriteFont bodyFont;
        SpriteFont boldFont;
        int[] teamTotals;

        float itemHeight = 34;
        float scoreWidth = 504;
        Vector2 textOffset = new Vector2(2, 0);

        public bool Showing = false;
        List<ScoreItem> items;


        Button button;

        /// <summary>
        /// Reads the OK button's IsPressed; Update must call CheckPress for this to change.
        /// </summary>
        public bool Finished { get { return button.IsPressed; } }

        #endregion

        #region Initialization

        public Score(CreedArena game)
        {
            this.game = game;

            bodyFont = game.Content.Load<SpriteFont>("Fonts/digital");
            boldFont = game.Content.Load<SpriteFont>("Fonts/cardBody");
            blank = game.Content.Load<Texture2D>("textures/blank");

            button = new Button(game, "OK");
            teamTotals = new int[4];
        }

        /// <summary>
        /// Skips actors whose player is neither a CPU contestant nor a human player, and any whose
        /// team number exceeds TeamCount, so only those players get rows.
        /// </summary>
        public void Initialize()
        {
            items = new List<ScoreItem>();
            for (int i = 0; i < game.Scene.Actors.Count; i++)
            {
                Actor actor = game.Scene.Actors[i];
                if (!(actor.Player is Players.CPUContestant || actor.Player is Players.HumanPlayer)) continue;
                if (actor.Player.Team > game.Challenge.TeamCount)
                {
                    continue;
                }

                ScoreItem item = new ScoreItem();
                item.Player = actor.Player;
                items.Add(item);
            }
        }

        #endregion


        #region Updating

        public void Update()
        {
            button.CheckPress();
        }

        #endregion


        #region Drawing

        public void Draw()
        {
            if (!Showing) return;
            for (int i = 0; i < items.Count; i++)
            {
                // Team numbers are 1-based indexes into TeamKills; a player whose team is beyond
                // its length keeps whatever totals it had.
                if (items[i].Player.Team > game.Challenge.TeamKills.Length) continue;
                items[i].TeamKills = game.Challenge.TeamKills[items[i].Player.Team - 1];
                items[i].TeamDeaths = game.Challenge.TeamDeaths[items[i].Player.Team - 1];
            }
            items.Sort(ScoreItem.CompareItem);


            bool teams = game.Challenge.TeamGame;

            // Panel height is one row per player plus a header row, each itemHeight plus 2 pixels:
            // four players give 5 × 36 = 180. Team games add itemHeight plus 10 per team for the
            // headings.
            Vector2 totalSizeVector = new Vector2(scoreWidth, (items.Count + 1) * (itemHeight + 2));
            if (teams) totalSizeVector.Y += game.Challenge.TeamKills.Length * (itemHeight + 10);

            Vector2 startV = new Vector2((game.Width - totalSizeVector.X) / 2, (game.Height - totalSizeVector.Y) / 2);
            Rectangle backRect = new Rectangle((int)startV.X, (int)startV.Y, (int)totalSizeVector.X, (int)totalSizeVector.Y);

            Texture2D picture = game.CardCollection.BlurredScene();

            game.SpriteBatch.Begin();
            // Using the same rectangle as source and destination crops the blurred scene to the
            // panel's screen area, so the backdrop lines up with what lies behind it.
            game.SpriteBatch.Draw(picture, backRect, backRect, Color.White);

            if (game.Challenge.Winner != null)
            {
                // Draw the button
                button.Draw(new Vector2(startV.X + totalSizeVector.X - 60, startV.Y + totalSizeVector.Y + 3));
            }
            // The spaces in the heading strings line the KILLS and DEATHS labels up with the
            // columns DrawEntry places at 302 and 404.
            if (teams)
                DrawItem(startV, scoreWidth, "TEAMS                                 KILLS    DEATHS", new Color(30, 30, 30), false, true, false);
            else DrawItem(startV, scoreWidth, "PLAYERS                             KILLS    DEATHS", new Color(50, 50, 50), false, true, false);
            int team = 0;
            foreach (ScoreItem item in items)
            {
                // A team heading is drawn whenever the team number changes. Its colour is the team
                // colour scaled by 1.5 on a 0 to 1 scale; for example DarkRed's red of 139 becomes
                // about 0.81.
                if (teams && item.Player.Team != team)
                {
                    startV += new Vector2(0, itemHeight + 10);
                    Color color = GetTeamColor(item.Player);
                    color = new Color(color.R * 1.5f / 256, color.G * 1.5f / 256, color.B * 1.5f / 256);
                    DrawEntry(startV, item.Player.Actor.Name + "s", color, game.Challenge.TeamKills[item.Player.Team - 1], game.Challenge.TeamDeaths[item.Player.Team - 1], true, false);

                    team = item.Player.Team;
                }
                bool highlight = false;
                // The entry for the first of game.Players is drawn with an opaque background to
                // pick it out.
                if (item.Player == game.Players[0]) highlight = true;

                startV += new Vector2(0, itemHeight + 2);
                DrawEntry(startV, item.Player.Name, GetTeamColor(item.Player), item.Player.Kills, item.Player.Deaths, !teams, highlight);
            }

            game.SpriteBatch.End();
        }
        /// <summary>
        /// Chooses a colour by actor name; any name not listed stays white.
        /// </summary>
        private Color GetTeamColor(Player player)
        {
            Color teamColor = Color.White;
            string name = player.Actor.Name;
            if (name == "WildCat") teamColor = Color.DarkOrange;
            if (name == "Death Knight") teamColor = Color.DarkRed;
            if (name == "Kremlin") teamColor = Color.DarkGray;
            if (name == "Android") teamColor = Color.DarkCyan;

            return teamColor;
        }


        /// <summary>
        /// Lays out one row: a name cell 300 wide (indented 20 and narrowed to 280 for non-heading
        /// rows), then kills at x+302 and deaths at x+404, each 100 wide, filling the 504-pixel
        /// scoreWidth with 2-pixel gaps.
        /// </summary>
        private void DrawEntry(Vector2 pos, string name, Color color, int kills, int deaths, bool heading, bool noAlpha)
        {
            float nameWidth = 300;
            Vector2 namePos = pos;
            if (!heading)
            {
                nameWidth -= 20;
                namePos.X += 20;
            }
            DrawItem(namePos, nameWidth, name, color, false, heading, noAlpha);

            DrawItem(pos + new Vector2(302, 0), 100, kills.ToString(), color, true, heading, noAlpha);
            DrawItem(pos + new Vector2(404, 0), 100, deaths.ToString(), color, true, heading, noAlpha);
        }


        /// <summary>
        /// Draws a background block, then the text in white; with noAlpha the colour is used as is,
        /// otherwise at 0.4 alpha. Centred text is shifted by half the spare width; for example a
        /// 30-pixel number in a 100-wide cell starts 35 pixels in.
        /// </summary>
        private void DrawItem(Vector2 pos, float width, string text, Color color, bool center, bool bold, bool noAlpha)
        {
            SpriteFont font;
            if (bold) font = boldFont; else font = bodyFont;

            Rectangle backRect = new Rectangle((int)pos.X, (int)pos.Y, (int)width, (int)itemHeight);
            Color backColor;
            if (noAlpha) backColor = color;
            else backColor = new Color(color, 0.4f);
            game.SpriteBatch.Draw(blank, backRect, backColor);

            if (!center)
                game.SpriteBatch.DrawString(font, text, pos + textOffset, Color.White);
            else
            {
                Vector2 textSize = bodyFont.MeasureString(text);
                Vector2 textPos = pos + new Vector2((width - textSize.X) / 2, textOffset.Y);
                game.SpriteBatch.DrawString(font, text, textPos, Color.White);
            }
        }
        #endregion
    }
}
