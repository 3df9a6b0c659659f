namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// The document has never been written on the server.
	/// </summary>
	public class NoSuchDocumentError : FuzzNetError
	{
	}
}
