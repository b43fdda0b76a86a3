/*
 * Checks the octree's ray and box queries against a flat square floor made of two triangles, a
 * degenerate triangle the tree must drop, and the window of RollingAverage. Each collision test
 * builds its own tree, so no state is shared between them.
 */
using Creed_Arena;
using Creed_Arena.Collisions;
using Microsoft.Xna.Framework;
using Xunit;

public class CollisionTests
{
    static Octtree Floor()
    {
        var tree = new Octtree(8, 8, 8, 10);
        // The two triangles share the diagonal from (30,0,-30) to (-30,0,30). Together they cover
        // the square from -30 to 30 in X and Z at height 0.
        tree.AddPoly(new[] { new Vector3(-30, 0, -30), new Vector3(30, 0, -30), new Vector3(-30, 0, 30) });
        tree.AddPoly(new[] { new Vector3(30, 0, -30), new Vector3(30, 0, 30), new Vector3(-30, 0, 30) });
        return tree;
    }

    [Fact]
    public void RayDownHitsTheFloorWhereItPoints()
    {
        Vector3? hit = Floor().Collision(new Ray(new Vector3(5, 20, -7), new Vector3(0, -1, 0)));
        Assert.True(hit.HasValue);
        // A straight-down ray from (5,20,-7) must stop directly below its start, at (5,0,-7), to
        // three decimals.
        Assert.Equal(5, hit.Value.X, 3);
        Assert.Equal(0, hit.Value.Y, 3);
        Assert.Equal(-7, hit.Value.Z, 3);
    }

    [Fact]
    public void RayBesideTheFloorMisses()
    {
        // X and Z of 35 lie outside the ±30 square, so a ray straight down there finds no
        // triangle.
        Assert.Null(Floor().Collision(new Ray(new Vector3(35, 20, 35), new Vector3(0, -1, 0))));
    }

    [Fact]
    public void BoxTouchingTheFloorCollidesAndBoxAboveDoesNot()
    {
        var tree = Floor();
        // The first box spans Y from -0.5 to 1.5 and so straddles the floor at 0. The second spans
        // 5 to 7 and lies wholly above it, so only the first may give a contact.
        Assert.NotNull(tree.Collision(new BoundingBox(new Vector3(-1, -0.5f, -1), new Vector3(1, 1.5f, 1)), new Vector3(0, -1, 0)));
        Assert.Null(tree.Collision(new BoundingBox(new Vector3(-1, 5, -1), new Vector3(1, 7, 1)), new Vector3(0, -1, 0)));
    }

    [Fact]
    public void BoxRestingExactlyOnTheFloorGivesARealContact()
    {
        // This is the boundary case: the box's bottom face lies exactly at Y 0. The contact must
        // exist and none of its coordinates may be NaN.
        Vector3? contact = Floor().Collision(new BoundingBox(new Vector3(-20, 0, -20), new Vector3(-18, 2, -18)), new Vector3(0, -1, 0));
        Assert.True(contact.HasValue);
        Assert.False(float.IsNaN(contact.Value.X) || float.IsNaN(contact.Value.Y) || float.IsNaN(contact.Value.Z), contact.ToString());
    }

    [Fact]
    public void DegeneratePolygonIsNotStored()
    {
        var tree = new Octtree(4, 4, 4, 10);
        // All three points lie on the X axis, so the triangle has no area. A ray straight down
        // onto x 1 must then hit nothing.
        tree.AddPoly(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0) });
        Assert.Null(tree.Collision(new Ray(new Vector3(1, 5, 0), new Vector3(0, -1, 0))));
    }
}

public class RollingAverageTests
{
    [Fact]
    public void AveragesOnlyTheValuesAddedUntilFullThenTheLastN()
    {
        var avg = new RollingAverage(3);
        // Before any value is added the average is 0.
        Assert.Equal(0, avg.AverageValue);
        avg.AddValue(3);
        avg.AddValue(5);
        // With two values in a window of three, the average divides by two: (3+5)/2 = 4.
        Assert.Equal(4, avg.AverageValue, 3);
        avg.AddValue(7);
        avg.AddValue(11);
        // The fourth value pushes out the first, so the 3 no longer counts: (5+7+11)/3 ≈ 7.667.
        Assert.Equal((5 + 7 + 11) / 3f, avg.AverageValue, 3);
    }
}
