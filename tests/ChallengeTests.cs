using System;
using System.Collections.Generic;
using System.Linq;
using Creed_Arena;
using Creed_Arena.Challenges;
using Creed_Arena.Guns;
using Creed_Arena.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using XKeys = Microsoft.Xna.Framework.Input.Keys;
using Dummy = Creed_Arena.Actors.Dummy;
using static Steps;

// The card collection's challenges (J4, J6, J10), each started as the player does: any key on the title demo,
// Enter on "Solo Tournament", then Enter on the selected card. Cards past the fourth are behind the trial check,
// so these tests turn the trial off themselves.
public class ChallengeTests
{
    static int reached;
    static string note = "";

    // Plays `cards` in turn in one game; `done` runs after every frame of a challenge and says when to leave it
    // (back to the cards as the pause menu's QUIT does). Every card is opened and the next one selected as a
    // saved run restores them (SetProgress).
    static TestArena Play(int[] cards, float speed, int budget, Func<TestArena, int, bool> done)
    {
        Guide.SimulateTrialMode = false;
        reached = 0;
        held.Clear(); left = false;
        try
        {
            var toCards = ToCards();
            int next = 0, step = 3, at = 0, start = 0;
            return TestArena.Play(g =>
            {
                Assert.True(g.Frame < budget, "card " + cards[reached] + " did not finish in time" + note);
                if (next < toCards.Length) { while (next < toCards.Length && toCards[next](g)) next++; }
                else if (step == 3)
                {
                    var data = new ProgressData { Unlocked = 17, Selected = cards[reached], Level = g.Difficulty.Level };
                    for (int i = 0; i < 17; i++) data.Challenges.Add(new ChallengeData { Status = "AVAILABLE" });
                    g.CardCollection.SetProgress(data);
                    step = 4; at = g.Frame + 20;
                }
                else if (step == 4 && g.Tap(XKeys.Enter, at) && g.CardCollection.NeedScene) { step = 5; start = g.Frame; }
                else if (step == 5)
                {
                    if (!g.Challenge.Finished) g.Speed = speed;
                    if (!done(g, g.Frame - start)) return true;
                    if (++reached == cards.Length) return false;
                    g.Speed = 1;
                    g.CardCollection.Start(true);
                    step = 3;
                }
                return true;
            });
        }
        finally { Guide.SimulateTrialMode = true; note = ""; }
    }

    // Plays one card until its challenge is finished, won or lost, with the human fighting.
    static Challenge Finish(int card, Type family, out TestArena game)
    {
        Challenge c = null;
        game = Play(new[] { card }, 8, 60 * 150, (g, f) => { Fight(g, f); return (c = g.Challenge).Finished; });
        Assert.IsAssignableFrom(family, c);
        Assert.NotNull(c.Winner);
        return c;
    }

    // The cards the tests below do not play to a finish; after a throw the run goes on from the next card.
    [Fact]
    public void EveryOtherCardLoadsAndPlaysWithoutAThrow()
    {
        var failed = new List<string>();
        var cards = Enumerable.Range(0, 17).Except(new[] { 0, 3, 4, 6, 13 }).ToList();
        while (cards.Count > 0)
        {
            try { Play(cards.ToArray(), 8, 60 * 150, (g, f) => f > 60); break; }
            catch (Exception e)
            {
                var b = e.GetBaseException();
                failed.Add("card " + cards[reached] + ": " + b.Message.Split('\n')[0] + " " + Array.Find(b.StackTrace.Split('\n'), l => l.Contains("Creed_Arena")));
                cards.RemoveRange(0, reached + 1);
            }
        }
        Assert.True(failed.Count == 0, string.Join("\n", failed));
    }

    // After a finish the OK of the score table (deathmatch) and then the chart's are clicked as the player does (J8,
    // J9); the chart takes the fans in a second after it opens, and its OK is clicked once they are in. True once the
    // game is back on the cards.
    static int click;
    static bool ClickThroughTables(TestArena g)
    {
        if (!g.CardCollection.NeedScene) return true;
        Hold(g);
        var table = (bool)Field(g.CardCollection, "drawChart") ? Field(g.CardCollection, "chart") : g.Score;
        if (table != g.Score && !(bool)Field(table, "updating")) return false;
        var ok = (Rectangle)Field(Field(table, "button"), "shape");
        ClickAt(g, ok.Center.X, ok.Center.Y);
        return false;
    }

    // Clicks at (x, y) every few frames, as a player does until the button answers.
    static void ClickAt(TestArena g, float x, float y)
    {
        if (++click % 8 == 0) To(g, x, y);
        Left(g, click % 8 == 2);
    }

