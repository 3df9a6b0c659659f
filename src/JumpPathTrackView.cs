using UnityEngine;

/// <summary>
/// The shown pickups of a jump arc are its children; pickupCount is how many it was made with.
/// </summary>
public class JumpPathTrackView : MonoBehaviour
{
	public int pickupCount;
}
