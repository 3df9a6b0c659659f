/// <summary>
/// The framework's build settings, read from the build configuration.
/// </summary>
public static class FFSettings
{
	public static string VersionNo
	{
		get { return BuildConfig.GetData("AppVersion"); }
	}
}
