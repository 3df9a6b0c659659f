namespace EvneDor.Ribbit.LoadBalancing
{
	/// <summary>
	/// The request carried no session, or one the server no longer knows; the ConnectivityMonitor
	/// signs in again and resends it.
	/// </summary>
	public class SessionAuthenticationError : FuzzNetError
	{
	}
}
