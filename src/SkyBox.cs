/*
 * Draws a cube-textured sky model with a custom effect. LoadContent must run before Draw, since
 * Draw reads the effect, texture and model it loads. Each Draw pushes the camera's view and
 * projection, plus an exposure value, into the effect and renders one mesh part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
    public class SkyBox
    {
        private CreedArena game;
        private Effect skyboxEffect;
        TextureCube skyboxTexture;
        private Model skyboxModel;

        public SkyBox(CreedArena game)
        {
            this.game = game;
        }

        public void LoadContent()
        {
            skyboxEffect = game.Content.Load<Effect>("Effects\\Skybox");
            // Selecting the technique named Skybox makes CurrentTechnique.Passes[0] in Draw refer
            // to that technique's first pass.
            skyboxEffect.CurrentTechnique = skyboxEffect.Techniques["Skybox"];

            skyboxTexture = game.Content.Load<TextureCube>("Textures\\lake");

            skyboxModel = game.Content.Load<Model>("Models\\Skybox");
        }

        public void Draw(Camera camera, float exposure)
        {
            skyboxEffect.Parameters["matView"].SetValue(camera.View);
            skyboxEffect.Parameters["matProj"].SetValue(camera.Projection);
            skyboxEffect.Parameters["SkyboxTexture"].SetValue(skyboxTexture);

            skyboxEffect.Parameters["exposure"].SetValue(exposure);

            // Only the first mesh and its first part are bound and drawn; any other meshes or
            // parts in the model are ignored.
            ModelMesh mesh = skyboxModel.Meshes[0];
            ModelMeshPart meshPart = mesh.MeshParts[0];
            game.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
            game.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
            game.GraphicsDevice.Indices = mesh.IndexBuffer;

            // The effect and its pass are begun after the device buffers are bound and ended after
            // the draw call, so they bracket DrawIndexedPrimitives.
            skyboxEffect.Begin();
            skyboxEffect.CurrentTechnique.Passes[0].Begin();

            game.GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, meshPart.BaseVertex, 0,
                                meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

            skyboxEffect.CurrentTechnique.Passes[0].End();
            skyboxEffect.End();
        }
    }
}
