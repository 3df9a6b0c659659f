using UnityEngine;

/// <summary>
/// Marks the root of a track object's collision prefab; its ColliderMeta names the object in death
/// metrics.
/// </summary>
public class TrackObjectCollision : MonoBehaviour
{
}
