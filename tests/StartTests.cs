/*
 * Plays from launch until a loading other than the intro is set and past frame 10, then checks
 * that the load finished and the title demo is running.
 */
using Creed_Arena;
using Xunit;

public class StartTests
{
    [Fact]
    public void IntroLoadsTheGameThenShowsTheTitleDemo()
    {
        var game = TestArena.Play(g => !(g.Loading != null && !(g.Loading is SafariIntro) && g.Frame > 10) && g.Frame < 60 * 60);
        Assert.True(game.Loading.Finished);
        Assert.IsType<Creed_Arena.Challenges.Attractor>(game.Challenge);
    }
}
