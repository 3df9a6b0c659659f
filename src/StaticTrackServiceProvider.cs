/// <summary>
/// The service provider of the last track builder initialised, for track objects that have no
/// builder at hand.
/// </summary>
public static class StaticTrackServiceProvider
{
	private static TrackServiceProvider m_Provider;

	public static TrackServiceProvider Get()
	{
		return m_Provider;
	}

	public static void Set(TrackServiceProvider pProvider)
	{
		m_Provider = pProvider;
	}
}
