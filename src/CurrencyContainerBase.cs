using UnityEngine;

/// <summary>
/// A HUD counter for one currency: shows the user's amount of m_CurrencyName (coins, unless a
/// subclass names another); its add button opens the shop.
/// </summary>
public class CurrencyContainerBase : MonoBehaviour
{
	[SerializeField]
	protected UILabel m_AmountLabel;

	protected virtual string m_CurrencyName
	{
		get { return "Currency_Coins"; }
	}

	protected virtual void Update()
	{
		m_AmountLabel.text = SingletonMonoBehaviour<UI>.Instance.CurrencyValue(m_CurrencyName);
	}

	public virtual void AddCoinsCallback()
	{
		ShopMain.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions() { openTab = ShopBase.ETabs.CurrencyCoins, isPopup = true }, null);
	}
}
