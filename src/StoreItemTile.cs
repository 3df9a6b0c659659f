/*
 * Configures a Unity store tile as one of several kinds (in-app purchase, boost, upgrade, earn
 * offer, waterfall ad reward, Facebook, sponsored video), chosen by which Init method is called,
 * and shows either an expandable or a non-expandable layout. BuyButtonPressed dispatches on the
 * kind recorded at setup. Purchases go through StoreManager and, on success, refresh every sibling
 * tile. Earn offers open a URL and credit currency, and ad tiles grant rewards from their advert
 * completion callbacks. A static reference lets only one expandable tile be open at a time, and
 * waterfall tiles poll a stored epoch timestamp each frame to show a countdown and re-initialise
 * when it passes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using System.Linq;
using EvneDor.HugoTrollRace2.StoreItems;
using EvneDor;
using EvneDor.Facebook.SignIn;
using BrivaRo.Adverts;

public class StoreItemTile : MonoBehaviour
{
	//--------------------
	//		PROPERTIES
	//--------------------
	public StoreItem StoreItem
	{
		get { return m_StoreItem; }
	}
	
	public bool IsOpen
	{
		// m_OpenTile is static and shared by every tile, so at most one tile reports open at any
		// moment.
		get { return m_OpenTile == this; }
	}

	//--------------------
	//		DELEGATES
	//--------------------
	public delegate void PurchaseCallback(StoreItem item);

	//--------------------
	//		ENUMS
	//--------------------
	private enum TileType
	{
		IAP = 0,
		Boost = 1,
		Upgrade = 2,
		Earn = 3,
		Facebook = 4,
		SponsoredVideo = 5,
	}
	
	//--------------------
	//		MEMBERS
	//--------------------

	//========= Modes / Triggers ==========
	[Header("-= Modes / Triggers =-")]
	[SerializeField] private ExpandableLayout m_ExpandableGroup;
	/// <summary>
	/// Every setup method activates exactly one of these two layouts and deactivates the other.
	/// Boost and upgrade tiles use the expandable one; IAP, earn, waterfall, Facebook and video
	/// tiles use the non-expandable one.
	/// </summary>
	[SerializeField] private NonExpandableLayout m_NonExpandableGroup;

	//========= Expansion ==========
	[Header("-= Expansion =-")]
	[SerializeField] private UIButton[] m_DisableIfClosed;
	/// <summary>
	/// Executed by Toggle after the open state has changed, so handlers see the new IsOpen value.
	/// </summary>
	[SerializeField] private List<EventDelegate> m_OnOpen;
	[SerializeField] private List<EventDelegate> m_OnClose;

	//========= Earning colours ==========
	[SerializeField, Header("-= Earning Colours =-")] private Color m_SkateboardColour;
	/// <summary>
	/// Applied by the waterfall setup according to reward type; the coin colour is also written
	/// onto earn data.
	/// </summary>
	[SerializeField] private Color m_GemColour;
	[SerializeField] private Color m_CoinColour;
	[SerializeField] private Color m_ScoreBoostColour;
	[SerializeField] private Color m_HugoColour;
	
	//private data
	private static StoreItemTile m_OpenTile = null;
	/// <summary>
	/// m_Type decides what BuyButtonPressed and RefreshDisplay do, and it is set at the end of each
	/// setup method.
	/// </summary>
	private UIDragScrollView m_DragScrollView = null;
	private TileType m_Type = TileType.IAP;
	private int m_UpgradeLevel = 0;
	private StoreItem m_StoreItem = null;
	private string m_StoreFront = null;
	/// <summary>
	/// When both are set, BuyButtonPressed checks earn data first. m_WaterfallActive is true while
	/// the waterfall reward can be claimed, and false during its cooldown.
	/// </summary>
	private ShopBase.EarnCoinsData m_EarnData = null;
	private ShopBase.EarnCoinsWaterfall m_WaterfallData = null;
	private bool m_WaterfallActive = false;
	/// <summary>
	/// Static frame number of the last accepted earn click. Because it is shared, an accepted click
	/// on any earn tile blocks earn clicks on all tiles until more than 5 frames have passed.
	/// </summary>
	private static int m_HackyClickStopper = 0;
	private PurchaseCallback m_PurchaseCallback = null;
	/// <summary>
	/// Remaps long-description keys so that several items share one text. For example, item
	/// "ScoreBoost_1" builds "LongStoreDescription_ScoreBoost_1", which becomes
	/// "LongStoreDescription_ScoreBoost".
	/// </summary>
	private Dictionary<string, string> m_LongDescriptionMapping = new Dictionary<string, string>
	{
		{ "LongStoreDescription_ScoreBoost_1", "LongStoreDescription_ScoreBoost" },
		{ "LongStoreDescription_BoostStart_1", "LongStoreDescription_StartBoost" },
	};

	//--------------------
	//		METHODS
	//--------------------

	//-------------------------------------------------------------------------
	void Update()
	{
		// Polls only while a waterfall tile is in cooldown; active tiles and the other tile kinds
		// do nothing here.
		if(m_WaterfallData != null && !m_WaterfallActive)
		{
			//check the waterfall timer
			long timestamp = 0;
			User.Instance.GetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), out timestamp);
			long epochTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false);
			
			// While the stored unlock time is still ahead, the tile name shows the remaining time,
			// refreshed every frame.
			if(timestamp > epochTime)
			{
				DateTime dt = FuzzNetTime.EpochToDateTime(timestamp, true);
				m_NonExpandableGroup.SetName((dt - FuzzNetTime.UtcNow).ToReadableStringWithDays());	
			}
			else
			{
				// Once the unlock time is reached, re-running setup recomputes m_WaterfallActive,
				// which stops this polling when it becomes true.
				Init(m_WaterfallData);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public void Init(StoreItem lStoreItem, string lStoreFront, PurchaseCallback lPurchaseCallback = null)
	{
		m_StoreItem = lStoreItem;
		m_StoreFront = lStoreFront;
		m_PurchaseCallback = lPurchaseCallback;

		ObjectTagRewardPackage objTag = null;
		// Matches the exact type only, so subclasses of ObjectTagRewardPackage are not picked up.
		if(lStoreItem.Rewards.Any(i => i.GetType() == typeof(ObjectTagRewardPackage))) {
			objTag = lStoreItem.Rewards.First(i => i.GetType() == typeof(ObjectTagRewardPackage)) as ObjectTagRewardPackage;
		}

		// && binds tighter than ||, so this reads as: tagged "Tutorial", or has a cost whose first
		// entry is an in-app purchase. Either case wins over the store front name. Only the first
		// cost is checked.
		if(objTag != null && objTag.Tag == "Tutorial" || (_HasCost(lStoreItem) && lStoreItem.Costs[0] is InAppPurchaseCost)) {
			_SetupAsIAP();
		} else if(m_StoreFront.Equals("Boosts")) {
			_SetupAsBoost();
		} else if(m_StoreFront.Equals("Upgrades")) {
			m_UpgradeLevel = -1;
			// The current upgrade level is stored per item name under "Upgrade_{name}";
			// _SetupAsUpgrade looks up level + 1 to find the next upgrade.
			User.Instance.GetSetting(string.Format("Upgrade_{0}", m_StoreItem.Name), out m_UpgradeLevel);
			_SetupAsUpgrade(m_UpgradeLevel);
		}
	}

	//-------------------------------------------------------------------------
	public void Init(ShopBase.EarnCoinsData lEarnData)
	{
		m_EarnData = lEarnData;
		_SetupAsEarnCoinsData();
	}

	/// <summary>
	/// Also re-called by Update and by WaterfallDisplayCallback to rebuild the tile after its
	/// cooldown state changes.
	/// </summary>
	public void Init(ShopBase.EarnCoinsWaterfall lWaterfallData)
	{
		m_WaterfallData = lWaterfallData;
		_SetupAsEarnWaterfall();
	}

	//-------------------------------------------------------------------------
	public void InitAsFacebook()
	{
		m_ExpandableGroup.gameObject.SetActive(false);
		m_NonExpandableGroup.gameObject.SetActive(true);
		
		// The double button carries Prizes and Collect labels. The Facebook type routes the buy
		// button to Facebook sign-in and the extra button to the upsell popup.
		m_NonExpandableGroup.SetupDoubleButton(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_Facebook), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_FacebookDesc), "Icon_Facebook",
		                                                    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Prizes), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Collect));
		m_NonExpandableGroup.SetIconCount(string.Empty);

		m_Type = TileType.Facebook;
	}
	
	//-------------------------------------------------------------------------
	public void InitAsSponsoredVideo()
	{
		m_ExpandableGroup.gameObject.SetActive(false);
		m_NonExpandableGroup.gameObject.SetActive(true);
		
		string iconName = string.Empty;
		int rewardCount = 0;
		
		MysteryBox.MysteryBoxManager boxManager = MysteryBox.MysteryBoxManager.Instance;
		
		// The first daily video offers the gem amount configured on GameController; after that it
		// offers one mystery box. AdDisplayCallback calls this again so the offer updates once a
		// video has been watched.
		if(!boxManager.WatchedGemVideoToday())
		{
			iconName = "Icon_Graphic_Gem";
            rewardCount = GameController.Instance.dailyVideoGemRewards;
		}
		else
		{
			iconName = "Icon_Graphic_MysteryBox_green";
			rewardCount = 1;
		}
		
		m_NonExpandableGroup.SetupSingleButton(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_Video), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_VideoDesc), "ButtonIcon_Watch", null, iconName, rewardCount);
		m_NonExpandableGroup.SetIconCount(string.Empty);
		
		m_Type = TileType.SponsoredVideo;
	}
	
	//-------------------------------------------------------------------------
	public void SetDragControl(UIScrollView lScrollView)
	{
		// Points every drag-scroll component under the tile at the given list, so dragging
		// anywhere on the tile scrolls that list.
		UIDragScrollView[] dragScrollViews = GetComponentsInChildren<UIDragScrollView>();
		for(int i = 0; i < dragScrollViews.Length; ++i)
		{
			dragScrollViews[i].scrollView = lScrollView;
		}
	}

	//-------------------------------------------------------------------------
	private void _SetupAsIAP()
	{
		m_ExpandableGroup.gameObject.SetActive(false);
		m_NonExpandableGroup.gameObject.SetActive(true);

		// The title comes from the key "Store_{Name}", and the bonus line from DoBonus, which is
		// empty when there is no bonus.
		m_NonExpandableGroup.SetupIAP(
			LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)), 
			_GetRegularDescritpion(m_StoreItem, m_StoreItem.Name),
			DoBonus(),
			m_StoreItem.GetSpriteName(),
			m_StoreItem,
			m_StoreFront
		);
		m_NonExpandableGroup.SetIconCount(_GetAmount());
		m_Type = TileType.IAP;
	}

	/// <summary>
	/// Builds the bonus text from the reward packages. The last coin or gem package gives the
	/// total, and the last generic package gives the base. Only when both are positive is the bonus
	/// the total minus the base: coins 1200 with generic count 1000 formats "200" and "1,000" into
	/// the StoreBonus text (the grouping follows the current culture). Otherwise the result is an
	/// empty string.
	/// </summary>
	string DoBonus()
	{
		string returnString = string.Empty;
		StoreRewardPackage srp;
		int rewardCount = 0;
		int baseAmount = 0;

		for(int i = 0; i < m_StoreItem.Rewards.Length; i++)
		{
			srp = m_StoreItem.Rewards[i];
			if(srp is CoinRewardPackage)
			{
				var crp = srp as CoinRewardPackage;
				rewardCount = crp.Coins;
			}//CoinRewardPackage
			else if(srp is GemRewardPackage)
			{
				var gem = srp as GemRewardPackage;
				rewardCount = gem.Gems;
			}//GemRewardPackage
			else if(srp is GenericRewardPackage)
			{
				var generic = srp as GenericRewardPackage;
				baseAmount = generic.Count;
			}
		}
		
		if(rewardCount > 0 && baseAmount > 0)
		{
			rewardCount -= baseAmount;
			returnString = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.StoreBonus), string.Format("{0:n0}", rewardCount), string.Format("{0:n0}", baseAmount));
		}
		
		return returnString;
	}

	//-------------------------------------------------------------------------
	private void _SetupAsEarnCoinsData()
	{
		m_ExpandableGroup.gameObject.SetActive(false);
		m_NonExpandableGroup.gameObject.SetActive(true);

		string iconName = string.Empty;
		string description = string.Empty;
		
		// Coin offers use the localisation key plus "Desc" for their description; every other
		// reward type is shown as gems with the video description.
		if(m_EarnData.rewardType == ShopBase.EarnCoinsData.ERewardType.Coins)
		{
			iconName = "Icon_Graphic_Coin";
			description = LocalisationManager.Instance.GetLocalisation(m_EarnData.localisationID + "Desc");
		}
		else
		{
			iconName = "Icon_Graphic_Gem";
			description = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_VideoDesc.ToString());
		}

		// Writes the coin colour onto the passed data object whatever its reward type, changing
		// that shared object.
		m_EarnData.colour = m_CoinColour;

		m_NonExpandableGroup.SetupSingleButton(LocalisationManager.Instance.GetLocalisation(m_EarnData.localisationID), description, "Icon_Graphic_Earn", null, iconName, m_EarnData.reward, m_EarnData.colour);
		m_NonExpandableGroup.SetIconCount(string.Empty);
		
		m_Type = TileType.Earn;
	}

	//-------------------------------------------------------------------------
	private void _SetupAsEarnWaterfall()
	{
		m_ExpandableGroup.gameObject.SetActive(false);
		m_NonExpandableGroup.gameObject.SetActive(true);

		long timestamp = 0;
		User.Instance.GetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), out timestamp);
		long epochTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false);

		// Active only when now is strictly after the stored unlock epoch.
		m_WaterfallActive = epochTime > timestamp;

		string iconName = string.Empty;
		string description = string.Empty;
		string name = string.Empty;

		// Active tiles have an empty name and an icon chosen by reward type. Inactive tiles show
		// the countdown as their name and keep an empty icon.
		if(m_WaterfallActive)
		{
			// Setup waterfall
			name = string.Empty;

			// set icon
			if(m_WaterfallData.rewardType.Equals("Token"))
			{
				// Tokens use the current character's token graphic instead of the Icon_Graphic_
				// pattern.
				iconName = CharacterManager.Instance.TokenGraphicName;
			}
			else
			{
				iconName = string.Format("Icon_Graphic_{0}", m_WaterfallData.rewardType);
			}

			description = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_VideoDesc.ToString());
		}
		else
		{
			description = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.EarnCoins_NoRewards.ToString());

			DateTime dt = FuzzNetTime.EpochToDateTime(timestamp, true);
			name = (dt - FuzzNetTime.UtcNow).ToReadableStringWithDays();
		}

		// Reward types not listed here, and tokens for any character other than Hugo, keep the
		// colour the data object already holds.
		switch(m_WaterfallData.rewardType)
		{
			case "Gem":
				m_WaterfallData.colour = m_GemColour;
				break;
			case "Coin":
				m_WaterfallData.colour = m_CoinColour;
				break;
			case "Skateboard":
				m_WaterfallData.colour = m_SkateboardColour;
				break;
			case "ScoreBoost":
				m_WaterfallData.colour = m_ScoreBoostColour;
				break;
			case "Token":
				eAvatar ava = (eAvatar)CharacterManager.Instance.CharacterIndex;
				switch(ava)
				{
					case eAvatar.Hugo:
						m_WaterfallData.colour = m_HugoColour;
						break;
				}
				break;
		}

		m_NonExpandableGroup.SetupSingleButton(name, description, iconName, null, iconName, m_WaterfallData.reward, m_WaterfallData.colour);
		m_NonExpandableGroup.SetIconCount(string.Empty);

		// Hides the claim button during cooldown, so only active waterfalls can start an advert.
		SetBuyButtonVisible(m_WaterfallActive);
		
		m_Type = TileType.Earn;
	}

	//-------------------------------------------------------------------------
	private void _SetupAsBoost()
	{
		m_ExpandableGroup.gameObject.SetActive(true);
		m_NonExpandableGroup.gameObject.SetActive(false);
		
		// Mystery boxes are recognised by their sprite name, and the same check is repeated in
		// RefreshDisplay.
		var isMysteryBox = m_StoreItem.GetSpriteName().Equals("Icon_Graphic_MysteryBox");

        string longDescLocalisable = string.Format("LongStoreDescription_{0}", m_StoreItem.Name);
		var shortDesc = string.Empty;

		if (m_LongDescriptionMapping.ContainsKey(longDescLocalisable))
		{
			longDescLocalisable = m_LongDescriptionMapping[longDescLocalisable];
		}
		// Mystery boxes describe their contents; other boosts show how many the player owns, via
		// _GetAmount.
		if (isMysteryBox)
		{
			shortDesc = _GetRegularDescritpion(m_StoreItem, m_StoreItem.Name);
		}
		else
		{
			shortDesc = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.YouHave_X), _GetAmount());
		}

        m_ExpandableGroup.Setup(LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)),
                                shortDesc,
                                LocalisationManager.Instance.GetLocalisation(longDescLocalisable),
                                m_StoreItem.GetSpriteName(),
                                m_StoreItem);
		
		// The icon count is the first generic package's count, and it is blank for mystery boxes.
		m_ExpandableGroup.SetIconCount(isMysteryBox ? string.Empty : _GetRewardCount().ToString());
		
		if(isMysteryBox)
		{
			// Only mystery boxes get the Prizes second button.
			m_ExpandableGroup.SetSecondButton(true, LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Prizes));
		}
		
		m_Type = TileType.Boost;
	}

	//-------------------------------------------------------------------------
	private void _SetupAsUpgrade(int lCurrentLevel)
	{
		m_ExpandableGroup.gameObject.SetActive(true);
		m_NonExpandableGroup.gameObject.SetActive(false);

		var storeFront = StoreManager.Instance.FindStoreFront(m_StoreFront);
		// A null result for level + 1 means there is no further level. That hides the Upgrade
		// button and shows the FullyUpgraded text.
		var nextUpgrade = StoreManager.Instance.FindItemUpgrade(storeFront, m_StoreItem.Name, lCurrentLevel + 1);

		var isFullyUpgraded = nextUpgrade == null;

		string longDesc = string.Empty;
		if (isFullyUpgraded)
		{
			longDesc = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FullyUpgraded);
		}
		else
		{
			longDesc = _GetRegularDescritpion(m_StoreItem, m_StoreItem.Name);
		}

		m_ExpandableGroup.Setup(LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)),
		                        lCurrentLevel,
		                        longDesc,
		                        m_StoreItem.GetSpriteName(),
		                        m_StoreItem,
                                isFullyUpgraded);

		m_ExpandableGroup.SetPrimaryButton(!isFullyUpgraded, LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Upgrade));
		m_ExpandableGroup.SetIconCount(string.Empty);

		m_Type = TileType.Upgrade;
	}

	//-------------------------------------------------------------------------
	public void BuyButtonPressed(StoreItem lStoreItem)
	{
		switch(m_Type)
		{
			case TileType.IAP:
			case TileType.Boost:
			case TileType.Upgrade:
				// Purchases the tile's own item, and on success _OnPurchaseSuccess refreshes the
				// tiles.
				StoreManager.Instance.Purchase(m_StoreItem, _OnPurchaseSuccess);
				break;
			case TileType.Earn:
				if(m_EarnData != null)
				{
					// When offline, only a message is shown and nothing is granted.
					if(Application.internetReachability == NetworkReachability.NotReachable)
					{
						// offline message
						UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OfflineMsgTitle.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OfflineMsgBody.ToString()));
					}
					else if(Time.frameCount - m_HackyClickStopper > 5)
					{
						//hacky? yes, but it works, buttons being clicked multiple times
						m_HackyClickStopper = Time.frameCount;
						// Opens the offer URL, credits the reward to coins or gems, sets a flag
						// under the offer's localisation ID, then destroys the tile.
						Application.OpenURL(m_EarnData.url);

						if(m_EarnData.rewardType == ShopBase.EarnCoinsData.ERewardType.Coins)
						{
							User.Instance.IncrementSettingCloud("Currency_Coins", m_EarnData.reward);
						}
						else
						{
							User.Instance.IncrementSettingCloud("Currency_Gems", m_EarnData.reward);
						}
						User.Instance.SetSetting(m_EarnData.localisationID, true);
						
						Destroy(gameObject);
					}
				}
				else if(m_WaterfallData != null)
				{
					ShowWaterfallVideoAd();
				}
				break;
			case TileType.Facebook:
				// The tile is removed only when the Facebook connect request reports no error.
				UI.Instance.MainMenuFacebookCallback(
					(ConnectFacebook lConnectFacebookRequest) => {
						if(lConnectFacebookRequest.fuzznetError == null) { 
							Destroy(gameObject);
						}
					}
				);
				break;
			case TileType.SponsoredVideo:
				ShowVideoAd();
				break;
		}
	}
	
	//-------------------------------------------------------------------------
	public void ExtraButtonPressed()
	{
		Debug.Log("ExtraButtonPressed");
		// Both branches open the same upsell popup: one for tiles with a store item, the other for
		// the Facebook tile.
		if(m_StoreItem != null)
		{
			UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
		}
		else if(m_Type == TileType.Facebook)
		{
			UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
		}
	}

	//-------------------------------------------------------------------------
	private void _OnPurchaseSuccess(StoreItem lStoreItem)
	{
		// Refreshes every StoreItemTile under the same parent, this one included, because a
		// purchase can change the counts or levels that other tiles show. The stored callback runs
		// afterwards with the current m_StoreItem.
		if(transform != null && transform.parent != null)
		{
			var tiles = transform.parent.gameObject.GetComponentsInChildren<StoreItemTile>();
			if(tiles != null)
			{
				for(int i = 0; i < tiles.Length; ++i)
				{
					tiles[i].RefreshDisplay();
				}
			}
		}

		if(m_PurchaseCallback != null)
		{
			m_PurchaseCallback(m_StoreItem);
		}
	}

	//-------------------------------------------------------------------------
	private void RefreshDisplay()
	{
		// Only IAP, boost and upgrade tiles change here; the other kinds are left as they are.
		switch(m_Type)
		{
			case TileType.IAP:
				// Owned non-consumable items lose their buy button; consumable items stay buyable.
				if(m_StoreItem != null && !m_StoreItem.Consumable && User.Instance.CheckPurchase(m_StoreItem.ItemId))
				{
					m_NonExpandableGroup.SetBuyButtonVisible(false);
				}
				break;
			case TileType.Boost:
				if(!m_StoreItem.GetSpriteName().Equals("Icon_Graphic_MysteryBox"))
				{
					m_ExpandableGroup.SetShortDescription(string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.YouHave_X), _GetAmount()));	
				}
				break;
			case TileType.Upgrade:
				// Re-reads the saved level, moves to the next-level item when one exists, then
				// rebuilds the whole tile through Init.
				User.Instance.GetSetting(string.Format("Upgrade_{0}", m_StoreItem.Name), out m_UpgradeLevel);
				m_ExpandableGroup.SetUpgradeLevel(true, m_UpgradeLevel);
				// get next store item
				StoreItem nextStoreItem = StoreManager.Instance.FindItemUpgrade(StoreManager.Instance.FindStoreFront(m_StoreFront), m_StoreItem.Name, m_UpgradeLevel + 1);
				if(nextStoreItem != null)
				{
					// we have a new store item
					m_StoreItem = nextStoreItem;
				}
				Init(m_StoreItem, m_StoreFront, null);
				break;
		}
	}

	//-------------------------------------------------------------------------
	public void ShowVideoAd()
	{
		// Uses the MENU_OFFERS sector and shows a NoAd error when no advert is available.
		if (HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.MENU_OFFERS))
		{
			HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.MENU_OFFERS, AdDisplayCallback);	
		}
		else
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"));	
		}
	}

	//-------------------------------------------------------------------------
	public void ShowWaterfallVideoAd()
	{
		// Same as ShowVideoAd but on the WATERFALL sector, with WaterfallDisplayCallback handling
		// the result.
		if (HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.WATERFALL))
		{
			HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.WATERFALL, WaterfallDisplayCallback);
		}
		else
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"));	
		}
	}

	//-------------------------------------------------------------------------
	private void WaterfallDisplayCallback(BrivaRo.Adverts.AdvertDisplayResult advertDisplayResult)
	{
		Debug.LogWarning("Waterfall ad compelte with result: " + advertDisplayResult.ToString());

		// Any result other than Complete grants nothing and leaves the tile unchanged.
		if(advertDisplayResult == BrivaRo.Adverts.AdvertDisplayResult.Complete)
		{
			switch(m_WaterfallData.rewardType)
			{
				case "Coin":
					User.Instance.IncrementSettingCloud("Currency_Coins", m_WaterfallData.reward);
					break;
				case "Gem":
					User.Instance.IncrementSettingCloud("Currency_Gems", m_WaterfallData.reward);
					break;
				case "BoostStart":
					User.Instance.IncrementSettingCloud("Boost_BoostStart", m_WaterfallData.reward);
					break;
				case "ScoreBoost":
					User.Instance.IncrementSettingCloud("Boost_ScoreBoost", m_WaterfallData.reward);
					break;
				case "Token":
					int currTokens = 0;
					User.Instance.GetSetting(string.Format("Tokens_{0}", CharacterManager.Instance.CharacterName), out currTokens);
					
					// Tokens are capped at the remaining capacity. For example, a reward of 5 with
					// a maximum of 10 and 8 held adds 2.
					var reward = Mathf.Min(m_WaterfallData.reward, (CharacterManager.Instance.MaxTokens - currTokens));
					HugoController.Instance.AddTokens(reward, true);
					break;
				default:
					// Unknown reward types grant nothing but still fall through to start the
					// cooldown.
					Debug.LogError("Unhandled reward type " + m_WaterfallData.rewardType);
					break;
			}

			DateTime utcTime = FuzzNetTime.UtcNow;
			// The cooldown ends at midnight after the current date. For example, 15:30 gives 00:00
			// on the next day. This value is stored as the epoch that Update and
			// _SetupAsEarnWaterfall compare against.
			DateTime midnight = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day).AddDays(1);
			
			User.Instance.SetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), FuzzNetTime.DateTimeToEpoch(midnight, false));
			
			// Rebuilds the tile, which is now inactive, so Update starts showing the countdown.
			Init(m_WaterfallData);
		}
	}

	//-------------------------------------------------------------------------
	private void AdDisplayCallback(BrivaRo.Adverts.AdvertDisplayResult result)
	{
		// An incomplete advert shows an error, while a complete one is rewarded through the
		// mystery box manager. The tile is rebuilt either way, since the offer may have changed
		// from gems to a box.
		if(result != BrivaRo.Adverts.AdvertDisplayResult.Complete)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"));	
		}
		else
		{
			MysteryBox.MysteryBoxManager boxManager = MysteryBox.MysteryBoxManager.Instance;
			boxManager.RewardDailyVideoAd();
		}
		
		InitAsSponsoredVideo();
	}

	//-------------------------------------------------------------------------
	private int _GetRewardCount()
	{
		// Returns the count of the first generic package, or 0 when there is no item or no such
		// package.
		if(m_StoreItem != null)
		{
			for(int i = 0; i < m_StoreItem.Rewards.Length; ++i)
			{
				if(m_StoreItem.Rewards[i] is GenericRewardPackage)
				{
					return (m_StoreItem.Rewards[i] as GenericRewardPackage).Count;
				}
			}
		}
		return 0;
	}

	//-------------------------------------------------------------------------
	private string _GetRegularDescritpion(StoreItem lItem, string lItemName)
	{
		// Prefer to use custom store description
		if(LocalisationManager.Instance.HasLocalisation(string.Format("Store_{0}_Description", lItemName)))
		{
			return LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}_Description", lItemName));
		}

		// No store description, build it up from the reward packages
		string thing1 = string.Empty;

		// Keeps only coin, gem, skateboard and start-boost packages, matched by exact type, in
		// their original order.
		StoreRewardPackage[] srp = lItem.Rewards.Where(r => r.GetType() == typeof(CoinRewardPackage) || r.GetType() == typeof(GemRewardPackage) || r.GetType() == typeof(SkateboardRewardPackage) || r.GetType() == typeof(BoostStartRewardPackage)).ToArray();

		for(int i = 0; i < srp.Length; i++)
		{
			var format = "{0}, {1}";
			// The first entry uses "{0}{1}" with an empty prefix, middle entries are joined with
			// ", ", and the last of several uses the localised join word format. So A, B, C builds
			// "A", then "A, B", then the join format applied to "A, B" and C. With no packages the
			// result is empty.
			if(srp.Length > 1 && i == srp.Length - 1) {
				format = LocalisationManager.Instance.GetLocalisation("Store_JoinWord");
			} else if(i == 0) {
				format = "{0}{1}";
			}

			var joinThis = string.Empty;
			if(srp[i] is CoinRewardPackage)
			{
				CoinRewardPackage crp = srp[i] as CoinRewardPackage;
				joinThis = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.IAP_Reward_Coins), string.Format("{0:n0}", crp.Coins));
			}//CoinRewardPackage
			else if(srp[i] is GemRewardPackage)
			{
				var gem = srp[i] as GemRewardPackage;
				joinThis = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.IAP_Reward_Gems), string.Format("{0:n0}", gem.Gems));
			}//GemRewardPackage
			else if(srp[i] is SkateboardRewardPackage)
			{
				var skt = srp[i] as SkateboardRewardPackage;
				joinThis = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), string.Format("{0:n0}", skt.Count), LocalisationManager.Instance.GetLocalisationPlural("MysteryBox_Board", skt.Count));
			}
			else if(srp[i] is BoostStartRewardPackage)
			{
				var bst = srp[i] as BoostStartRewardPackage;
				joinThis = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), string.Format("{0:n0}", bst.Count), LocalisationManager.Instance.GetLocalisationPlural("MysteryBox_StartBoost", bst.Count));	
			}
			
			thing1 = string.Format(format, thing1, joinThis);
		}

		return thing1;
	}

	//-------------------------------------------------------------------------
	private string _GetLongDescription(StoreItem lItem, string lItemName)
	{
		// Builds the key from m_StoreItem rather than from either argument. Any localised text
		// containing "MISSING" counts as absent and becomes an empty string.
		var longDescLocalKey = string.Format("LongStoreDescription_{0}", m_StoreItem.Name);
		
		var localString =  LocalisationManager.Instance.GetLocalisation(longDescLocalKey);
		if(localString.Contains("MISSING")) 
		{	
			localString = string.Empty;	
		}

		return localString ?? string.Empty;
	}

	//-------------------------------------------------------------------------	
	private bool _HasCost(StoreItem lStoreItem)
	{
		// True only for a non-null item with at least one cost.
		return lStoreItem != null && lStoreItem.Costs != null && lStoreItem.Costs.Length > 0;	
	}

	//-------------------------------------------------------------------------
	protected string _GetAmount()
	{
		if(m_StoreItem == null)
			return string.Empty;
		
		// Uses the name part before the first underscore. For example, "ScoreBoost_1" gives
		// "ScoreBoost" and reads the UI's score boost count; any other prefix gives an empty
		// string.
		var pref = m_StoreItem.Name.Split('_')[0];
		switch (pref)
		{
			case "BoostStart":
				return UI.Instance.m_BoostStarts.ToString();
			case "ScoreBoost":
				return UI.Instance.m_ScoreBoosts.ToString();
		}
		return string.Empty;
	}
	
	//-------------------------------------------------------------------------
	public void Toggle()
	{
		// Closing another open tile first clears m_OpenTile and runs that tile's close handlers.
		// This tile then opens, and a second press on it closes it.
		if(m_OpenTile != null && m_OpenTile != this)
		{
			m_OpenTile.Toggle();
		}
		if(m_OpenTile == null)
		{
			m_OpenTile = this;
		}
		else if(m_OpenTile == this)
		{
			m_OpenTile = null;
		}
		
		// These buttons are enabled, reset to Normal and given an active collider only while the
		// tile is open. Each one needs a BoxCollider2D.
		for(int i = 0; i < m_DisableIfClosed.Length; ++i)
		{
			m_DisableIfClosed[i].enabled = IsOpen;
			m_DisableIfClosed[i].SetState(UIButtonColor.State.Normal, true);
			m_DisableIfClosed[i].GetComponent<BoxCollider2D>().enabled = IsOpen;
		}
		
		if(!IsOpen)
		{
			EventDelegate.Execute(m_OnClose);
		}
		else 
		{
			EventDelegate.Execute(m_OnOpen);
		}
	}

	//-------------------------------------------------------------------------
	public void SetBuyButtonVisible(bool lVisible)
	{
		// Applies to both layouts, whichever is active, so a later layout switch keeps the same
		// visibility.
		m_ExpandableGroup.SetBuyButtonVisible(lVisible);
		m_NonExpandableGroup.SetBuyButtonVisible(lVisible);
	}
}
