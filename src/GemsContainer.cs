/*
 * Currency display bound to the Currency_Gems setting; its add action opens the shop on the gems
 * tab as a popup.
 */
using UnityEngine;

public class GemsContainer : CurrencyContainerBase {

	protected override string m_CurrencyName {
		get { return "Currency_Gems"; }
	}

	public override void AddCoinsCallback ()
	{
		ShopMain.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions(){openTab = ShopBase.ETabs.CurrencyGems, isPopup = true}, null);
	}
}
