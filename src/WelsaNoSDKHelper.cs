/// <summary>
/// China carrier-billing helper. No carrier SDK is present in this build, so there is no operator.
/// </summary>
public class WelsaNoSDKHelper : SingletonMonoBehaviour<WelsaNoSDKHelper>
{
	public string GetOperator()
	{
		return string.Empty;
	}
}
