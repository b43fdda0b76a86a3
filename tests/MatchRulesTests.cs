/*
 * Checks match rules against the running game. Each crowd test waits for the title demo's first
 * two actors, puts them on teams 1 and 2, calls Crowds.Initialize again and runs its checks inside
 * that single frame, so the demo's own play cannot change counts between calls. The melee, shot
 * and dropped-gun tests add their own gladiators to that scene through Stand and step them by hand
 * with chosen frame lengths. The door and waypoint tests build their objects directly, with no
 * running game. All classes share the "Game" collection, so xUnit runs them one after another and
 * never in parallel.
 */
using System;
using System.Linq;
using Creed_Arena;
using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework;
using Xunit;

// Kill and death counts, fans, crowd rage (on the title demo's real actors), doors and CPU routes.
[Collection("Game")]
public class MatchRulesTests
{
    // Runs check once, inside one frame, as soon as the title demo has two actors with players.
    static void OnTitleDemo(Action<TestArena, Actor, Actor, CrowdControl> check)
    {
        // Set only after check has returned, so a demo that never reaches two actors within the
        // frame budget fails the assertion below instead of passing silently.
        bool done = false;
        TestArena.Play(g =>
        {
            // Returning true keeps the game running. While the load is unfinished, still the
            // intro, or has fewer than two actors, play goes on until 60 * 60 = 3600 frames, and
            // then returning false ends Play without check having run.
            if (g.Loading == null || g.Loading is SafariIntro || !g.Loading.Finished || g.Scene.Actors.Count < 2) return g.Frame < 60 * 60;
            Actor a = g.Scene.Actors[0], b = g.Scene.Actors[1];
            // Distinct teams make the first kills in the checks ordinary kills; the team-kill
            // check later moves b onto a's team to change that.
            a.Player.Team = 1; b.Player.Team = 2;
            // Called again once the teams are set and before any check, after the demo has already
            // been playing.
            g.Crowds.Initialize();
            check(g, a, b, g.Crowds);
            done = true;
            // False ends the loop at once, so check runs exactly once.
            return false;
        });
        Assert.True(done, "the title demo never started");
    }

    [Fact]
    public void KillsAndDeathsAreCountedAndTeamKillsCostFans()
    {
        OnTitleDemo((g, a, b, crowd) =>
        {
            // The demo may already have scored, so counts are read first and the asserts compare
            // the changes.
            int kills = a.Player.Kills, deaths = b.Player.Deaths;
            crowd.RegisterKill(a, b);
            crowd.RegisterDeath(b);
            // Over RegisterKill, RegisterMeleeKill(a, b) and RegisterMeleeKill(a, a), a's kills
            // must rise by exactly 2, so a melee kill counts and one on oneself does not; only
            // RegisterDeath adds b's single death.
            crowd.RegisterMeleeKill(a, b);
            crowd.RegisterMeleeKill(a, a);
            Assert.Equal(kills + 2, a.Player.Kills);
            Assert.Equal(deaths + 1, b.Player.Deaths);
            Assert.Same(b, crowd.LastKilled);

            int i = g.Players.IndexOf(a.Player), fans = crowd.Fans[i];
            // Putting b on a's team turns the next kill into a team kill; fans holds the count
            // just before it.
            b.Player.Team = a.Player.Team;
            crowd.RegisterKill(a, b);
            Assert.True(crowd.Fans[i] < fans, "a team kill must cost fans");
        });
    }

    [Fact]
    public void FansRewardKillsStreaksAndBigHitsAndFinalFansAreIdempotent()
    {
        OnTitleDemo((g, a, b, crowd) =>
        {
            int i = g.Players.IndexOf(a.Player), j = g.Players.IndexOf(b.Player);
            // The first kill sets the base reward. A second kill straight after, with no Update
            // between, must gain more than the whole first reward: a first reward of 10 needs a
            // second gain above 10.
            crowd.RegisterKill(a, b);
            int first = crowd.Fans[i];
            Assert.True(first > 0);
            crowd.RegisterKill(a, b);
            Assert.True(crowd.Fans[i] - first > first, "a quick second kill must earn more than the first");
            // 10000 ms of crowd time pass, after which a kill earns exactly the first kill's
            // reward again.
            crowd.Update(10000);
            int before = crowd.Fans[i];
            crowd.RegisterKill(a, b);
            Assert.Equal(first, crowd.Fans[i] - before);

            before = crowd.Fans[i];
            // A hit of 85 must count as big enough to earn fans.
            crowd.RegisterHit(a, b, 85);
            Assert.True(crowd.Fans[i] > before, "a big hit must earn fans");

            // Takes 300 from b's fans so its final total ends at or below zero.
            crowd.UpdateFanCount(j, -300);
            crowd.CalcFinalFans();
            // ToArray copies the totals, so the result of the second CalcFinalFans can be compared
            // with the first; calling it twice must change nothing.
            int[] once = crowd.Fans.ToArray();
            crowd.CalcFinalFans();
            Assert.Equal(once, crowd.Fans);
            Assert.True(once[i] > 0 && once[j] <= 0);
        });
    }

