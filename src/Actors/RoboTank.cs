using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Guns;

namespace Creed_Arena.Actors
{
	// =====================================================================
	// Robot tank object
	// =====================================================================
	public class RoboTank : Rigid
	{
		// Turret and barrel bones with their original transforms
		ModelBone turretBone;
		/// <summary>
		/// Original barrel transform, kept beside the turret one; only the turret bone is rewritten
		/// each frame.
		/// </summary>
		ModelBone barrelBone;
		Matrix turretTransform;
		Matrix barrelTransform;

		// Guns mounted on the tank
		Gun[] guns;

		// Turret rotation
		public float TurretRotation { get { return turretRotation; } }
		float turretRotation = 0.0f;

		// ---------------------------------------------------
		// Constructor
		// ---------------------------------------------------
		public RoboTank( CreedArena game, Vector3 position, float Rotation )
			: base( game, "RoboTank", position, Rotation )
		{
			// Turret turns at five times this rate in Update, so hull and turret share one tuning
			// value.
			turnSpeed = 0.004f;
			bodyWidth = 1.0f;
			walkSpeed = 2.0f;
			toughness = 15.0f;			// Thick metal armour

			// Move speed is fixed once here; Update uses moveSpeed for both the collision probe
			// and the actual step.
			SetMoveSpeed( "walk" );		// Always walk

			guns = new Gun[3];			// Three guns on robotank
			guns[0] = new Rifle( game, this.Position ); 
			guns[1] = new Launcher( game, this.Position );
			guns[2] = new Launcher( game, this.Position );
			// All three guns share this tank as owner, so damage from any of them is credited to
			// the tank.
			guns[0].Owner = guns[1].Owner = guns[2].Owner = this;				// Set gun owner when loading
		}

		// Ask for the turret and barrel bones
		public override void LoadContent()
		{
			base.LoadContent();

			turretBone = skinnedModel.Model.Bones["bn_Turret"];
			barrelBone = skinnedModel.Model.Bones["bn_Barrel"];
			// Transforms are cached so each frame's turret rotation is applied to the rest pose
			// rather than compounded onto last frame's result.
			turretTransform = turretBone.Transform;		// Save original transform
			barrelTransform = barrelBone.Transform;
		}

		// Action
		public override void Action( string action )
		{
			// Ignore repeated actions
			if( currentAction == action ) return;

			// Ignore actions once dead
			if( Dead && action != "resurrect" ) return;

			// Only the rifle fires on "shoot"; the two launchers are updated each frame but never
			// triggered here.
			switch( action )
			{
				case "resurrect":
					base.Action( action );
					break;
				case "shoot":
					guns[0].Shoot();
					break;
				case "airbourne":
					currentAction = action;
					break;
				case "idle":
					currentAction = action;
					break;
				case "die":
					// Become a corpse
					life = 0.0f;
					currentAction = action;
					Dead = true;
					// Explosion is raised slightly above the base so it centres on the hull rather
					// than the floor.
					game.ParticleManager.AddExplosion( Position + Vector3.Up * 0.5f, 20.0f );
					break;
			}
		}

		// Main logic
		public override void Update( float dt )
		{
			// Temporarily scale to overcome collision error on steps
			StepsAndFalling( dt / rampageMult );

			// Dead bots do nothing
			if( Dead ) return;

			// Rotate turret
			float newTurretRotation = Helper.Dir2Rot( WantedFaceDirection );
			Rotate( ref newTurretRotation, ref turretRotation, turnSpeed * 5.0f );
			// The bone lives in model space, which is already rotated by the hull, so the hull
			// rotation is subtracted to keep the turret on its world heading.
			Matrix rot = Matrix.CreateRotationY( turretRotation - rotation );
			turretBone.Transform = rot * turretTransform;

			// Update transforms
			skinnedModel.Model.CopyAbsoluteBoneTransformsTo( finalBoneTransform );

			// Update guns based on barrel position and rotation
			Vector3 position; Vector3 scale;
			Quaternion quat; Matrix world;
			// Extra quarter turn aligns the model's forward axis with the game's rotation
			// convention before placing the barrel in world space.
			world = finalBoneTransform[barrelBone.Index] * Matrix.CreateRotationY( rotation + MathHelper.PiOver2 )
				* Matrix.CreateTranslation( Position );
			world.Decompose( out scale, out quat, out position );
			guns[0].Move( position, quat );

			// Rotate robot towards wanted move direction
			float newRotation = Helper.Dir2Rot( WantedMoveDirection );
			Rotate( ref newRotation, ref rotation, turnSpeed );

			// Move to collision free position
			Vector3 probeOffset = Helper.Rot2Dir( rotation ) * moveSpeed / 1000.0f * dt
				+ Vector3.Up * stepSize;
			// Probe box is shifted by one step forward plus stepSize upward, so low steps do not
			// count as blocking.
			if( game.Scene.Collision( new BoundingBox( BodyBox.Min + probeOffset, BodyBox.Max + probeOffset ), WantedMoveDirection ) == null )
				BodyBlock = false;
			else
				BodyBlock = true;

			// Forward movement
			if( !BodyBlock && WantedMoveDirection != Vector3.Zero ) Move( Position + Helper.Rot2Dir( rotation )
				* moveSpeed * dt / 1000.0f );

			// Update all gun logic
			foreach( Gun gun in guns ) gun.Update( dt );

			// Update any state transitions after actions are processed.
			UpdateLife();
		}
	}
}
