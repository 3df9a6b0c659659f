namespace EvneDor.Store.Core
{
	/// <summary>
	/// Asks for the server's store catalogue; answered by a GetStoreFrontsResponse.
	/// </summary>
	public class GetStoreFronts : FuzzNetRequest
	{
	}
}
