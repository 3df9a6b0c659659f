// Stand-in for Camera Filter Pack's CameraFilterPack_Color_RGB: a camera effect tinting the image by a colour.
// Rendering is not simulated; the component keeps its colour. The static colour is shared by later instances.
using UnityEngine;

public class CameraFilterPack_Color_RGB : MonoBehaviour
{
	public static Color ChangeColorRGB = Color.white;

	public Color ColorRGB = Color.white;

	protected void Start()
	{
		ColorRGB = ChangeColorRGB;
	}
}
