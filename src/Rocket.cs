/*
 * Flies a rocket along its ray and detonates it with an explosion that deals damage to nearby
 * actors. Init must be called before Update. It plays the launch sound and stores an optional
 * catch-up amount that runs the rocket faster for a few frames. Each update adds a light and a
 * trail of smoke puffs, and moves the sound with the rocket. Die deals damage by distance to every
 * actor in the scene, and Draw turns the model to point along the flight direction.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using XNAnimation;
using XNAnimation.Effects;

using Creed_Arena.Actors;

namespace Creed_Arena
{
	// ==============================================================================================
	// Rocket projectile
	// ==============================================================================================
	public class Rocket : Projectile
	{
		SkinnedModel model;
		SoundEffect blast;
		SoundEffectInstance blastI;
		float fastTrack;
		int stepPuffs = 8;


		// Constructor
		public Rocket( CreedArena game )
			: base( game )
		{
			model = game.Content.Load<SkinnedModel>( "Models/rocket" );
			blast = game.Content.Load<SoundEffect>( "sounds/Launcher" );

			velocity = 20.0f;
			damage = 100.0f;
		}

		// Initialize
		public override void Init( Ray ray, Actor owner )
		{
			Init( ray, owner, 0.0f );
		}

		// Create a rocket than can be forced to move past time
		public void Init( Ray ray, Actor owner, float fastTrack )
		{
			base.Init( ray, owner );
			game.SoundModule.Play3D( blast, ref blastI, ray.Position );
			this.fastTrack = fastTrack;
		}
		
		// Update
		public override void Update( float dt )
		{
			// Special catch-up rule
			if( fastTrack > 0.0f )
			{
				// The catch-up budget shrinks by twice the real dt, while the step runs three
				// times as long. For example, with fastTrack = 100 and dt = 16, the budget goes
				// 100→68→36→4→-28. That gives four 48 ms steps, which is 128 ms more travel than
				// normal.
				fastTrack -= dt * 2.0f;
				dt *= 3.0f;
			}

			base.Update( dt );

			// Add a light!
			game.Renderer.AddLight( Ray.Position - Ray.Direction * 0.55f, new Vector3( 0.1f, 0.05f, 0.0f ) );

			// Add trail particles
			for( int i = 0; i < stepPuffs; i++ )
			{
				Vector3 diff = new Vector3( game.Random( 10 ), game.Random( 10 ), game.Random( 10 ) );
				// Offsets are centred near zero: a draw of 9 gives 0.2 and a draw of 0 gives
				// -0.25.
				diff = ( diff - new Vector3( 5, 5, 5 ) ) / 20.0f;
				// Puffs are spaced back along the distance covered in this (possibly scaled) step.
				// Puff i = 0 sits at the nose, and i = 7 sits 7/8 of the way back.
				game.ParticleManager.AddSmokePuff( Ray.Position - Ray.Direction * velocity * ( dt / 1000.0f ) * ( (float)i / stepPuffs ) + diff );
			}

			// Update sound effect
			game.SoundModule.Apply3D( Ray.Position, blastI, false );
		}

		// Overwritten methods
		protected override void InflictDamage( Actor actor )
		{
			// A direct hit passes no blast direction or force.
			actor.InflictDamage( damage, owner, null, 0.0f, false );
		}

		// Explode damps
		protected override void Die( Vector3 pos )
		{
			base.Die( pos );

			// Make an explosion
			game.ParticleManager.AddExplosion( pos, 10.0f );

			// Do radial damage and force, also animate and set
			foreach( Actor actor in game.Scene.Actors )
			{
				// Falloff is linear and reaches zero at 5 units. For example, at 2 units falloff
				// is 0.6, which gives 120 damage and a force of 12. Actors farther away get
				// negative damage and are skipped.
				float falloff = 1.0f - Vector3.Distance( pos, actor.Center ) / 5.0f;
				float damage = falloff * 200.0f;
				if( damage > 0 )
				{
					Vector3 dir = Vector3.Normalize( actor.Center - pos );
					actor.InflictDamage( damage, owner, dir, falloff * 20.0f, false );
					actor.Action( "blast" );

					// If owner killed themself
					if( actor == owner && damage > actor.Life )
						game.Crowds.RegisterSelfKill( actor );			// Add a fan for self kill!
				}
			}
		}

		// Draw
		public override void Draw( Camera camera, float exposure, Camera directionalCamera )
		{
			foreach( ModelMesh mesh in model.Model.Meshes )
			{
				foreach( ModelMeshPart part in mesh.MeshParts )
				{
					SkinnedModelBasicEffect effect = (SkinnedModelBasicEffect)part.Effect;
					effect.CurrentTechnique = effect.Techniques["Model"];

					Vector2 xz1 = new Vector2( Ray.Direction.X, Ray.Direction.Z );
					// Pitch comes from the vertical component against the horizontal length. It is
					// applied before yaw about Y, then the model is moved to the ray position.
					Matrix rot = Matrix.CreateRotationZ( (float)Math.Atan2( Ray.Direction.Y, xz1.Length() ) )
						* Matrix.CreateRotationY( -(float)Math.Atan2( Ray.Direction.Z, Ray.Direction.X ) )
						* Matrix.CreateTranslation( Ray.Position );

					effect.World = rot;
					effect.ViewProjection = camera.ViewProjection;
					effect.ViewInverse = camera.ViewInverse;

					effect.Material.SpecularColor = new Vector3( 0.1f );
					effect.DirectionalShadowMap = game.Renderer.DirectShader.Map;
					effect.DirectionalViewProjection = directionalCamera.ViewProjection;
					effect.DirectionalBakeShadowMap = game.Renderer.DirectBakeShader.Map;
					effect.DirectionalBakeViewProjection = game.Renderer.DirectionalBakeCamera.ViewProjection;

					// Lights
					effect.AmbientLightColor = game.Renderer.AmbientColor;
					effect.LightEnabled = true;
					// Only the first point light in the renderer's table lights the rocket.
					effect.PointLights[0].Color = game.Renderer.Lights[0,0];
					effect.PointLights[0].Position = game.Renderer.Lights[0,1];
					effect.DirectionalLightColor = game.Renderer.DirectionalLightColor;
					effect.DirectionalLightDirection = game.Renderer.DirectionalLightDirection;
					effect.Exposure = exposure;
				}

				mesh.Draw();
			}
		}
	}
}
