namespace EvneDor
{
	/// <summary>
	/// The server holds data written by a newer client than this one; the player must update.
	/// </summary>
	public class IncompatibleClientError : FuzzNetError
	{
	}
}
