using UnityEngine;

/// <summary>
/// A HUD counter for one currency: shows the user's amount of m_CurrencyName; its add button
/// opens the shop.
/// </summary>
public abstract class CurrencyContainerBase : MonoBehaviour
{
	[SerializeField]
	protected UILabel m_AmountLabel;

	protected abstract string m_CurrencyName { get; }

	protected virtual void Update()
	{
		m_AmountLabel.text = SingletonMonoBehaviour<UI>.Instance.CurrencyValue(m_CurrencyName);
	}

	public virtual void AddCoinsCallback()
	{
		ShopMain.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions() { openTab = ShopBase.ETabs.CurrencyCoins, isPopup = true }, null);
	}
}
