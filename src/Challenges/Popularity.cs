/*
 * Ends a match once a contestant, or in team games a team, has gathered enough crowd fans.
 * CheckForFinished reads game.Crowds.Fans, using the same index for scene actors, fans and
 * players. teamFans is reused scratch space, refilled on every check.
 */
using Creed_Arena.Actors;

namespace Creed_Arena.Challenges
{
	public class Popularity : Challenge
	{
		private int[] teamFans;

		protected float fanTarget = 5000f;

		public Popularity(CreedArena game) : base(game)
		{
			TeamGame = false;
			teamFans = new int[4];
		}

		protected override void InternalInit()
		{
			base.InternalInit();
			if(!game.NetworkGame)
				game.Crowds.RegisterCountdownStart();
		}

		public override void MakeSmall()
		{
			// Halves the goal for team games, from 5000 to 2500.
			if(TeamGame)
				fanTarget *= 0.5f;
		}

		public override Player CheckForFinished()
		{
			Player winner = CheckForMPFinished();
			if(winner != null)
			{
				return winner;
			}
			else
			{
				int i;
				if (TeamGame == false)
				{
					for (i = 0; i < game.Scene.Actors.Count; i++)
					{
						if(!(game.Scene.Actors[i] is Humanoid))
							continue;

						if (game.Crowds.Fans[i] >= fanTarget)
						{
							return game.Players[i];
						}
					}

					return null;
				}
				else
				{
					// Team numbers 1 to 4 map to slots 0 to 3; the strict comparison below gives
					// ties to the lower-numbered team.
					for (i = 0; i < teamFans.Length; i++) teamFans[i] = 0;
					for (i = 0; i < game.Scene.Actors.Count; i++)
					{
						Actor actor = game.Scene.Actors[i];
						teamFans[actor.Player.Team-1] += game.Crowds.Fans[i];
					}

					int bestTeam = -1;
					int bestTeamFans = -1;

					for(i = 0;i < teamFans.Length;i++)
					{
						if(teamFans[i] > bestTeamFans)
						{
							bestTeamFans = teamFans[i];
							bestTeam = i + 1;
						}
					}

					if(bestTeamFans >= fanTarget)
					{
						// find the best player in the team
						bestTeamFans = -1;
						// Example: team fans {2600, 1900, 0, 0} with a target of 2500 picks team 1
						// and returns its member with the most fans.
						int bestPlayerIndex = -1;


						for(i = 0;i < game.Players.Count;i++)
						{
							if (game.Players[i].Team != bestTeam)
								continue;

							if (game.Crowds.Fans[i] > bestTeamFans)
							{
								bestTeamFans = game.Crowds.Fans[i];
								bestPlayerIndex = i;
							}
						}

						return game.Players[bestPlayerIndex];
					}


					return null;
				}
			}
		
		}

		public override bool PermissionToRez(Player player, float rezTimer)
		{
			return true;
		}



	}

}
