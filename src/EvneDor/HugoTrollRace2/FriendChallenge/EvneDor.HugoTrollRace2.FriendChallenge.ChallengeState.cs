/*
 * FriendChallenge.State holds one of these names as a string.
 */
namespace EvneDor.HugoTrollRace2.FriendChallenge
{
	public enum ChallengeState
	{
		Attempted,
	}
}