    [Fact]
    public void DeathmatchCargoEndsAtTheFragLimitWithTheScoreTableThenTheChart()
    {
        Challenge c = null;
        bool table = false;
        Play(new[] { 6 }, 8, 60 * 150, (g, f) =>
        {
            if (!(c = g.Challenge).Finished) { Fight(g, f); return false; }
            table |= g.Score.Showing;
            return ClickThroughTables(g);
        });
        Assert.IsType<Cargo>(c);
        Assert.True(c.TeamKills[c.Winner.Team - 1] >= 25 && table);
    }

    [Fact]
    public void SurvivalTF3IsWonInTheLastRoundOrLostWithTheLives()
    {
        TestArena g;
        var c = (Survival)Finish(13, typeof(Survival), out g);
        Assert.Equal(c.Winner.Team == g.Players[0].Team, c.LastRound && c.Lives > 0);
    }

    // The human's fans go onto the ranking chart and the game is back on the cards.
    [Fact]
    public void PopularityPlatformsEndsAtTheFansTargetAndTheFansReachTheChart()
    {
        Challenge c = null;
        int before = -1, fans = 0, winnerFans = 0;
        var game = Play(new[] { 3 }, 8, 60 * 150, (g, f) =>
        {
            if (before < 0) before = g.Chart.FindItem(g.Players[0].Name).wantedSupporters;
            if (!(c = g.Challenge).Finished) { Fight(g, f); return false; }
            if (g.CardCollection.NeedScene) { fans = g.Crowds.Fans[0]; winnerFans = g.Crowds.Fans[g.Players.IndexOf(c.Winner)]; }
            return ClickThroughTables(g);
        });
        Assert.IsType<Platforms>(c);
        Assert.True(winnerFans >= 5000 && fans > 0);
        var item = game.Chart.FindItem(game.Players[0].Name);
        Assert.Equal(before + fans, item.wantedSupporters);
        Assert.Equal(item.wantedSupporters, item.supporters);
    }

    [Fact]
    public void CollectKegs1EndsWhenAZoneHasItsKegs()
    {
        TestArena g;
        var c = Finish(4, typeof(Collect), out g);
        Assert.True(g.Scene.Level.KegZones[c.Winner.Team - 1].KegCount >= 3);
    }

    // The keys and left button held now; Hold and Left send events only for changes.
    static readonly HashSet<XKeys> held = new HashSet<XKeys>();
    static bool left;
    static void Hold(TestArena g, params XKeys[] keys)
    {
        foreach (var k in new[] { XKeys.W, XKeys.A, XKeys.S, XKeys.D })
            if (keys.Contains(k) ? held.Add(k) : held.Remove(k)) { if (keys.Contains(k)) g.KeyDown(k); else g.KeyUp(k); }
    }
    static int px, py;
    static void To(TestArena g, float x, float y) { g.MouseTo(px = (int)x, py = (int)y); }
    static void Left(TestArena g, bool down) { if (left != down) { if (down) g.MouseDown(px, py); else g.MouseUp(px, py); left = down; } }
    static void Right(TestArena g, bool down)
    {
        if (down) g.MouseDown(px, py, System.Windows.Forms.MouseButtons.Right); else g.MouseUp(px, py, System.Windows.Forms.MouseButtons.Right);
    }

    // Top-down play: the pointer on `aim`, and the keys that run toward `to` as it lies on the screen until within
    // `near`; held against something for half a second, the keys turn a quarter to slide round it. Gives the distance.
    static Vector3 last;
    static int stuck;
    static float Steer(TestArena g, Vector3 to, Vector3 aim, float near)
    {
        var me = g.Players[0].Actor.Position;
        var s = g.HUD.ScreenPos(to, 0) - g.HUD.ScreenPos(me, 0);
        var a = g.HUD.ScreenPos(aim + Vector3.Up, 0);
        To(g, a.X, a.Y);
        float d = new Vector2(to.X - me.X, to.Z - me.Z).Length();
        var keys = new List<XKeys>();
        if (d > near && s.X > 15) keys.Add(XKeys.D);
        if (d > near && s.X < -15) keys.Add(XKeys.A);
        if (d > near && s.Y > 15) keys.Add(XKeys.S);
        if (d > near && s.Y < -15) keys.Add(XKeys.W);
        stuck = keys.Count > 0 && Vector3.Distance(me, last) < 0.01f || stuck > 30 ? (stuck + 1) % 60 : 0;
        last = me;
        if (stuck > 30) keys = keys.Select(k => k == XKeys.W ? XKeys.D : k == XKeys.D ? XKeys.S : k == XKeys.S ? XKeys.A : XKeys.W).ToList();
        Hold(g, keys.ToArray());
        return d;
    }

