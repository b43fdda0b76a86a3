/*
 * Adds four door groups of two doors each to the level. LoadContent looks up the eight door meshes
 * by name, finds each one's position among the D_ meshes and stores it in doorNums, then
 * initializes every door closed. OpenDoors and CloseDoors then move both doors of a group.
 */
using System.Collections.Generic;
using Creed_Arena.LevelParts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DoorStatus = Creed_Arena.LevelParts.DoorStatus;

namespace Creed_Arena.Levels
{
	public class FourDoors : Level
	{
		/// <summary>
		/// doorNums[group, k] is an index into doors, for group 0 to 3 and k 0 or 1.
		/// </summary>
		protected int[,] doorNums;

		public FourDoors(CreedArena game)
			: base(game)
		{
		}


		public override void OpenDoors(int which)
		{
			doors[doorNums[which, 0]].Move(DoorStatus.opening, 2);
			doors[doorNums[which, 1]].Move(DoorStatus.opening, 2);
			// The sound plays at the first door of the group, and each group keeps its own
			// SoundEffectInstance slot.
			game.SoundModule.Play3D(doorSound, ref doorSoundI[which], doors[doorNums[which, 0]].Position);
		}

		public override void CloseDoors(int which)
		{
			doors[doorNums[which, 0]].Move(DoorStatus.closing, 2);
			doors[doorNums[which, 1]].Move(DoorStatus.closing, 2);
		}

		// load content
		public override void LoadContent(ContentManager content)
		{
			base.LoadContent(content);

			// find doors...
			var list = new List<ModelMesh>();
			// list repeats the Contains("D_") test that Level.LoadContent used to fill doors, in
			// the same mesh order, so an index in list is the same index in doors.
			foreach (var mesh in model.Model.Meshes)
			{
				if (mesh.Name.Contains("D_"))
					list.Add(mesh);
			}

			// setup doors
			doorSoundI = new SoundEffectInstance[4];
			doorSound = game.Content.Load<SoundEffect>("sounds/door");
			doorNums = new int[4, 2];
			doorNums[0, 0] = list.IndexOf(model.Model.Meshes["D_Door_N_R"]);
			doorNums[0, 1] = list.IndexOf(model.Model.Meshes["D_Door_N_L"]);
			doorNums[1, 0] = list.IndexOf(model.Model.Meshes["D_Door_E_R"]);
			doorNums[1, 1] = list.IndexOf(model.Model.Meshes["D_Door_E_L"]);
			doorNums[2, 0] = list.IndexOf(model.Model.Meshes["D_Door_S_R"]);
			doorNums[2, 1] = list.IndexOf(model.Model.Meshes["D_Door_S_L"]);
			doorNums[3, 0] = list.IndexOf(model.Model.Meshes["D_Door_W_R"]);
			doorNums[3, 1] = list.IndexOf(model.Model.Meshes["D_Door_W_L"]);

			doors[doorNums[0, 0]].Initialize(1.8f, Vector3.Left, DoorStatus.closed, true);
			doors[doorNums[0, 1]].Initialize(1.8f, Vector3.Right, DoorStatus.closed, true);
			doors[doorNums[1, 0]].Initialize(1.8f, Vector3.Forward, DoorStatus.closed, true);
			doors[doorNums[1, 1]].Initialize(1.8f, Vector3.Backward, DoorStatus.closed, true);
			doors[doorNums[2, 0]].Initialize(1.8f, Vector3.Right, DoorStatus.closed, true);
			doors[doorNums[2, 1]].Initialize(1.8f, Vector3.Left, DoorStatus.closed, true);
			doors[doorNums[3, 0]].Initialize(1.8f, Vector3.Backward, DoorStatus.closed, true);
			doors[doorNums[3, 1]].Initialize(1.8f, Vector3.Forward, DoorStatus.closed, true);
		}
	}
}
