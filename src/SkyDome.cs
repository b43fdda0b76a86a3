/*
 * Draws a sky dome with its own effect, sampling either a named sky texture or the texture built
 * into a full-dome model. The constructor only stores settings, so LoadContent must run before
 * Draw. Draw sets the camera, exposure, brightness and position parameters, then binds the first
 * mesh's buffers by hand. It draws a single mesh part, choosing one of two effect passes by the
 * HDR flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena
{
	// =============================================================================
	// Skydome class
	// =============================================================================
	public class SkyDome
	{
		// Fields
		CreedArena game;
		Effect skydomeEffect;
		Texture2D skydomeTexture;
		Model skydomeModel;
		string name;
		bool fullDome;

		// Can be used to purify
		public float Brightness = 3.0f;		// Darkness is more realistic but sphere pops too much

		// Constructor
		public SkyDome( CreedArena game, string name, bool fullDome )
		{
			this.game = game;
			this.name = name;
			this.fullDome = fullDome;
		}

		// Load content
		public void LoadContent( ContentManager content )
		{
			// Load effect
			skydomeEffect = content.Load<Effect>( @"Effects\Skydome" );

			// Full skydome present, do not use texture fetch
			if( fullDome )
			{
				skydomeModel = content.Load<Model>( @"Models\Skydome_full" );
				// A full dome reuses the texture already assigned to its model's first effect.
				skydomeTexture = skydomeModel.Meshes[0].Effects[0].Parameters["BasicTexture"].GetValueTexture2D();
			}
			else
			{
				//Load models
				skydomeModel = content.Load<Model>( @"Models\Skydome" );
				// The dome name selects the file under the skies folder.
				skydomeTexture = content.Load<Texture2D>( @"Textures\skies\" + name );
			}

			// The texture is bound once here and is not set again in Draw.
			skydomeEffect.Parameters["SkydomeTexture"].SetValue( skydomeTexture );
		}

		// Draw sky
		public void Draw( Camera camera, float exposure, Vector3 position, bool hdrHigh  )
		{
			// Set effect parameters for proper frame
			skydomeEffect.Parameters["matVP"].SetValue( camera.ViewProjection );
			skydomeEffect.Parameters["exposure"].SetValue( exposure );
			skydomeEffect.Parameters["Brightness"].SetValue( Brightness );
			// Only the first mesh and its first part are drawn.
			ModelMesh skydomeMesh = skydomeModel.Meshes[0];
			ModelMeshPart skydomePart = skydomeMesh.MeshParts[0];

			game.GraphicsDevice.VertexDeclaration = skydomePart.VertexDeclaration;
			game.GraphicsDevice.Vertices[0].SetSource( skydomeMesh.VertexBuffer, skydomePart.StreamOffset, skydomePart.VertexStride );
			game.GraphicsDevice.Indices = skydomeMesh.IndexBuffer;

			skydomeEffect.Parameters["Position"].SetValue( position );
			// SaveStateMode.None leaves any device states the effect changes in place after
			// drawing.
			skydomeEffect.Begin( SaveStateMode.None );

			// Pass 1 is used for high HDR and pass 0 otherwise, so the technique needs at least
			// two passes.
			int hdrId = hdrHigh ? 1 : 0;
			skydomeEffect.CurrentTechnique.Passes[hdrId].Begin();

			game.GraphicsDevice.DrawIndexedPrimitives( PrimitiveType.TriangleList, skydomePart.BaseVertex, 0, skydomePart.NumVertices
				, skydomePart.StartIndex, skydomePart.PrimitiveCount );

			skydomeEffect.CurrentTechnique.Passes[hdrId].End();
			skydomeEffect.End();
		}
	}
}
