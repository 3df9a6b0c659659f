using UnityEngine;
using MessageScreens;

/// <summary>
/// The "RateMe" message: a title, a question and a message, set from the localisation when shown;
/// rate now opens the store page, later asks again after a few more opens, and never stops the
/// prompts. The buttons call RateNowPressed, LaterPressed and NeverPressed.
/// </summary>
public class RateMeScreen : UISingletonScreen<RateMeScreen>, IMessage
{
	public UILabel m_Title;
	public UILabel m_Enjoying;
	public UILabel m_Message;

	protected override string m_ScreenName
	{
		get { return "RateMe"; }
	}

	public override void ShowMenu()
	{
		m_Title.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RateTitle);
		m_Enjoying.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RateEnjoying);
		m_Message.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RateMessage);
		base.ShowMenu();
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
