/*
 * Runs the tutorial as a state machine: Update switches on the current Stage, checks that stage's
 * goal each frame and, once the tutorial boxes report it ticked, posts the next message and goal
 * and moves on. Most goals pair goalTimer with Shot or Meleed flags on the three training dummies,
 * which are cleared before a stage counts them; text-only stages wait for MessageDone.
 * InternalInit prepares the HUD and waypoints, then StartTraining places players and dummies and
 * sets the first stage. The Finished stage fades the screen in Draw and hands off to the card
 * collection.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using Creed_Arena.Levels;
using Creed_Arena.Guns;
using Creed_Arena.Actors;
using Creed_Arena.Players;

using Dummy = Creed_Arena.Actors.Dummy;

namespace Creed_Arena.Challenges
{
	public class Training : Challenge
	{
		/// <summary>
		/// The stages run in the order Update moves through them, not the order listed: Start, Run,
		/// Jump, Aim, Shoot, Melee, ChangeView1, ChangeView2, GetWeapon, then the plasma, life bar,
		/// fans, crowd rage and team mate stages, ending at Finished.
		/// </summary>
		private enum Stage
		{
			Start,
			Run,
			Aim,
			Shoot,
			Melee,
			Jump,
            GetWeapon,
            Plasma1,
            Plasma2,
            OtherWeapons,
			ChangeView1,
			ChangeView2,
			LifeBar1,
			LifeBar2,
			FansCounter1,
			FansCounter2,
			FansCounter3,
			CrowdRage1,
			CrowdRage2,
			CrowdRage3,
			TeamMate1,
			TeamMate2,
			Finished
		}
		
		/// <summary>
		/// Spawn, dummy, gun and bench positions are all offsets from this point.
		/// </summary>
		private Vector3 center = new Vector3 (34, 0, 0);
		private TutorialBoxes tuteBoxes;
		private SpriteFont menuItem;
		private Texture2D blank;
		private Stage stage;
		/// <summary>
		/// Accumulated dt for the current stage, compared against thresholds such as 2000 or 8000;
		/// most transitions reset it to 0.
		/// </summary>
		private float goalTimer;
		/// <summary>
		/// One-shot flag that lets a stage fire an action once; in the Finished stage it also tells
		/// Draw to start the fade.
		/// </summary>
		private bool goalFlag;



		public bool TuteBoxShowing
		{
			get { return tuteBoxes.ButtonPressing; }
		}


		public Training (CreedArena game) : base (game)
        {
            title = "";
            description = "";
        }
		
		
		public override ChallengeCard GetCard (Rectangle cardShape)
		{
			return new ChallengeCard (game, "THE TRAINING GROUND", "training", "N/A", "Learn how to be a gladiator.", "Training", this, cardShape);
		}
		
		public override Level GetLevel ()
		{
			return new Levels.Training (game);
		}
		
		protected override void Load ()
		{
			menuItem = game.Content.Load <SpriteFont> ("fonts/menu");
			blank = game.Content.Load <Texture2D> ("textures/blank");
			
			tuteBoxes = new TutorialBoxes (game);
		}
		
		protected override void InternalInit ()
		{
			base.InternalInit ();
			game.Scene.SkyDome.Brightness = 4;
			// The HUD starts hidden apart from names; later stages switch on the life, fans and
			// crowd rage parts as they are taught.
			game.HUD.Visible = false;
			game.HUD.NameVisible = true;
			
			// The waypoint system is built around the training centre and initialised before
			// StartTraining places any actors.
			game.Scene.Level.WaypointSystem = new WaypointSystem (game, "Training", center);
			game.Scene.Level.WaypointSystem.Initialize ();

			StartTraining ();
		}
		
		/// <summary>
		/// Left empty so the base camera setup does not run; StartTraining configures each camera
		/// controller instead.
		/// </summary>
		public override void InitCamera ()
		{
		}

		
		public override Vector3 GetRezPos (Actor actor)
		{
			// Every respawn lands 3 units above the centre, whichever actor it is.
			return center + Vector3.Up * 3;
		}
		
		private void StartTraining ()
		{
			// Player 0's rifle is marked Permanent; the second player's, when there is one, is
			// not.
			game.Players[0].Actor.Move (center);
			Gun gun = new Rifle (game, Vector3.Zero);
			gun.Permanent = true;
			game.Players[0].Actor.TakeGun (gun);

			if (game.Players.Count > 1)
			{
				game.Players[1].Actor.Move (center + new Vector3 (2, 0, 1));
				gun = new Rifle (game, Vector3.Zero);
				game.Players[1].Actor.TakeGun (gun);
			}

            // Three dummies at (5,0,3.8), (0,0,-5) and (20,0,0) from the centre; the Shoot, Melee
            // and later stages count up to exactly these three.
            Actor dummy = new Dummy (game, center + new Vector3(5, 0, 3.8f), 0);
			Player player = new Players.Dummy (game, dummy, 2);
            dummy = new Dummy(game, center + new Vector3(0, 0, -5), 0);
            player = new Players.Dummy(game, dummy, 2);
            dummy = new Dummy(game, center + new Vector3(20, 0, 0), 0);
            player = new Players.Dummy(game, dummy, 2);
			 
			// Camera i follows Scene.Actors[i], which relies on the players' actors being the
			// first entries in the scene, one per camera.
			for (int i = 0; i < game.Cameras.Length; i++)
			{
				game.CameraControllers[i].SetActorTarget (game.Scene.Actors[i]);
				game.CameraControllers[i].Mode = "training-circle";
				game.CameraControllers[i].CamAim = false;
			}
            
            // The crowds stay stopped and muted until the LifeBar2 stage turns them back on.
            game.Music.StartTraining();
            game.Crowds.Stop();

            game.Crowds.Mute();

            stage = Stage.Start;
		}
		
		public override void Update (float dt)
		{
			switch (stage)
			{
				// Gives a pause of 1500 before the first message and goal appear.
				case Stage.Start:
					goalTimer += dt;
					if (goalTimer > 1500)
					{
						tuteBoxes.MakeMessage ("In Creed Arena you can use two different camera modes. First you will learn to play in top-down mode.");
						tuteBoxes.MakeGoal ("Run using the W, A, S and D keys.");
						stage = Stage.Run;
						goalTimer = 0;
					}
					break;
					
				case Stage.Run:		
					// Time counts only on frames with movement input, so the 2000 need not be
					// continuous.
					if (game.Scene.Actors[0].WantedMoveDirection != Vector3.Zero)
						goalTimer += dt;
					if (goalTimer > 2000)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeGoal("Jump onto one of the benches using SPACE.");
						stage = Stage.Jump;
					}
					break;
					
				case Stage.Jump:
					Vector3 actorPos = game.Scene.Actors[0].Position;
					// Only counts once landed; with the centre at (34,0,0) the player must stand
					// at X below 28 or above 40 with Z above 3.
					if (game.Scene.Actors[0].CurrentAction != "airbourne")
					{
						if (actorPos.X < center.X - 6 && actorPos.Z > center.Z + 3)
							tuteBoxes.GoalComplete ();
						if (actorPos.X > center.X + 6 && actorPos.Z > center.Z + 3)
							tuteBoxes.GoalComplete ();
					}
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeGoal ("While you're running aim at the targets using the mouse.");
						stage = Stage.Aim;
						goalTimer = 0;
					}
					break;
					
				case Stage.Aim:
					// Needs aim and movement input on the same frame; 2000 of such frames' dt
					// completes the goal.
					if (
						game.Scene.Actors[0].WantedFaceDirection != Vector3.Zero && 
						game.Scene.Actors[0].WantedMoveDirection != Vector3.Zero)
						goalTimer += dt;
					if (goalTimer > 2000)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeGoal ("Shoot each of the training dummies using the LEFT MOUSE button.");
						stage = Stage.Shoot;
						
						// Shot flags are cleared on entry so hits made in earlier stages do not
						// count.
						for (int i = 0; i < game.Scene.Actors.Count; i++)
						{
							Dummy actor = game.Scene.Actors[i] as Dummy;
							if (actor == null)
								continue;
							actor.Shot = false;
						}
					}						
					break;
					
				case Stage.Shoot:
					int shotCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy actor = game.Scene.Actors[i] as Dummy;
						if (actor == null)
							continue;
						if (actor.Shot)
							shotCount++;
					}
					
					// All three dummies must have been shot since the flags were cleared.
					if (shotCount == 3)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeMessage ("You also melee using the left mouse button. A melee hit will do a large amount of damage to an enemy but you must be standing within swinging range.");
						tuteBoxes.MakeGoal ("Melee each of the training dummies using the LEFT MOUSE button.");
						// CamAim off keeps the top-down mode used in the first stages.
						for (int i = 0; i < game.Cameras.Length; i++)
							game.CameraControllers[i].CamAim = false;
						stage = Stage.Melee;

						for (int i = 0; i < game.Scene.Actors.Count; i++)
						{
							Dummy actor = game.Scene.Actors[i] as Dummy;
							if (actor == null)
								continue;
							actor.Meleed = false;
						}
					}
					break;
					
				case Stage.Melee:
					int meleedCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy actor = game.Scene.Actors[i] as Dummy;
						if (actor == null)
							continue;
						if (actor.Meleed)
							meleedCount++;
					}
					
					if (meleedCount == 3)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeMessage ("Now that you have learnt to play in top-down mode, we will try over-the-shoulder mode.");
						tuteBoxes.MakeGoal ("Press the RIGHT MOUSE button to switch camera mode.");
						for (int i = 0; i < game.Cameras.Length; i++)
							game.CameraControllers[i].CamAim = false;
						stage = Stage.ChangeView1;
					}
					break;

				case Stage.ChangeView1:
					// Passes only when every camera controller has CamAim switched on, so in
					// two-player both players must switch.
					bool pass = true;
					for (int i = 0; i < game.Cameras.Length; i++)
						if (game.CameraControllers[i].CamAim == false)
							pass = false;
					
					if (pass)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						tuteBoxes.MakeGoal ("Shoot each of the training dummies in over-the-shoulder mode.");
						stage = Stage.ChangeView2;

						for (int i = 0; i < game.Scene.Actors.Count; i++)
						{
							Dummy actor = game.Scene.Actors[i] as Dummy;
							if (actor == null)
								continue;
							actor.Shot = false;
						}						
					}
					break;

				case Stage.ChangeView2:
					shotCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy actor = game.Scene.Actors[i] as Dummy;
						if (actor == null)
							continue;
						// While camera 0 is out of aim mode every dummy's flag is cleared, so only
						// hits made in over-the-shoulder mode reach the count of 3; only the first
						// controller is checked.
						if (game.CameraControllers[0].CamAim == false)
							actor.Shot = false;
						else
							if (actor.Shot)
								shotCount++;
					}
					
					if (shotCount == 3)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						StartGetWeapon();
					}
					break;

					
				case Stage.GetWeapon:	
					shotCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy actor = game.Scene.Actors[i] as Dummy;
						if (actor == null)
							continue;
						// Flags clear while the shotgun is not held and goalTimer only runs while
						// it is, so the goal needs over 5000 of holding time and at least two
						// dummies shot.
						if (!(game.Scene.Actors[0].Gun is Shotgun))
							actor.Shot = false;
						else if (actor.Shot)
							shotCount++;
					}
					
					if (game.Scene.Actors[0].Gun is Shotgun)
						goalTimer += dt;
					if (goalTimer > 5000 && shotCount > 1)
						tuteBoxes.GoalComplete ();
					
					if (tuteBoxes.GoalTicked)
					{
                        tuteBoxes.MakeMessage("Now try out the plasma cannon. It can shoot small plasma bursts but its real power comes from its ray blast. The ray blast will penetrate practically anything and does large amounts of damage.");

						// In two-player, unowned guns lying around are removed before the cannons
						// are placed; the second cannon goes 2 units along Z from the first.
						if (game.TwoPlayer)
							RemoveUnusedGuns ();
						Gun	gun = new PlasmaCannon (game, center + new Vector3 (-6.1f, 5, 6.5f));
						gun.Permanent = true;
						
						if (game.TwoPlayer)
						{
							gun = new PlasmaCannon (game, center + new Vector3 (-6.1f, 5, 4.5f));
							gun.Permanent = true;
						}

						for (int i = 0; i < game.Scene.Actors.Count; i++)
						{
							Dummy actor = game.Scene.Actors[i] as Dummy;
							if (actor == null)
								continue;
							actor.Shot = false;
						}
						stage = Stage.Plasma1;
						goalTimer = 0;
					}
					break;

				case Stage.Plasma1:
					// Waits for the cannon message to finish before explaining the charge and
					// setting the goal.
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("To fire a ray blast you must hold LEFT MOUSE button for a while to charge the plasma cannon.");
                        tuteBoxes.MakeGoal("Try out the plasma cannon.");

						stage = Stage.Plasma2;
						goalTimer = 0;
					}
					break;
					

				case Stage.Plasma2:	
					shotCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy actor = game.Scene.Actors[i] as Dummy;
						if (actor == null)
							continue;
						// Same pattern as GetWeapon, with the plasma cannon and a threshold of
						// 7000.
						if (!(game.Scene.Actors[0].Gun is PlasmaCannon))
							actor.Shot = false;
						else if (actor.Shot)
							shotCount++;
					}
					
					if (game.Scene.Actors[0].Gun is PlasmaCannon)
						goalTimer += dt;
					if (goalTimer > 7000 && shotCount > 1)
						tuteBoxes.GoalComplete ();

					if (tuteBoxes.GoalTicked)
					{
                        tuteBoxes.MakeMessage("You will find other powerful weapons once you're in the arena so keep your eyes open.");
                        stage = Stage.OtherWeapons;
					}
					break;

				case Stage.OtherWeapons:
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("I have activated your life bar. As you take damage it will deplete and you will die if it empties completely.");

                        game.HUD.LifeVisible = true;

                        stage = Stage.LifeBar1;
                        goalTimer = 0;
                    }
                    break;

				case Stage.LifeBar1:
					// Every 500 of dt the player hurts itself for 5 while Life is above 25; from
					// 100 that takes 15 hits and stops at 25.
					Actor sam = game.Scene.Actors[0];
					goalTimer += dt;
					if (sam.Life > 25 && goalTimer > 500)
					{
						sam.InflictDamage (5, sam, null, 0, false);
						goalTimer = 0;
					}
					
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("Your life bar will naturally refill over time.");
                        stage = Stage.LifeBar2;
                        
						// Advances the actor by 2000 in one call as the refill message appears.
						sam.Update (2000);
					}
					break;
					
				case Stage.LifeBar2:
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("I have activated your crowd indicators. The number shows how many supporters you have in the crowd.");

						game.HUD.FansVisible = true;
						game.HUD.CrowdRageVisible = true;

                        goalTimer = 0;
                        goalFlag = false;
                        
                        // The crowds are initialised, stopped and unmuted here, the first time
                        // they are heard since StartTraining.
                        game.Crowds.Initialize();
						game.Crowds.Stop();
						game.Crowds.UnMute();

                        stage = Stage.FansCounter1;
					}
					break;
					
				case Stage.FansCounter1:
					goalTimer += dt;
					if (goalTimer > 1000)
					{
						// After 1000 a hit of 85 is registered between Actors[0] and Actors[2];
						// goalFlag keeps it to once, and a second hit is registered as the next
						// message starts.
						if (!goalFlag)
						{
							game.Crowds.RegisterHit(game.Scene.Actors[0], game.Scene.Actors[2], 85);
							goalFlag = true;
						}

						if (tuteBoxes.MessageDone)
						{
							game.Crowds.RegisterHit(game.Scene.Actors[0], game.Scene.Actors[2], 85);

                            tuteBoxes.MakeMessage("Gain supporters by killing enemies in quick succession, finishing enemies off with a melee attack, and just generally kicking ass.");
                            stage = Stage.FansCounter2;
						}
					}
					break;
					
				case Stage.FansCounter2:
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("Any supporters you have at the end of a challenge you keep forever. Creed Arena is won by becoming the most popular gladiator in the tournament.");

                        stage = Stage.FansCounter3;
					}
					break;

				case Stage.FansCounter3:
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("As you impress the crowds your crowd rage meter will fill up. When it is completely full you will go on a crowd-fueled rampage.");

                        game.HUD.CrowdRageVisible = true;
                        // Moves on to CrowdRage2 with the crowds muted again.
                        stage = Stage.CrowdRage2;
						game.Crowds.Mute();
						goalTimer = 0;
						goalFlag = false;
					}
					break;
					
				case Stage.CrowdRage2:
					goalTimer += dt;
					// Every 100 of dt rage rises by 0.01 until player 0 reaches 0.6, about 60
					// pumps from empty; in two-player the second player is pumped alongside but
					// only player 0's level is tested.
					if (goalTimer > 100 && game.Crowds.GetCrowdRage (game.Scene.Actors[0]) < 0.6f)
					{
						game.Crowds.PumpCrowdRage (game.Scene.Actors[0], 0.01f);
						if (game.TwoPlayer)
							game.Crowds.PumpCrowdRage (game.Scene.Actors[1], 0.01f);
						goalTimer = 0;
					}
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("During this rampage you're tougher, run faster, jump higher and melee for massive amounts of damage!");

						// Two-player fills player 0's rage and jumps to the final message,
						// skipping CrowdRage3 and the team mate stages; the return also leaves
						// Update before tuteBoxes.Update on this frame.
						if (game.TwoPlayer)
						{
							game.Crowds.PumpCrowdRage (game.Scene.Actors[0], 1);
							StartLastMessage ();
							return;
						}

                        tuteBoxes.MakeGoal("Experience crowd rage!");
                        stage = Stage.CrowdRage3;

						goalTimer = 0;
						goalFlag = false;
					}
					break;
					
				case Stage.CrowdRage3:
					// The first frame with the message done fills rage once; later frames count
					// 8000 before the goal completes.
					if (!goalFlag && tuteBoxes.MessageDone)
					{
						game.Crowds.PumpCrowdRage (game.Scene.Actors[0], 1);
						goalFlag = true;
					}
					else if (tuteBoxes.MessageDone)
					{
						goalTimer += dt;
						if (goalTimer > 8000)
							tuteBoxes.GoalComplete ();
					}
					if (tuteBoxes.GoalTicked)
					{
                        tuteBoxes.MakeMessage("In many challenges you will have a team mate helping you. Allthough you're able to kill him it will only hurt your chances of victory.");

                        Actor actor = new Human(game, center + new Vector3(1, 5, -4), 0);
						Player player = new TeamMate (game, actor, 1, "Training Instructor", 1f);
						Gun gun  = new Rifle (game, Vector3.Zero);
						actor.TakeGun(gun);

						// Only single-player reaches this stage, so Remove then Insert leaves the
						// team mate at index 1 whether or not it was listed before; TeamMate2 and
						// StartLastMessage cast Players[1] to CPUPlayer and depend on this.
						game.Players.Remove (player);
						game.Players.Insert (1, player);

						((CPUPlayer)player).Wait ();
						
						// Unowned guns are cleared, and both dummy flags reset so TeamMate2 counts
						// fresh hits.
						RemoveUnusedGuns ();

						for (int i = 0; i < game.Scene.Actors.Count; i++)
						{
							Dummy dummy = game.Scene.Actors[i] as Dummy;
							if (dummy == null)
								continue;
							dummy.Shot = false;
							dummy.Meleed = false;
						}						
						
						stage = Stage.TeamMate1;
						goalFlag = false;
						goalTimer = 0;
						break;						

					}
					break;

				case Stage.TeamMate1:
					if (tuteBoxes.MessageDone)
					{
                        tuteBoxes.MakeMessage("Have a go now at attacking the training dummies along side your team mate.");
                        tuteBoxes.MakeGoal("Attack the training dummies with your team mate");
						
						stage = Stage.TeamMate2;
					}
					break;
					
				case Stage.TeamMate2:
					// The team mate is kept waiting until the message finishes, then started once.
					if (tuteBoxes.MessageDone && !goalFlag)
					{
						((CPUPlayer)game.Players[1]).KickStart ();
						goalFlag = true;
					}
					
					int hitCount = 0;
					for (int i = 0; i < game.Scene.Actors.Count; i++)
					{
						Dummy dummy = game.Scene.Actors[i] as Dummy;
						if (dummy == null)
							continue;
						if (dummy.Shot || dummy.Meleed)
							hitCount ++;
					}
					
					goalTimer += dt;
					// All three dummies must be shot or meleed and over 10000 of dt spent here;
					// the timer was last reset when CrowdRage3 completed, and TeamMate1 does not
					// add to it.
					if (hitCount == 3 && goalTimer > 10000)
						tuteBoxes.GoalComplete ();
						
					if (tuteBoxes.GoalTicked)
					{
						StartLastMessage ();
					}
					break;
					
				case Stage.Finished:
					if (tuteBoxes.MessageDone)
					{			
						// Once the last message is done, goalFlag switches on the fade in Draw and
						// goalTimer runs from 0; past 8000 completion is registered and the card
						// collection started.
						for (int i = 0; i < game.Cameras.Length; i++)
							game.CameraControllers[i].Mode = "move_to_door";
							
						goalFlag = true;
						goalTimer += dt;
						if (goalTimer > 8000)
						{
							game.Crowds.Initialize ();
							game.CardCollection.RegisterCompletion (false);
							game.CardCollection.Start (false);
						}
					}
					break;
					
			}
			
			tuteBoxes.Update (dt);
		}
		
		
		/// <summary>
		/// Places a permanent shotgun on the left bench, a second one 2 units along X for
		/// two-player, clears Shot flags and resets the timer for the GetWeapon stage.
		/// </summary>
		private void StartGetWeapon ()
		{
			
			tuteBoxes.MakeMessage("To swap with a weapon on the ground simply run into it. Have a go of the shotgun sitting on the left bench.");
			tuteBoxes.MakeGoal("Pick up and use the shotgun on the dummies.");

			Gun gun = new Shotgun (game, center + new Vector3(-6.1f, 5, 4));
			gun.Permanent = true;
			
			if (game.TwoPlayer)
			{
				gun = new Shotgun (game, center + new Vector3(-4.1f, 5, 4));
				gun.Permanent = true;
			}

			for (int i = 0; i < game.Scene.Actors.Count; i++)
			{
				Dummy actor = game.Scene.Actors[i] as Dummy;
				if (actor == null)
					continue;
				actor.Shot = false;
			}
			stage = Stage.GetWeapon;
			goalTimer = 0;
		}
		
		/// <summary>
		/// Posts the closing message, pauses the team mate in single-player, and clears goalFlag
		/// and goalTimer so the fade in Draw waits for the Finished stage to set the flag again.
		/// </summary>
		private void StartLastMessage ()
		{
			tuteBoxes.MakeMessage ("Good work. You're finally ready to die in front of thousands of spectators. Gladiator, I salute you!");
			if (!game.TwoPlayer)
				((CPUPlayer)game.Players[1]).Wait();
			stage = Stage.Finished;
			
			goalTimer = 0;
			goalFlag = false;
			
			for (int i = 0; i < game.Cameras.Length; i++)
				game.CameraControllers[i].CamAim = false;
		}
		
		/// <summary>
		/// Calls Die on each gun in the scene that has no owner, leaving carried guns in place.
		/// </summary>
		private void RemoveUnusedGuns ()
		{
			for (int i = 0; i < game.Scene.Guns.Count; i++)
			{
				Gun gun = game.Scene.Guns[i];
				if (gun.Owner == null)
					gun.Die ();
			}
		}
			
		/// <summary>
		/// Respawning is always allowed, whatever the timer.
		/// </summary>
		public override bool PermissionToRez (Player player, float rezTimer)
		{
			return true;
		}
		
		/// <summary>
		/// Weapons are placed 5 units above the base position.
		/// </summary>
		protected override Vector3 GetWeaponPlacementPos ()
		{
			return base.GetWeaponPlacementPos () + Vector3.Up * 5;
		}
		
		public override void Draw ()
		{
			tuteBoxes.Draw ();
			// Alpha is goalTimer / 8000, so the black overlay is half opaque at 4000 and fully
			// opaque at 8000.
			if (stage == Stage.Finished && goalFlag)
			{
				game.SpriteBatch.Begin ();
				Color color = new Color (0f, 0f, 0f, goalTimer / 8000);
				game.SpriteBatch.Draw (blank, new Rectangle (0, 0, game.Width, game.Height), color);
				game.SpriteBatch.End ();
			}
			base.Draw ();
		}
		
	}
}
