/*
 * Runs a frag-limit match: a check ends it once a team's kill count reaches the limit, and TombB
 * builds one concrete team arena on top of it. The Challenge base drives the flow, with
 * InternalInit before play, Update every frame and CheckForFinished for the result. Update shows
 * the score overlay while the lone local player is dead. Once a winner exists, it starts the
 * results chart after finishedTimer passes 12000.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Challenges
{
	public class Deathmatch : Challenge
	{
		/// <summary>
		/// Kills a team needs to win; subclasses overwrite it in their constructors, and MakeSmall
		/// halves it.
		/// </summary>
		protected int fragLimit = 20;

		/// <summary>
		/// True only while Update itself turned the score overlay on, so it hides the overlay just
		/// once after the player respawns.
		/// </summary>
		private bool showingScore = false;
		public Deathmatch(CreedArena game) : base(game)
		{
		}

		protected override void InternalInit()
		{
			base.InternalInit();

			if(!game.NetworkGame)
				game.Crowds.RegisterCountdownStart();
		}

		public override void MakeSmall()
		{
			// Integer halving: 30 becomes 15, and an odd 15 becomes 7.
			if(TeamGame)
				fragLimit /= 2;
		}

		public override Player CheckForFinished()
		{
			if(game.KeyboardState.IsKeyDown(Keys.F12))
				return game.Players[0];

			Player winner = CheckForMPFinished();
			if(winner != null)
			{
				return winner;
			}
			else
			{
				// The team number is the index plus one; if several teams reach the limit, the
				// highest-numbered one wins. Example: TeamKills {30, 12} with a limit of 30 gives
				// team 1.
				int bestIndex = -1;

				for(int i = 0;i < TeamKills.Length;i++)
				{
					if(TeamKills[i] >= fragLimit)
					{
						bestIndex = i+1;
					}
				}

				if (bestIndex != -1)
				{
					return FindBestPlayer(bestIndex);
				}
			}

			return null;
		}

		public override bool PermissionToRez(Player player, float rezTimer)
		{
			return true;
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// show the score on player death
			if (!game.TwoPlayer && game.Players[0].Actor.Dead)
			{
				game.Score.Showing = true;
				showingScore = true;
			}
			else if (showingScore)
			{
				game.Score.Showing = false;
				showingScore = false;
			}

			if(Winner != null)
			{
				// show winner card and chart after fading out
				if(!startedChart &&  finishedTimer > 12000f)
				{
					System.Diagnostics.Debug.WriteLine("starting score");
					startedChart = true;
					game.CardCollection.StartScore();
				}
				else
				{
					game.Score.Showing = false;
				}
			}
		}

	}

	public class TombB : Deathmatch
	{
		public TombB(CreedArena game) : base(game)
		{
			skyName = "midnight";
			title = "Tomb of Karthus";
			description = "Team deathmatch. First team to 30 frags wins.";
			TeamGame = true;
			fragLimit = 30;
			TeamCount = 2;
		}

		public override Level GetLevel()
		{
			Level level = new Levels.Tomb(game);
			ambientLight = new Microsoft.Xna.Framework.Vector3(0.03f, 0.03f, 0.09f) * 1.5f;
			
			game.Renderer.DirectionalLightDirection = Microsoft.Xna.Framework.Vector3.Normalize(new Microsoft.Xna.Framework.Vector3(0.15f, -0.3f, -0.6f));
			game.Renderer.DirectionalLightColor = new Microsoft.Xna.Framework.Vector3(
				0.1f, 0.1f, 0.3f) * 1.5f;
			return level;
		}

		public override ChallengeCard GetCard(Microsoft.Xna.Framework.Rectangle cardShape)
		{
			return new ChallengeCard(game, title.ToUpper(), "team deathmatch", "three VS three", "Fight the Kremlins in a bloody 3 on 3 brawl. First team to hit 30 frags wins.", "TombB", this, cardShape);
		}

		protected override void InternalInit()
		{
			base.InternalInit();

			game.Scene.SkyDome.Brightness = 0.5f;

			Actor actor;
			Player player;

			string[] names = game.Chart.GetContestants(ChartItem.Type.WildCat, 2);

			// Without a second local player, an extra CPU joins team 1 and takes names[1].
			if(!game.TwoPlayer)
			{
				actor = new Actors.Human(game, new Microsoft.Xna.Framework.Vector3(0f, 0.1f, -31f), 0f);
				new Players.CPUContestant(game, actor, 1, names[1], 1f);
			}

			actor = new Actors.Human(game, new Microsoft.Xna.Framework.Vector3(1.3f, 0.1f, -29.5f), 0f);
			new Players.CPUContestant(game, actor, 1, names[0], 1f);

			names = game.Chart.GetContestants(ChartItem.Type.Kremlin, 3);

			actor = new Actors.Kremlin(game, new Microsoft.Xna.Framework.Vector3(-1f, 0.1f, 30.5f), 3.2f);
			player = new Players.CPUContestant(game, actor, 2, names[0], 1f);

			actor = new Actors.Kremlin(game, new Microsoft.Xna.Framework.Vector3(0f, 0.1f, 30.5f), 3.2f);
			player = new Players.CPUContestant(game, actor, 2, names[1], 1f);

			actor = new Actors.Kremlin(game, new Microsoft.Xna.Framework.Vector3(1f, 0.1f, 30.5f), 3.2f);
			player = new Players.CPUContestant(game, actor, 2, names[2], 1f);

			GiveAllRifles();
		}

		protected override void StartMatch()
		{
			base.StartMatch();

			KickStart();
		}

		public override Microsoft.Xna.Framework.Vector3 GetRezPos(Actor actor)
		{
			// Maps a 0 or 1 from Random(2) to -1 or 1, spawning 10 units up at z = -25 or 25.
			int side = game.Random(2)*2 - 1;

			
			return new Microsoft.Xna.Framework.Vector3(0f, 10f, side * 25);
		}
	}

}
