using ResourceMan;

/// <summary>
/// A fixed list of track sections (e.g. the tutorial), queued in order. The whole list is repeated
/// repeatListCount more times.
/// </summary>
[System.Serializable]
public class TrackSectionListData
{
	public int repeatListCount;
	public TrackSectionData[] sections = new TrackSectionData[0];
}
