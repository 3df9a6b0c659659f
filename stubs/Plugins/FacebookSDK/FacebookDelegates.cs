// Stand-in for the Facebook Unity SDK's (6.x) callback delegates, declared in namespace Facebook.
namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate(FBResult result);
}
