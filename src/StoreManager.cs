/*
 * Keeps the game's store catalogue of storefronts and their items, finds items by name, id or
 * reference, and carries out purchases paid in coins, gems or in-app purchases. InitStore must run
 * first. It stores the storefront array, builds the product-id-to-item map used when the purchase
 * queue reports a purchase no caller is waiting on, and creates that queue once. Purchase either
 * deducts a soft currency or hands the item to the queue, and its successful paths pass the item
 * to ProcessItemRewards, which grants each reward and records ownership through MarkAsPurchased.
 * During an in-app purchase a wait panel gains a cancel button after a timeout, and a counter
 * shared with HidePurchaseWaitScreen lets an earlier hide cancel that pending step.
 */
using System.Collections;
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;
using System;
using EvneDor.HugoTrollRace2.StoreItems;

/// <summary>
/// Reached through SingletonMonoBehaviour&lt;StoreManager&gt;.Instance, which MarkAsPurchased also
/// uses for its lookups. Being a MonoBehaviour lets Purchase start the timeout coroutine with
/// StartCoroutine.
/// </summary>
internal class StoreManager : SingletonMonoBehaviour<StoreManager>
{
    /// <summary>
    /// Shape of the optional callback Purchase receives. It is invoked with the item only in the
    /// in-app path, once the connectivity error message is closed.
    /// </summary>
    public delegate void PurchaseFailureHandler(StoreItem item);

    /// <summary>
    /// Shape of the optional callback Purchase receives. A coin or gem purchase invokes it right
    /// after the rewards are granted; an in-app purchase invokes it when its transaction-complete
    /// step runs.
    /// </summary>
    public delegate void PurchaseSuccessHandler(StoreItem item);

    /// <summary>
    /// Where the player made the purchase. Its name is only passed as text to the purchase-location
    /// metrics in Purchase.
    /// </summary>
    public enum StoreLocation
    {
        Unknown,
        Menu_Store,
        Results_Store,
        Popup
    }

    /// <summary>
    /// Weight of one gem in the suggestion score of GetPurchaseSuggestionIfRequired. For example, a
    /// pack giving 5 gems scores 5 * 10 = 50, the same as a pack giving 50 coins.
    /// </summary>
    private const int GEM_TO_COIN_EXCHANGE_RATE = 10;
    /// <summary>
    /// Rebuilt by every InitStore call with no items and id -1. It is never placed in
    /// m_StoreFrontList, so none of the Find methods search it.
    /// </summary>
    private StoreFront m_StoreFrontDiscount;
    private StoreFront[] m_StoreFrontList;
    /// <summary>
    /// Created on the first InitStore call and kept afterwards. Every in-app purchase goes through
    /// it.
    /// </summary>
    private IAPPurchaseQueue m_IAPPurchaseQueue;
    //Key = Google Play product id, Value = StoreItem
    private Dictionary<string, StoreItem> m_ProductIdMappings;
    /// <summary>
    /// Set from outside and read only when purchase-location metrics are logged.
    /// </summary>
    public StoreLocation ActiveStoreLocation;
    /// <summary>
    /// Generation counter for the cancel-button timeout. Each DisplayCancelButtonAfterTimeout run
    /// increments it and keeps its own copy, and each HidePurchaseWaitScreen call increments it
    /// again. A waiting run therefore acts only if nothing changed the counter while it waited.
    /// </summary>
    private int m_delayedCancelButtonSafetyId;

    public StoreFront[] StoreFrontList
    {
        get
        {
            return m_StoreFrontList;
        }
    }

