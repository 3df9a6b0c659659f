using System;
using UnityEngine;

/// <summary>
/// The general message popup: a title and a body, with an OK button or Yes and No buttons. The
/// buttons call OkPressed, YesPressed and NoPressed; the back key answers OK or No.
/// </summary>
public class Message : UISingletonScreen<Message>
{
	public UILabel m_Title;
	public UILabel m_Body;
	public GameObject m_OkButton;
	public GameObject m_YesButton;
	public GameObject m_NoButton;

	private Action m_OnOk;
	private Action m_OnNo;

	protected override string m_ScreenName
	{
		get { return "Message"; }
	}

	/// <summary>
	/// lOnOk runs when OK is pressed; lOnBack, when given, runs instead if the back key closes it.
	/// </summary>
	public void DisplaySimpleMessage(string lTitle, string lBody, Action lOnOk = null, Action lOnBack = null)
	{
		Display(lTitle, lBody, false, lOnOk, lOnBack ?? lOnOk);
	}

	public void DisplayYesNoMessage(string lTitle, string lBody, Action lOnYes, Action lOnNo = null)
	{
		Display(lTitle, lBody, true, lOnYes, lOnNo);
	}

	private void Display(string lTitle, string lBody, bool lYesNo, Action lOnOk, Action lOnNo)
	{
		m_Title.text = lTitle;
		m_Body.text = lBody;
		m_OkButton.SetActive(!lYesNo);
		m_YesButton.SetActive(lYesNo);
		m_NoButton.SetActive(lYesNo);
		m_OnOk = lOnOk;
		m_OnNo = lOnNo;
		ShowMenu();
	}

	public void OkPressed()
	{
		Close(m_OnOk);
	}

	public void YesPressed()
	{
		Close(m_OnOk);
	}

	public void NoPressed()
	{
		Close(m_OnNo);
	}

	protected override void BackButton()
	{
		Close(m_OnNo);
	}

	private void Close(Action lAction)
	{
		m_OnOk = null;
		m_OnNo = null;
		HideMenu();
		if (lAction != null)
			lAction();
	}
}
