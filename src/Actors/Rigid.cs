/*
 * Loads a model once, keeps each bone's absolute transform, and draws every mesh in that fixed
 * pose, turned by rotation about Y and moved to Position. LoadContent must run before Draw or
 * DrawDepth, because it fills finalBoneTransform and the materials. It ends by calling Initialize
 * to reset the actor's per-life state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Effects;

namespace Creed_Arena.Actors
{
    /// <summary>
    /// Actor with a non-skinned model posed by its bone transforms (no animation controller); the
    /// scene draws it opaque with the level and guns.
    /// </summary>
    public class Rigid : Actor
    {
        public Rigid(CreedArena game, string name, Vector3 position, float rotation)
            : base(game, name, position, rotation)
        {
        }

        public override void LoadContent()
        {
            skinnedModel = game.Content.Load<SkinnedModel>("Models/" + Name);
            // One matrix per bone; the absolute transforms combine each bone with its parents and
            // are computed only here, so the pose never changes after loading.
            finalBoneTransform = new Matrix[skinnedModel.Model.Bones.Count];
            skinnedModel.Model.CopyAbsoluteBoneTransformsTo(finalBoneTransform);
            StoreEffectParams(skinnedModel.Model);
            Initialize();
        }

        public override void Initialize()
        {
            life = 100f;
            ResetRampage();
            WantedMoveDirection = Vector3.Zero;
            currentAction = "idle";
            Dead = false;
            meleeTimer = meleeTime;
            LifeTimer = 0f;
        }

        Matrix World(ModelMesh mesh)
        {
            // The model-space bone pose comes first, then the turn about Y, then the move, so the
            // actor spins about its own origin; swapping the last two would swing it around the
            // world origin.
            return finalBoneTransform[mesh.ParentBone.Index] * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(Position);
        }

        public override void Draw(SkinnedModelBasicEffect basicEffect, ref Material lastMat)
        {
            // Skipped only when the hit box lies wholly outside the view frustum; a partly visible
            // actor is still drawn.
            if (game.Camera.Frustrum.Contains(BodyHitBox) == ContainmentType.Disjoint) return;

            Vector3[,] lights = game.Renderer.GetLights(Position);
            for (int j = 0; j < basicEffect.PointLights.Count; j++)
            {
                basicEffect.PointLights[j].Color = lights[j, 0];
                basicEffect.PointLights[j].Position = lights[j, 1];
            }

            int i = 0;
            foreach (ModelMesh modelMesh in skinnedModel.Model.Meshes)
            {
                basicEffect.World = World(modelMesh);
                basicEffect.CommitChanges();
                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                {
                    // materials is indexed by a running count of mesh parts across all meshes, so
                    // it needs one entry per part in the same mesh and part order.
                    materials[i].SetParams(basicEffect, ref lastMat);
                    lastMat = materials[i++];
                    DrawMeshPart(meshPart, modelMesh);
                }
            }
        }

        public override void DrawDepth(SkinnedModelBasicEffect basicEffect)
        {
            // Geometry only, with no lights or materials, but the same World per mesh, so depth
            // lines up with what Draw shows.
            foreach (ModelMesh modelMesh in skinnedModel.Model.Meshes)
            {
                basicEffect.World = World(modelMesh);
                basicEffect.CommitChanges();
                game.GraphicsDevice.Indices = modelMesh.IndexBuffer;
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                    DrawMeshPart(meshPart, modelMesh);
            }
        }
    }
}
