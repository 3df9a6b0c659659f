// Stand-in for NGUI's NGUITools: the helpers the game calls (adding a child from a prefab, screen size, UI sounds).
using UnityEngine;

public static class NGUITools
{
	public static Vector2 screenSize
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}

	/// <summary>
	/// Instantiates the prefab under the parent with an identity local transform and the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject lGo = (GameObject)Object.Instantiate(prefab);
		if (lGo != null && parent != null)
		{
			Transform lTransform = lGo.transform;
			lTransform.parent = parent.transform;
			lTransform.localPosition = Vector3.zero;
			lTransform.localRotation = Quaternion.identity;
			lTransform.localScale = Vector3.one;
			lGo.layer = parent.layer;
		}
		return lGo;
	}

	public static void PlaySound(AudioClip clip, float volume)
	{
		if (clip != null && volume > 0.01f)
		{
			AudioSource.PlayClipAtPoint(clip, Vector3.zero, volume);
		}
	}

	/// <summary>
	/// The first camera that draws the given layer.
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int lMask = 1 << layer;
		Camera[] lCameras = Camera.allCameras;
		for (int i = 0; i < lCameras.Length; ++i)
		{
			if ((lCameras[i].cullingMask & lMask) != 0)
			{
				return lCameras[i];
			}
		}
		return null;
	}
}