    // The human fights as a player does, top-down: the right button leaves the over-the-shoulder view, then the
    // pointer follows the nearest enemy, the keys run toward it (up to it with a melee weapon) and the left button fires.
    static void Fight(TestArena g, int f)
    {
        var me = g.Players[0].Actor;
        Right(g, g.CameraControllers[0].CamAim && f % 20 < 3);
        var foe = g.Scene.Actors.Where(a => !a.Dead && a.Player.Team != g.Players[0].Team).OrderBy(a => Vector3.Distance(a.Position, me.Position)).FirstOrDefault();
        bool play = foe != null && !me.Dead && g.Challenge.Started && !g.Challenge.Finished && !g.CameraControllers[0].CamAim;
        bool melee = me.Gun is Melee;
        float d = play ? Steer(g, foe.Position, foe.Position, melee ? 1.5f : 8) : 0;
        if (!play) Hold(g);
        Left(g, play && f % 30 < 20 && (!melee || d < 2.1f));
    }

    [Fact]
    public void TrainingIsPlayedThroughToTheCards()
    {
        var center = new Vector3(34, 0, 0);
        var stages = new List<string>();
        string viaStage = null;
        var game = Play(new[] { 0 }, 3, 60 * 60, (g, f) =>
        {
            if (stages.Contains("Finished") && g.CardCollection.Showing) return true;
            var boxes = Field(g.Challenge, "tuteBoxes");
            string stage = Field(g.Challenge, "stage").ToString();
            if (!stages.Contains(stage)) stages.Add(stage);
            note = ": " + string.Join(",", stages);
            var me = g.Players[0].Actor;
            var dummy = g.Scene.Actors.OfType<Dummy>().FirstOrDefault(d => !(stage == "Melee" ? d.Meleed : d.Shot));
            if (((bool[])Field(boxes, "showingBox"))[0])
            {
                // A message: its OK is clicked (found where TutorialBoxes draws it).
                Hold(g);
                var ok = (Vector2)Field(boxes, "aButtonPos");
                ClickAt(g, ok.X + 4, ok.Y + 4);
                return false;
            }
            bool shoot = false;
            // The right button switches to over the shoulder for the two view stages, and back to top-down after.
            Right(g, g.CameraControllers[0].CamAim != stage.StartsWith("ChangeView") && f % 20 < 3);
            if (stage == "Run") Hold(g, XKeys.W);
            else if (stage == "Jump") { if (Steer(g, center + new Vector3(-8, 0, 5), center, 1) < 1) { g.KeyDown(XKeys.Space); g.KeyUp(XKeys.Space); } }
            else if (stage == "Aim") Steer(g, center + new Vector3(f % 240 < 120 ? 6 : -6, 0, 0), center + Vector3.UnitZ * 9, 1);
            else if (stage == "ChangeView2" && dummy != null)
            {
                // Over the shoulder the mouse turns the gladiator and tilts the aim: the pointer goes off the window's middle
                // by the turn wanted, and by the tilt back to level.
                var to = dummy.Position - me.Position;
                float turn = MathHelper.WrapAngle(me.Rotation - (float)Math.Atan2(to.X, to.Z));
                float k = g.DT * g.Speed / 1000 * g.Options.MouseSensitivity * 0.5f, up = g.CameraControllers[0].VerticalAim;
                To(g, g.Width / 2 + MathHelper.Clamp(turn / k, -300, 300), g.Height / 2 - MathHelper.Clamp(up / (k * 0.5f * g.Options.InvertY), -300, 300));
                Hold(g); shoot = Math.Abs(turn) < 0.1f;
            }
            else if (dummy != null && stage != "Finished")
            {
                // For the shotgun and plasma cannon stages the gladiator first runs over that gun where it lies; then it aims
                // at a dummy not yet hit (shot, or meleed from close by) and fires.
                var want = stage == "GetWeapon" ? typeof(Shotgun) : stage == "Plasma2" ? typeof(PlasmaCannon) : null;
                var lying = want == null || want.IsInstanceOfType(me.Gun) ? null : g.Scene.Guns.First(x => want.IsInstanceOfType(x) && x.Owner == null);
                Vector3? gun = null;
                if (lying != null)
                {
                    // Round the dummies' north side, then come from the gun's north-west, away from guns dropped beside it.
                    var via = me.Position.X > 36 && me.Position.Z < 8 ? center + new Vector3(0, 0, 9) : lying.Position + new Vector3(-2, -lying.Position.Y, 2);
                    if (viaStage != stage && new Vector2(via.X - me.Position.X, via.Z - me.Position.Z).Length() < 0.7f && me.Position.X < 36) viaStage = stage;
                    gun = viaStage == stage ? lying.Position + new Vector3(0.5f, 0, -0.5f) : via;
                }
                bool melee = stage == "Melee";
                float d = Steer(g, gun ?? dummy.Position, dummy.Position, gun != null ? 0.2f : melee ? 1.5f : 8);
                shoot = gun == null && d < (melee ? 2.1f : 8) && f % 30 < 20;
            }
            else Hold(g);
            Left(g, shoot);
            return false;
        });
        Assert.True(game.CardCollection.Showing && stages.Last() == "Finished", "training stopped at " + string.Join(",", stages));
        Assert.Equal("COMPLETED", ((List<ChallengeCard>)Field(game.CardCollection, "cards"))[0].Status);
    }
}
