using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// A tile of the shop's IAP packs tab: the pack's name and price, and a buy button while the pack
/// is not yet owned.
/// </summary>
public class IAPPackItemTile : MonoBehaviour
{
	[SerializeField]
	private UILabel m_NameLabel;
	[SerializeField]
	private UIButton m_BuyButton;
	[SerializeField]
	private PriceRewardLabel m_PriceLabel;

	public void Init(StoreItem lItem, string lStoreFrontName, bool lPurchased)
	{
		m_NameLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}", lItem.Name));
		ShopMain.Instance.SetupBuyButtonFull(m_BuyButton, lItem, lStoreFrontName, m_PriceLabel);
		m_BuyButton.gameObject.SetActive(!lPurchased);
	}
}
