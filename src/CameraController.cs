/*
 * Computes a wanted camera position and target every frame and hands them to camera.MoveAim at the
 * end of Update. In aim mode the camera sits a short distance behind a pivot near the target
 * actor's gun and is pulled in when scene collision blocks the view. Otherwise the Mode string
 * picks a routine that fills the wanted values: arena circle, two-actor circle, scripted shots,
 * attractor flythrough, menu or door move. MoveCamera then eases those values from the camera's
 * current pose. Update resets or overwrites shared fields such as wantedPos, wantedTarg,
 * forceCircle, cameraSpeed and timer each frame, and nearly every path reads actorTarget, so
 * SetActorTarget must be called before Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Creed_Arena.Challenges;

namespace Creed_Arena
{
	public class CameraController
	{
		private CreedArena game;
		private Camera camera;
		private Actor actorTarget;

		private float cameraSpeed;

		private float arenaRadius = 30;
		private float circleHeight = 13;
		private float centerOffset = 6;

		private bool camAim;
		public bool CamAim
		{
			get { return camAim; }
			// In two-player games, entering aim mode widens the field of view to 1.2 and leaving
			// it sets 0.8, then rebuilds the matrices. In single-player games only the flag
			// changes.
			set { 
				camAim = value;
				if (game.TwoPlayer)
				{
					if (camAim)
						camera.FieldOfView = 1.2f;
					else
						camera.FieldOfView = 0.8f;
					camera.CalcMatricies();
				}
			}
		}

		/// <summary>
		/// Orbit centre that MoveCamera circles around. Update resets it to the origin each frame,
		/// and only TrainingCircle moves it.
		/// </summary>
		private Vector3 circleCenter;
		public Vector3 AimDir;
		public float VerticalAim;

		public string Mode = "circle";
		/// <summary>
		/// When true, MoveCamera moves the camera by angle, height and distance around
		/// circleCenter. Modes that set explicit positions clear it so wantedPos is eased directly.
		/// </summary>
		private bool forceCircle = true;
		private Vector3 wantedPos = Vector3.Zero;
		private Vector3 wantedTarg = Vector3.Zero;
		private float wantedAngle = 0;
		private float wantedDist = 0;
		private float wantedHeight = 0;
		private float overShoulderDist = 2;
		/// <summary>
		/// Kept between frames by AvoidBlock, so after an obstruction clears the camera drifts back
		/// out instead of jumping.
		/// </summary>
		private float currentDistFromPivot = 0;

		private float shakeTimer = 0;
		private float shakeStrength;
		private bool shake = false;

		private float teleTimer = 0;
		private bool teleMove = false;

		/// <summary>
		/// Set the first time Circle sees the target inside the ±28 square. Only then is CamAim
		/// taken from the player's preference. Initialize clears it again.
		/// </summary>
		private bool leftBox;
		public bool PlayerInBox { get; set; }
		private Vector3 oldPos;

		/// <summary>
		/// Update sets this to -1 each frame. Modes then write their own id into it, and InBox
		/// writes 1 to 4 depending on the side the actor is on.
		/// </summary>
		public int SingleCam = -1;

		private Texture2D centerBake;
		private Matrix centerBakeVP;
		private int stage = -1;
		private float rotation = 0;
		private float timer = 0;
		private bool switchedBake = false;

		public CameraController(Camera camera, CreedArena game)
		{ 
			this.camera = camera;
			this.game = game;
		}

		public void Initialize()
		{
			// Goes through the property so the two-player field of view is applied too.
			CamAim = true;
			leftBox = false;
			VerticalAim = 0;
			System.Diagnostics.Debug.WriteLine("initialized: leftBox is " + leftBox.ToString() + " camAim is: " + camAim.ToString());
		}

		public void SetActorTarget(Actor actor)
		{
			actorTarget = actor;
		}

		/// <summary>
		/// Calling this again restarts the 500-unit shake timer, so repeated hits extend the shake.
		/// Strength feeds the divisor 1000 - strength*800: 0 divides by 1000 and 1 divides by 200,
		/// so a stronger shake moves the camera further.
		/// </summary>
		public void Shake(float strength)
		{
			shake = true;
			shakeTimer = 0;
			shakeStrength = strength;
		}

		/// <summary>
		/// Casts a ray backward from the pivot along -dir. A hit closer than the current distance
		/// minus the margin, or closer than the ideal distance, snaps the camera to just in front
		/// of the surface. Otherwise currentDistFromPivot eases toward idealDist by a dt/1000
		/// fraction. For example, dt 16, current 1 and ideal 2 give 1.016. The result is written
		/// only to wantedPos.
		/// </summary>
		private void AvoidBlock(Vector3 pivot, Vector3 dir, float idealDist, float dt)
		{
			bool fine = true;
			float margin = 0.3f;
			Ray ray = new Ray(pivot, -dir);
			Vector3? hit = game.Scene.Collision(ray);
			if (hit.HasValue)
			{
				float checkDist = Vector3.Distance(hit.Value, pivot);
				if (checkDist < currentDistFromPivot - margin || checkDist < idealDist)
				{
					// dir points from the camera toward the pivot, so adding it steps the camera
					// off the surface by the margin.
					wantedPos = hit.Value + dir * margin;
					currentDistFromPivot = checkDist - margin;
					fine = false;
				}
			}

			if (fine)
			{
				currentDistFromPivot += (idealDist - currentDistFromPivot) * (dt / 1000);
				wantedPos = pivot - dir * currentDistFromPivot;
			}
		}

		/// <summary>
		/// Free-fly control. The left stick moves along the view direction and strafes sideways.
		/// The right stick changes yaw and pitch, and full deflection changes an angle by 1/40
		/// radian per call.
		/// </summary>
		private void ControlCam(GamePadState currentState)
		{
			Vector3 rot = new Vector3(0, Helper.Dir2Rot(camera.Direction) + (float)(Math.PI / 2), Helper.Dir2RotY(camera.Direction));
			float rSpeed = 40;

			if (currentState.IsButtonDown(Buttons.LeftThumbstickUp) || currentState.IsButtonDown(Buttons.LeftThumbstickDown))
				camera.Position += Vector3.Normalize(camera.Target - camera.Position) * currentState.ThumbSticks.Left.Y * 0.5f;
			if (currentState.IsButtonDown(Buttons.LeftThumbstickLeft) || currentState.IsButtonDown(Buttons.LeftThumbstickRight))
				camera.Position -= new Vector3((float)Math.Sin(rot.Y), 0.0f, (float)Math.Cos(rot.Y)) * currentState.ThumbSticks.Left.X * 0.5f;

			if (currentState.IsButtonDown(Buttons.RightThumbstickUp))
				rot.Z -= currentState.ThumbSticks.Right.Y / rSpeed;
			if (currentState.IsButtonDown(Buttons.RightThumbstickDown))
				rot.Z -= currentState.ThumbSticks.Right.Y / rSpeed;
			if (currentState.IsButtonDown(Buttons.RightThumbstickLeft))
				rot.Y -= currentState.ThumbSticks.Right.X / rSpeed;
			if (currentState.IsButtonDown(Buttons.RightThumbstickRight))
				rot.Y -= currentState.ThumbSticks.Right.X / rSpeed;

			camera.MoveRotate(camera.Position, rot);
		}

		public void Update(float dt)
		{
			// Per-frame defaults that the mode routines below may override.
			forceCircle = true;
			circleCenter = Vector3.Zero;
			SingleCam = -1;

			if (CamAim)
			{
				cameraSpeed = 1;

				// The pivot keeps the gun's horizontal position but sits 1.2 above the actor's
				// centre.
				Vector3 pivot = actorTarget.GunPos;
				pivot.Y = actorTarget.Center.Y + 1.2f;
				Vector3 dir = Helper.Rot2Dir(actorTarget.Rotation, VerticalAim);

				float dist = overShoulderDist;
				if (game.TwoPlayer)
					dist *= 0.7f;
				// An actor with this exact name keeps the full distance even in two-player games
				// and uses a higher pivot.
				if (actorTarget.Name == "Death Knight")
				{
					dist = overShoulderDist;
					pivot = actorTarget.GunPos;
					pivot.Y = actorTarget.Center.Y + 1.4f;
				}

				// Checks for geometry between the gun and the raised pivot. A closer hit moves the
				// pivot 0.4 short of it, so AvoidBlock's backward ray does not start inside a
				// wall.
				Vector3 aimDir = pivot - actorTarget.GunPos;
				aimDir.Normalize();

				Ray ray = new Ray(actorTarget.GunPos, aimDir);
				Vector3? hit = game.Scene.Collision(ray);
				if (hit.HasValue && Vector3.Distance(hit.Value, actorTarget.GunPos) < Vector3.Distance(actorTarget.GunPos, pivot))
				{
					float checkDist = Vector3.Distance(actorTarget.GunPos, hit.Value);
					pivot = actorTarget.GunPos + aimDir* (checkDist - 0.4f);
				}
				
				AvoidBlock(pivot, dir, dist, dt);
				// Looks one unit ahead along the aim direction. In aim mode MoveCamera is skipped,
				// so this pose is applied without easing.
				wantedTarg = wantedPos + dir;
			}
			else
			{
				cameraSpeed = 0.1f;
				switch (Mode)
				{
					case "circle":
						Circle();
						break;
					case "multi-circle":
						MultiCircle();
						break;
					case "training-circle":
						SingleCam = 10;
						TrainingCircle();
						break;
					case "death-shot":
						SingleCam = 11;
						DeathShot(dt);
						break;
					case "team-shot":
						SingleCam = 12;
						TeamShot(dt);
						break;
					case "crowd-shot":
						SingleCam = 13;
						CrowdShot(dt);
						break;
					case "attractor":
						SingleCam = 14;
						Attractor(dt);
						break;
					case "menu":
						Menu();
						break;
					case "move_to_door":
						SingleCam = 15;
						 // oldPos resyncs to the camera once they are more than 20 apart. It then
						 // advances by fixed per-frame steps that are not scaled by dt, with a
						 // different drift once the camera passes X = -25.
						 if (Vector3.Distance(camera.Position, oldPos) > 20)
						 oldPos = camera.Position;
							
						forceCircle = false;
						cameraSpeed = 0.0175f; // 0.035 ~ 1 second; 0.0175 ~ 2 second
						if (camera.Position.X > -25) // 25~30 for 1 second to go through door
						{
							if (oldPos.Y > 6)
								oldPos.Y -= 0.04f;
							oldPos += new Vector3(-0.34f, -0.0f, 0.01f);
						}
						else
						{
							oldPos += new Vector3(-0.3f, 0.015f, -0.04f);
						}
						wantedPos = oldPos;

						// Moves the target 10% of the way toward (-460, 30, 50) each frame.
						wantedTarg = camera.Target + (new Vector3(-230, 15, 25)*2 - camera.Target) * 0.1f;
						break;
				}
			}
			
			if (shake)
			{
				Vector3 shift = new Vector3(game.Random(100) - 50, game.Random(100) - 50, game.Random(100) - 50);
				shift = shift / (1000 - shakeStrength * 800);
				// In aim mode the offset is quartered and applied to the wanted target. Otherwise
				// it is added straight to camera.Target, which MoveCamera then eases from.
				if (CamAim)
					wantedTarg += shift / 4;
				else
					camera.Target += shift ;

				shakeTimer += dt;
				if (shakeTimer > 500)
					shake = false;
			}

			if (!CamAim)
				MoveCamera(dt);
			camera.MoveAim(wantedPos, wantedTarg);
		}

		/// <summary>
		/// Places the camera 36 units out along whichever side the actor is past (±28), at height
		/// 2, looking at the actor. Z is tested first, so in a corner the Z side wins. Setting
		/// camera.Position directly makes this a cut rather than a glide.
		/// </summary>
		private void InBox()
		{
			forceCircle = false;
			float dist = 36;
			if (game.TwoPlayer)
				dist = 36;

			if (actorTarget.Position.Z < -28)
			{
				camera.Position = new Vector3(0, 2, -dist);
				SingleCam = 1;
			}
			else if (actorTarget.Position.Z > 28)
			{
				camera.Position = new Vector3(0, 2, dist);
				SingleCam = 2;
			}
			else if (actorTarget.Position.X < -28)
			{
				camera.Position = new Vector3(-dist, 2, 0);
				SingleCam = 3;
			}
			else if (actorTarget.Position.X > 28)
			{
				camera.Position = new Vector3(dist, 2, 0);
				SingleCam = 4;
			}
			if (actorTarget.Position.Y > 2)
			{
				camera.Position += Vector3.Up * 2.0f;
			}

			wantedPos = camera.Position;
			wantedTarg = actorTarget.Center + Vector3.Up * 0.5f;
		}

		/// <summary>
		/// Inside the ±28 square the orbit angle follows the player's direction from the arena
		/// centre. Height grows by one fifth of the player's distance from the centre: 10 units out
		/// gives 13 + 2 = 15.
		/// </summary>
		private void Circle()
		{
			// if player is in
			if (actorTarget.Position.Z < -28 || actorTarget.Position.Z > 28 || actorTarget.Position.X < -28 || actorTarget.Position.X > 28)
			{
				PlayerInBox = true;
				InBox();
			}
			else
			{
				if (!leftBox  && !(game.Challenge is Collect))
				{
					leftBox = true;
					// The cast requires the target to be controlled by a HumanPlayer whenever this
					// branch runs.
					CamAim = ((Players.HumanPlayer)actorTarget.Player).PreferCamAim;
					System.Diagnostics.Debug.WriteLine("leaving box, leftBox is " + leftBox.ToString() + " camAim is: " + camAim.ToString());
				}
				PlayerInBox = false;
				Vector3 pos = actorTarget.Position;
				Vector3 dir = Vector3.Normalize(- pos);
				dir.Y = 0.0f;
				wantedAngle = Helper.Dir2Rot(-dir);
				wantedHeight = circleHeight + pos.Length() / 5;
				wantedDist = 30;
				wantedTarg = pos;
				// Keeps the look target within 23 units of the centre. A player at (25, 0, 0)
				// gives a target of (23, 0, 0).
				if (wantedTarg.Length() > wantedDist - 7)
					wantedTarg = (wantedDist - 7) * -dir;
			}
		}

		/// <summary>
		/// Orbits a fixed centre at distance 18 and height 13. The target is placed 6 units beyond
		/// the player on the side away from that centre. In two-player games the followed point is
		/// the actors' midpoint shifted by (2, 0, 8).
		/// </summary>
		private void TrainingCircle()
		{
			Vector3 circlePos = new Vector3(40, 0, 25);

			Vector3 pos;
			if (game.TwoPlayer)
				pos = (game.Scene.Actors[0].Position + game.Scene.Actors[1].Position) / 2 + new Vector3(2, 0, 8);
			else
				pos = actorTarget.Position;
			circleCenter = circlePos;

			Vector3 dir = Vector3.Normalize(-(pos - circlePos));
			dir.Y = 0.0f;
			wantedAngle = Helper.Dir2Rot(-dir);
			wantedHeight = 13;
			wantedDist = 18;
			wantedTarg = pos - dir * 6;
			PlayerInBox = false;
		}

		/// <summary>
		/// Freezes game speed. DeathShot raises it to 0.2 and speeds the camera up once its timer
		/// passes 3500.
		/// </summary>
		public void StartDeathShot()
		{
			timer = 0;
			Mode = "death-shot";
			game.Speed = 0;
		}

		private void DeathShot(float dt)
		{
			forceCircle = false;
			
			timer += dt;
			if (timer < 3500)
				cameraSpeed = 0.01f;
			else
			{
				cameraSpeed = 0.05f;
				game.Speed = 0.2f;
			}

			// Falls back to the second player's actor when nothing was recorded or the recorded
			// victim is the target itself.
			if (game.Crowds.LastKilled == null || game.Crowds.LastKilled == actorTarget)
				game.Crowds.LastKilled = game.Players[1].Actor;

			Vector3 pos = game.Crowds.LastKilled.Center + Vector3.Up * 0.5f;
			// Nudges the point so the normalisation below never gets a zero vector.
			if (pos == actorTarget.Center)
				pos += Vector3.One;

			Vector3 dir = Vector3.Normalize((actorTarget.Center) - pos);
			// Rotates the horizontal direction 90 degrees so both actors are seen from the side. A
			// purely vertical offset leaves zero, so Left is used instead.
			dir = new Vector3(dir.Z, 0, -dir.X);
			if (dir == Vector3.Zero)
				dir = Vector3.Left;

			AvoidBlock(pos, dir, 4, dt);
			wantedTarg = pos;
		}

		/// <summary>
		/// Same orbit as CrowdShot, but CrowdShot's speed is overridden afterwards with slower
		/// easing.
		/// </summary>
		private void TeamShot(float dt)
		{
			CrowdShot(dt);
			cameraSpeed = 0.01f;
		}

		private void CrowdShot(float dt)
		{
			forceCircle = false;
			cameraSpeed = 0.05f;
			Vector3 pos = actorTarget.Center;

			timer += dt;
			// The orbit angle comes from the shared timer at one radian per 10000 units. The timer
			// is not reset here, so it continues from its current value.
			wantedAngle = timer / 10000.0f;

			wantedDist = 5;
			Vector3 wantedDir = Vector3.Normalize(Helper.Rot2Dir(wantedAngle) + Vector3.Up * 0.1f);

			AvoidBlock(pos, wantedDir, 5f, dt);

			wantedTarg = actorTarget.Center + Vector3.Up*0.6f;
		}

		private void MultiCircle()
		{
			// Only the Z bounds of the two actors are tested, and InBox then frames actorTarget.
			if (game.Scene.Actors[0].Position.Z < -28 
				|| game.Scene.Actors[0].Position.Z > 28
				|| game.Scene.Actors[1].Position.Z < -28 
				|| game.Scene.Actors[1].Position.Z > 28)
			{
				InBox();
			}
			else
			{
				Actor actor1 = game.Scene.Actors[0];
				Actor actor2 = game.Scene.Actors[1];

				Vector3 center = (actor1.Position + actor2.Position) / 2;
				// While one actor's LifeTimer is below 1000, the centre's height comes from the
				// other actor.
				if (actor1.LifeTimer < 1000)
					center.Y = actor2.Position.Y;
				else if (actor2.LifeTimer < 1000)
					center.Y = actor1.Position.Y;

				float dist = Vector3.Distance(actor1.Position, actor2.Position);
				// The angle is only re-aimed when the actors are more than 15 apart. It picks the
				// perpendicular on the camera's current side so the camera does not swing across.
				// Otherwise the previous wantedAngle stays.
				if (dist > 15)
				{
					Vector3 camDir = Vector3.Normalize(actor1.Position - actor2.Position);
					Vector3 dirPos = new Vector3(-camDir.Z, 0, camDir.X);
					Vector3 dirNeg = new Vector3(camDir.Z, 0, -camDir.X);
					Vector3 dir = dirPos;
					if (Vector3.Dot(camera.Position, dirNeg) > 0)
						dir = dirNeg;
					else
						dir = dirPos;
					wantedAngle = Helper.Dir2Rot(dir);
				}

				// At 20 apart, height is 15 + 4 = 19 and distance is 34. When the camera is on the
				// opposite side of the origin from the centre, the distance shrinks by 0.8 of the
				// centre's length.
				float height = 15 + Math.Max(0, dist - 10) * 0.4f;
				wantedDist = 15 + height;

				if (Vector3.Dot(center, camera.Position) < 0)
					wantedDist -= center.Length() * 0.8f;

				wantedHeight = height;

				wantedTarg = center;
			}
		}

		public void StartAttractor()
		{
			stage = -1;
			wantedPos = Vector3.Zero;
			wantedTarg = Vector3.Zero;
			rotation = 0;
			timer = 0;
			switchedBake = false;

			Mode = "attractor";
			CamAim = false;
			camera.MoveRotate(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
		}

		/// <summary>
		/// Staged flythrough. Stage -1 snaps the camera and sets the renderer bake values. Stage 0
		/// sets the start point and stage 1 waits until the camera is within 15 of it. Stages 2 to
		/// 4 climb, drift and descend by moving oldPos. Stages 5 and 6 then alternate between
		/// orbiting and following a random actor.
		/// </summary>
		private void Attractor(float dt)
		{
			Vector3 World_BoxPos = new Vector3(217, 1f, -2);
			Vector3 World_TronPos = new Vector3(50, 20f, 0);

			cameraSpeed = 0.003f;
			forceCircle = false;

			// Stages that only move oldPos still steer the camera through this line.
			wantedPos = oldPos;

			switch (stage)
			{
				// fly to cover box
				case -1:
					camera.MoveAim(World_BoxPos, World_TronPos);
					game.Renderer.BakeScale = 0.007f;
					game.Renderer.ShadowPos = new Vector3(0, -1.5f, 0);
					game.Renderer.DeviceReset = true;
					stage++;
					break;
				case 0:
					wantedPos = World_BoxPos + new Vector3(-40, 1f, 0);
					wantedTarg = new Vector3(50, 20, 0);
					oldPos = wantedPos;
					stage++;
					break;
				case 1:
					if (Vector3.Distance(oldPos, camera.Position) < 15)
					{
						wantedTarg = Vector3.Zero;
						stage++;
					}
					break;
				case 2:
					oldPos += new Vector3( -dt * 0.02f, dt * 0.1f, 0);
					wantedTarg += new Vector3(0, dt * 0.03f, 0);
					if (camera.Position.Y > 63)
						stage++;
					break;
				case 3:
					if (oldPos.Y > 90)
						oldPos.Y--;
					oldPos += new Vector3(-dt * 0.03f, 0, -dt * 0.01f);
					if (camera.Position.Y > 95 && !switchedBake)
					{
						game.Renderer.BakeScale = 0.025f;
						game.Renderer.ShadowPos = Vector3.Zero;
						game.Renderer.DeviceReset = true;
						switchedBake = true;
					}
					if (camera.Position.X < 112)
						stage++;
					break;
				case 4:
					oldPos += new Vector3(-dt * 0.01f, -dt * 0.05f, -dt * 0.0f);
					if (oldPos.Y < 43)
						oldPos.Y = 43;
					if (new Vector2(camera.Position.X, camera.Position.Z).Length() < 68)
					{
						// Converts the camera's position into an orbit angle around (50, 20, 0).
						// The timer starts at 10000, so stage 5's first frame already exceeds 6000
						// and passes straight to stage 6 with a random actor.
						rotation = Helper.Dir2Rot(Vector3.Normalize(camera.Position - new Vector3(50, 20, 0)));
						stage = 5;
						timer = 10000;
					}
					wantedTarg = new Vector3(0, 0, 0);
					break; 
				case 5:
					rotation += dt / 6000;
					// Radius 68 around (50, 20, 0), lifted by 43 to a height of 63.
					wantedPos = Helper.Rot2Dir(rotation) * 68 + new Vector3(50, 20f, 0) + Vector3.Up * 43;
					wantedTarg = new Vector3(0, 0, 0);
					if (timer == 0)
					{
						camera.MoveAim(wantedPos, wantedTarg);
						rotation += 0.3f;
					}
					timer += dt;
					if (timer > 6000)
					{
						timer = 0;
						stage = 6;
						actorTarget = game.Scene.Actors[game.Random(game.Scene.Actors.Count)];
					}
					break;
				case 6:
					// The cast requires a CPUPlayer. The camera follows 4 units behind and 4 above
					// the actor, looking at its target or at the fixed point.
					if (((Players.CPUPlayer)actorTarget.Player).Target == null)
						wantedTarg = World_TronPos;
					else
						wantedTarg = ((Players.CPUPlayer)actorTarget.Player).Target.Center;
					Vector3 wantedDir = wantedTarg - actorTarget.Center;
					if (wantedDir != Vector3.Zero)
						wantedDir.Normalize();
					wantedPos = actorTarget.Center - wantedDir * 4 + Vector3.Up * 4;
					if (timer == 0)
						camera.MoveAim(wantedPos, wantedTarg);
					timer += dt;
					if (timer > 6000)
					{
						timer = 0;
						stage = 5;
					}
					break;
			}
		}

		private void Menu()
		{
			forceCircle = false;
			cameraSpeed = 0.01f;
			wantedTarg = new Vector3(-10, 10, -15);
			wantedPos = new Vector3(15, 1, -10);
		}

		/// <summary>
		/// With forceCircle set, it splits the camera pose into angle, height and distance around
		/// circleCenter and eases each by the speed fraction. Without it, position and target are
		/// eased directly. Either way the result is lifted to the ground.
		/// </summary>
		private void MoveCamera(float dt)
		{
			float speed = cameraSpeed;

			if (forceCircle)
			{
				// Keeps height below distance so Asin below stays defined.
				if (wantedHeight > wantedDist - 0.01f)
					wantedHeight = wantedDist - 0.01f;

				float currentAngle = Helper.Dir2Rot(camera.Position - circleCenter);
				float currentHeight = camera.Position.Y - circleCenter.Y;
				float currentDist = Vector3.Distance(camera.Position, circleCenter);

				float angleStep = MathHelper.WrapAngle(wantedAngle - currentAngle) * speed;
				float maxSpeed = 0.01f;

				if (!game.TwoPlayer)
				{
					if (game.Scene.Actors[0].Dead || game.Scene.Actors[0].Transported)
					{
						// Consumes the flag. For 500 units after a single-player death or teleport
						// the angle step is not clamped, letting the camera swing quickly.
						game.Scene.Actors[0].Transported = false;
						teleTimer = 0;
						teleMove = true;
					}
					if (teleMove)
					{
						teleTimer += game.DT;
						if (teleTimer > 500)
							teleMove = false;
					}
				}

				if (!teleMove)
					angleStep = Math.Max(-maxSpeed, Math.Min(maxSpeed, angleStep));

				float newAngle = currentAngle + angleStep;

				float height = currentHeight + (wantedHeight - currentHeight) * speed;
				float dist = currentDist + (wantedDist - currentDist) * speed;

				double A = Math.Asin(height / dist);
				// dist*cos(asin(h/d)) is the horizontal radius, so dist 30 and height 18 give 24.
				float angleDist = dist * (float)Math.Cos(A);
				wantedPos = Helper.Rot2Dir(newAngle) * angleDist + Vector3.Up * height + circleCenter;

				wantedTarg = camera.Target + (wantedTarg - camera.Target) * speed;
			}
			else
			{
				wantedPos = camera.Position + (wantedPos - camera.Position) * speed;
				wantedTarg = camera.Target + (wantedTarg - camera.Target) * speed;
			}

			// Casts upward from 30 below. A hit above wantedPos lifts the camera to that height.
			Vector3? ground = game.Scene.Collision(new Ray(wantedPos + Vector3.Down * 30, Vector3.Up));
			if (ground.HasValue && wantedPos.Y < ground.Value.Y)
				wantedPos.Y = ground.Value.Y;
		}
	}
}
