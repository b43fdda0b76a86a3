/*
 * Plays the game through its screens the way a player would. Steps builds small per-frame
 * predicates (key taps, mouse clicks, waits and state checks) and Run advances through them in
 * order, several in one frame when they are already true, failing after 2700 frames. Tests chain
 * these from the title demo into the main menu, the card collection and the Training challenge,
 * and read private fields by reflection where a screen keeps its positions to itself. Save files
 * for the fixed player name are deleted around the tests that use them, and the options file is
 * backed up and restored around the tests that change it. ScreenRuleTests checks single objects:
 * per-selector key presses, a failing load and the aim under the pointer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Creed_Arena;
using Creed_Arena.Challenges;
using Creed_Arena.Menus;
using Creed_Arena.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Xunit;
using Step = System.Func<TestArena, bool>;

// Steps played in order: each runs every frame until it says it is done; a run stuck past its budget fails.
static class Steps
{
    public static TestArena Run(params Step[] steps)
    {
        // i lives in the closure across frames, and the exception names it so a failure shows
        // which step was stuck.
        int i = 0;
        // Steps that are already done all pass in the same frame; the first one that returns false
        // stops the loop until the next frame.
        return TestArena.Play(g =>
        {
            // 60 * 45 = 2700 frames.
            if (g.Frame > 60 * 45) throw new Exception("stuck at step " + i);
            while (i < steps.Length && steps[i](g)) i++;
            return i < steps.Length;
        });
    }
    /// <summary>
    /// at holds the frame this step first ran in, and Tap works from it. Each Step made here keeps
    /// its own at, so using one instance twice in a run would reuse the old frame.
    /// </summary>
    public static Step Press(Keys k) { int at = -1; return g => { if (at < 0) at = g.Frame; return g.Tap(k, at); }; }
    public static Step Click(Func<TestArena, Point> where)
    {
        // The point is worked out once, on the first frame, so the press and the release happen at
        // the same place.
        int at = -1; Point p = Point.Zero;
        return g =>
        {
            // Move and press on the first frame, release three frames later, and finish only after
            // frame at + 5, which gives the screen time to react to the release.
            if (at < 0) { at = g.Frame; p = where(g); g.MouseTo(p.X, p.Y); g.MouseDown(p.X, p.Y); }
            if (g.Frame == at + 3) g.MouseUp(p.X, p.Y);
            return g.Frame > at + 5;
        };
    }
    /// <summary>
    /// Runs its action once and finishes in the same frame, so the next step can run straight
    /// after.
    /// </summary>
    public static Step Do(Action<TestArena> a) { return g => { a(g); return true; }; }
    /// <summary>
    /// Done n frames after it first ran; Wait(0) passes at once.
    /// </summary>
    public static Step Wait(int frames) { int at = -1; return g => { if (at < 0) at = g.Frame; return g.Frame >= at + frames; }; }
    /// <summary>
    /// Loading must be over, the intro gone, the title demo running and the frame above 40.
    /// </summary>
    public static readonly Step Title = g => g.Loading.Finished && !(g.Loading is SafariIntro) && g.Challenge is Attractor && g.Frame > 40;
    public static readonly Step Menu = g => g.InMenu && g.Menu.Visible;
    public static readonly Step Cards = g => !g.InMenu && g.CardCollection.Showing && g.Loading.Finished;
    /// <summary>
    /// From the title, Enter opens the menu; after 5 frames a second Enter chooses the current
    /// entry, then the step waits for the cards and 20 more frames.
    /// </summary>
    public static Step[] ToCards() { return new[] { Title, Press(Keys.Enter), Menu, Wait(5), Press(Keys.Enter), Cards, Wait(20) }; }

    // Card 0 started, and the tutorial's first message closed with its OK button.
    public static Step[] Training()
    {
        // Read again on each call, since the challenge object changes once Training starts.
        Func<TestArena, object> boxes = g => Field(g.Challenge, "tuteBoxes");
        // After Training's scene has loaded, waits for the private showingBox[0] flag, clicks 10
        // px inside the box's OK button position, then waits for the flag to clear.
        return Concat(ToCards(), Press(Keys.Enter), g => g.Challenge is Training && g.CardCollection.NeedScene && g.Loading.Finished,
            g => ((bool[])Field(boxes(g), "showingBox"))[0], Wait(20),
            Click(g => { var v = (Vector2)Field(boxes(g), "aButtonPos"); return new Point((int)v.X + 10, (int)v.Y + 10); }),
            g => !((bool[])Field(boxes(g), "showingBox"))[0], Wait(30));
    }
    /// <summary>
    /// Reads a private instance field by name; with a wrong name GetField returns null and the
    /// GetValue call throws NullReferenceException.
    /// </summary>
    public static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

    public static string Dir { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Creed Arena\\"; } }
    public const string Player = "Apocalypse 5";
    /// <summary>
    /// The name is built from Player and kind, so SaveFile("chart") ends in "_102_solo_chart.sav".
    /// </summary>
    public static string SaveFile(string kind) { return Path.Combine(Dir, Player + "_102_solo_" + kind + ".sav"); }
    /// <summary>
    /// File.Delete raises no error for a file that is already gone when its folder exists, so Clean
    /// can run before anything was saved.
    /// </summary>
    public static void Clean() { File.Delete(SaveFile("progress")); File.Delete(SaveFile("chart")); }
    /// <summary>
    /// Lets fixed sequences such as ToCards be followed by further steps given as a params list.
    /// </summary>
    public static Step[] Concat(Step[] a, params Step[] b) { var r = new Step[a.Length + b.Length]; a.CopyTo(r, 0); b.CopyTo(r, a.Length); return r; }
}

[Collection("Game")]
public class ScreenTests
{
    /// <summary>
    /// Index of the card the collection currently has selected.
    /// </summary>
    static int Selected(TestArena g) { return g.CardCollection.GetProgress().Selected; }

    [Fact]
    public void AKeyOnTheTitleOpensTheMainMenu()
    {
        // Space, and not only Enter, must open the menu from the title.
        Steps.Run(Steps.Title, Steps.Press(Keys.Space), Steps.Menu);
    }

    [Fact]
    public void SoloTournamentShowsTheCardsAndALockedCardDoesNotStart()
    {
        // With the player's saves deleted, the cards open on card 0.
        Steps.Clean();
        // Holds the challenge running on the cards, so Enter on locked card 2 can be shown to
        // start nothing new: the same challenge, no purchase screen, the cards still showing and
        // no supporters on the chart.
        Challenge title = null;
        // The title demo's gladiators win fans first; a new player still starts the tournament with none.
        Steps.Run(Steps.Concat(new Step[] { Steps.Title, g => { g.Speed = 8; return g.Crowds.Fans[0] > 0; }, Steps.Do(g => g.Speed = 1) },
            Steps.Concat(Steps.ToCards(), Steps.Do(g => { title = g.Challenge; Assert.Equal(0, Selected(g)); }),
            Steps.Press(Keys.Right), Steps.Press(Keys.Right), Steps.Do(g => Assert.Equal(2, Selected(g))),
            Steps.Press(Keys.Enter), Steps.Wait(60),
            Steps.Do(g => { Assert.Same(title, g.Challenge); Assert.False(g.PurchaseScreen.Visible); Assert.True(g.CardCollection.Showing); Assert.Equal(0, g.Chart.PlayerSupporters(0)); }))));
    }

    [Fact]
    public void EscapeOnTheCardsGoesBackToTheTitle()
    {
        // With no saves, Escape on the cards must load a new title demo, a different Attractor
        // from the one before, with the cards needing a scene again and no menu open.
        Steps.Clean();
        Challenge old = null;
        Steps.Run(Steps.Concat(Steps.ToCards(), Steps.Do(g => old = g.Challenge), Steps.Press(Keys.Escape),
            g => g.Loading.Finished && g.Challenge is Attractor && g.Challenge != old && g.CardCollection.NeedScene && !g.InMenu));
    }

    // The card's in-game strip: QUIT, OPTIONS, BACK in thirds below y + 462.
    static Point Strip(TestArena g, float third) { var c = g.InGameMenu.Card.CardShape; return new Point(c.X + (int)(c.Width * third), c.Y + 480); }

    [Fact]
    public void EscapeInAChallengePausesAndQuitReturnsToTheCards()
    {
        // Third 0.83 falls in BACK and 0.15 in QUIT. Escape then BACK resumes the challenge; 10
        // frames later, Escape then QUIT must close the challenge and show the cards with no scene
        // needed.
        Steps.Clean();
        Steps.Run(Steps.Concat(Steps.Training(),
            Steps.Press(Keys.Escape), g => g.InGameMenu.Showing, Steps.Click(g => Strip(g, 0.83f)), g => !g.InGameMenu.Showing,
            Steps.Wait(10), Steps.Press(Keys.Escape), g => g.InGameMenu.Showing, Steps.Click(g => Strip(g, 0.15f)),
            g => !g.InGameMenu.Showing && !g.CardCollection.NeedScene && g.CardCollection.Showing));
    }

    [Fact]
    public void OptionsChangedAreSavedAndReadBack()
    {
        // The test saves over the player's options file, so its bytes are kept here and put back
        // in finally.
        string file = Steps.Dir + "options.dat";
        // null records that no file existed, so finally deletes the test's file instead of
        // restoring one.
        byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try
        {
            HelpOptions options = null;
            string[] before = null;
            // Sound Volume is the third row; its left arrow sits 400 px into the row (HelpOptions.Draw).
            Func<TestArena, Point> soundLeft = g => new Point((g.Width - 640) / 2 + 435, (g.Height - 490) / 2 + 75 + 2 * 40 + 8);
            // Volume 0.5 and full screen are set in code first, so the saved file starts from
            // known values; Down then Enter opens the options screen from the menu.
            Steps.Run(Steps.Title, Steps.Press(Keys.Enter), Steps.Menu, Steps.Do(g => { g.Options.SoundVolume = 0.5f; g.Options.FullScreen = true; options = g.Menu.HelpOptions; }),
                Steps.Wait(5), Steps.Press(Keys.Down), Steps.Press(Keys.Enter), g => options.Showing, Steps.Wait(30),
                Steps.Do(g => { g.Options.Save(); before = File.ReadAllLines(file); }), Steps.Click(soundLeft), Steps.Do(g => Assert.Equal(0.4f, g.Options.SoundVolume)), Steps.Press(Keys.Escape), g => !options.Showing);
            // A new Options must read 0.4 back from the file, so the click was saved and not only
            // applied.
            Assert.Equal(0.4f, new Options(800, 600).SoundVolume);
            // The click, on the arrow's upper part, changes no other row (Sound Volume is the file's second line).
            Assert.Equal(before.Where((line, i) => i != 1), File.ReadAllLines(file).Where((line, i) => i != 1));
        }
        finally { if (saved != null) File.WriteAllBytes(file, saved); else File.Delete(file); }
    }

    [Fact]
    public void HowToPlayOpensAndEscapeClosesIt()
    {
        // The menu keeps its how-to-play screen private, so it is read by reflection on each
        // check.
        Func<TestArena, bool> showing = g => ((HowToPlay)Steps.Field(g.Menu, "howToPlay")).Showing;
        // Down twice then Enter opens it; Escape must close it and leave the menu visible.
        Steps.Run(Steps.Title, Steps.Press(Keys.Enter), Steps.Menu, Steps.Wait(5), Steps.Press(Keys.Down), Steps.Press(Keys.Down),
            Steps.Press(Keys.Enter), showing, Steps.Press(Keys.Escape), g => !showing(g) && g.Menu.Visible);
    }

    [Fact]
    public void ACardPastTheFourthOpensThePurchaseScreenInTrial()
    {
        // A profile with six cards unlocked and card 4 selected, 17 cards in all, of which the
        // first six are available.
        var data = new ProgressData { Unlocked = 6, Selected = 4, Level = 1 };
        for (int i = 0; i < 17; i++) data.Challenges.Add(new ChallengeData { Status = i < 6 ? "AVAILABLE" : "LOCKED" });
        Steps.Clean();
        // Written as XML to the progress file before the game starts, so the cards open on it.
        using (var stream = File.Open(Steps.SaveFile("progress"), FileMode.Create)) new XmlSerializer(typeof(ProgressData)).Serialize(stream, data);
        // finally puts trial mode back on and deletes the profile even when a step fails, so later
        // tests start in trial mode with no saves.
        try
        {
            // In trial mode, Enter on card 4 must show the purchase screen and keep the title demo
            // running; once trial mode is off the screen must hide, and Enter then starts Kegs1.
            Steps.Run(Steps.Concat(Steps.ToCards(), Steps.Do(g => Assert.Equal(4, Selected(g))), Steps.Press(Keys.Enter),
                g => g.PurchaseScreen.Visible, Steps.Wait(30), Steps.Do(g => Assert.IsType<Attractor>(g.Challenge)),
                Steps.Do(g => Guide.SimulateTrialMode = false), g => !g.PurchaseScreen.Visible,
                Steps.Press(Keys.Enter), g => g.Challenge is Kegs1));
        }
        finally { Guide.SimulateTrialMode = true; Steps.Clean(); }
    }

    [Fact]
    public void ExitEndsTheGame()
    {
        // The last step never finishes, so Run returns only when Down three times then Enter ends
        // the game; otherwise the frame limit throws.
        Steps.Run(Steps.Title, Steps.Press(Keys.Enter), Steps.Menu, Steps.Wait(5), Steps.Press(Keys.Down), Steps.Press(Keys.Down),
            Steps.Press(Keys.Down), Steps.Press(Keys.Enter), g => false);
    }

    [Fact]
    public void ProgressAndChartAreSavedAndReadBackForThePlayer()
    {
        Steps.Clean();
        try
        {
            Steps.Run(Steps.Concat(Steps.ToCards(), Steps.Do(g =>
            {
                var data = g.CardCollection.GetProgress();
                // Card 2 completed with 700 supporters won, four cards unlocked and card 3
                // selected.
                data.Challenges[2].Status = "COMPLETED"; data.Challenges[2].SupportersWon = 700; data.Unlocked = 4; data.Selected = 3;
                g.CardCollection.SetProgress(data);
                var me = g.Chart.FindItem(Steps.Player); me.supporters = me.wantedSupporters = 700;
                // Saving must write both the progress file and the chart file.
                g.CardCollection.SaveProgress();
                Assert.True(File.Exists(Steps.SaveFile("progress")) && File.Exists(Steps.SaveFile("chart")));
                // As InitGameAction and MainMenu.Update read them at the next start.
                g.CardCollection.Initialize();
                g.Storage.StorageOperation(StorageClass.Operation.LoadProgress);
                g.Chart.Initialize();
                g.Chart.AddPlayer(Steps.Player);
                // Everything set above must survive the round trip through the files.
                data = g.CardCollection.GetProgress();
                Assert.Equal("COMPLETED", data.Challenges[2].Status); Assert.Equal(700, data.Challenges[2].SupportersWon);
                Assert.Equal(4, data.Unlocked); Assert.Equal(3, data.Selected);
                Assert.Equal(700, (int)g.Chart.FindItem(Steps.Player).supporters);

                // A chart file that can't be read starts a new chart, as a missing one does.
                File.WriteAllText(Steps.SaveFile("chart"), "<ChartData><Items><Ite");
                g.Chart.Initialize();
                g.Chart.AddPlayer(Steps.Player);
                // GetContestants must still return non-null names for two Kremlin contestants
                // after the broken file was read.
                Assert.All(g.Chart.GetContestants(ChartItem.Type.Kremlin, 2), name => Assert.NotNull(name));
            })));
        }
        finally { Steps.Clean(); }
    }

    [Fact]
    public void AFailedScreenModeIsReportedAndTheGameRestartsAtTheSafeResolution()
    {
        string options = Steps.Dir + "options.dat", retry = Steps.Dir + "retry.dat", report = Steps.Dir + "ErrorReport.txt";
        byte[] saved = File.Exists(options) ? File.ReadAllBytes(options) : null;
        // Saves a 4000x3000 full-screen mode and deletes retry.dat before the run.
        new Options(800, 600) { Resolution = new Point(4000, 3000), FullScreen = true }.Save();
        File.Delete(retry);
        // Program.Run as Main calls it: each message box is closed as the player would, then the restarted game's window
        // once its title has loaded (closed while loading, the game fails in Dispose and restarts once more).
        var closed = new System.Collections.Generic.List<string>();
        // Each tick closes the first open form titled Attention. ticks counts the forms looked at
        // without finding one, and once it passes 60 the next form is closed whatever its title.
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        int ticks = 0;
        timer.Tick += delegate
        {
            foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                if (f.Text == "Attention" || ++ticks > 60) { closed.Add(f.Text); f.Close(); break; }
        };
        try
        {
            timer.Start();
            Program.Run();
            // The error report must name the failed mode; exactly two Attention boxes and then one
            // more window are closed, and retry.dat is gone afterwards.
            Assert.Contains("4000x3000", File.ReadAllText(report));
            Assert.Equal(new[] { "Attention", "Attention" }, closed.GetRange(0, 2));
            Assert.Equal(3, closed.Count);
            Assert.False(File.Exists(retry));
        }
        finally
        {
            // Dispose stops the timer, and the options file is restored or deleted as in the
            // options test.
            timer.Dispose(); File.Delete(retry);
            if (saved != null) File.WriteAllBytes(options, saved); else File.Delete(options);
        }
    }
}

[Collection("Game")]
public class ScreenRuleTests
{
    [Fact]
    public void EachSelectorSeesAPressOnceOnItsOwn()
    {
        // A game object that is never run, holding the keyboard state the selectors read.
        var game = new CreedArena();
        SelectorControl a = new SelectorControl(game), b = new SelectorControl(game);
        // Each selector keeps its own previous state: a sees Enter once and not again while it is
        // held, b on its first update still sees it, and a release followed by a new press makes a
        // see it again.
        game.KeyboardState = new KeyboardState(Keys.Enter);
        a.UpdateControls();
        Assert.True(a.JustPressed(Keys.Enter));
        a.UpdateControls();
        Assert.False(a.JustPressed(Keys.Enter));
        b.UpdateControls();
        Assert.True(b.JustPressed(Keys.Enter));
        game.KeyboardState = new KeyboardState();
        a.UpdateControls();
        game.KeyboardState = new KeyboardState(Keys.Enter);
        a.UpdateControls();
        Assert.True(a.JustPressed(Keys.Enter));
    }

    [Fact]
    public void ALoadThatThrowsMakesFinishedThrow()
    {
        // A new Loading with nothing started reports finished.
        var loading = new Loading(new CreedArena());
        Assert.True(loading.Finished);
        // The load runs in the background, and waiting on Finished must rethrow its IOException
        // wrapped in InvalidOperationException instead of spinning forever.
        loading.Start(() => { throw new IOException("disk"); });
        var e = Assert.Throws<InvalidOperationException>(() => { while (!loading.Finished) Thread.Sleep(1); });
        Assert.IsType<IOException>(e.InnerException);
    }

    [Fact]
    public void TheAimUnderThePointerIsNeverNaN()
    {
        // With no saves, Training starts from card 0.
        Steps.Clean();
        int checkedFrames = 0;
        Step aim = g =>
        {
            // The human player's actor, looked up again each frame.
            var actor = g.Players.Find(p => p is Creed_Arena.Players.HumanPlayer).Actor;
            Vector3 dir = g.MousePointer.TargetDir;
            Assert.False(float.IsNaN(dir.X) || float.IsNaN(dir.Y) || float.IsNaN(dir.Z));
            // Only frames where the target is drawn count; the step ends on the 21st such frame.
            if (g.MousePointer.DrawTarget) checkedFrames++;
            // Alternately right on the actor (no direction) and beside it.
            Vector3 s = g.Cameras[0].Viewport.Project(actor.GunPos, g.Cameras[0].Projection, g.Cameras[0].View, Matrix.Identity);
            // On odd frames the pointer goes 40 px right of the gun's projected screen position,
            // on even frames right onto it.
            g.MouseTo((int)s.X + (g.Frame % 2) * 40, (int)s.Y);
            return checkedFrames > 20;
        };
        // CamAim is turned off on the first camera controller before the aiming frames begin.
        Steps.Run(Steps.Concat(Steps.Training(), Steps.Do(g => g.CameraControllers[0].CamAim = false), aim));
        Steps.Clean();
    }
}
