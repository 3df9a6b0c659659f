namespace EvneDor.Store.Cache
{
	/// <summary>
	/// Asks for the revision of the server's store catalogue; answered by a
	/// GetStoreDataVersionResponse.
	/// </summary>
	public class GetStoreDataVersion : FuzzNetRequest
	{
	}
}
