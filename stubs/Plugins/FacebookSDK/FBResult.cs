// Stand-in for the Facebook Unity SDK's FBResult: the answer to an SDK call.
public class FBResult
{
	public FBResult(string error)
	{
		Error = error;
	}

	/// <summary>
	/// Null on success.
	/// </summary>
	public string Error { get; private set; }
}
