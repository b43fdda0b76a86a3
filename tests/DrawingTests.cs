/*
 * Runs the game through TestArena to check its drawing side: the title demo's projectiles, the
 * Helper angle and distance math, the particle and projectile pools, light ordering, camera zoom
 * limits, the shadow pass with a device reset, and the hit-flash material. The Play callback is
 * called once per frame and play goes on while it returns true. AtStart returns false at once, so
 * its checks run in a single frame against the live device and loaded content. The demo test keeps
 * returning true until it has seen what it needs or runs out of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Creed_Arena;
using Microsoft.Xna.Framework;
using XNAnimation;
using XNAnimation.Effects;
using Xunit;
using Material = Creed_Arena.Material;

public class DrawingTests
{
    // The game right after its first Update: device, content, renderer and sound exist.
    static void AtStart(Action<TestArena> check) { TestArena.Play(g => { check(g); return false; }); }

    /// <summary>
    /// The first mesh part of the Android model supplies a real SkinnedModelBasicEffect. The light
    /// and material tests use it for its point-light count and its material.
    /// </summary>
    static SkinnedModelBasicEffect ModelEffect(TestArena g)
    {
        return (SkinnedModelBasicEffect)g.Content.Load<SkinnedModel>("Models/Android").Model.Meshes[0].MeshParts[0].Effect;
    }

    [Fact]
    public void TitleDemoDrawsWhileItsShotsFlyAndExpire()
    {
        var kinds = new HashSet<string>();
        var last = new Dictionary<Projectile, Vector3>();
        bool moved = false, expired = false;
        int demo = 0;
        var ours = new HashSet<Projectile>();
        var game = TestArena.Play(g =>
        {
            // Until the attract challenge is running and loading has finished, and the loader is
            // not a SafariIntro, the test only waits. It gives up after frame 1800 (60 × 30).
            if (!(g.Challenge is Creed_Arena.Challenges.Attractor) || !g.Loading.Finished || g.Loading is SafariIntro) return g.Frame < 60 * 30;
            ParticleManager pm = g.ParticleManager;
            // the fight at double pace; a rocket of our own into the floor, away from it, must explode
            if (++demo == 1) g.Speed = 2;
            // On demo frames 1, 301, 601 and so on, until an explosion has been seen, a rocket is
            // fired. The rocket FindDead returns is put into ours before AddRocket runs, so that
            // shot is kept out of kinds.
            if (demo % 300 == 1 && !kinds.Contains("Explosion"))
            {
                ours.Add(pm.Rockets.FindDead());
                pm.AddRocket(new Ray(new Vector3(20, 3, 20), Vector3.Down), null, 0);
            }
            if (pm.Explosions.List.Any(p => !p.Dead)) kinds.Add("Explosion");
            // Bullets, rockets and plasma rays are scanned together. A live shot's kind is
            // recorded only if it is not ours. A shot counts as moved once a tracked one changes
            // position between frames, and as expired when one tracked alive is now dead.
            foreach (Projectile p in pm.Bullets.List.Cast<Projectile>().Concat(pm.Rockets.List).Concat(pm.PlasmaRays.List))
            {
                if (!p.Dead && !ours.Contains(p)) kinds.Add(p.GetType().Name);
                Vector3 was;
                bool tracked = last.TryGetValue(p, out was);
                if (p.Dead) { expired |= tracked; last.Remove(p); }
                else { moved |= tracked && was != p.Ray.Position; last[p] = p.Ray.Position; }
            }
            // Play stops once movement, expiry and all four kinds have been seen, or after 3600
            // demo frames.
            return !(moved && expired && kinds.Count == 4) && demo < 60 * 60;
        });
        Assert.NotNull(game.Camera);
        Assert.True(moved && expired, "shots moved " + moved + ", expired " + expired);
        // Sorting makes the check independent of the order in which the set was filled.
        Assert.Equal(new[] { "Bullet", "Explosion", "PlasmaRay", "Rocket" }, kinds.OrderBy(k => k));
    }

    [Fact]
    public void YawIsAtan2OfXAndZAndRoundTrips()
    {
        // Yaw π/2 gives (1,0,0), so yaw is measured from +Z toward +X. Scaling the direction by 3
        // in the loop shows Dir2Rot ignores length.
        Vector3 d = Helper.Rot2Dir(MathHelper.PiOver2);
        Assert.Equal(1, d.X, 4); Assert.Equal(0, d.Y, 4); Assert.Equal(0, d.Z, 4);
        Assert.Equal(MathHelper.PiOver2, Helper.Dir2Rot(new Vector2(1, 0)), 4);
        foreach (float r in new[] { -3f, -1f, 0f, 0.5f, 2.5f })
            Assert.Equal(r, Helper.Dir2Rot(Helper.Rot2Dir(r) * 3), 4);
    }

    [Fact]
    public void PositivePitchAimsDownAndDir2RotYReadsItBack()
    {
        // With yaw 1 and pitch 0.4 the result is a unit vector below the horizon. Dir2RotY gives
        // the pitch back, and Dir2Rot, reading X and Z only, still gives 1.
        Vector3 d = Helper.Rot2Dir(1f, 0.4f);
        Assert.True(d.Y < 0);
        Assert.Equal(1, d.Length(), 4);
        Assert.Equal(0.4f, Helper.Dir2RotY(d), 4);
        Assert.Equal(1f, Helper.Dir2Rot(d), 4);
    }

    [Fact]
    public void FlatDistanceAndDirectionIgnoreHeight()
    {
        Vector3 a = new Vector3(1, 5, 1), b = new Vector3(4, -20, 5);
        // X and Z differ by 3 and 4, so the flat distance is 5 whatever the heights. The flat
        // direction is (3,0,4)/5 = (0.6,0,0.8).
        Assert.Equal(5, Helper.DistanceXZ(a, b), 4);
        Assert.True(Vector3.Distance(new Vector3(0.6f, 0, 0.8f), Helper.DirectionXZ(a, b)) < 1e-5f);
        // Points that differ only in height give a zero vector.
        Assert.Equal(Vector3.Zero, Helper.DirectionXZ(a, new Vector3(1, 9, 1)));
    }

    [Fact]
    public void ClosestPointOnRayStopsAtItsStart()
    {
        Ray ray = new Ray(new Vector3(0, 1, 0), Vector3.UnitX);
        // The point projects onto the ray at t = 3, giving (3,1,0). At -3 it would fall behind the
        // start, so the ray's own position is returned instead.
        Assert.Equal(new Vector3(3, 1, 0), Helper.ClosestPointOnRay(ray, new Vector3(3, 7, -2)));
        Assert.Equal(ray.Position, Helper.ClosestPointOnRay(ray, new Vector3(-3, 7, -2)));
    }

    [Fact]
    public void SpritePoolRefusesWhenFullAndFreesDeadSlots()
    {
        AtStart(g =>
        {
            var pool = new SpriteParticleCollection(g, "dust", 3, 500, 1, 0.5f);
            // The three slots fill and a fourth add returns -1. After Update(300) all are still
            // taken; only after the second, 600 in total, is a slot free again.
            for (int i = 0; i < 3; i++) Assert.NotEqual(-1, pool.AddParticle(Vector3.Zero));
            Assert.Equal(-1, pool.AddParticle(Vector3.Zero));
            pool.Update(300);
            Assert.Equal(-1, pool.AddParticle(Vector3.Zero));
            pool.Update(300);
            Assert.NotEqual(-1, pool.AddParticle(Vector3.Zero));
        });
    }

    [Fact]
    public void ProjectilePoolGrowsWhenAllAliveAndReusesTheDead()
    {
        AtStart(g =>
        {
            var pm = new ParticleManager(g);
            pm.LoadContent();
            int size = pm.Explosions.List.Count;
            // Adding one more explosion than the pool holds, while all are alive, must grow the
            // list by exactly one. After Update(1100) all are dead, so the next add reuses a slot
            // and the count stays size + 1.
            for (int i = 0; i <= size; i++) pm.AddExplosion(Vector3.Zero, 10);
            Assert.Equal(size + 1, pm.Explosions.List.Count);
            Assert.All(pm.Explosions.List, e => Assert.False(e.Dead));
            pm.Explosions.Update(1100);
            Assert.All(pm.Explosions.List, e => Assert.True(e.Dead));
            pm.AddExplosion(Vector3.Zero, 10);
            Assert.Equal(size + 1, pm.Explosions.List.Count);
        });
    }

    [Fact]
    public void LightsClearEachFrameSkipDarkAndComeNearestBrightestFirst()
    {
        AtStart(g =>
        {
            RenderModule r = g.Renderer;
            // Two lights lie at distance 1, the one at -Z twice as bright; a third is 20 away; the
            // fourth has a negative colour. As the expected values show, column 1 holds positions.
            // The order is the brighter near light, then the other near one, then the far one. The
            // negative light is left out, so the fourth row stays zero.
            r.AddLight(new Vector3(20, 0, 0), Vector3.One);
            r.AddLight(new Vector3(0, 0, 1), Vector3.One);
            r.AddLight(new Vector3(0, 0, -1), Vector3.One * 2);
            r.AddLight(Vector3.Zero, -Vector3.One);
            Vector3[,] lights = r.GetLights(Vector3.Zero);
            Assert.True(lights.GetLength(0) >= ModelEffect(g).PointLights.Count);
            Assert.Equal(new Vector3(0, 0, -1), lights[0, 1]);
            Assert.Equal(new Vector3(0, 0, 1), lights[1, 1]);
            Assert.Equal(new Vector3(20, 0, 0), lights[2, 1]);
            Assert.Equal(Vector3.Zero, lights[3, 0]);
            // Update clears the frame's lights, so the first row reads zero afterwards.
            r.Update();
            Assert.Equal(Vector3.Zero, r.GetLights(Vector3.Zero)[0, 0]);
        });
    }

    [Fact]
    public void ZoomStaysBelowPiAndCanComeBack()
    {
        AtStart(g =>
        {
            var camera = new Camera(g, false, 0);
            camera.FieldOfView = 3.05f;
            // 3.05 × 1.05 = 3.2025 would pass π. The later 0.9 step lands on exactly 3.05 × 0.9 =
            // 2.745, which shows the zoom-in was refused rather than clamped.
            camera.MoveFOV(1.05f);
            Assert.True(camera.FieldOfView < 3.1f);
            camera.MoveFOV(0.9f);
            Assert.Equal(3.05f * 0.9f, camera.FieldOfView, 4);
        });
    }

    [Fact]
    public void TheShadowPassAndADeviceResetLeaveTheDeviceAndSplitViewsInPlace()
    {
        AtStart(g =>
        {
            var depth = g.GraphicsDevice.DepthStencilBuffer;
            // Starting and ending the direct shader must give back the very same depth-stencil
            // buffer object.
            g.Renderer.DirectShader.StartShader();
            g.Renderer.DirectShader.EndShader();
            Assert.Same(depth, g.GraphicsDevice.DepthStencilBuffer);

            g.TwoPlayer = true;
            // With two players, the resolution change must rebuild the split: two cameras side by
            // side at X 0 and Width/2, each half the width.
            g.ChangeRes(true);
            Assert.Equal(new[] { 0, g.Width / 2 }, g.Cameras.Select(c => c.Viewport.X));
            Assert.All(g.Cameras, c => Assert.Equal(g.Width / 2, c.Viewport.Width));
        });
    }

    [Fact]
    public void HitFlashLastsOneFrameAndLeavesTheStoredMaterial()
    {
        AtStart(g =>
        {
            SkinnedModelBasicEffect e = ModelEffect(g);
            var materials = new Material[1];
            // Material is a value type, as the array slot used without new shows. StoreParams
            // fills the slot in place from the effect, and own keeps its emissive colour.
            materials[0].StoreParams(e);
            Vector3 own = materials[0].EmissiveColor;
            var lastMat = new Material();
            // one frame as Actor.Draw draws a hit actor, then the next frame
            materials[0].SetParams(e, ref lastMat, true);
            // Assigning copies the struct, so the edits to lastMat below leave materials[0]
            // unchanged.
            lastMat = materials[0];
            e.Material.EmissiveColor = new Vector3(0.05f, 0, 0.1f);
            // Both the effect's colour and lastMat are moved off the stored colour. The final
            // assert then passes only if SetParams with false writes the stored colour back to the
            // effect.
            lastMat.EmissiveColor = new Vector3(0.1f, 0, 0);
            Assert.Equal(own, materials[0].EmissiveColor);
            materials[0].SetParams(e, ref lastMat, false);
            Assert.Equal(own, e.Material.EmissiveColor);
        });
    }
}
