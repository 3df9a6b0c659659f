// Stand-in for Unibill's PurchaseType.
namespace Unibill
{
	public enum PurchaseType
	{
		Consumable,
		NonConsumable,
	}
}