    /// <summary>
    /// A null list keeps the previous storefronts and product map, but the discount storefront is
    /// always replaced. Because the queue is built only when it is still null, calling this again
    /// does not add a second HandleRestorePurchase subscription.
    /// </summary>
    internal void InitStore(StoreFront[] lStoreFrontList)
    {
        if(lStoreFrontList != null)
        {
            m_StoreFrontList = lStoreFrontList;

            // Rebuilt from scratch, so items removed from the new list no longer resolve by
            // product id.
            m_ProductIdMappings = FindInAppPurchases(m_StoreFrontList);
        }
        m_StoreFrontDiscount = new StoreFront();
        m_StoreFrontDiscount.Name = "Discount";
        m_StoreFrontDiscount.StoreFrontId = -1;
        m_StoreFrontDiscount.Items = new StoreItem[0];


        if(m_IAPPurchaseQueue == null)
        {
            m_IAPPurchaseQueue = new IAPPurchaseQueue(InAppPurchaseManager.Instance);
            // Purchases that the queue completes with no BeginPurchase caller waiting for them go
            // to HandleRestorePurchase.
            m_IAPPurchaseQueue.OnPurchaseSuccessUnhandled += HandleRestorePurchase;
        }
    }

    /// <summary>
    /// Linear search with case-sensitive string equality that returns the first storefront with
    /// this name. Returns null before InitStore has supplied a list, or when no name matches.
    /// </summary>
    public StoreFront FindStoreFront(string lName)
    {
        if(m_StoreFrontList == null)
            return null;
        
        for(int a = 0;a < m_StoreFrontList.Length; a++)
        {
            if(m_StoreFrontList[a].Name == lName)
                return m_StoreFrontList[a];
        }
        return null;
    }

