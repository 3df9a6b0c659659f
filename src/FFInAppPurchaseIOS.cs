/// <summary>
/// The iOS store's restore state. This build has no iOS store, so no iOS restore ever runs and
/// neither outcome is reported.
/// </summary>
public static class FFInAppPurchaseIOS
{
	public static bool HasRestorePurchasesCompleted()
	{
		return false;
	}

	public static bool HasRestorePurchasesFailed()
	{
		return false;
	}
}
