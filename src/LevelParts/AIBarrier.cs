/*
 * A MovingPart holding an AI_ mesh's collision polys; CheckBlock tests a box against them, offset
 * by the part's accumulated movement.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena.LevelParts
{
	public class AIBarrier : MovingPart
	{
		public bool Active = true;

		public AIBarrier(Vector3 position, float size)
			: base(position, size)
		{
		}

		public void AddPolys(ModelMesh mesh)
		{
			Helper.AddCollisionPolys(mesh, this);
		}

		public Vector3? CheckBlock(BoundingBox bb, Vector3 dir)
		{
			return Collision(bb, dir);
		}
	}
}
