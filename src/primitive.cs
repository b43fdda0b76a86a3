/*
 * Stores a triangle as its vertices together with its plane and axis-aligned box, both computed
 * once in the constructor. Intersects(Ray) gives the point where a ray meets the triangle.
 * Intersects(BoundingBox, direction) gives a contact point between the triangle and a box,
 * preferring the point farthest against the given direction. Both rely on PointInsidePoly to test
 * a point already on the plane. The box test tries vertices inside the box first, then triangle
 * edges against the box, then box edges against the plane, all sharing bestPos and bestScore
 * through ref parameters.
 */
using Microsoft.Xna.Framework;

namespace Creed_Arena
{
    public class Primitive
    {
        public Vector3[] verts;
        public Plane plane;
        public BoundingBox box;

        public Primitive(Vector3[] verts)
        {
            this.verts = verts;
            // The plane comes from the first three vertices, so their winding order sets which way
            // the normal points.
            plane = new Plane(verts[0], verts[1], verts[2]);

            var min = verts[0];
            var max = verts[0];
            // Only indices 1 and 2 are compared, so the box bounds just the first three vertices.
            for (int i = 1; i < 3; i++)
            {
                if (verts[i].X < min.X) min.X = verts[i].X;
                if (verts[i].Y < min.Y) min.Y = verts[i].Y;
                if (verts[i].Z < min.Z) min.Z = verts[i].Z;

                if (verts[i].X > max.X) max.X = verts[i].X;
                if (verts[i].Y > max.Y) max.Y = verts[i].Y;
                if (verts[i].Z > max.Z) max.Z = verts[i].Z;
            }
            box = new BoundingBox(min, max);
        }

        public Vector3? Intersects(Ray ray)
        {
            // A null distance means the ray never reaches the plane, so there is no hit.
            float? d = ray.Intersects(plane);
            if (!d.HasValue)
                return null;
            Vector3 pos = ray.Position + ray.Direction * d.Value;
            if (PointInsidePoly(pos))
                return pos;
            else
                return null;
        }

        public Vector3? Intersects(BoundingBox bb, Vector3 direction)
        {
            Vector3? bestPos = null;
            // The null check on bestPos makes the first candidate win whatever its score, so the
            // starting score of 0 never blocks a result.
            float bestScore = 0;

            // These are cheap rejections: there is no contact if the boxes do not overlap, or if
            // the plane does not pass through the box.
            if (box.Contains(bb) == ContainmentType.Disjoint)
                return null;
            if (plane.Intersects(bb) != PlaneIntersectionType.Intersecting)
                return null;

            // Check which vertices are inside of the "bb"
            int numInside = 0;
            foreach (Vector3 comp in verts)
            {
                if (bb.Contains(comp) == ContainmentType.Disjoint)
                    continue;
                numInside++;

                // Compute dot product in order to find the best position
                float score = Vector3.Dot(comp, -direction);
                if (score > bestScore || bestPos == null)
                {
                    bestPos = comp;
                    bestScore = score;
                }
            }

            // If they are all inside of bounding box, we are done
            if (numInside == 3)
                return bestPos;

            // Here, we check for intersections between triangle lines and the bounding box
            foreach (Vector3 comp1 in verts)
            {
                foreach (Vector3 comp2 in verts)
                {
                    // Each edge is tried from both ends, because a ray from either end may enter
                    // the box at a different point. A hit at or beyond the edge's length lies past
                    // the far vertex and is skipped.
                    if (comp1 == comp2) continue;
                    Ray r = new Ray(comp1, Vector3.Normalize(comp2 - comp1));
                    float? d = r.Intersects(bb);
                    if (d == null || d >= Vector3.Distance(comp1, comp2))
                        continue;
                    Vector3 pos = r.Position + (r.Direction * d.Value);
                    float score = Vector3.Dot(pos, -direction);
                    if (score > bestScore || bestPos == null)
                    {
                        bestPos = pos;
                        bestScore = score;
                    }
                }
            }
            // Now we check the twelve edges of the bounding box against the triangle
            CheckXEdge(bb.Min.Y, bb.Min.Z, bb.Min.X, bb.Max.X, direction, ref bestPos, ref bestScore);
            CheckXEdge(bb.Min.Y, bb.Max.Z, bb.Min.X, bb.Max.X, direction, ref bestPos, ref bestScore);
            CheckXEdge(bb.Max.Y, bb.Min.Z, bb.Min.X, bb.Max.X, direction, ref bestPos, ref bestScore);
            CheckXEdge(bb.Max.Y, bb.Max.Z, bb.Min.X, bb.Max.X, direction, ref bestPos, ref bestScore);

            CheckYEdge(bb.Min.X, bb.Min.Z, bb.Min.Y, bb.Max.Y, direction, ref bestPos, ref bestScore);
            CheckYEdge(bb.Min.X, bb.Max.Z, bb.Min.Y, bb.Max.Y, direction, ref bestPos, ref bestScore);
            CheckYEdge(bb.Max.X, bb.Min.Z, bb.Min.Y, bb.Max.Y, direction, ref bestPos, ref bestScore);
            CheckYEdge(bb.Max.X, bb.Max.Z, bb.Min.Y, bb.Max.Y, direction, ref bestPos, ref bestScore);

            CheckZEdge(bb.Min.X, bb.Min.Y, bb.Min.Z, bb.Max.Z, direction, ref bestPos, ref bestScore);
            CheckZEdge(bb.Min.X, bb.Max.Y, bb.Min.Z, bb.Max.Z, direction, ref bestPos, ref bestScore);
            CheckZEdge(bb.Max.X, bb.Min.Y, bb.Min.Z, bb.Max.Z, direction, ref bestPos, ref bestScore);
            CheckZEdge(bb.Max.X, bb.Max.Y, bb.Min.Z, bb.Max.Z, direction, ref bestPos, ref bestScore);

            return bestPos;
        }

