/*
 * Reloads the schedule data of the cartel tournament, crime league and cartel league managers. It
 * also puts five last-fetch timestamps back to their starting value of 1 January 2000.
 */
using System;
using Fabric;

public class LeaderboardUIManager : MonoSingletonAuto<LeaderboardUIManager>
{
	/// <summary>
	/// Each timestamp starts at midnight, 1 January 2000, and LoadData sets it back to that same
	/// value.
	/// </summary>
	public DateTime lastServerFetch_BestCriminals = new DateTime(2000, 1, 1);
	public DateTime lastServerFetch_CartelKings = new DateTime(2000, 1, 1);
    public DateTime lastServerFetch_CrimeLeague = new DateTime(2000, 1, 1);
    public DateTime lastServerFetch_TopCartels = new DateTime(2000, 1, 1); 
    public DateTime lastServerFetch_HighestRank = new DateTime(2000,1,1);

	public void LoadData()
	{
        MonoSingletonAuto<CartelTournamentManager>.Instance.LoadData();
        MonoSingletonAuto<CrimeLeagueManager>.Instance.LoadData();
        MonoSingletonAuto<CartelLeagueManager>.Instance.LoadData();

        // The resets run right after the three loads are started, not when they finish.
        lastServerFetch_BestCriminals = new DateTime(2000, 1, 1);
        lastServerFetch_CartelKings = new DateTime(2000, 1, 1);
        lastServerFetch_CrimeLeague = new DateTime(2000, 1, 1);
        lastServerFetch_TopCartels = new DateTime(2000, 1, 1); 
        lastServerFetch_HighestRank = new DateTime(2000,1,1);
    }

}
