namespace EvneDor.Store.Core
{
	/// <summary>
	/// Base of what a store item gives (coins, gems, boosts, upgrades, other items...).
	/// </summary>
	public class StoreRewardPackage : FuzzNetObject
	{
	}
}
