/*
 * Shows toasts in the order they are queued. Update counts the current toast down in unscaled
 * time, hides it when the time runs out, and in the same frame shows the next one. Show fills the
 * label, icon and texture and plays the sound.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows queued toasts one at a time on the toast panel, each for m_DisplayTime seconds of unscaled
/// time.
/// </summary>
public class ToastManager : SingletonMonoBehaviour<ToastManager>
{
	public GameObject m_ToastRoot;
	public UILabel m_Label;
	public UISprite m_Icon;
	public UITexture m_Texture;
	public float m_DisplayTime = 2.5f;

	private Queue<ToastMessageData> m_Queue = new Queue<ToastMessageData>();
	private ToastMessageData m_Current;
	private float m_Timer;

	public void QueueToast(ToastMessageData lToast)
	{
		m_Queue.Enqueue(lToast);
	}

	public void ClearAllToasts()
	{
		m_Queue.Clear();
		// With no current toast, the next Update goes straight to the queue, which is now empty.
		m_Current = null;
		m_ToastRoot.SetActive(false);
	}

	void Update()
	{
		if (m_Current != null)
		{
			m_Timer -= Time.unscaledDeltaTime;
			if (m_Timer > 0f)
				return;
			m_Current = null;
			m_ToastRoot.SetActive(false);
		}

		// After a toast is hidden, control falls through to here, so the next toast appears with
		// no blank frame.
		if (m_Queue.Count > 0)
			Show(m_Queue.Dequeue());
	}

	private void Show(ToastMessageData lToast)
	{
		m_Current = lToast;
		m_Timer = m_DisplayTime;

		m_Label.text = lToast.m_Message;
		m_Icon.gameObject.SetActive(!string.IsNullOrEmpty(lToast.m_SpriteName));
		if (!string.IsNullOrEmpty(lToast.m_SpriteName))
			SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, lToast.m_SpriteName);
		m_Texture.gameObject.SetActive(lToast.m_Texture != null);
		// The texture is assigned even when null, which clears the previous toast's texture.
		m_Texture.mainTexture = lToast.m_Texture;
		m_ToastRoot.SetActive(true);

		if (lToast.m_Sound != null)
			lToast.m_Sound.PlayClip();
	}
}
