namespace EvneDor.Store.Core
{
	/// <summary>
	/// Base of what a store item costs (coins, gems, tokens, a real-money purchase...).
	/// </summary>
	public class StoreCostPackage : FuzzNetObject
	{
	}
}
