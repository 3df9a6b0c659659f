namespace EvneDor.HugoTrollRace2.LeaderboardOverride
{
	/// <summary>
	/// Asks how many runs each friend has made since the player last collected from them.
	/// </summary>
	public class GetFriendRaceCounts : FuzzNetRequest
	{
	}
}
