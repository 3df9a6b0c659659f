/*
 * Screen listing social sign-in rewards. ShowMenu passes the configured reward array to the array
 * overload of PopulateGrid, which builds one tile per non-null entry; the StoreItem overload first
 * converts reward packages into type-and-quantity entries, storing a store item's ID in quantity.
 * ApplyRewards hides the screen, credits each entry to a user setting by key, then refreshes
 * displayed values and main-menu badges. HideMenu destroys the tiles so each show rebuilds them.
 */
using UnityEngine;
using EvneDor.HugoTrollRace2;
using EvneDor.HugoTrollRace2.StoreItems;
using EvneDor.Store.Core;
using System;


public class FacebookReward : UISingletonScreen<FacebookReward> {
    
    [System.Serializable]
    public class FacebookSigninRewards {
		public int quantity;
        public ERewardType rewardType;
    }
    
    public enum ERewardType {
        kRewardCoins = 0,
        kRewardGems,
        kRewardBoostStart,
        kRewardScoreBoost,
        kRewardBoards,

        kGoldLuckyDice,
        kRewardStoreItem
    }
    
    
    public GameObject m_FaceBookRewardLeft;
    
    public GameObject m_Grid;
    
	public string[] m_SpriteNames;


    protected override string m_ScreenName {
        get { return "FacebookReward"; }
    }
    

    public override void ShowMenu() 
    {
		PopulateGrid(m_Grid, HTR2GlobalConfig.Instance.FacebookRewards());

        base.ShowMenu();
    }

	public override void HideMenu() {
		base.HideMenu();
		
		m_Grid.DestroyChildren();
	}
    


    public void ApplyRewards() {
        HideMenu();
        
    
        var rewards = HTR2GlobalConfig.Instance.FacebookRewards();
        
        // Each entry adds its quantity to the matching cloud setting, so duplicate entries of one
        // type add up.
        for(int i = 0; i < rewards.Length; i++) {
            switch(rewards[i].rewardType) {

                case ERewardType.kRewardCoins:
					User.Instance.IncrementSettingCloud("Currency_Coins", rewards[i].quantity);
                break;

                case ERewardType.kRewardGems:
					User.Instance.IncrementSettingCloud("Currency_Gems", rewards[i].quantity);
                break;

                case ERewardType.kRewardBoostStart:
					User.Instance.IncrementSettingCloud("Boost_BoostStart", rewards[i].quantity);
                break;

                case ERewardType.kRewardScoreBoost:
					User.Instance.IncrementSettingCloud("Boost_ScoreBoost", rewards[i].quantity);
                break;

                case ERewardType.kRewardBoards:
					User.Instance.IncrementSettingCloud("Boost_Skateboard", rewards[i].quantity);
                break;
				case ERewardType.kGoldLuckyDice:
					// One random tier-1 prize is queued per entry, whatever its quantity, and the
					// rewards page is shown.
					UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(MysteryBox.MysteryBoxManager.Instance.RandomPrize(MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default));
					UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
				break;
			
				case ERewardType.kRewardStoreItem:
				break;
            }
        }
        
	
        UI.Instance.UpdateValues();

        BadgeManager.Instance.RefreshBadgesForScreen(UI.Instance.GetPanel("MainMenu"));

    }
    
    
 