    /// <summary>
    /// Returns the storefront holding the first item whose id matches. Null storefront entries are
    /// skipped, and search order follows the array. ProcessItemRewards uses this to learn which
    /// storefront a bought item belongs to.
    /// </summary>
    public StoreFront FindStoreFront(int lItemId)
    {
        if(m_StoreFrontList == null)
            return null;
        
        for(int a = 0;a < m_StoreFrontList.Length; a++)
        {
            StoreFront lStoreFront = m_StoreFrontList[a];
            if(lStoreFront != null)
            {
                for(int b = 0;b < lStoreFront.Items.Length; b++)
                    if(lStoreFront.Items[b].ItemId == lItemId)
                        return lStoreFront;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Finds an upgrade by name and level, since several items in one storefront can share a name
    /// and differ by level. The cast to GenericUpgrade only happens once the null check and the
    /// name match pass. Any item with this name must therefore have a GenericUpgrade as its first
    /// reward, or the cast throws InvalidCastException. The storefront argument must not be null.
    /// </summary>
    public StoreItem FindItemUpgrade(StoreFront lStoreFront, string lName, int lLevel)
    {
        for(int a = 0;a < lStoreFront.Items.Length; a++)
        {
			if((lStoreFront.Items[a].Rewards[0] != null) && (lStoreFront.Items[a].Name == lName) && (((GenericUpgrade)lStoreFront.Items[a].Rewards[0]).Level == lLevel))
                return lStoreFront.Items[a];
        }
        return null;
    }

    /// <summary>
    /// Returns null when the storefront name is unknown or no item in it has this id.
    /// </summary>
    public StoreItem FindItemID(string lStoreFrontName, int lId)
    {
        StoreFront lStoreFront = FindStoreFront(lStoreFrontName);
        
        if(lStoreFront != null)
        {
            for(int a = 0;a < lStoreFront.Items.Length; a++)
            {
                if(lStoreFront.Items[a].ItemId == lId)
                    return lStoreFront.Items[a];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches every storefront in list order and returns the first item with the id. Unlike
    /// FindStoreFront, it needs m_StoreFrontList to have been set by InitStore.
    /// </summary>
    public StoreItem FindItemID(int lId)
    {
        for(int a = 0;a < m_StoreFrontList.Length; a++)
        {
            StoreFront lStoreFront = m_StoreFrontList[a];
            if(lStoreFront != null)
            {
                for(int b = 0;b < lStoreFront.Items.Length; b++)
                    if(lStoreFront.Items[b].ItemId == lId)
                        return lStoreFront.Items[b];
            }
        }
        return null;
    }
    
    /// <summary>
    /// A null or empty storefront name returns null without searching. Names are compared
    /// case-sensitively.
    /// </summary>
    public StoreItem FindItemName(string lStoreFrontName, string lName)
    {
        if(string.IsNullOrEmpty(lStoreFrontName) == false)
        {
            StoreFront lStoreFront = FindStoreFront(lStoreFrontName);
            
            if(lStoreFront != null)
            {
                for(int a = 0;a < lStoreFront.Items.Length; a++)
                {
                    if(lStoreFront.Items[a].Name == lName)
                        return lStoreFront.Items[a];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Searches all storefronts by name. If two storefronts hold items with the same name, the one
    /// in the earlier storefront wins.
    /// </summary>
    public StoreItem FindItemName(string lName)
    {
        for(int a = 0;a < m_StoreFrontList.Length; a++)
        {
            StoreFront lStoreFront = m_StoreFrontList[a];
            if(lStoreFront != null)
            {
                for(int b = 0;b < lStoreFront.Items.Length; b++)
                    if(lStoreFront.Items[b].Name == lName)
                        return lStoreFront.Items[b];
            }
        }
        return null;
    }

    /// <summary>
    /// Resolves a reward that points at another item by its storefront name and item name.
    /// </summary>
    public StoreItem FindItemFromReference(ItemReferenceReward lReference)
    {
        if(lReference == null)
        {
            return null;
        }

        return FindItemName(lReference.StoreRef, lReference.ItemRef);
    }

    /// <summary>
    /// Gives the item's position in its storefront's Items array, or -1 when either the storefront
    /// or the id is not found.
    /// </summary>
    public int FindItemIndex(string lStoreFrontName, int lId)
    {
        StoreFront lStoreFront = FindStoreFront(lStoreFrontName);
        
        if(lStoreFront != null)
        {
            for(int a = 0;a < lStoreFront.Items.Length; a++)
            {
                if(lStoreFront.Items[a].ItemId == lId)
                    return a;
            }
        }
        return -1;
    }

    /// <summary>
    /// Builds the map that HandleRestorePurchase uses. Items without an InAppPurchaseCost, or whose
    /// cost has no GooglePlay id, are left out. Every storefront and every Items and Costs array
    /// must be non-null.
    /// </summary>
    private Dictionary<string,StoreItem> FindInAppPurchases(StoreFront[] lStoreFronts)
    {
        Dictionary<string,StoreItem> lProductIdMappings = new Dictionary<string, StoreItem>();
        for(int a = 0;a < lStoreFronts.Length; a++)
        {
            for(int b = 0;b < lStoreFronts[a].Items.Length; b++)
            {
                InAppPurchaseCost lPurchase = null;
                for(int c = 0;c < lStoreFronts[a].Items[b].Costs.Length; c++)
                {
                    if(lStoreFronts[a].Items[b].Costs[c] is InAppPurchaseCost)
                    {
                        lPurchase = (lStoreFronts[a].Items[b].Costs[c] as InAppPurchaseCost);
                        // Only the first in-app cost of an item counts.
                        break;
                    }
                }
                if(lPurchase != null)
                {
                    string lProductId = null;

                    if(lPurchase.GooglePlay != null)
                    {
                        lProductId = lPurchase.GooglePlay;
                    }

                    if(lProductId != null)
                    {
                        // The indexer is used instead of Add, so a product id shared by two items
                        // does not throw; the later item overwrites the earlier one.
                        lProductIdMappings[lProductId] = lStoreFronts[a].Items[b];
                    }
                }
            }
        }
        return lProductIdMappings;
    }

    /// <summary>
    /// Grants every reward of an item, then marks it as owned and logs a purchase metric. An item
    /// whose MetaTag contains "Bundle" and which the user already owns is rejected here. In that
    /// case nothing happens: no rewards, no marking and no metrics.
    /// </summary>
    public void ProcessItemRewards(StoreItem lStoreItem)
    {
        if (lStoreItem.MetaTag != null &&
            lStoreItem.MetaTag.Contains("Bundle") &&
            SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) == true)
        {
            Debug.Log("Not allowing purchase {0} as you already own it and its a BUNDLE product");
            return;
        }

        MoonBug.Log("[InAppPurchase] Applying in app purchase for " + lStoreItem.Name, false);
        // locally modify settings
        if(lStoreItem.Rewards != null && lStoreItem.Rewards.Length > 0)
        {
            for(int j = 0;j < lStoreItem.Rewards.Length;j++)
            {
                MoonBug.Log("[InAppPurchase] Redeeming reward " + j + " of " + lStoreItem.Rewards.Length + " for " + lStoreItem.Name, false);

                if(lStoreItem.Rewards[j] is CoinRewardPackage)
                {
                    // Currency rewards add to the current totals. For example, a 500-coin package
                    // raises Currency_Coins by 500.
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", (lStoreItem.Rewards[j] as CoinRewardPackage).Coins);
                }
                else if(lStoreItem.Rewards[j] is GemRewardPackage)
                {
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", (lStoreItem.Rewards[j] as GemRewardPackage).Gems);
                }
                else if(lStoreItem.Rewards[j] is SkateboardRewardPackage)
                {
                    // Unlike the other counters, the skateboard count goes through
                    // IncrementSetting rather than IncrementSettingCloud.
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", (lStoreItem.Rewards[j] as SkateboardRewardPackage).Count);
                }
                else if(lStoreItem.Rewards[j] is BoostStartRewardPackage)
                {
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Boost_BoostStart", (lStoreItem.Rewards[j] as BoostStartRewardPackage).Count);
                }
                else if(lStoreItem.Rewards[j] is ScoreMultiplierBooster)
                {
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Boost_ScoreBoost", (lStoreItem.Rewards[j] as ScoreMultiplierBooster).Count);
                }
                else if(lStoreItem.Rewards[j] is GenericUpgrade)
                {
                    int lPotionLevel = (lStoreItem.Rewards[j] as GenericUpgrade).Level;
                    // Upgrades set an absolute level instead of adding to one. An item named Speed
                    // with a level-3 reward sets Upgrade_Speed to 3, whatever its previous value.
                    SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Upgrade_{0}", lStoreItem.Name), lPotionLevel);
                }
                else if(lStoreItem.Rewards[j] is ItemReferenceReward)
                {
                    ItemReferenceReward lReference = lStoreItem.Rewards[j] as ItemReferenceReward;
                    StoreItem lReferencedItem = FindItemName(lReference.StoreRef, lReference.ItemRef);
                    if(lReferencedItem != null)
                    {
                        // Recursing applies all of the referenced item's rewards. It also marks
                        // that item as purchased and logs its own metric, just as a direct
                        // purchase would.
                        ProcessItemRewards(lReferencedItem);
                    }
                    else
                    {
                        Debug.LogError("Unable to locate item referenced by ItemReferenceReward. Item Id is : " + lReference.ItemRef);
                    }
                }
                else
                {
                    // Any other reward type is decided by the storefront the item belongs to, so
                    // the item must be found in some storefront.
                    StoreFront lStoreFront = FindStoreFront(lStoreItem.ItemId);

                    if((lStoreFront.Name.Equals("Torso", StringComparison.OrdinalIgnoreCase)) || 
                       (lStoreFront.Name.Equals("Hat", StringComparison.OrdinalIgnoreCase)) ||
                       (lStoreFront.Name.Equals("Feet", StringComparison.OrdinalIgnoreCase)) ||
                       (lStoreFront.Name.Equals("Legs", StringComparison.OrdinalIgnoreCase)) ||
                       (lStoreFront.Name.Equals("Accessory", StringComparison.OrdinalIgnoreCase)) ||
                       (lStoreFront.Name.Equals("Headgear", StringComparison.OrdinalIgnoreCase)) ||
                       (lStoreFront.Name.Equals("Gear", StringComparison.OrdinalIgnoreCase)))	
                    {
                        // Clothing items only need ownership recorded. MarkAsPurchased also runs
                        // again after the loop.
                        MarkAsPurchased(lStoreItem);
                    }
                    else
                    {
                        // The text before the first underscore, such as MysteryBox from
                        // MysteryBox_Small. A name with no underscore yields the whole name.
                        string itemPrefix = lStoreItem.Name.Split('_')[0];

                        if(itemPrefix == "MysteryBox")
                        {
                            // When the main shop is the top screen, the rewards page is flagged as
                            // a popup before it is shown.
                            if (UIScreen.TopScreen == ShopBaseSingleton<ShopMain>.Instance)
                            {
                                UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_Popup = true;
                            }

                            // Each such reward draws one random Tier1 prize and shows the rewards
                            // page for it.
                            UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RandomPrize(MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default));
                            UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
                        }
                    }
                }
            }
        }
        // These calls run for every item that passed the bundle check, including items with no
        // rewards. Consumable items are marked as purchased here too, whatever Purchase decided.
        SingletonMonoBehaviour<UI>.Instance.DoDoubleGemIAP();
        MarkAsPurchased(lStoreItem);
        SingletonMonoBehaviour<UI>.Instance.UpdateValues();

        //error logging
        StoreFront lStoreFromPurchaseItemsMarkedAsPurchased = FindStoreFront(lStoreItem.ItemId);
        if (lStoreFromPurchaseItemsMarkedAsPurchased!=null)
        {
            MetricsManager.LogGoogleEvent("Purchase", lStoreFromPurchaseItemsMarkedAsPurchased.Name, lStoreItem.Name, lStoreItem.ItemId);

        }
        else
        {
            Debug.LogError("[Store] Expected to find storefront for item to log event:" + lStoreItem.ItemId + " " + lStoreItem.Name);
        }
    }

    /// <summary>
    /// Only the product id is used to find the item; the country code, price, receipt and signature
    /// are not read. The map must have been built by InitStore with a non-null list.
    /// </summary>
    private void HandleRestorePurchase(string lProductId, string lCountryCode, double lPriceInLocalCurrency, string lReceipt, string lSignature)
    {
        //Service Order ID is null when restoring purchases
        StoreItem lStoreItem;
        if(m_ProductIdMappings.TryGetValue(lProductId, out lStoreItem) == true)
        {
            Debug.Log("[Store] Restoring purchases for: " + lProductId + " " + lStoreItem.Name);
            ProcessItemRewards(lStoreItem);
        }
        else
        {
            Debug.LogError("[Store] Couldn't restore purchases for unknown productId: " + lProductId);
        }
    }

    /// <summary>
    /// Only Costs[0] decides how the item is paid for; any further costs are ignored here. A null
    /// item just logs an error.
    /// </summary>
    public void Purchase(StoreItem lStoreItem, PurchaseSuccessHandler lOnPurchaseSuccess = null, PurchaseFailureHandler lOnPurchaseFailure = null)
    {       
        if(lStoreItem != null)
        {
            int lNewAmount = 0;
            if(lStoreItem.Costs[0] is CoinPackage)
            {
                // The returned balance decides the outcome, and a negative result is treated as
                // not enough coins.
                lNewAmount = SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Currency_Coins", (lStoreItem.Costs[0] as CoinPackage).Coins);

                if(lNewAmount >= 0)
                {
                    // purchase here only if this store item is not consumable
                    if(lStoreItem.Consumable == false)
                    {
                        // Non-consumables are recorded before their rewards are applied, although
                        // ProcessItemRewards marks the item again.
                        MarkAsPurchased(lStoreItem);
                    }

                    ProcessItemRewards(lStoreItem);
                    
                    MetricsManager.LogLocationOfPurchase(false, lStoreItem.Name, ActiveStoreLocation.ToString());
                    // Only coin purchases advance the spend-coins mission, by the full coin price.
                    SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_spendCoins, (lStoreItem.Costs[0] as CoinPackage).Coins);
                    if(lOnPurchaseSuccess != null)
                    {
                        lOnPurchaseSuccess(lStoreItem);
                    }
                }
                else
                {
                    // Shows how many coins the item needs. The callback retries the whole Purchase
                    // with the same callbacks, so the retry checks the balance again.
                    UISingletonScreen<NeedMorePopup>.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Coins, (lStoreItem.Costs[0] as CoinPackage).Coins, () => 
                    {
                        Purchase(lStoreItem, lOnPurchaseSuccess, lOnPurchaseFailure);
                    });
                }
            }
            else if(lStoreItem.Costs[0] is GemPackage)
            {
                // Same flow as coins, but it does not advance the spend-coins mission.
                lNewAmount = SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Currency_Gems", (lStoreItem.Costs[0] as GemPackage).Gems);

                if(lNewAmount >= 0)
                {
                    // purchase here only if this store item is not consumable
                    if(lStoreItem.Consumable == false)
                    {
                        MarkAsPurchased(lStoreItem);
                    }
                    
                    ProcessItemRewards(lStoreItem);
                    MetricsManager.LogLocationOfPurchase(false, lStoreItem.Name, ActiveStoreLocation.ToString());
                    if(lOnPurchaseSuccess != null)
                    {
                        lOnPurchaseSuccess(lStoreItem);
                    }
                }
                else
                {
                    UISingletonScreen<NeedMorePopup>.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Gems, (lStoreItem.Costs[0] as GemPackage).Gems, () => 
                    {
                        Purchase(lStoreItem, lOnPurchaseSuccess, lOnPurchaseFailure);
                    });
                }
            }
            else if(lStoreItem.Costs[0] is InAppPurchaseCost)
            {
                // Runs when the queue reports success. It logs store and location metrics, removes
                // the wait screen and re-enables the back button. The rewards come from the
                // captured lStoreItem rather than the item the queue passes back.
                IAPPurchaseQueue.PurchaseSuccess OnPurchaseSuccess = delegate(StoreItem lSuccessStoreItem, string lProductId, string lCountryCode, double priceInLocalCurrency, string lReceipt, string lSignature) 
                    {
                        InAppPurchaseCost lCost = (InAppPurchaseCost)lStoreItem.Costs[0];
                        
                        MetricsManager.LogStorePurchase(lProductId, lCountryCode, priceInLocalCurrency);
                        MetricsManager.LogLocationOfPurchase(true, lProductId, ActiveStoreLocation.ToString());

                        HidePurchaseWaitScreen();
                        // Grants the rewards, refreshes the displayed values and calls the
                        // caller's success callback. Depending on the game state it runs at once
                        // or only after the player closes a message.
                        Action lTransactionComplete = delegate()
                        {
                            ProcessItemRewards(lStoreItem);
                            SingletonMonoBehaviour<UI>.Instance.UpdateValues();
                            if(lOnPurchaseSuccess != null)
                            {
                                lOnPurchaseSuccess(lStoreItem);
                            }
                        };
                        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
                        // During an endless run or on the death screen, with the pause menu
                        // closed, a toast is queued and the rewards are granted at once.
                        // Everywhere else a Success message is shown, and the rewards arrive only
                        // when the player dismisses it.
                        if (!UISingletonScreen<PauseMenu>.Instance.IsScreenActive && (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless || SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Death))
                        {
                             SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateStoreItem(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.PurchaseComplete.ToString()), lStoreItem, null));
                             lTransactionComplete();
                        }
                        else
                        {
                            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Success.ToString()),
                                                                                     SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.PurchaseComplete.ToString()),
                                                                                     lTransactionComplete);                    
                        }
                    };
                
                // Runs when the queue reports failure. It clears the wait screen and shows a
                // connectivity error, and the caller's failure callback runs only when that
                // message is closed.
                IAPPurchaseQueue.PurchaseFailure OnPurchaseFailure = delegate(StoreItem lFailedItem, string lProductId) 
                    {
                        HidePurchaseWaitScreen();
                        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
                        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                                                                 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),
                              delegate() {                             
                                if(lOnPurchaseFailure != null)
                                {
                                    lOnPurchaseFailure(lStoreItem);
                                }                            
                            }, null);
                    };
                
                // The back button stays disabled until success, failure or HidePurchaseWaitScreen
                // turns it back on.
                SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = false;
                // Shows the wait panel now and adds a cancel button after 15 seconds, unless the
                // wait screen is hidden first.
                StartCoroutine(DisplayCancelButtonAfterTimeout(15.0f));

                // The queue calls one of the two delegates above when the store answers.
                m_IAPPurchaseQueue.BeginPurchase(lStoreItem, OnPurchaseSuccess, OnPurchaseFailure);
            }
            else
            {
                // The item is neither charged nor rewarded. The player sees a cost-type error.
                Debug.LogError("[Store] Unrecognized costs: " + lStoreItem.Costs[0].GetType());
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_CostType.ToString()));
            }
        }
        else
        {
            Debug.LogError("StoreManager.Purchase - StoreItem = null");
        }
    }

    /// <summary>
    /// Records the item id as owned through User.Purchase, then repeats this for every item its
    /// rewards reference, recursing down chains of references. The item's Rewards array must be
    /// non-null.
    /// </summary>
    public void MarkAsPurchased(StoreItem lItem)
    {
        SingletonMonoBehaviour<User>.Instance.Purchase(lItem.ItemId);

        //Also purchase any additional items given by rewards, otherwise an owned item
        //granted by a reference wont show as purchased
        for(int index = 0;index < lItem.Rewards.Length; index++)
        {
            //if the reward granted is an item, mark that item as purchased too.
            if(lItem.Rewards[index] is ItemReferenceReward)
            {
                // References that cannot be resolved are skipped silently here, unlike in
                // ProcessItemRewards.
                StoreItem lReferencedItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference(lItem.Rewards[index] as ItemReferenceReward);
                if(lReferencedItem != null)
                {
                    MarkAsPurchased(lReferencedItem);
                }
            }
        }
    }

    // returns a recommendation of a item purchase if the item
    // is unaffordable bassed on the user's current money
    // will return null if it is affordable 
    // will return null if it is not affordable and no suggestion exist
    // otherwise - will return a suggested item to buy the item's costs
    public StoreItem GetPurchaseSuggestionIfRequired(StoreItem lItem)
    {
        // calculate total costs first
        int lCoinCost = 0;
        // Adds up every cost entry, unlike Purchase, which reads only Costs[0]. Costs of 200 coins
        // and 5 gems give lCoinCost 200 and lGemCost 5.
        int lGemCost = 0;
        
        for(int j = 0;j < lItem.Costs.Length;j++)
        {
            if(lItem.Costs[j] is CoinPackage)
            {
                lCoinCost += (lItem.Costs[j] as CoinPackage).Coins;
            }
            
            if(lItem.Costs[j] is GemPackage)
            {
                lGemCost += (lItem.Costs[j] as GemPackage).Gems;
            }
        }
        
        // determine what currencies are actually required
        int lCoins, lGems;
        // A currency the item does not cost passes the check below, because its cost is 0.
        SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out lCoins);
        SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lGems);
        
        // if users have enough to buy the item - there is no need to continue
        if(lCoins >= lCoinCost && lGems >= lGemCost)
        {
            return null;
        }
        
       // Candidates are enabled items with exactly one cost, an in-app purchase, whose rewards
       // cover each missing currency. Take a 500-coin item with 320 coins owned, leaving 180
       // short. A pack with a single 200-coin reward qualifies, but one giving exactly 180 does
       // not, because a single package must exceed the shortfall.
       List<StoreItem>  lSuggestedItems =  new List<StoreItem>();   
      
        // search for good suggestions from one of our storefronts
        for(int a = 0;a < m_StoreFrontList.Length;a++)
        {
            StoreFront lStoreFront = m_StoreFrontList[a];
            
            // loop through all items
            for(int item = 0;item < lStoreFront.Items.Length;item++)
            {
                StoreItem lTestItem = lStoreFront.Items[item];
                
                // only check single purchase items (that are in app purchases)
                if(lTestItem.Costs.Length == 1 && lTestItem.Costs[0] is InAppPurchaseCost)
                {
                    // check if this item contains what we need
                    bool lHasValidCoins = false;
                    // Both flags start false and can only be set inside the reward loop, so an
                    // item with no rewards is never suggested, even for a currency that is not
                    // short.
                    bool lHasValidGems = false;
                    
                    // check all available rewards from this item
                    for(int r = 0;r < lTestItem.Rewards.Length;r++)
                    {
                        // find a coin reward where the amount is more than we're missing
                        if(lCoins < lCoinCost)
                        {
                            if(lTestItem.Rewards[r] is CoinRewardPackage 
                               && (lTestItem.Rewards[r] as CoinRewardPackage).Coins > (lCoinCost - lCoins))
                            {
                                lHasValidCoins = true;
                            }
                        }
                        else
                        {
                            // otherwise - rewards don't matter
                            lHasValidCoins = true;
                        }
                        
                        // now do same thing for gems and stuff
                        if(lGems < lGemCost)
                        {
                            if(lTestItem.Rewards[r] is GemRewardPackage 
                               && (lTestItem.Rewards[r] as GemRewardPackage).Gems > (lGemCost - lGems))
                            {
                                lHasValidGems = true;
                            }
                        }
                        else
                        {
                            lHasValidGems = true;
                        }
                    }
                    
					// Items whose ItemEnabled is false are never suggested.
					if(lHasValidCoins && lHasValidGems && lTestItem.ItemEnabled)
                    {
                        lSuggestedItems.Add(lTestItem);
                    }
                }
            }   
        }
      

        StoreItem lBestItem = null;
        
        // Picks the cheapest qualifying pack by the value it gives, scoring coins plus gems times
        // GEM_TO_COIN_EXCHANGE_RATE. A pack of 200 coins and 5 gems scores 250. On a tie the
        // earlier candidate in storefront order stays, and null is returned when no candidate was
        // found.
        int lBestScore = int.MaxValue;
        
        for(int a = 0;a < lSuggestedItems.Count;a++)
        {           
            int lCurrentScore = 0; 
            
            // and find a suitable candidate
            // we want to find the one with the lowest "score" where the score is our best complimentry
            // currency to our overall cost
            for(int r = 0;r < lSuggestedItems[a].Rewards.Length;r++)
            {
                StoreRewardPackage lReward = lSuggestedItems[a].Rewards[r];
                
                if(lReward is CoinRewardPackage)
                {
                    lCurrentScore += (lReward as CoinRewardPackage).Coins;
                }
                
                if(lReward is GemRewardPackage)
                {
                    lCurrentScore += ((lReward as GemRewardPackage).Gems * GEM_TO_COIN_EXCHANGE_RATE);
                }
            }
            
            if(lCurrentScore < lBestScore)
            {
                // set our sugggestion
                lBestScore = lCurrentScore;
                
                lBestItem = lSuggestedItems[a];
            }
            
        }
        
        return lBestItem;
    }

    /// <summary>
    /// Shows the Wait panel straight away, then takes a fresh generation id from
    /// m_delayedCancelButtonSafetyId. The countdown uses Time.unscaledDeltaTime, so it keeps
    /// running while Time.timeScale is 0.
    /// </summary>
    public IEnumerator DisplayCancelButtonAfterTimeout(float timeout = 15f)
    {
        Debug.Log("DisplayCancelButtonAfterTimeout called");
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", true);
        int safetyIdAtTimeOfIssue = ++m_delayedCancelButtonSafetyId;
        while(timeout > 0)
        {
            timeout -= Time.unscaledDeltaTime;
            yield return null;
        }
        
        Debug.Log("Timeout complete. id at issue: " + safetyIdAtTimeOfIssue +"   safety id: " +m_delayedCancelButtonSafetyId);
        // A HidePurchaseWaitScreen call, or a newer timeout, during the wait changes the counter,
        // and the cancel button is then not shown.
        if(safetyIdAtTimeOfIssue == m_delayedCancelButtonSafetyId)
        {
            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
            // Removed again in PurchaseWaitCancelButtonPressed.
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += PurchaseWaitCancelButtonPressed;
        }
        else
        {
            Debug.Log("Faield safety check.");
        }
    }
    
    /// <summary>
    /// Incrementing the counter cancels any timeout still counting down. It also hides the wait
    /// panel and gives the back button back.
    /// </summary>
    public void HidePurchaseWaitScreen()
    {
        //invalidate the delayed call - i.e. it will no longer do anything when reached.
        m_delayedCancelButtonSafetyId ++;
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
    }
    
    /// <summary>
    /// Unsubscribes before hiding, so the handler added after one timeout answers a single press.
    /// </summary>
    public void PurchaseWaitCancelButtonPressed()
    {
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= PurchaseWaitCancelButtonPressed;
            HidePurchaseWaitScreen();
    }
    
}
