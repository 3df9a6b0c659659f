/// <summary>
/// Switch for extra debug work and logging (off in release builds).
/// </summary>
public static class DebugUtil
{
	public static bool enabled = false;
}