    [Fact]
    public void CrowdRageBuildsToARampageAndResets()
    {
        OnTitleDemo((g, a, b, crowd) =>
        {
            // Training pumps 0.01 every 100 ms and waits for 0.6: decay must not stop it.
            for (int n = 0; n < 80 && crowd.GetCrowdRage(a) < 0.6f; n++) { crowd.PumpCrowdRage(a, 0.01f); crowd.Update(100); }
            // At most 80 pumps of 0.01 add up to 0.8, which leaves room above 0.6 for decay over
            // up to 8 s of updates.
            Assert.True(crowd.GetCrowdRage(a) >= 0.6f);
            // A full pump sets the actor's CrowdRage to 1 while the crowd's meter, read through
            // GetCrowdRage, drops back to 0.
            crowd.PumpCrowdRage(a, 1);
            Assert.Equal(1f, a.CrowdRage, 3);
            Assert.Equal(0f, crowd.GetCrowdRage(a));
            // A death also clears the meter: half a pump is wiped by RegisterDeath.
            crowd.PumpCrowdRage(a, 0.5f);
            crowd.RegisterDeath(a);
            Assert.Equal(0f, crowd.GetCrowdRage(a));
        });
    }

    // A gladiator of the demo's arena whose player never acts, past its spawn grace.
    static Actor Stand(TestArena g, Vector3 at, float rotation, int team)
    {
        Actor actor = new Creed_Arena.Actors.Human(g, at, rotation);
        // The Dummy is constructed for its effect on actor; the returned object is not kept.
        new Creed_Arena.Players.Dummy(g, actor, team);
        // Set to 5000 so the actor can be hit at once.
        actor.LifeTimer = 5000;
        return actor;
    }

    [Fact]
    public void AMeleeLandsInFrontAcrossTheOriginAndTurningKeepsItsPaceOnLongFrames()
    {
        OnTitleDemo((g, x, y, crowd) =>
        {
            // facing +X, the target just in front of it on the other side of the origin
            Actor a = Stand(g, new Vector3(-1, 0, 0), MathHelper.PiOver2, 1), b = Stand(g, new Vector3(1, 0, 0), 0, 2);
            a.TakeGun(new Creed_Arena.Guns.Rifle(g, Vector3.Zero));
            a.Action("swing");
            // Up to 40 frames of 16 ms, about 0.64 s, for the swing to land; b's LastAggressor
            // becoming a marks the hit.
            for (int n = 0; n < 40 && b.Player.LastAggressor == null; n++) a.Update(16);
            Assert.Same(a, b.Player.LastAggressor);

            // Both turn toward the same direction. slow gets three 16 ms frames and fast one 48 ms
            // frame, so the same total time must give the same rotation to three decimals.
            Actor slow = Stand(g, new Vector3(10, 0, 10), 0, 1), fast = Stand(g, new Vector3(-10, 0, 10), 0, 1);
            slow.WantedMoveDirection = fast.WantedMoveDirection = Helper.Rot2Dir(2);
            for (int n = 0; n < 3; n++) slow.Update(16);
            fast.Update(48);
            // A rotation above 0.1 shows the turn really moved, so the equality below is not just
            // both staying at 0.
            Assert.True(slow.Rotation > 0.1f);
            Assert.Equal(slow.Rotation, fast.Rotation, 3);
        });
    }

    [Fact]
    public void AShotHitsTheActorInFrontOfTheFloorWithinOneFrame()
    {
        OnTitleDemo((g, x, y, crowd) =>
        {
            // b stands straight under the shot's ray, which starts 3 up and points down; a is only
            // the shooter.
            Actor a = Stand(g, new Vector3(5, 0, -5), 0, 1), b = Stand(g, new Vector3(5, 0, 5), 0, 2);
            var shot = new Bullet(g);
            shot.Init(new Ray(new Vector3(5, 3, 5), Vector3.Down), a);
            // One 50 ms update must reach b. The ray's position staying above y = 1 shows the shot
            // stopped at the actor and not at the floor.
            shot.Update(50);
            Assert.Same(a, b.Player.LastAggressor);
            Assert.True(shot.Ray.Position.Y > 1, "stopped at " + shot.Ray.Position);
        });
    }

