using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EvneDor;
using EvneDor.HugoTrollRace2.StoreItems;
using EvneDor.Store.Core;
using MessageScreens;

/// <summary>
/// This is a pop-up that is shown through the messaging system.
/// It tells the player about a store item they can now afford.
/// </summary>
public class CanAffordPopup : UISingletonScreen<CanAffordPopup>, IMessage
{
	
	[Serializable]
	public class CharacterInfo
	{
		[SerializeField]
		private eAvatar m_Character;
	
		[SerializeField]
		private CharacterManager.WindowDisplayData displayData;
	
		public eAvatar Character { get { return m_Character; } }
	
		public CharacterManager.WindowDisplayData Display { get { return displayData; } }
	}
	
	public enum eSelectionMode
	{
		Random,
		Priciest,
		Cheapest
	}
	
	public enum CostPriorityType
	{
		Coins,
		Gems,
		Tokens
	}
	
	[SerializeField, Header("-= Item Selection Mode =-")]
	private eSelectionMode m_Mode = eSelectionMode.Random;
	[SerializeField]
	private CostPriorityType[] m_CurrencyPriority;
	
	#region Inspector Accessable Members
	[SerializeField, Header("-= Textures =-")]
	private UITexture m_IconTexture = null;
	
	[SerializeField, Header("-= Audio =-")]
	private UIPlaySound m_BuySound = null;
	[SerializeField]
	private AudioClip m_CoinPurchase = null;
	[SerializeField]
	private AudioClip m_GemPurchase = null;
	[SerializeField]
	private AudioClip m_TokenPurchase = null;
	
	[SerializeField, Header("-= Other =-")]
	private PriceRewardLabel m_PriceLabel = null;
	
	[SerializeField]
	private UILabel m_DescriptionLabel = null;
	[SerializeField]
	private UILabel m_BuyLabel = null;
	
	[SerializeField]
	private CharacterInfo[] m_DisplayData = null;
	#endregion
	#region Private Members
	
	private List<StoreItem> m_CoinItems = new List<StoreItem> ();
	private List<StoreItem> m_GemItems = new List<StoreItem> ();
	private List<StoreItem> m_TokenItems = new List<StoreItem> ();
	private StoreItem m_Item = null;
	
	#endregion
	
	public StoreItem CurrentItem { get { return m_Item; } }
	
	protected override string m_ScreenName { get { return "CanAffordPopup"; } }
	
	public override void ShowMenu ()
	{
		base.ShowMenu ();
		RefreshDisplay ();
	}
	
	public void RefreshDisplay ()
	{
		// With no item selected the labels, texture and sound keep whatever values they had
		// before.
		if (m_Item == null) {
			return;
		}
	
		// Select the sound to play for the item
		SetButtonSound ();
	
		// Set the price 
		m_PriceLabel.SetFromItem (m_Item);
	
		// Load the thumbnail of the item.
		string thumbnailPath = m_Item.GetThumbnailPath ();
		Texture2D thumbnail = Resources.Load<Texture2D> (thumbnailPath);
		m_IconTexture.mainTexture = thumbnail;
	
		// Do the text stuff.
		string itemType = string.Empty;
		// The item type text is always the generic outfit string, even for trolley items.
		itemType = LocalisationManager.Instance.GetLocalisation (LocalisationEnum.OutfitGeneric);
	
		string currencyString = GetCurrencyString (m_Item);
	
		// Text...
		m_DescriptionLabel.text = string.Format (LocalisationManager.Instance.GetLocalisation (LocalisationEnum.YouCanNowAfford_Item_Body), 
		                                         GetCurrencyString (m_Item), LocalisationManager.Instance.GetLocalisation (m_Item.Name), itemType);
	
	
		m_BuyLabel.text = GetBuyString (m_Item);
	}
	
	public override void HideMenu ()
	{
		base.HideMenu ();
	}
	
	// This is the static method which gets and initializes this object to be shown.
	public static void CreateMessage ()
	{
		if (MessageManager.Instance != null) {
			// The item has to be chosen before the message is queued, because it is passed as the
			// message data and MessageSetup copies it back into m_Item.
			UISingletonScreen<CanAffordPopup>.Instance.CheckForAffordableItem ();
			MessageManager.Instance.CreateMessage ("CanAffordPopup", UISingletonScreen<CanAffordPopup>.Instance.m_Item);
		}
	}
	
	/// <summary>
	/// Token items are unlocked directly, all others go through the store.
	/// </summary>
	public void BuyButtonPressed ()
	{
		// Only Costs[0] decides the path: token items are recorded as purchased locally and never
		// go through the store, while coin and gem items use the store and run PurchaseSuccess
		// only from its success callback.
		if (m_Item.Costs [0] is TokenPackage) {
			User.Instance.Purchase (m_Item.ItemId);
			PurchaseSuccess (m_Item);
		} else {
			StoreManager.Instance.Purchase (m_Item, PurchaseSuccess, null);
		}
	
	}
	
