using ResourceMan;
using UnityEngine;

/// <summary>
/// A track piece waiting to be built: its prefab, the layers laid on it, its theme and speed. A
/// speed of -1 is filled in from the speed curve when it leaves the queue.
/// </summary>
public class TrackQueueItem
{
	public string trackPrefabPath;
	public string laneitem;
	public string baseMesh;
	public string decoration;
	public Context themeContext;
	public object userData;
	public float approxLength;
	public float speed = -1;
	public Vector3 trackOffset;
}
