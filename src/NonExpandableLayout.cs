using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// Store tile layout for fixed tiles (real-money packs, earn-coins and video offers): name,
/// description, icon, an optional reward (icon and amount), and one or two buttons.
/// </summary>
public class NonExpandableLayout : MonoBehaviour
{
	public UISprite m_Background;
	public UILabel m_Name;
	public UILabel m_Description;
	public UILabel m_Bonus;
	public UISprite m_Icon;
	public UILabel m_IconCount;
	public UISprite m_RewardIcon;
	public UILabel m_RewardCount;
	public GameObject m_BuyButton;
	public PriceRewardLabel m_Price;
	public UIButton m_FirstButton;
	public UIButton m_SecondButton;

	public void SetName(string lName)
	{
		m_Name.text = lName;
	}

	public void SetBuyButtonVisible(bool lVisible)
	{
		m_BuyButton.SetActive(lVisible);
	}

	public void SetIconCount(string lCount)
	{
		m_IconCount.text = lCount;
	}

	public void SetupIAP(string lName, string lDescription, string lBonus, string lSpriteName, StoreItem lItem, string lStoreFront)
	{
		SetText(lName, lDescription, lSpriteName);
		m_Bonus.text = lBonus;
		m_Price.gameObject.SetActive(true);
		m_Price.SetFromItem(lItem);
		m_RewardIcon.gameObject.SetActive(false);
		m_SecondButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// A null button text keeps the button's own label.
	/// </summary>
	public void SetupSingleButton(string lName, string lDescription, string lSpriteName, string lButtonText, string lRewardSprite, int lReward)
	{
		SetupSingleButton(lName, lDescription, lSpriteName, lButtonText, lRewardSprite, lReward, Color.white);
	}

	public void SetupSingleButton(string lName, string lDescription, string lSpriteName, string lButtonText, string lRewardSprite, int lReward, Color lColour)
	{
		SetText(lName, lDescription, lSpriteName);
		m_Background.color = lColour;
		m_Bonus.text = string.Empty;
		m_Price.gameObject.SetActive(false);
		m_RewardIcon.gameObject.SetActive(true);
		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_RewardIcon, lRewardSprite);
		m_RewardCount.text = lReward.ToString();
		SetButtonText(m_FirstButton, lButtonText);
		m_SecondButton.gameObject.SetActive(false);
	}

	public void SetupDoubleButton(string lName, string lDescription, string lSpriteName, string lFirstButtonText, string lSecondButtonText)
	{
		SetText(lName, lDescription, lSpriteName);
		m_Bonus.text = string.Empty;
		m_Price.gameObject.SetActive(false);
		m_RewardIcon.gameObject.SetActive(false);
		SetButtonText(m_FirstButton, lFirstButtonText);
		m_SecondButton.gameObject.SetActive(true);
		SetButtonText(m_SecondButton, lSecondButtonText);
	}

	private void SetText(string lName, string lDescription, string lSpriteName)
	{
		m_Name.text = lName;
		m_Description.text = lDescription;
		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, lSpriteName);
	}

	private static void SetButtonText(UIButton lButton, string lText)
	{
		if (lText != null)
			lButton.GetComponentInChildren<UILabel>().text = lText;
	}
}
