/*
 * Moves a level part up and down between height 0 and travelHeight. Initialize records the
 * starting height without moving the part, so the constructor position must already match the
 * given status; Move and Invert change status and speed and broadcast the change through
 * Multiplayer. Update advances the height by speed per 1000 of dt, snaps to an end once it is
 * passed, and shifts the part by the height difference.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNAnimation;

namespace Creed_Arena.LevelParts
{
	public class Lift : MovingPart
	{
        private float travelHeight;        
        private float speed;
        private float height;
        public LiftStatus Status;
        private CreedArena game;
		
		public Lift (CreedArena game, Vector3 position, float size) : base (position, size)
		{
            this.game = game;			
		}
		
		public void Initialize (float travelHeight, LiftStatus status)
		{
            this.travelHeight = travelHeight;
			Status = status;
			
			if (status == LiftStatus.up)
				height = travelHeight;
			else
				height = 0;
		}
		
		public void Move (LiftStatus status, float speed)
		{
			this.speed = speed;
			Status = status;
			
			game.Multiplayer.BroadcastLiftMove (this, status, speed);
		}

		public void Invert(float speed)
		{
			this.speed = speed;
			
			// Down or going down turns to going up; up or going up turns to going down.
			if (Status == LiftStatus.down || Status == LiftStatus.goingDown)
				Status = LiftStatus.goingUp;
			else
				Status = LiftStatus.goingDown;

			game.Multiplayer.BroadcastLiftMove (this, Status, speed);
		}
        
		public void Update(float dt)
        {
			float newHeight = height;			
			
			if (Status == LiftStatus.goingDown)
            {
				newHeight -= speed * dt / 1000;
				// Overshooting snaps to the end: at height 0.02 with speed 2 and dt 16, the step
				// of 0.032 goes below 0, so Status becomes down and the height is set to 0.
				if (newHeight < 0)
					Status = LiftStatus.down;
					
                for (int i = 0; i < game.Scene.Actors.Count; i++)
                {
                    Actor actor = game.Scene.Actors[i];
                    // While descending, any actor whose upward ray meets the lift within 0.35 of
                    // its centre takes 200 damage and is moved 5 units down.
                    Vector3? collisionPoint = Collision (new Ray (actor.Center, Vector3.Up));
                    if (collisionPoint != null && Vector3.Distance(actor.Center, collisionPoint.Value) < 0.35f)
                    {
                        actor.InflictDamage(200, actor, null, 0, false);
						actor.Move (actor.Position + Vector3.Down * 5);
                    }
                    
                }
			} 
			else if (Status == LiftStatus.goingUp)
			{
				newHeight += speed * dt / 1000;
				if (newHeight > travelHeight)
					Status = LiftStatus.up;
			}
			
			if (Status == LiftStatus.up)
				newHeight = travelHeight;
			if (Status == LiftStatus.down)
				newHeight = 0;
			
			Vector3 delta = Vector3.Up * (newHeight - height);

			base.Move (position + delta);
			
			height = newHeight;
        }
    }
}
