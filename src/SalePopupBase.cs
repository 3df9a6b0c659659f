using UnityEngine;
using EvneDor.HugoTrollRace2.GameBulletins;
using EvneDor.HugoTrollRace2.StoreItems;
using System.Linq;
using System;

using MiniJSON;
using System.Collections.Generic;
using MessageScreens;
using System.Text.RegularExpressions;
/// <summary>
/// Handles the Sale Popup type screens that use the SaleBulletin
/// </summary>
public abstract class SalePopupBase<T> : UISingletonScreen<T>,IMessage where T : class
{
	//used to show how much % has been saved on a sale
	[SerializeField][UnityEngine.HeaderAttribute("Sale Popup Base Variables")]
	UILabel m_SaveLabel;

	//Icon used to show the type of currency a sale reward is, (Gem, Coin etc)
	[SerializeField]
	UISprite m_PopupIcon;

	[SerializeField]
	UILabel m_NameLabel;
	[SerializeField]
	UISprite m_ProductIcon;
	
	[SerializeField]
	PriceRewardLabel m_NewCost;
	[SerializeField]
	PriceRewardLabel m_OldCost;
	[SerializeField]
	UIButton m_BuyButton;
	[SerializeField]
	UILabel m_Quantity;

	[SerializeField]
	[Multiline]
	string debugSalesBulletinJSON;
	/// <summary>
	/// The new cost found (retrieved from IAP system)
	/// </summary>
	string newCostFound = null;

	/// <summary>
	/// The old cost found (retrieved from IAP system)
	/// </summary>
	string oldCostFound = null;

	/// <summary>
	/// The target time.
	/// </summary>
	protected DateTime _targetTime;

	/// <summary>
	/// The current active sales bulletin
	/// </summary>
	protected SalesBulletin _activeSale;

	/// <summary>
	/// Called each time the popupBase is shown
	/// </summary>
    public override void ShowMenu()
    {
		//clear out the old% off right away
		m_SaveLabel.text = string.Empty;

		//update the percent saved if both costs are already known
		CheckReadyToUpdatePanelPrices ();

		//subscribe to the success callback, so we hide if the product is bought and update the info with new timed currency price
        InAppPurchaseManager.Instance.OnPurchaseSuccess += InAppPurchaseComplete;

        //make sure we setup the popup when we show, but ONLY if not null
		if(null != _activeSale)
		{
			SetupFromBulletin( _activeSale);
		}

		base.ShowMenu ();
    }

    public override void HideMenu()
    {
        base.HideMenu();
		//Clean up the purchase complete handler
        InAppPurchaseManager.Instance.OnPurchaseSuccess -= InAppPurchaseComplete;
    }

    #region Store Purchase Handlers

	/// <summary>
	/// Event that is fired when a IAP product is bought
	/// </summary>
    private void InAppPurchaseComplete(string productId, string countryCode, double price, string receipt, string signature)
    {
        //basically just use the Local Callback
        PurchaseComplete(null, null);
    }
    
	/// <summary>
	/// Callback from in app and currency
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="item">Item.</param>
    private void PurchaseComplete(object sender, EvneDor.Store.Core.StoreItem item)
    {
        // HideMenu unsubscribes from purchase events, so each purchase hides the popup once; the
        // bulletin is then set up again with its current time.
        HideMenu();

        //update the costs of the items with a new time
        if(null != _activeSale)
        {
            SetupFromBulletin(_activeSale);
        }
    }
    #endregion

