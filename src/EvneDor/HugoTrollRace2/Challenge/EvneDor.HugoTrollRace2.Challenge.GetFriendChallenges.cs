namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// Asks for the challenges friends have sent the player.
	/// </summary>
	public class GetFriendChallenges : FuzzNetRequest
	{
	}
}
