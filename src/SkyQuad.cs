using UnityEngine;

/// <summary>
/// The quad the sky gradient is drawn on behind the main camera.
/// </summary>
public class SkyQuad : MonoBehaviour
{
}
