namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// Asks for the event challenges; the answer is a ChallengeResponse.
	/// </summary>
	public class EventChallengeRequest : FuzzNetRequest
	{
	}
}
