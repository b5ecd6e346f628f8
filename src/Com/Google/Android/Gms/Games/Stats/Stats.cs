/*
 * Contracts for loading player stats: loadPlayerStats takes a client and a bool flag and returns a
 * pending result; the result interface exposes PlayerStats.
 */
namespace Com.Google.Android.Gms.Games.Stats
{
	using Com.Google.Android.Gms.Common.Api;
	
	public interface Stats
	{
		PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
	}
	
	public interface Stats_LoadPlayerStatsResult : Result
	{
		PlayerStats getPlayerStats();
	}
}