    [Fact]
    public void ADroppedGunLandsLevelBlinksDiesAndComesBackShown()
    {
        OnTitleDemo((g, x, y, crowd) =>
        {
            Gun gun = new Creed_Arena.Guns.Rifle(g, Vector3.Zero);
            // Yaw, pitch and roll are all non-zero, so the gun lands from a tilted pose.
            gun.Move(new Vector3(8, 1, 8), Quaternion.CreateFromYawPitchRoll(0.5f, 0.7f, 0.3f));
            // Up to 300 updates of 100 ms, 30 s in all, for the gun to fall, blink and die.
            for (int n = 0; n < 300 && !gun.Dead; n++) gun.Update(100);
            Assert.True(gun.Dead);
            // The private rotation is read by reflection; a length of 1 to four decimals shows it
            // is still a unit quaternion after landing.
            Assert.Equal(1, ((Quaternion)Steps.Field(gun, "rotation")).Length(), 4);
            // back from the pool, as SceneModule and GetRecycledGun pass it on
            g.Scene.Guns.Remove(gun);
            g.Scene.DeadGuns.Add(gun);
            gun.Recycle();
            gun.Update(16);
            // After Recycle, one update must bring the gun's private indicator back to life.
            Assert.False(((Indicator)Steps.Field(gun, "indicator")).Dead);
        });
    }

    [Fact]
    public void DoorOpensToItsTravelAndClosesBack()
    {
        var start = new Vector3(3, 0, 5);
        var door = new Door(start, 1);
        // Opens by 1.8 along Vector3.Left from start, beginning closed.
        door.Initialize(1.8f, Vector3.Left, DoorStatus.closed, true);
        door.Move(DoorStatus.opening, 2);
        // Up to 120 frames of 1000/60 ms, two seconds of play, for the door to report open.
        for (int n = 0; n < 120 && door.Status != DoorStatus.open; n++) door.Update(1000 / 60f);
        Assert.Equal(DoorStatus.open, door.Status);
        // Open means at start + (-1.8, 0, 0) = (1.2, 0, 5), within 1e-4.
        Assert.True(Vector3.Distance(door.Position, start + Vector3.Left * 1.8f) < 1e-4f);
        door.Move(DoorStatus.closing, 2);
        for (int n = 0; n < 120 && door.Status != DoorStatus.closed; n++) door.Update(1000 / 60f);
        Assert.Equal(DoorStatus.closed, door.Status);
        Assert.True(Vector3.Distance(door.Position, start) < 1e-4f);
    }

    [Fact]
    public void CpuRoutesWalkToTheirFinishAndALevelWithoutDataHasNone()
    {
        var centre = new Vector3(34, 0, 0);
        // Route data for the Training level, placed around centre.
        var routes = new WaypointSystem(null, "Training", centre);
        int route;
        // The closest start to (43, 0, -6) must be on route 1.
        Waypoint wp = routes.GetClosestStartPoint(centre + new Vector3(9, 0, -6), out route);
        Assert.Equal(1, route);
        Assert.Equal(WaypointType.start, wp.type);
        int steps = 0;
        while (wp.type != WaypointType.finish && steps++ < 20) wp = routes.GetNextPoint(route, wp);
        Assert.Equal(3, steps);
        // The finish is centre + (6, 0, 6) = (40, 0, 6).
        Assert.Equal(centre + new Vector3(6, 0, 6), wp.position);

        // A level name with no route data gives route -1.
        new WaypointSystem(null, "NoSuchLevel").GetClosestStartPoint(Vector3.One, out route);
        Assert.Equal(-1, route);
        Assert.Equal(Vector3.Zero, routes.DirectionXZ(Vector3.One, Vector3.One));
        // DirectionXZ drops Y and normalises: (3, 5, 4) from the origin becomes (3, 0, 4), length
        // 5, giving (0.6, 0, 0.8), and two equal points give zero.
        Assert.Equal(new Vector3(0.6f, 0, 0.8f), routes.DirectionXZ(Vector3.Zero, new Vector3(3, 5, 4)));
    }
}