  public void PopulateGrid(GameObject lGrid, EvneDor.Store.Core.StoreItem lStoreItem) {
		// The result has one slot per reward package. A package of a type not tested below keeps
		// the defaults, kRewardCoins and 0, and is still stored; only an item reference that
		// doesn't resolve becomes null and gets no tile.
		var lFacebookLoginRewards = new FacebookSigninRewards[lStoreItem.Rewards.Length];

		for(int i = 0; i < lStoreItem.Rewards.Length; i++) {
			var lFaceBookSigninReward = new FacebookSigninRewards();

			if(lStoreItem.Rewards[i] is GemRewardPackage) 
			{
				lFaceBookSigninReward.rewardType 	= ERewardType.kRewardGems;
				lFaceBookSigninReward.quantity 		= (lStoreItem.Rewards[i] as GemRewardPackage).Gems;
			}
			else if(lStoreItem.Rewards[i] is CoinRewardPackage) 
			{
				lFaceBookSigninReward.rewardType 	= ERewardType.kRewardCoins;
				lFaceBookSigninReward.quantity 		= (lStoreItem.Rewards[i] as CoinRewardPackage).Coins;
				
			}
			else if(lStoreItem.Rewards[i] is BoostStartRewardPackage) 
			{
				lFaceBookSigninReward.rewardType 	= ERewardType.kRewardBoostStart;
				lFaceBookSigninReward.quantity		= (lStoreItem.Rewards[i] as BoostStartRewardPackage).Count;
				
			}
			else if(lStoreItem.Rewards[i] is ItemReferenceReward) 
			{
				// Only the item ID is kept; the array overload looks the item up again with
				// FindItemID.
				var lGiftBoxRewardStoreItem = StoreManager.Instance.FindItemFromReference(lStoreItem.Rewards[i] as ItemReferenceReward);

				if(lGiftBoxRewardStoreItem != null) 
				{
					lFaceBookSigninReward.rewardType 	= ERewardType.kRewardStoreItem;
					lFaceBookSigninReward.quantity		= lGiftBoxRewardStoreItem.ItemId;			
				}
				else 
				{
					lFaceBookSigninReward = null;
				}
			}

			if(lFaceBookSigninReward != null) {
				lFacebookLoginRewards[i] = lFaceBookSigninReward;
			}
		}

		PopulateGrid(lGrid, lFacebookLoginRewards);
  }

	public void PopulateGrid(GameObject lGrid, FacebookSigninRewards[] lFacebookLoginRewards) 
    {
        lGrid.DestroyChildren();
        
        GameObject lRewardObject;
        FacebookSigninRewards   lRewards;
        
        for(int i = 0; i < lFacebookLoginRewards.Length; i++) 
		{
            lRewards = lFacebookLoginRewards[i];
			
			if(lRewards != null) 
			{
				lRewardObject = NGUITools.AddChild(lGrid, m_FaceBookRewardLeft);

				if(lRewards.rewardType == ERewardType.kRewardStoreItem) 
				{
					var	lGiftBoxRewardStoreItem = StoreManager.Instance.FindItemID(lRewards.quantity);

					lRewardObject.transform.Find("DescriptionAnchor/Description").GetComponent<UILabel>().text = LocalisationManager.Instance.GetLocalisation(lGiftBoxRewardStoreItem.Name);
			
					lRewardObject.transform.Find("Item/Sprite").gameObject.SetActive(false);
					
					UITexture lIconTexture = lRewardObject.transform.Find("Item/Texture").GetComponent<UITexture>();
					lIconTexture.mainTexture = Resources.Load(StoreItemExtensions.GetThumbnailPath(lGiftBoxRewardStoreItem), typeof(Texture2D)) as Texture2D;
					lIconTexture.gameObject.SetActive(true);
				}
				else 
				{
	                // The key is built from the enum name, for example FacebookReward_kRewardGems,
	                // and used as a format string with the quantity as its argument. m_SpriteNames
	                // is indexed by the enum value, so kRewardGems reads index 1.
	                string lLocalisationKeyword = LocalisationManager.Instance.GetLocalisation("FacebookReward_" + lRewards.rewardType.ToString());
					
	                lRewardObject.transform.Find("DescriptionAnchor/Description").GetComponent<UILabel>().text  = string.Format(lLocalisationKeyword, lRewards.quantity);
					
					UI.Instance.SetSprite(lRewardObject.transform.Find("Item/Sprite").GetComponent<UISprite>(), m_SpriteNames[(int)lRewards.rewardType]);
				}
			}
        }
        
        // Enables the UIGrid so it can arrange the freshly added tiles.
        lGrid.GetComponent<UIGrid>().enabled = true;
    }
    
}
