using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.Collisions {
    class Helper {
        /// <summary>
        /// Keeps the point reaching furthest against direction; the first non-null point is always
        /// taken.
        /// </summary>
        public static void AdjustScore(Vector3? pos,
                Vector3 direction, ref float bestScore, ref Vector3? bestPos) {
            if (pos == null) return;
            float score = Vector3.Dot(pos.Value, -direction);
            if (score > bestScore || bestPos == null) {
                bestPos = pos;
                bestScore = score;
            }
        }

        public static void AddCollisionPolys(ModelMesh mesh, CollisionEntity entity) {

            // Get vertex and index data arrays

            byte[] vertices = new byte[mesh.VertexBuffer.SizeInBytes];
            mesh.VertexBuffer.GetData(vertices);
            // Indices are read as 16-bit values, two bytes each.
            short[] indices = new short[mesh.IndexBuffer.SizeInBytes / 2];
            mesh.IndexBuffer.GetData(indices);
            
            foreach (ModelMeshPart part in mesh.MeshParts) {
                for (int i = 0; i < part.PrimitiveCount * 3; i += 3) {

                    Vector3[] points = new Vector3[3];

                    for (int v = 0; v < 3; v++) {

                        int index = part.StartIndex + i + v;

                        int vertexId = part.BaseVertex + indices[index];
                        // Turns the vertex number into a byte offset; the position is assumed to
                        // be three floats at the start of each vertex.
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
