/*
 * Builds a level from one skinned model. LoadContent tags every mesh with a PartTypeHolder flag
 * set chosen from substrings of its name. It turns lift, door, wall and keg-zone meshes into
 * moving parts in game.Scene.MovingParts, gathers collision polys, makes one Material per mesh
 * part of each non-barrier mesh, and reads flingers and teleports from bones. The draw methods
 * walk the meshes again in the same order, keeping matUpto (into materials) and movingPartUpto
 * (into Scene.MovingParts) in step with that load order. Update animates the parts and swaps the
 * crowd textures on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;
using System.Diagnostics;
using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework.Content;
using Creed_Arena.Collisions;

namespace Creed_Arena
{
	// A level, handling most of its stuff...
	public class Level
	{
		// general level stuff
		protected CreedArena game;
		protected SkinnedModel model;
		protected String name;

		// graphics stuff
		Material[] materials; // index -> material
		/// <summary>
		/// Index in materials of the last mesh part of the last mesh whose name contains Crowd;
		/// stays 0 if no such mesh exists.
		/// </summary>
		int crowdMatNum;
		Texture2D[] crowds;
		Texture2D[] crowdNormals;
		int whichCrowd = 0;
		float crowdTimer = 0;

		// comp stuff
		public WaypointSystem WaypointSystem;

		// effect to draw distant stuff
		Effect distantEffect;

		// level parts
		public List<Lift> Lifts;
		protected List<Door> doors;
		public List<Flinger> Flingers;
		protected List<Teleport> teleports;
		protected List<Wall> walls;
		public List<KegZone> KegZones;

		// shooting barriers for bots
		public List<AIBarrier> AIBarriers;

		/* SOUNDS */
		protected SoundEffect doorSound;
		protected SoundEffectInstance[] doorSoundI;

		public Level(CreedArena game)
		{
			this.game = game;
			// This runs before a subclass constructor body, so renderer values a subclass sets
			// after base(game) are applied after InitValues has run.
			game.Renderer.InitValues();
		}

		public void DropWalls()
		{
			// walls is created in LoadContent, so this must be called after LoadContent.
			foreach (Wall w in walls)
				w.Drop();
		}

		public virtual void LoadContent(ContentManager content)
		{
			Debug.WriteLine("   *reading level model");
			// name has to be set before this, by a subclass constructor; it also names the
			// waypoint data passed to WaypointSystem.
			model = content.Load<SkinnedModel>("Models/" + name);

			Debug.WriteLine("   *reading level distant effect");
			distantEffect = content.Load<Effect>("Effects/simple");

			Debug.WriteLine("   *reading level waypoint system");
			WaypointSystem = new WaypointSystem(game, name);

			// load the crowd textures...
			// the second crowd texture is taken from the model's crowd material
			Debug.WriteLine("   * making crowds");
			crowds = new Texture2D[2];
			crowdNormals = new Texture2D[2];
			// Both loads repeat until crowdNormals[0] is set; an exception is written to the debug
			// output and the loop tries again.
			while (crowdNormals[0] == null)
			{
				try
				{
					crowds[0] = game.Content.Load<Texture2D>("textures/level/crowd1");
					crowdNormals[0] = game.Content.Load<Texture2D>("textures/level/crowd_norm1");
				}
				catch (Exception e)
				{
					Debug.WriteLine("level load " + e.Message);
				}
			}

			Debug.WriteLine("   * creating level parts");
			Lifts = new List<Lift>();
			doors = new List<Door>();
			walls = new List<Wall>();
			KegZones = new List<KegZone>();
			AIBarriers = new List<AIBarrier>();
			// Counts the moving parts made so far, so its value at creation is the part's position
			// among the parts this method adds to Scene.MovingParts; that number goes to
			// AddCollisionPolys, while static meshes pass -1.
			var movingPartUpto = 0;
			// Most name tests use Contains, so a tag matches anywhere in the name; T_ must start
			// it. The first of L_, D_, W_ or K_ that matches decides the part and ends that mesh's
			// handling, so it gets no other flags.
			foreach (var mesh in model.Model.Meshes)
			{
				// tag mesh part
				mesh.Tag = new PartTypeHolder();

				// create level part
				if (mesh.Name.Contains("L_"))
				{
					Set(mesh, PartType.Lift);
					var lift = new Lift(game, mesh.BoundingSphere.Center, mesh.BoundingSphere.Radius);
					game.Scene.MovingParts.Add(lift);
					Lifts.Add(lift);
					// collisions for that matter
					game.Scene.AddCollisionPolys(mesh, movingPartUpto);
					movingPartUpto++;
					continue;
				}
				if (mesh.Name.Contains("D_"))
				{
					Set(mesh, PartType.Door);
					var door = new Door(mesh.BoundingSphere.Center, mesh.BoundingSphere.Radius);
					game.Scene.MovingParts.Add(door);
					doors.Add(door);
					game.Scene.AddCollisionPolys(mesh, movingPartUpto);
					movingPartUpto++;
					continue;
				}
				if (mesh.Name.Contains("W_"))
				{
					Set(mesh, PartType.Wall);
					var wall = new Wall(mesh.BoundingSphere.Center, mesh.BoundingSphere.Radius);
					game.Scene.MovingParts.Add(wall);
					walls.Add(wall);
					game.Scene.AddCollisionPolys(mesh, movingPartUpto);
					movingPartUpto++;
					continue;
				}
				if (mesh.Name.Contains("K_"))
				{
					Set(mesh, PartType.KegZone);
					var kz = new KegZone(game, mesh.BoundingSphere.Center, mesh.BoundingSphere.Radius);
					game.Scene.MovingParts.Add(kz);
					KegZones.Add(kz);
					game.Scene.AddCollisionPolys(mesh, movingPartUpto);
					movingPartUpto++;
					continue;
				}
				// AI barrier
				if (mesh.Name.Contains("AI_"))
				{
					// AI barriers keep their collision polys in their own box rather than in the
					// scene, and their meshes are never drawn or given materials.
					Set(mesh, PartType.AIBarrier);
					var barrier = new AIBarrier(mesh.BoundingSphere.Center, mesh.BoundingSphere.Radius);
					barrier.AddPolys(mesh);
					AIBarriers.Add(barrier);
				}
				// regular collision object
				else if (!mesh.Name.StartsWith("T_") && !mesh.Name.Contains("DIST_") && !mesh.Name.Contains("SNO_"))
					game.Scene.AddCollisionPolys(mesh, -1);

				// transparant mesh
				if (mesh.Name.StartsWith("T_"))
					Set(mesh, PartType.Transperant);
				// distant object
				if (mesh.Name.Contains("DIST_"))
					Set(mesh, PartType.Distant);
				// Barrier
				if (mesh.Name.Contains("BARRIER_"))
					Set(mesh, PartType.Barrier);
			}

			// create materials for all drawn objects
			Debug.WriteLine("   * set initial effect params");

			var materialsL = new List<Material>();
			foreach (var mesh in model.Model.Meshes)
			{
				// Barriers are skipped here and in every draw method, so materials holds one entry
				// per part of the remaining meshes, in mesh order; the draw counters depend on
				// this.
				if (IS(mesh, PartType.AIBarrier))
					continue;
				if (IS(mesh, PartType.Barrier))
					continue;
				foreach (var part in mesh.MeshParts)
				{
					// Lighting is set on the effect before StoreParams so the stored material
					// carries it.
					var effect = (SkinnedModelBasicEffect)part.Effect;
					effect.World = Matrix.Identity;
					effect.DirectionalBakeViewProjection = game.Renderer.DirectionalBakeCamera.ViewProjection;
					effect.AmbientLightColor = game.Renderer.AmbientColor;
					effect.LightEnabled = true;
					effect.DirectionalLightColor = game.Renderer.DirectionalLightColor;
					effect.DirectionalLightDirection = game.Renderer.DirectionalLightDirection;
					var mat = new Material();
					mat.StoreParams(effect);
					materialsL.Add(mat);
				}

				// Example: if ten materials exist before a Crowd mesh with three parts, Count
				// becomes 13 and crowdMatNum 12, that mesh's last part.
				if (mesh.Name.Contains("Crowd"))
					crowdMatNum = materialsL.Count - 1;
			}
			materials = materialsL.ToArray();
			crowds[1] = materials[crowdMatNum].DiffuseMap;
			crowdNormals[1] = materials[crowdMatNum].NormalMap;

			// create flingers
			Flingers = new List<Flinger>();
			teleports = new List<Teleport>();
			foreach (var bone in model.Model.Bones)
			{
				// flingers
				if (bone.Name.Contains("FLINGER_"))
				{
					// parse transform
					Vector3 scaling, position;
					Quaternion rotation;
					bone.Transform.Decompose(out scaling, out rotation, out position);
					// The flinger direction is Vector3.Forward rotated by the bone's rotation; the
					// bone's scale is not used.
					var direction = Vector3.Transform(Vector3.Forward, rotation);
					// add new flinger
					var fling = new Flinger(game, position, direction);
					Flingers.Add(fling);
				}

				// teleports
				if (bone.Name.Contains("TELEPORT_"))
				{
					// parse transform
					Vector3 scaling, position;
					Quaternion rotation;
					bone.Transform.Decompose(out scaling, out rotation, out position);
					// add new teleport
					var telep = new Teleport(game, position, teleports);
					// Each teleport receives the same list object that later teleports are added
					// to.
					teleports.Add(telep);
				}
			}

			Debug.WriteLine("   * level.loadcontent done");
		}

		public virtual void OpenDoors(int which) { }
		public virtual void CloseDoors(int which) { }

		public virtual void Initialize()
		{
			// WaypointSystem is created in LoadContent, so Initialize must follow it.
			WaypointSystem.Initialize();
		}

		public virtual void Update(float dt)
		{
			// update parts
			foreach (Lift l in Lifts) l.Update(dt);
			foreach (Door d in doors) d.Update(dt);
			foreach (KegZone kz in KegZones) kz.Update(dt);
			foreach (Teleport tp in teleports) tp.Update();

			// switch crowds
			crowdTimer += game.DT;

			// crowdTimer grows by game.DT, not by the dt argument. Example: at 150.4 the switch
			// happens and 0.4 carries over, because wait is subtracted rather than the timer being
			// reset.
			float wait = 150;

			if (crowdTimer > wait)
			{
				int which;
				// Draws again until the index differs from whichCrowd, so every switch picks a
				// different crowd entry.
				do
				{
					which = game.Random(crowds.Length);
				} while (which == whichCrowd);

				// The material is changed in place; Draw reads it through materials[matUpto] when
				// it reaches the crowd mesh.
				materials[crowdMatNum].DiffuseMap = crowds[which];
				materials[crowdMatNum].NormalMap = crowdNormals[which];
				whichCrowd = which;
				crowdTimer -= wait;
			}
		}

		public void UpdateFlingers()
		{
			foreach (var f in Flingers)
				f.Update();
		}

		// Draw one mesh part
		void DrawMeshPart(ModelMeshPart meshPart, ModelMesh modelMesh)
		{
			// Draw the mesh part
			game.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
			// Callers must already have set Indices to this mesh's index buffer.
			game.GraphicsDevice.Vertices[0].SetSource(modelMesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
			game.GraphicsDevice.DrawIndexedPrimitives(
				PrimitiveType.TriangleList,
				meshPart.BaseVertex, 0,
				meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
		}

		// transform part if neccesary
		void TransformPart(ModelMesh modelMesh, SkinnedModelBasicEffect basicEffect, ref int movingPartUpto)
		{
			// Set move part transform
			if (!IsMovingPart(modelMesh))
			{
				basicEffect.World = Matrix.Identity;
			}
			else
			{
				// Each moving mesh takes the next entry of Scene.MovingParts, whose Transform is a
				// translation by that part's accumulated movement; the counter advances only for
				// moving meshes, matching the order LoadContent added them.
				basicEffect.World = game.Scene.MovingParts[movingPartUpto].Transform;
				movingPartUpto++;
			}
		}

		// Draw all the mesh parts
		void DrawMeshParts(ModelMesh modelMesh, SkinnedModelBasicEffect basicEffect, ref Material lastMat, ref int matUpto)
		{
			// One index buffer serves all parts of a mesh, so it is set once before the loop.
			game.GraphicsDevice.Indices = modelMesh.IndexBuffer;
			foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
			{
				// Set parameters of the matching effect
				materials[matUpto].SetParams(basicEffect, ref lastMat, false);
				lastMat = materials[matUpto];
				matUpto++;

				DrawMeshPart(meshPart, modelMesh);
			}
		}

		// draw the level
		public void Draw(SkinnedModelBasicEffect basicEffect, ref Material lastMat, bool transp)
		{
			// Both counters start at the first mesh; every skipped mesh must still advance them,
			// as below, or later meshes would take another part's material or transform.
			int matUpto = 0;
			int movingPartUpto = 0;
			foreach (var modelMesh in model.Model.Meshes)
			{
				if (IS(modelMesh, PartType.AIBarrier))
					continue;
				if (IS(modelMesh, PartType.Barrier))
					continue;

				// not transperant and transp or transp and not transp or is distant object
				if ((!transp && IS(modelMesh, PartType.Transperant)) || (transp && !IS(modelMesh, PartType.Transperant)) || IS(modelMesh, PartType.Distant))
				{
					// transp true draws only T_ meshes and false only the rest; DIST_ meshes are
					// drawn by DrawDistantObjects instead.
					matUpto += modelMesh.MeshParts.Count;
					if (IsMovingPart(modelMesh))
						movingPartUpto++;
					continue;
				}

				// Set light data of the effect
				var lights = game.Renderer.GetLights(modelMesh.BoundingSphere.Center);
				for (var i = 0; i < basicEffect.PointLights.Count; i++)
				{
					basicEffect.PointLights[i].Color = lights[i, 0];
					basicEffect.PointLights[i].Position = lights[i, 1];
				}

				// transform part if neccesary, don't transform if not needed
				TransformPart(modelMesh, basicEffect, ref movingPartUpto);

				// Commit
				basicEffect.CommitChanges();

				// Draw mesh parts
				DrawMeshParts(modelMesh, basicEffect, ref lastMat, ref matUpto);
			}
		}

		// DRAW OBJECTS THAT ARE VISIBLE IN THE DISTANCE
		public void DrawDistantObjects(float exposure)
		{
			// matUpto follows the same layout as in Draw, so each distant part binds its own
			// material's diffuse map to texture slot 0.
			int matUpto = 0;
			distantEffect.Parameters["matVP"].SetValue(game.Camera.ViewProjection);
			distantEffect.Parameters["exposure"].SetValue(exposure);
			distantEffect.Begin();
			distantEffect.CurrentTechnique.Passes[0].Begin();
			foreach (var modelMesh in model.Model.Meshes)
			{
				if (IS(modelMesh, PartType.AIBarrier)) // never draw those
					continue;
				if (IS(modelMesh, PartType.Barrier)) // never draw those
					continue;
				// ignore all other meshes
				if (!IS(modelMesh, PartType.Distant))
				{
					matUpto += modelMesh.MeshParts.Count;
					continue;
				}

				// set indices
				game.GraphicsDevice.Indices = modelMesh.IndexBuffer;

				foreach (var part in modelMesh.MeshParts)
				{
					distantEffect.GraphicsDevice.Textures[0] = materials[matUpto].DiffuseMap;
					distantEffect.CommitChanges();

					// draw this
					DrawMeshPart(part, modelMesh);

					matUpto++;
				}
			}

			distantEffect.CurrentTechnique.Passes[0].End();
			distantEffect.End();
		}

		// LIGHT MAP BAKING
		public void DrawDepth(bool vsm)
		{
			// Pass 0 draws opaque meshes and pass 1 transparent ones; moving parts, distant meshes
			// and barriers are left out of the bake.
			for (var pass = 0; pass < 2; pass++)
			{
				// Iterate through the mesh parts
				foreach (var modelMesh in model.Model.Meshes)
				{
					if (IS(modelMesh, PartType.Distant)) // never draw those
						continue;
					if (IS(modelMesh, PartType.AIBarrier)) // never draw those
						continue;
					if (IS(modelMesh, PartType.Barrier)) // never draw those
						continue;

					// Skip opaque/transparant parts
					if (pass == 0 && IS(modelMesh, PartType.Transperant))
						continue;
					if (pass == 1 && !IS(modelMesh, PartType.Transperant))
						continue;

					// ignore moving parts
					if (IsMovingPart(modelMesh))
						continue;

					// Iterate through the mesh parts
					var technique = "Model_DepthOnly";
					// Example: pass 1 with vsm gives T_Model_DepthOnly_vsm; pass 0 without vsm
					// gives Model_DepthOnly.
					if (pass == 1)
						technique = "T_" + technique;
					if (vsm)
						technique += "_vsm";
					foreach (var part in modelMesh.MeshParts)
					{
						// Set the effect matching the mesh part
						var effect = (SkinnedModelBasicEffect)part.Effect;
						effect.CurrentTechnique = effect.Techniques[technique];
						effect.World = Matrix.Identity;
						effect.DirectionalViewProjection = game.Renderer.DirectionalBakeCamera.ViewProjection;
					}

					modelMesh.Draw();
				}
				// Without vsm, alpha blending is switched on after pass 0 so the transparent pass
				// blends, and it stays on after pass 1.
				if (!vsm)
					game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			}
		}

		/* DEPTH RENDERING */
		public void DrawDepth(SkinnedModelBasicEffect basicEffect, bool ZPass)
		{
			// With ZPass false only door and lift meshes are drawn, so wall and keg-zone meshes
			// are skipped; with ZPass true all but transparent meshes are drawn. Skipped moving
			// meshes still advance movingPartUpto.
			int movingPartUpto = 0;
			foreach (var modelMesh in model.Model.Meshes)
			{
				if (IS(modelMesh, PartType.Distant)) // never draw those
					continue;
				if (IS(modelMesh, PartType.AIBarrier)) // never draw those
					continue;
				if (IS(modelMesh, PartType.Barrier)) // never draw those
					continue;

				// Skip some parts based on pass and if part is movingpart or transperant
				if (!ZPass)
					if (!IS(modelMesh, PartType.Door) && !IS(modelMesh, PartType.Lift)) // never draw static stuff (except doors and lifts of course)
					{
						if (IsMovingPart(modelMesh))
							movingPartUpto++;
						continue;
					}
				if (ZPass)
					if (IS(modelMesh, PartType.Transperant)) // skip colored parts
					{
						if (IsMovingPart(modelMesh))
							movingPartUpto++;
						continue;
					}

				// transform part if neccesary, don't transform if not needed
				TransformPart(modelMesh, basicEffect, ref movingPartUpto);

				// Commit
				basicEffect.CommitChanges();

				// set indices
				game.GraphicsDevice.Indices = modelMesh.IndexBuffer;

				// Iterate through the individual mesh parts
				foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
				{
					DrawMeshPart(meshPart, modelMesh);
				}
			}
		}

		/// <summary>
		/// True only when every bit of type is set in the mesh's flags; Tag must hold the
		/// PartTypeHolder set in LoadContent.
		/// </summary>
		bool IS(ModelMesh mesh, PartType type)
		{
			if ((((PartTypeHolder)mesh.Tag).Type & type) == type)
				return true;
			return false;
		}
		/// <summary>
		/// Adds the flag with OR, so a mesh can carry several types, such as T_ together with
		/// DIST_.
		/// </summary>
		void Set(ModelMesh mesh, PartType type)
		{
			((PartTypeHolder)mesh.Tag).Type |= type;
		}
		/// <summary>
		/// These are the four types for which LoadContent adds an entry to Scene.MovingParts, which
		/// keeps the draw counters in step with that list.
		/// </summary>
		bool IsMovingPart(ModelMesh mesh)
		{
			if (IS(mesh, PartType.Lift))
				return true;
			if (IS(mesh, PartType.Door))
				return true;
			if (IS(mesh, PartType.Wall))
				return true;
			if (IS(mesh, PartType.KegZone))
				return true;
			return false;
		}

	}
}
