/*
 * Stands still as a target and records whether it has been hit, and by which kind of attack. Its
 * speeds are zeroed, so it never moves. Each hit picks a reaction clip from the attacker's bearing
 * relative to the dummy's facing and plays it once. Live actions are ignored so the reaction clip
 * is not replaced.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using XNAnimation;

namespace Creed_Arena.Actors
{
	// =================================================================
	// Dummy Actor, used for melee hit tests
	// =================================================================
	public class Dummy : Melee
	{
		// Has this been shot?
		public bool Shot = false;
		public bool Meleed = false;

		// Constructor
		public Dummy( CreedArena game, Vector3 position, float Rotation )
			: base( game, "Dummy", position, Rotation )
		{
			// No movement
			runSpeed = 0.0f;
			walkSpeed = 0.0f;
			turnSpeed = 0.0f;
			height = 1.6f;
			hitWidth = 0.35f;
		}

		// Receive damage
		public override void InflictDamage( float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee )
		{
			Vector3 dir = aggressor.Position - Position;
			// Height is dropped before normalising, so only the horizontal bearing decides the
			// clip.
			dir.Y = 0; dir.Normalize();
			// The relative angle is wrapped into ±π.
			float d = MathHelper.WrapAngle( Helper.Dir2Rot( dir ) - rotation );
			string anim = "Forward";
			// d stays in ±π. For example, d = 1.0 lies between π/4 (0.785) and 3π/4 (2.356), so
			// Right is chosen. Values exactly on a boundary match no test and keep "Forward".
			if( d < -MathHelper.PiOver4 * 3 || d > MathHelper.PiOver4 * 3 ) anim = "Forward";
			if( d < MathHelper.PiOver4 && d > -MathHelper.PiOver4 ) anim = "Backward";
			if( d < -MathHelper.PiOver4 && d > -MathHelper.PiOver4 * 3 ) anim = "Left";
			if( d > MathHelper.PiOver4 && d < MathHelper.PiOver4 * 3 ) anim = "Right";
			animationController.StartClip( skinnedModel.AnimationClips[anim] );
			animationController.LoopEnabled = false;

			if( melee ) Meleed = true; else Shot = true;
		}

		// Action
		public override void Action( string action )
		{
			// Only a dead dummy forwards actions to the base class.
			if( Dead ) base.Action( action );
		}

		// Update
		public override void Update( float dt )
		{
			base.Update( dt );
		}
		
	}
}