        public void CheckXEdge(float y, float z, float minX, float maxX, Vector3 direction, ref Vector3? bestPos, ref float bestScore)
        {
            // Solves the plane equation for x; a normal with zero X makes this divide by zero,
            // giving an infinite or NaN x that the range test rejects (NaN fails every comparison).
            float x = (-y * plane.Normal.Y - z * plane.Normal.Z - plane.D) / plane.Normal.X;

            if (!(x >= minX && x <= maxX))
                return;
            CheckPoint(new Vector3(x, y, z), direction, ref bestPos, ref bestScore);
        }
        public void CheckYEdge(float x, float z, float minY, float maxY, Vector3 direction, ref Vector3? bestPos, ref float bestScore)
        {
            // This is the same as CheckXEdge with Y as the free coordinate; a normal with zero Y
            // is rejected the same way.
            float y = (-x * plane.Normal.X - z * plane.Normal.Z - plane.D) / plane.Normal.Y;

            if (!(y >= minY && y <= maxY))
                return;
            CheckPoint(new Vector3(x, y, z), direction, ref bestPos, ref bestScore);
        }
        public void CheckZEdge(float x, float y, float minZ, float maxZ, Vector3 direction, ref Vector3? bestPos, ref float bestScore)
        {
            // This is the same as CheckXEdge with Z as the free coordinate.
            float z = (-x * plane.Normal.X - y * plane.Normal.Y - plane.D) / plane.Normal.Z;

            if (!(z >= minZ && z <= maxZ))
                return;
            CheckPoint(new Vector3(x, y, z), direction, ref bestPos, ref bestScore);
        }

        private void CheckPoint(Vector3 point, Vector3 direction, ref Vector3? bestPos, ref float bestScore)
        {
            // A point where a box edge crosses the plane counts only if it also lies within the
            // triangle.
            if (!PointInsidePoly(point))
                return;
            float score = Vector3.Dot(point, -direction);
            if (score > bestScore || bestPos == null)
            {
                bestPos = point;
                bestScore = score;
            }
        }
        private bool PointInsidePoly(Vector3 p)
        {
            int pos = 0, neg = 0;

            // The loop walks edges 2→0, 0→1 and 1→2. n is perpendicular to each edge within the
            // plane, and d gives the point's signed side of that edge.
            for (uint i = 2, j = 0; j < 3; i = j, j++)
            {
                Vector3 v1 = verts[i];
                Vector3 v2 = verts[j];
                Vector3 n = Vector3.Cross(v2 - v1, plane.Normal);
                float d = Vector3.Dot(p, n) - Vector3.Dot(v1, n);

                if (d > Epsilon) pos++;
                else if (d < -Epsilon) neg++;

                // The point is inside when every edge puts it on one side, whichever winding the
                // triangle has. Values within Epsilon count for neither side, so points on an edge
                // are inside.
                if (pos != 0 && neg != 0) return false;
            }

            return pos == 0 || neg == 0;
        }

        /// <summary>
        /// This is the tolerance that treats a point lying nearly on an edge line as on it.
        /// </summary>
        static float Epsilon = 1.0e-5f;
    }
}
