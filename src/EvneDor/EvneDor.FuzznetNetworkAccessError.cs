namespace EvneDor
{
	/// <summary>
	/// Given to requests sent with Options.networkErrorAsFuzzNetError when no server could be
	/// reached.
	/// </summary>
	public class FuzznetNetworkAccessError : FuzzNetError
	{
	}
}
