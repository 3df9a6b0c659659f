// Stand-in for Prime31's Flurry Android plugin: ad fetches find no ad (none is ever ready).
using UnityEngine;

public enum FlurryAdSize
{
	Bottom = 2,
}

public static class FlurryAndroid
{
	public static void fetchAdsForSpace(string adSpace, FlurryAdSize adSize)
	{
		Debug.Log("Flurry: no ad available for space " + adSpace + ".");
	}
}
