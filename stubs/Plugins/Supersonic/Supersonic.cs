// Stand-in for the Supersonic SDK's Supersonic class: its Agent answers that no video or interstitial is available.
public class Supersonic
{
	static readonly SupersonicIAgent s_Agent = new SupersonicLocalAgent();

	public static SupersonicIAgent Agent
	{
		get { return s_Agent; }
	}
}
