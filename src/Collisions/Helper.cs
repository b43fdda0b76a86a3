/*
 * Static helpers for converting between yaw/pitch angles and directions, flat XZ distance and
 * direction, projecting a point onto a ray, keeping the best-scoring candidate, and reading a
 * mesh's triangles into a collision entity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Creed_Arena.Collisions;

namespace Creed_Arena {
    class Helper {
        /// <summary>
        /// Yaw 0 points along +Z and π/2 along +X; Dir2Rot reverses this.
        /// </summary>
        public static Vector3 Rot2Dir(float rot) {
            return new Vector3((float)Math.Sin(rot), 0, (float)Math.Cos(rot));
        }

        // Positive pitch points down.
        public static Vector3 Rot2Dir(float rot, float pitch) {
            float c = (float)Math.Cos(pitch);
            return new Vector3((float)Math.Sin(rot) * c, -(float)Math.Sin(pitch), (float)Math.Cos(rot) * c);
        }

        /// <summary>
        /// Uses Atan2(X, Z), so (1, 0, 0) gives π/2 and (0, 0, 1) gives 0.
        /// </summary>
        public static float Dir2Rot(Vector3 dir) {
            return (float)Math.Atan2(dir.X, dir.Z);
        }

        public static float Dir2Rot(Vector2 dir) {
            return (float)Math.Atan2(dir.X, dir.Y);
        }

        /// <summary>
        /// Negated so that an upward direction gives a negative pitch, matching Rot2Dir where
        /// positive pitch points down.
        /// </summary>
        public static float Dir2RotY(Vector3 dir) {
            return -(float)Math.Atan2(dir.Y, Math.Sqrt(dir.X * dir.X + dir.Z * dir.Z));
        }

        public static float DistanceXZ(Vector3 a, Vector3 b) {
            return Vector2.Distance(new Vector2(a.X, a.Z), new Vector2(b.X, b.Z));
        }

        public static Vector3 DirectionXZ(Vector3 from, Vector3 to) {
            Vector3 d = new Vector3(to.X - from.X, 0, to.Z - from.Z);
            // Returns zero, instead of normalising a zero vector, when the two points share X and
            // Z.
            return d == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(d);
        }

        public static Vector3 ClosestPointOnRay(Ray ray, Vector3 point) {
            // Points behind the ray's origin clamp to the origin; the result is the true closest
            // point only if Direction has unit length.
            return ray.Position + ray.Direction * Math.Max(0, Vector3.Dot(point - ray.Position, ray.Direction));
        }

        public static void Dispose(IDisposable d) {
            if (d != null) d.Dispose();
        }

        public static void AdjustScore(Vector3? pos,
                Vector3 direction, ref float bestScore, ref Vector3? bestPos) {
            // Null candidates are skipped, the first non-null one is always taken, and a later one
            // replaces it only when it lies farther against direction.
            if (pos == null) return;
            float score = Vector3.Dot(pos.Value, -direction);
            if (score > bestScore || bestPos == null) {
                bestPos = pos;
                bestScore = score;
            }
        }

        /// <summary>
        /// Reads the raw vertex bytes and 16-bit indices, then takes the first three floats of each
        /// vertex as its position. The byte offset is (BaseVertex + index) * VertexStride +
        /// StreamOffset; for example, stride 32 and BaseVertex + index = 5 with no stream offset
        /// gives byte 160.
        /// </summary>
        public static void AddCollisionPolys(ModelMesh mesh, CollisionEntity entity) {

            // Get vertex and index data arrays

            byte[] vertices = new byte[mesh.VertexBuffer.SizeInBytes];
            mesh.VertexBuffer.GetData(vertices);
            short[] indices = new short[mesh.IndexBuffer.SizeInBytes / 2];
            mesh.IndexBuffer.GetData(indices);
            
            foreach (ModelMeshPart part in mesh.MeshParts) {
                for (int i = 0; i < part.PrimitiveCount * 3; i += 3) {

                    Vector3[] points = new Vector3[3];

                    for (int v = 0; v < 3; v++) {

                        int index = part.StartIndex + i + v;

                        int vertexId = part.BaseVertex + indices[index];
                        vertexId = vertexId * part.VertexStride + part.StreamOffset;

                        points[v].X = BitConverter.ToSingle(vertices, vertexId + 0);
                        points[v].Y = BitConverter.ToSingle(vertices, vertexId + 4);
                        points[v].Z = BitConverter.ToSingle(vertices, vertexId + 8);
                    }
                    entity.AddPoly(points);
                }
            }
        }
    }
}
