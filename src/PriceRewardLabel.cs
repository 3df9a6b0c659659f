using UnityEngine;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.StoreItems;

/// <summary>
/// Shows a price or reward: an amount and the icon of its currency. A real-money price shows the
/// store's localised price string once the billing platform returns it.
/// </summary>
public class PriceRewardLabel : MonoBehaviour
{
	public enum PriceRewardType
	{
		Coins,
		Gems,
		Tokens,
		IAP
	}

	[SerializeField]
	private UILabel m_Label;
	[SerializeField]
	private UISprite m_Icon;

	/// <summary>
	/// False from SetFromItem until the item's price is shown.
	/// </summary>
	public bool HasReceivedCosts { get; private set; }

	public void Set(string lValue, PriceRewardType lType)
	{
		m_Label.text = lValue;
		m_Icon.gameObject.SetActive(lType != PriceRewardType.IAP);
		switch (lType)
		{
			case PriceRewardType.Coins:
				SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, "Icon_Graphic_Coin");
				break;
			case PriceRewardType.Gems:
				SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, "Icon_Graphic_Gem");
				break;
			case PriceRewardType.Tokens:
				SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, SingletonMonoBehaviour<CharacterManager>.Instance.TokenGraphicName);
				break;
		}
	}

	/// <summary>
	/// Shows the item's first cost.
	/// </summary>
	public void SetFromItem(StoreItem lItem)
	{
		HasReceivedCosts = false;
		StoreCostPackage lCost = lItem.Costs[0];
		if (lCost is InAppPurchaseCost)
		{
			Set(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Loading.ToString()), PriceRewardType.IAP);
			InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)lCost, (string lCostString) =>
			{
				Set(lCostString, PriceRewardType.IAP);
				HasReceivedCosts = true;
			});
			return;
		}

		if (lCost is CoinPackage)
		{
			Set(((CoinPackage)lCost).Coins.ToString(), PriceRewardType.Coins);
		}
		else if (lCost is GemPackage)
		{
			Set(((GemPackage)lCost).Gems.ToString(), PriceRewardType.Gems);
		}
		else if (lCost is TokenPackage)
		{
			Set(((TokenPackage)lCost).Tokens.ToString(), PriceRewardType.Tokens);
		}
		HasReceivedCosts = true;
	}
}
