using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
	#region CollisionEntity
	namespace Collisions
	{
		public abstract class CollisionEntity
		{
			public abstract void AddPoly(Vector3[] verts);
			public abstract Vector3? Collision(BoundingBox bb, Vector3 direction);
			public abstract Vector3? Collision(Ray ray);
		}
	}
	#endregion
}

namespace Creed_Arena
{
	#region MovingPart

	// MovingPart - this is a level part thats not
	// static, and thus needs its own collision box so
	// it can be moved around.
	// it also has a Transform which is applied when it's
	// needed
	// it is an object that needs collision detection, but that doesnt
	// really move it itself, it reacts to stuff
	// when collision is detected.

	public class MovingPart : Collisions.CollisionEntity
	{
		Vector3 relativePosition = Vector3.Zero;
		Vector3 relativeRotation = Vector3.Zero;

		protected Vector3 position;
		Vector3 rotation = Vector3.Zero;
		Matrix transform = Matrix.Identity;

		public Vector3 RelativePosition { get { return relativePosition; } }
		public Vector3 Position { get { return position; } }
		public Vector3 Rotation { get { return rotation; } }
		public Matrix Transform { get { return transform; } }

		protected Collisions.Box collisionBox;

		public MovingPart(Vector3 position, float size)
		{
			// Size is the bounding sphere radius, so the box side is twice that.
			collisionBox = new Collisions.Box(position, size * 2);
			this.position = position;
		}

		// move, update and calc transform
		protected virtual void Move(Vector3 newPos)
		{
			// The transform holds only the accumulated offset from where the part started, since
			// the collision geometry stays in its original place.
			relativePosition += (newPos - position);
			// Runs before position updates, but it uses only relativePosition, which is already
			// current.
			CalcTransform();
			position = newPos;
		}

		// rotate, update and calc transform
		protected void Rotate(Vector3 newRot)
		{
			// Rotation is tracked but CalcTransform ignores it, so it has no effect on drawing or
			// collision.
			relativeRotation += (newRot - rotation);
			CalcTransform();
			rotation = newRot;
		}

		// calculate transform
		void CalcTransform()
		{
			transform = Matrix.CreateTranslation(relativePosition);
		}

		#region Collisions...

		public override void AddPoly(Vector3[] verts)
		{
			// create primitive from it
			var poly = new Primitive(verts);

			// don't add if plane has NaNs (for instance, poly's with all three verts the same)
			if (float.IsNaN(poly.plane.D))
				return;

			// add this primitive to the collision object
			collisionBox.AddPrimitive(poly);
		}

		public override Vector3? Collision(BoundingBox bb, Vector3 direction)
		{
			// update bb
			bb.Min -= relativePosition;
			bb.Max -= relativePosition;

			Vector3? result = null;

			// check collision and return it
			if (bb.Intersects(collisionBox.boundingBox))
				result = collisionBox.Collision(bb, direction);

			if (result != null)
				result += relativePosition;

			// nope
			return result;
		}

		public override Vector3? Collision(Ray ray)
		{
			// update ray
			ray.Position -= relativePosition;

			Vector3? result = null;

			// check collision and return it
			if (ray.Intersects(collisionBox.boundingBox) != null)
				result = collisionBox.Collision(ray);

			if (result != null)
				result += relativePosition;

			// nope
			return result;
		}

		#endregion
	}

	#endregion
}
