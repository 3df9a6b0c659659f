using UnityEngine;
using MessageScreens;

/// <summary>
/// The "RateMe" message: rate now opens the store page, later asks again after a few more opens,
/// and never stops the prompts. The buttons call RateNowPressed, LaterPressed and NeverPressed.
/// </summary>
public class RateMeScreen : UISingletonScreen<RateMeScreen>, IMessage
{
	protected override string m_ScreenName
	{
		get { return "RateMe"; }
	}

	public void OpenAppStoreURL()
	{
		Application.OpenURL(SingletonMonoBehaviour<UI>.Instance.m_RatingGooglePlayURL);
	}

	public void RateNowPressed()
	{
		SingletonMonoBehaviour<User>.Instance.SetSetting(RateThisApp.kDoneSetting, true);
		OpenAppStoreURL();
		HideMenu();
	}

	public void LaterPressed()
	{
		HideMenu();
	}

	public void NeverPressed()
	{
		SingletonMonoBehaviour<User>.Instance.SetSetting(RateThisApp.kDoneSetting, true);
		HideMenu();
	}

	#region IMessage

	bool IMessage.IsScreenActive { get { return IsScreenActive; } }

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}

	public bool ReadyToDisplayMessage()
	{
		return !RateThisApp.IsDone;
	}

	public void OnMessageManagerWillShow()
	{
	}

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
	}

	#endregion
}
