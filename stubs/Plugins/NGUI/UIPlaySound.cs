// Stand-in for NGUI's UIPlaySound: plays its clip when its object is clicked.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnEnable,
		OnDisable,
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	[Range(0f, 1f)] public float volume = 1f;

	protected void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			Play();
		}
	}

	public void Play()
	{
		NGUITools.PlaySound(audioClip, volume);
	}
}
