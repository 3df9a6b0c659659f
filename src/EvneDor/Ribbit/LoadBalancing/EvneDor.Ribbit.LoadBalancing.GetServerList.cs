namespace EvneDor.Ribbit.LoadBalancing
{
	/// <summary>
	/// Asks for the servers to spread requests over, and the server's clock.
	/// </summary>
	public class GetServerList : FuzzNetRequest
	{
	}
}
