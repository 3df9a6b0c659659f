namespace EvneDor.Facebook.SignIn
{
	/// <summary>
	/// The server's answer when the session has no Facebook account linked.
	/// </summary>
	public class FacebookRequiresLogin : FuzzNetError
	{
	}
}
