namespace ResourceMan
{
	/// <summary>
	/// One section of a track list: its lane items, each queued on a track chosen by
	/// laneItemCriteria, and repeated repeatLaneItems more times.
	/// </summary>
	[System.Serializable]
	public class TrackSectionData
	{
		public bool ignore;
		public EndlessTrackCriteriaData laneItemCriteria = new EndlessTrackCriteriaData();
		[ResManAsset("Prefabs/Track Layers/LaneItems", ".prefab")]
		public string[] laneItems = new string[0];
		public int repeatLaneItems;
	}
}