	private void PurchaseSuccess (StoreItem lItem)
	{
		eAvatar avatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
		// The setting key combines the active avatar and the name of the store front that holds
		// the item, and its value is the item name.
		User.Instance.SetSetting (string.Format ("Outfit_{0}_{1}", avatar.ToString (), StoreManager.Instance.FindStoreFront (lItem.ItemId).Name), lItem.Name);
	
		// HideMenu runs only when the screen is showing, because the purchase callback can arrive
		// after the pop-up has closed.
		if (IsScreenActive == true) {
			HideMenu ();
		}
	}
	
	public CharacterManager.WindowDisplayData GetDisplayData (eAvatar lCharacter)
	{
		// Returns the first entry that matches the character, and null when none matches.
		for (int i = 0; i < m_DisplayData.Length; ++i) {
			if (m_DisplayData [i].Character == lCharacter) {
				return m_DisplayData [i].Display;
			}
		}
		return null;
	}
	
	///<summary>
	/// Builds the lists of items the user can afford, then goes through the
	/// currencies in priority order and selects an item from the first list
	/// that is not empty, using the selection mode.
	/// </summary>
	public void CheckForAffordableItem ()
	{
		// The lists are rebuilt on every check so items bought or no longer affordable since the
		// last check drop out.
		m_CoinItems.Clear ();
		m_GemItems.Clear ();
		m_TokenItems.Clear ();
	
		eAvatar avatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
	
		m_Item = null;
	
		// Builds a list of item types that the user can manage to buy. 
		PopulatePotentialItems ("Outfit");
		PopulatePotentialItems ("Trolley");
	
		// Then goes through all of them.
		// Selects them in this priority.
		List<StoreItem> currentCurrencyList = null;
		// The priority array is walked in order and the first non-empty list wins; a cheaper item
		// in a lower-priority currency is never picked. An empty m_CurrencyPriority leaves m_Item
		// null.
		for (int i = 0; i < m_CurrencyPriority.Length; ++i) {
			currentCurrencyList = GetItemList (i);
			if (currentCurrencyList != null && currentCurrencyList.Count > 0) {
				m_Item = SelectItem (currentCurrencyList, m_Mode);
				break;
			}
		}
	}
	
	///
	/// Stores the items of the given store front that the user has not bought
	/// yet and can afford, sorted by their currency.
	/// 
	private void PopulatePotentialItems (string lStoreName)
	{
		StoreFront front = StoreManager.Instance.FindStoreFront (lStoreName);
		if (front != null) {
			for (int i = 0; i < front.Items.Length; i++) {
				// The item has not been purchased yet...
				if (User.Instance.CheckPurchase (front.Items [i].ItemId) == false) {
					List<eAvatar> characters = new List<eAvatar> (front.Items [i].GetCharacters ());
	
					// It is affordable and has a price.
					if (CanAfford (front.Items [i])) {
						// A zero price is skipped, so free items never trigger the pop-up even
						// when CanAfford returns true.
						if (GetCurrencyInt (front.Items [i]) > 0) {
							StorePotentialItem (front.Items [i]);
						}
	
					}
				}
			}
		}
	}
	
