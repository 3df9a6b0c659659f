using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// Store tile layout for boosts and upgrades: name, short description, and a long description that
/// stays folded away; an icon with a count, the upgrade level pips, the price and up to two buttons.
/// </summary>
public class ExpandableLayout : MonoBehaviour
{
	public UILabel m_Name;
	public UILabel m_ShortDescription;
	public UILabel m_LongDescription;
	public UISprite m_Icon;
	public UILabel m_IconCount;
	public GameObject m_BuyButton;
	public PriceRewardLabel m_Price;
	public UIButton m_PrimaryButton;
	public UIButton m_SecondButton;
	public GameObject m_UpgradeLevelRoot;
	public UISprite[] m_UpgradeLevels;	//Pips, lit up to the level.

	public void Setup(string lName, string lShortDescription, string lLongDescription, string lSpriteName, StoreItem lItem)
	{
		m_Name.text = lName;
		m_ShortDescription.text = lShortDescription;
		m_LongDescription.text = lLongDescription;
		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, lSpriteName);
		m_Price.SetFromItem(lItem);
		SetUpgradeLevel(false, 0);
		SetPrimaryButton(false, string.Empty);
		SetSecondButton(false, string.Empty);
		m_LongDescription.gameObject.SetActive(false);
	}

	/// <summary>
	/// An upgrade: the level shows in place of the short description, and a fully upgraded item has
	/// no buy button (nor the price it holds).
	/// </summary>
	public void Setup(string lName, int lLevel, string lLongDescription, string lSpriteName, StoreItem lItem, bool lFullyUpgraded)
	{
		Setup(lName, string.Empty, lLongDescription, lSpriteName, lItem);
		SetUpgradeLevel(true, lLevel);
		m_BuyButton.SetActive(!lFullyUpgraded);
	}

	public void SetBuyButtonVisible(bool lVisible)
	{
		m_BuyButton.SetActive(lVisible);
	}

	public void SetIconCount(string lCount)
	{
		m_IconCount.text = lCount;
	}

	public void SetShortDescription(string lDescription)
	{
		m_ShortDescription.text = lDescription;
	}

	public void SetPrimaryButton(bool lVisible, string lText)
	{
		SetButton(m_PrimaryButton, lVisible, lText);
	}

	public void SetSecondButton(bool lVisible, string lText)
	{
		SetButton(m_SecondButton, lVisible, lText);
	}

	public void SetUpgradeLevel(bool lVisible, int lLevel)
	{
		m_UpgradeLevelRoot.SetActive(lVisible);
		for (int i = 0; i < m_UpgradeLevels.Length; ++i)
		{
			m_UpgradeLevels[i].alpha = i < lLevel ? 1f : 0.25f;
		}
	}

	private static void SetButton(UIButton lButton, bool lVisible, string lText)
	{
		lButton.gameObject.SetActive(lVisible);
		lButton.GetComponentInChildren<UILabel>(true).text = lText;
	}
}
