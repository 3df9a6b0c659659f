// Stand-in for Unibill's ProductDefinition: a product id and its type, given to Unibiller.Initialise.
namespace Unibill
{
	public class ProductDefinition
	{
		public ProductDefinition(string platformSpecificId, PurchaseType type)
		{
			PlatformSpecificId = platformSpecificId;
			Type = type;
		}

		public string PlatformSpecificId { get; private set; }

		public PurchaseType Type { get; private set; }
	}
}