	private List<StoreItem> GetItemList (int lPriority)
	{
		if (lPriority >= 0 && lPriority < m_CurrencyPriority.Length) {
			switch (m_CurrencyPriority [lPriority]) {
			case CostPriorityType.Coins:
				return m_CoinItems;
			case CostPriorityType.Gems:
				return m_GemItems;
			case CostPriorityType.Tokens:
				return m_TokenItems;
			default:
				break;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Only the first cost decides the list, and each item is added to at most one list. Costs of
	/// any other type are dropped.
	/// </summary>
	private void StorePotentialItem (StoreItem lItem)
	{
		// Here is where we store the item if it is a valid type.
		if (lItem.Costs [0] is CoinPackage) {
			if (m_CoinItems.Contains (lItem) == false) {
				m_CoinItems.Add (lItem);
			}
		} else if (lItem.Costs [0] is GemPackage) {
			if (m_GemItems.Contains (lItem) == false) {
				m_GemItems.Add (lItem);
			}
		} else if (lItem.Costs [0] is TokenPackage) {
			if (m_TokenItems.Contains (lItem) == false) {
				m_TokenItems.Add (lItem);
			}
		}
	}
	
	/// <summary>
	/// This helper method returns an item from a list... depending on the selection
	/// mode that is selected.
	/// </summary>
	/// <returns>The item.</returns>
	/// <param name="lFromList">The list to select from.</param>
	/// <param name="lMode">The selection mode.</param>
	private StoreItem SelectItem (List<StoreItem> lFromList, eSelectionMode lMode)
	{
		StoreItem returnValue = null;
		if (lFromList.Count > 0) {
			switch (lMode) {
			case eSelectionMode.Random:
				// The int overload of Random.Range excludes the upper bound, so the index stays
				// within 0 to Count - 1.
				returnValue = lFromList [UnityEngine.Random.Range (0, lFromList.Count)];
				break;
			case eSelectionMode.Priciest:
				returnValue = lFromList [0];
				int currentValue = GetCurrencyInt (returnValue);
				for (int i = 1; i < lFromList.Count; ++i) {
					int compareValue = GetCurrencyInt (lFromList [i]);
					// Strict comparison keeps the earliest item on a tie; for example, with prices
					// 500, 800, 800 the first 800 item is picked.
					if (compareValue > currentValue) {
						currentValue = compareValue;
						returnValue = lFromList [i];
					} else {
						continue;
					}
				}
				break;
			case eSelectionMode.Cheapest:
				returnValue = lFromList [0];
				int cheapestValue = GetCurrencyInt (returnValue);
				for (int i = 1; i < lFromList.Count; ++i) {
					int compareValue = GetCurrencyInt (lFromList [i]);
					// Ties also keep the earlier item here; with prices 300, 200, 200 the first
					// 200 item is picked.
					if (compareValue < cheapestValue) {
						cheapestValue = compareValue;
						returnValue = lFromList [i];
					} else {
						continue;
					}
				}
				break;
			}
		}
		return returnValue;
	}
	
	private void SetButtonSound ()
	{
		if (m_Item != null) {
			if (m_Item.Costs [0] is CoinPackage) {
				m_BuySound.audioClip = m_CoinPurchase;
			} else if (m_Item.Costs [0] is GemPackage) {
				m_BuySound.audioClip = m_GemPurchase;
			} else {
				// Anything else uses the token sound.
				m_BuySound.audioClip = m_TokenPurchase;
			}
		}
	}
	
	private bool CanAfford (StoreItem lItem)
	{
		// An item with no costs is never affordable, so it never reaches the lists, which all read
		// Costs[0] without checking.
		if (lItem.Costs != null && lItem.Costs.Length > 0) {
			if ( lItem.Costs [0] is CoinPackage ) {
				int coins = 0;
				User.Instance.GetSetting ("Currency_Coins", out coins);
				return coins >= ((CoinPackage)lItem.Costs [0]).Coins;
			} else if (lItem.Costs [0] is GemPackage) {
				int gems = 0;
				User.Instance.GetSetting ("Currency_Gems", out gems);
				return gems >= ((GemPackage)lItem.Costs [0]).Gems;
			} else if (lItem.Costs [0] is TokenPackage) {
				// Get the character name to look up the score.
				// Return the token score accumulated by the character.
				eAvatar avatar = lItem.GetCharacters () [0];
				int score = CharacterManager.Instance.GetCharacterTokens (avatar.ToString ());
				return score >= ((TokenPackage)lItem.Costs [0]).Tokens;
			}
		}
		return false;
	}
	
	private string GetCurrencyString (StoreItem lItem)
	{
		if (lItem.Costs [0] is CoinPackage) {
			return LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Coins);
		} else if (lItem.Costs [0] is GemPackage) {
			return LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Gems);
		} else if (lItem.Costs [0] is TokenPackage) {
		}
		// Token items end up here too, since their branch returns nothing.
		return "ERROR";
	}
	
	private string GetBuyString (StoreItem lItem)
	{
		if (lItem.Costs [0] is TokenPackage) {
			return LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Unlock);
		}
	
		return LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Buy);
	}
	
	// This converts the cost of the item to an int value. The int value is used to 
	// compare the items by price.
	private int GetCurrencyInt (StoreItem lItem)
	{
		// The amounts of the different currencies are returned as plain ints, so values are only
		// comparable within one currency list, which is how SelectItem uses them.
		if (lItem.Costs [0] is CoinPackage) {
			return ((CoinPackage)lItem.Costs [0]).Coins;
		} else if (lItem.Costs [0] is GemPackage) {
			return ((GemPackage)lItem.Costs [0]).Gems;
		} else if (lItem.Costs [0] is TokenPackage) {
			return ((TokenPackage)lItem.Costs [0]).Tokens;
		}
		return 0;
	}
	
	#region IMessage Interface
	
	bool IMessage.IsScreenActive { get { return IsScreenActive; } }
	
	public void MessageSetup (MessageManager.MessageData pMsg)
	{
		// Null message data keeps the item picked by CheckForAffordableItem, so
		// ReadyToDisplayMessage can still pass.
		if (pMsg.messageData != null) {
			m_Item = pMsg.messageData as StoreItem;
		}
	}
	
	public bool ReadyToDisplayMessage ()
	{
		return (m_Item != null);
	}
	
	public void OnMessageManagerWillShow ()
	{
	}
	
	public void OnTestMessage (out object pMessageData)
	{
		// Supplies a fixed outfit as message data for testing the pop-up without running the
		// affordability check.
		pMessageData = StoreManager.Instance.FindItemName ("Outfit", "hugocharacter_adventurer_outfit");
	}
	
	#endregion
}
