/*
 * Holds a cube-shaped region with its set of collision primitives. For a bounding box moving in a
 * direction, or for a ray, it asks each primitive for a hit and returns the one scoring highest
 * against the direction, or null when none hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Collisions
{
    public class Box
    {
        private List<Primitive> primitives;
        private Vector3 position;
        public BoundingBox boundingBox;
        private float size;

        public Box(Vector3 position, float size)
        {
            this.position = position;
            this.size = size;
            primitives = new List<Primitive>();
            // The cube has edge length size and is centered on position; e.g. position (0,0,0)
            // with size 10 gives corners (-5,-5,-5) and (5,5,5).
            boundingBox = new BoundingBox(position - Vector3.One * size / 2, position + Vector3.One * size / 2);
        }

        public void AddPrimitive(Primitive prim)
        {
            // A primitive already held is not added twice.
            if (!primitives.Contains(prim))
                primitives.Add(prim);
        }
        
        public Vector3? Collision(BoundingBox bb, Vector3 direction)
        {
            Vector3? intersect = null;
            float most = 0;
            foreach (Primitive prim in primitives)
            {
                Vector3? inter = prim.Intersects(bb, direction);
                if (inter.HasValue)
                {
                    // The score is the hit's dot product with the reversed direction. The first
                    // hit is taken whatever its score, and later ones only if they score higher.
                    // For example, with direction (0,0,1), hits (0,0,-2) and (0,0,-5) score 2 and
                    // 5, so the second wins.
                    float score = Vector3.Dot(inter.Value, -direction);
                    if (score > most || !intersect.HasValue)
                    {
                        intersect = inter;
                        most = score;
                    }
                }
            }
            return intersect;
        }
        public Vector3? Collision(Ray ray)
        {
            Vector3? intersect = null;
            float most = 0;
            foreach (Primitive prim in primitives)
            {
                Vector3? inter = prim.Intersects(ray);
                if (inter.HasValue)
                {
                    if (float.IsNaN(inter.Value.X))
                        throw new OutOfMemoryException();

                    float score = Vector3.Dot(inter.Value, -ray.Direction);
                    if (score > most || !intersect.HasValue)
                    {
                        intersect = inter;
                        most = score;
                    }
                }
            }
            return intersect;
        }
    }
}