    /// <summary>
    /// Checks to see if the new cost and old cost of the product has been found and enables the percent saved on the sale
    /// Both old and new cost come from two different places. New cost will come as part of the server response and the Old cost is fetched from the server.
    /// it can take several seconds to look up the Old cost, so this handles making sure both costs are retrieved before enabling the percent saved.
    /// </summary>
    void CheckReadyToUpdatePanelPrices()
    {
        Debug.Log("[FLASHSALE] CheckReadyToShow");
        if (ReadyToDisplayMessage())
        {
            Debug.Log("[FLASHSALE] Got old and new cost so making visible");

            // The percent is only worked out when old and new costs are the same cost type;
            // otherwise the label stays blank.
            if (_activeSale.RewardItem.Costs[0].GetType() != _activeSale.OldCosts[0].GetType())
            {
                m_SaveLabel.text = string.Empty;
            }
            else
            {
                decimal oldVal;
                // Everything but digits, '.', ',' and '-' is removed before parsing, so a price
                // like "$4.99" parses as 4.99.
                bool oldConversion = decimal.TryParse(System.Text.RegularExpressions.Regex.Replace(oldCostFound, "[^0-9.,\\-]", ""), out oldVal);


                decimal newVal;
                bool newConversion = decimal.TryParse(System.Text.RegularExpressions.Regex.Replace(newCostFound, "[^0-9.,\\-]", ""), out newVal);


                //Probably a sale to unlock a Character or powerup. Show no save text string.
                if (!oldConversion || !newConversion)
                {
                    m_SaveLabel.text = string.Empty;
                }
                else
                {
                    //(1 - sale / orig) * 100
                    int ammountSaved = Mathf.RoundToInt((float)((1m - (newVal / oldVal)) * 100m));

                    //for some reason Unity WebKit was not being happy replacing '\n' so we use ' '
                    m_SaveLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("SavePercent").Replace('\n',' '), ammountSaved);
                }
            }
        }
    }
    #region IMessage
    public bool IsReadyToDisplay()
    {
		// Both costs start null and SetupFromBulletin sets them to empty strings, so after setup
		// this returns true even before the prices arrive.
		return (oldCostFound != null && newCostFound != null);
    }

    #endregion

    /// <summary>
    /// Main update method, only updates the timer when another message isn't being shown
    /// </summary>
    public virtual void Update()
    {
        if(!IsScreenActive)
        {
            return;
        }
        // Once the sale's end time passes the popup hides, and clearing the sale stops a later
        // show or purchase from setting it up again.
        if (_targetTime < EvneDor.FuzzNetTime.UtcNow)
        {
			HideMenu();
			//make sure we don't get cached by the MessageManager
			_activeSale = null;
		}
	}

    #region MessageManager
	/// <summary>
	/// Messages the message of the MessageManager MessageData and sets up the popup from it.
	/// </summary>
	/// <param name="pMsg">P message.</param>
    public virtual void MessageSetup(MessageManager.MessageData pMsg)
    {
        if (pMsg != null)
        {
            if (pMsg.messageData == null)
            {
                Debug.LogError("[SalePopupBase] Expected some server data with the MessageManager MessageData for:" + name,this.gameObject);
                return;
            }

            //turn the passed in message data into a SalesBulletin
            _activeSale = pMsg.messageData as SalesBulletin;
            //setup the menu from the SalesBulletin
            SetupFromBulletin(_activeSale);
            // For coin or gem old costs no lookup happens, so the percent can only come from this
            // check or a later ShowMenu.
            CheckReadyToUpdatePanelPrices();
        }
    }


    /// <summary>
    /// Called from the Message Manager debug system.
    /// Uses a hard coded JSON SalesBulletin to test the Popup screen
    /// </summary>
    /// <param name="pMessageData">P message data.</param>
    public void OnTestMessage(out object pMessageData)
    {
		//turn the hard coded server JSON into a sales bulletin and return it so we can show the popup
        pMessageData = GetDebugBulletin();
    }

	/// <summary>
	/// Gets the debug bulletin.
	/// </summary>
	/// <returns>The debug bulletin.</returns>
	public virtual SalesBulletin GetDebugBulletin()
	{
		SalesBulletin lSalesBulletin = new SalesBulletin();
		if (string.IsNullOrEmpty(debugSalesBulletinJSON))
		{
			Debug.LogError("Debug sales bulletin is empty in " + name + " set this with JSON from the Server to test", gameObject);
		}
		// An empty debug JSON is only logged, and the deserialise still runs. The test sale is
		// made to start now and end 60 minutes later.
		lSalesBulletin.Deserialise((Dictionary<string, object>)MiniJSON.Json.Deserialize(debugSalesBulletinJSON));
		lSalesBulletin.StartTimestamp = EvneDor.FuzzNetTime.DateTimeToEpoch(System.DateTime.Now);
		lSalesBulletin.EndTimestamp = EvneDor.FuzzNetTime.DateTimeToEpoch(System.DateTime.Now + new TimeSpan(0, 60, 0));
		return lSalesBulletin;
	}
	/// <summary>
	/// Sets up the popup screen from a SalesBulletin, that has either been called by the SalesBulletinManager or Generated by a JSON string.
	/// </summary>
	/// <returns><c>true</c>, if from bulletin was setup, <c>false</c> otherwise.</returns>
	/// <param name="sb">Sb.</param>
	public virtual bool SetupFromBulletin(SalesBulletin sb)
	{
		_activeSale = sb;
		// Both cost strings are reset to empty so the percent from an earlier sale is not shown
		// while this sale's prices load.
		newCostFound = string.Empty;
		oldCostFound = string.Empty;
		_targetTime = EvneDor.FuzzNetTime.EpochToDateTime(_activeSale.EndTimestamp);
		
		// An expired bulletin is dropped and nothing on the screen is changed.
		if (_targetTime < EvneDor.FuzzNetTime.UtcNow)
		{
			_activeSale = null;
			return false;
		}

		m_NewCost.SetFromItem(_activeSale.RewardItem);

		// Only the first old cost is read; an in-app cost shows a loading text until the store
		// returns the price in local currency.
		if (_activeSale.OldCosts[0] is CoinPackage)
		{
			m_OldCost.Set(((CoinPackage)_activeSale.OldCosts[0]).Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins);
        }
		else if (_activeSale.OldCosts[0] is GemPackage)
		{
			m_OldCost.Set(((GemPackage)_activeSale.OldCosts[0]).Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems);
		}
		else if (_activeSale.OldCosts[0] is EvneDor.Store.Core.InAppPurchaseCost)
		{
			m_OldCost.Set(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Loading.ToString()), PriceRewardLabel.PriceRewardType.IAP);
			Debug.Log("[FLASHSALE] Looking up old cost");
			//needs to find the actual "Currency" cost of the item.
			InAppPurchaseManager.Instance.GetCostOfItem((EvneDor.Store.Core.InAppPurchaseCost)_activeSale.OldCosts[0], (costString) =>
					{
						Debug.Log("[FLASHSALE] Found old cost " + costString);
						// This callback can arrive seconds later, after the popup is hidden or
						// given another sale, and it still writes into the label.
						oldCostFound = costString;

						m_OldCost.Set(oldCostFound, PriceRewardLabel.PriceRewardType.IAP);
						CheckReadyToUpdatePanelPrices();
					});
		}
		m_NameLabel.text = LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", _activeSale.RewardItem.Name));

		// Only the first reward is read, and the quantity stays blank unless it is a coin or gem
		// package.
		m_Quantity.text = string.Empty;
		//There is only ever one reward in a bulletin, server side supports more though so we must always grab the 0 reward
		if(_activeSale.RewardItem.Rewards[0] is EvneDor.HugoTrollRace2.StoreItems.CoinRewardPackage)
		{
			m_Quantity.text = "x" + ((EvneDor.HugoTrollRace2.StoreItems.CoinRewardPackage) _activeSale.RewardItem.Rewards[0]).Coins;
			UI.Instance.SetSprite(m_PopupIcon, "Icon_Graphic_Coin");
		}
		else if(_activeSale.RewardItem.Rewards[0] is EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage)
		{
			m_Quantity.text = "x" + ((EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage) _activeSale.RewardItem.Rewards[0]).Gems;
			UI.Instance.SetSprite(m_PopupIcon, "Icon_Graphic_Gem");
		}

		// Set sprite by name....
		UI.Instance.SetSprite(m_ProductIcon, _activeSale.RewardItem.GetSpriteName());
		ShopMain.Instance.SetupBuyButtonFull (m_BuyButton, _activeSale.RewardItem, "FlashSale");

		return true;
	}

    public bool ReadyToDisplayMessage()
    {
        // Unlike IsReadyToDisplay, this needs a real old cost string and confirmation that the new
        // cost label has its costs.
        return !string.IsNullOrEmpty(oldCostFound) && m_NewCost.HasReceivedCosts;
    }

	public void OnMessageManagerWillShow()
	{

	}

    bool MessageScreens.IMessage.IsScreenActive
    {
        get
        {
            return this.IsScreenActive;
        }
    }
	#endregion
}
