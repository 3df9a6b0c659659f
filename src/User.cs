using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.CloudDocument.Core;
using EvneDor.Store.Core;

/// <summary>
/// The player's save data: settings, purchases and best score, kept through UserBase. The cloud
/// copy is off in this build (UserBase.InitialiseCloud gives no manager), so the cloud callbacks
/// below only run if it is turned on.
/// </summary>
public class User : UserBase<User>
{
	private const string kPurchasePrefix = "Purchased_";

	public override int CloudDataStructureVersion { get { return 1; } }
	public override float CloudSyncPeriod { get { return 300f; } }

	//Version of the local save layout; CharacterManager.AccountConversion stores it as "AccountVersion".
	public int SaveVersion { get { return 1; } }

	public int BestScore
	{
		get
		{
			int lBestScore = 0;
			GetSetting("BestScore", out lBestScore);
			return lBestScore;
		}
	}

	#region Purchases
	public bool CheckPurchase(int lItemId)
	{
		bool lPurchased = false;
		GetSetting(kPurchasePrefix + lItemId, out lPurchased);
		return lPurchased;
	}

	//By store item name.
	public bool CheckPurchase(string lItemName)
	{
		StoreItem lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lItemName);
		return lItem != null && CheckPurchase(lItem.ItemId);
	}

	public void Purchase(int lItemId)
	{
		SetSettingCloud(kPurchasePrefix + lItemId, true);
	}
	#endregion

	#region Cloud
	public CloudConflictScreen GetCloudConflictResolutionScreen()
	{
		return UISingletonScreen<CloudConflictScreen>.Instance;
	}

	public CloudUpdateRequiredScreen GetCloudNotifyUpdateScreen()
	{
		return UISingletonScreen<CloudUpdateRequiredScreen>.Instance;
	}

	protected override void Cloud_OnDataDownloaded()
	{
		Log("[User] Cloud data applied");
	}

	//The main menu shows the conflict screen, which hands the player's choice to lAcceptState.
	protected override void Cloud_OnConflictOccurred(CloudDocument lLocal, CloudDocument lRemote, Action<CloudDocument> lAcceptState)
	{
		GetCloudConflictResolutionScreen().Initialise(lLocal, lRemote, lAcceptState);
	}

	//The main menu shows the update notice; closing it lets syncing resume.
	protected override void Cloud_OnClientUpgradeRequired()
	{
		GetCloudNotifyUpdateScreen().OnScreenDismissed -= Cloud_OnRequireUpdateNotified;
		GetCloudNotifyUpdateScreen().OnScreenDismissed += Cloud_OnRequireUpdateNotified;
	}

	//There is only one layout so far, so older documents are kept as they are.
	protected override void Cloud_OnDataRequiresUpgrade(int lSavedVersion, Dictionary<string, object> lContent, Action<Dictionary<string, object>> lStoreUpgradedDocument)
	{
		lStoreUpgradedDocument(lContent);
	}

	//UserBase has logged it; the next periodic sync tries again.
	protected override void Cloud_OnSynchronisationError(FuzzNetError lError)
	{
	}
	#endregion
}
