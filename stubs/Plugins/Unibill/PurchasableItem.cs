// Stand-in for Unibill's PurchasableItem: a product the biller knows. With no store to ask, its price is unknown
// (empty price string, zero price, no currency).
namespace Unibill
{
	public class PurchasableItem
	{
		public PurchasableItem(ProductDefinition definition)
		{
			Id = definition.PlatformSpecificId;
			localizedPriceString = string.Empty;
			isoCurrencySymbol = string.Empty;
			priceInLocalCurrency = 0m;
		}

		public string Id { get; private set; }

		public string localizedPriceString { get; private set; }

		public string isoCurrencySymbol { get; private set; }

		public decimal priceInLocalCurrency { get; private set; }
	}
}
