using System;
using System.Collections.Generic;
using Creed_Arena;
using Creed_Arena.Challenges;
using Creed_Arena.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using XKeys = Microsoft.Xna.Framework.Input.Keys;

// The card collection's challenges (J4, J6, J10), each started as the player does: any key on the title demo,
// Enter on "Solo Tournament", then Enter on the selected card. Cards past the fourth are behind the trial check,
// so these tests turn the trial off themselves.
public class ChallengeTests
{
    static int reached;
    static object Field(object o, string n) { return o.GetType().GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o); }

    // Plays `cards` in turn in one game; `done` runs after every frame of a challenge and says when to leave it
    // (back to the cards as the pause menu's QUIT does). Every card is opened and the next one selected as a
    // saved run restores them (SetProgress).
    static TestArena Play(int[] cards, float speed, int budget, Func<TestArena, int, bool> done)
    {
        Guide.SimulateTrialMode = false;
        reached = 0;
        try
        {
            int step = 0, at = 0, start = 0;
            return TestArena.Play(g =>
            {
                Assert.True(g.Frame < budget, "card " + cards[reached] + " did not finish in time");
                if (step == 0 && g.Loading.Finished && g.Challenge is Attractor && g.Frame > 30) { step = 1; at = g.Frame + 1; }
                else if (step == 1 && g.Tap(XKeys.Enter, at) && g.InMenu) { step = 2; at = g.Frame + 10; }
                else if (step == 2 && g.Tap(XKeys.Enter, at) && !g.InMenu && g.CardCollection.Showing && g.Loading.Finished) step = 3;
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
                    g.Speed = speed;
                    if (!done(g, g.Frame - start)) return true;
                    if (++reached == cards.Length) return false;
                    g.Speed = 1;
                    g.CardCollection.Start(true);
                    step = 3;
                }
                return true;
            });
        }
        finally { Guide.SimulateTrialMode = true; }
    }

    // Plays one card until its challenge is finished, won or lost.
    static Challenge Finish(int card, Type family)
    {
        Challenge c = null;
        Play(new[] { card }, 8, 60 * 150, (g, f) => (c = g.Challenge).Finished);
        Assert.IsAssignableFrom(family, c);
        Assert.NotNull(c.Winner);
        return c;
    }

    [Fact]
    public void EveryCardLoadsAndPlaysWithoutAThrow()
    {
        var failed = new List<string>();
        for (int k = 0; k < 17; k++)
        {
            var cards = new List<int>();
            for (int i = k; i < 17; i++) cards.Add(i);
            try { Play(cards.ToArray(), 8, 60 * 150, (g, f) => f > 90); break; }
            catch (Exception e)
            {
                k += reached;
                var b = e.GetBaseException();
                failed.Add("card " + k + ": " + b.Message.Split('\n')[0] + " " + Array.Find(b.StackTrace.Split('\n'), l => l.Contains("Creed_Arena")));
            }
        }
        Assert.True(failed.Count == 0, string.Join("\n", failed));
    }

    [Fact]
    public void DeathmatchCargoEndsAtTheFragLimit() { Finish(6, typeof(Deathmatch)); }

    [Fact]
    public void SurvivalFort2EndsWonOrLost() { Finish(10, typeof(Survival)); }

    [Fact]
    public void PopularityPlatformsEndsAtTheFansTarget() { Finish(3, typeof(Popularity)); }

    [Fact]
    public void CollectKegs1EndsWhenAZoneHasItsKegs() { Finish(4, typeof(Collect)); }

    [Fact]
    public void TrainingStartsAndTheHumanRunsOnWASD()
    {
        // The first message box freezes the player until its OK is clicked (found where TutorialBoxes draws it).
        var pos = new Microsoft.Xna.Framework.Vector3[2];
        var ok = default(Microsoft.Xna.Framework.Vector2);
        Play(new[] { 0 }, 1, 60 * 60, (g, f) =>
        {
            Assert.IsType<Training>(g.Challenge);
            pos[f < 150 ? 0 : 1] = g.Players[0].Actor.Position;
            if (f == 120) ok = (Microsoft.Xna.Framework.Vector2)Field(Field(g.Challenge, "tuteBoxes"), "aButtonPos");
            if (f == 120) g.MouseTo((int)ok.X + 2, (int)ok.Y + 2);
            if (f == 124) g.MouseDown((int)ok.X + 2, (int)ok.Y + 2);
            if (f == 128) g.MouseUp((int)ok.X + 2, (int)ok.Y + 2);
            if (f == 150) g.KeyDown(XKeys.W);
            if (f == 300) g.KeyUp(XKeys.W);
            return f > 300;
        });
        Assert.True(Microsoft.Xna.Framework.Vector3.Distance(pos[0], pos[1]) > 2, "the human did not run");
    }
}
