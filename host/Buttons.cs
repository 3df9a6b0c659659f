// The start: the buttons and widgets each screen's panel holds. As in the scene, each NGUI button's
// onClick calls a public method of its screen by name; `click NAME` taps the button named NAME.
using UnityEngine;

public static class Buttons
{
	/// <summary>Screen class, button (a path under the screen's panel: blanks are named after the screen's fields), method.</summary>
	private static readonly string[][] s_Buttons =
	{
		new[] { "MainMenuScreen", "Play", "Callback_StartGame" },
		new[] { "MainMenuScreen", "Settings", "ShowSettingsScreen" },
		new[] { "MainMenuScreen", "m_MainContent/Shop", "OpenShopMain" },
		new[] { "MainMenuScreen", "m_MainContent/Outfits", "ChangeOutfitCallback" },
		new[] { "MainMenuScreen", "m_MainContent/Trolleys", "ChangeTrolleyCallback" },
		new[] { "MainMenuScreen", "m_MainContent/Boosts", "BoostsCallback" },
		new[] { "MainMenuScreen", "m_MainContent/Goals", "GoalsCallback" },
		new[] { "MainMenuScreen", "m_MainContent/Leaderboards", "OpenFriendsLeaderboardCallback" },
		new[] { "MainMenuScreen", "m_FacebookLogin/Facebook", "ShowFacebookLogin" },
		new[] { "MainMenuScreen", "m_watchVideo/Video", "ShowVideoAd" },
		new[] { "MainMenuScreen", "m_flashSale/FlashSale", "OpenFlashSale" },
		new[] { "MainMenuScreen", "m_DoubleCoinTimerTile/DoubleCoinsOffer", "OpenDoublerPromoWindow" },
		new[] { "MainMenuScreen", "m_OutfitTimerTile/OutfitOffer", "OpenOutfitPromoWindow" },
		new[] { "MainMenuScreen", "m_StarterPackTile/StarterPackOffer", "OpenStarterPack" },
		new[] { "MainMenuScreen", "m_MainContent/DoubleGemsOffer", "IAPTestCallback" },
		new[] { "HUDEndlessPage", "Pause", "ButtonPause" },
		new[] { "PauseMenu", "Resume", "PauseMenuBackCallback" },
		new[] { "PauseMenu", "Restart", "PauseMenuRestartCallback" },
		new[] { "PauseMenu", "Exit", "PauseMenuExitCallback" },
		new[] { "PauseMenu", "PauseSettings", "PauseMenuSettingsCallback" },
		new[] { "SaveMeScreen", "m_GemsButton/SaveMeGems", "SaveMeWithGems" },
		new[] { "SaveMeScreen", "m_WatchVideoButton/SaveMeVideo", "SaveMeWithVideo" },
		new[] { "SaveMeScreen", "Skip", "SaveMeSkip" },
		new[] { "ScoreEndFlow", "Continue", "ContinuePressed" },
		new[] { "ScoreEndFlow", "PlayAgain", "RestartPressed" },
		new[] { "ScoreEndFlow", "m_DoubleButton/DoubleNow", "DoubleNowPressed" },
		new[] { "ScoreEndFlow", "ScoreProgress_Complete/CollectPrize", "CollectScoreProgressPrize" },
		new[] { "ScoreEndFlow", "m_LoggedOutGroup/FacebookConnect", "FacebookLoginRequest" },
		new[] { "GoalsEndScreen", "GoalsNext", "Next" },
		new[] { "BossUnlockEndScreen", "BossNext", "Next" },
		new[] { "MysteryBoxRewardsPage", "m_CollectButton/OpenBox", "MysteryBoxCollect" },
		new[] { "MysteryBoxRewardsPage", "m_ContinueButton/BoxContinue", "MysteryBoxTapToContinue" },
		new[] { "Message", "m_OkButton/OK", "OkPressed" },
		new[] { "Message", "m_YesButton/Yes", "YesPressed" },
		new[] { "Message", "m_NoButton/No", "NoPressed" },
		new[] { "RateMeScreen", "RateNow", "RateNowPressed" },
		new[] { "RateMeScreen", "Later", "LaterPressed" },
		new[] { "RateMeScreen", "Never", "NeverPressed" },
		new[] { "SettingsScreen", "CloseSettings", "HideMenu" },
		new[] { "ShopMain", "CoinsTab", "OpenCurrencyCoinsCallback" },
		new[] { "ShopMain", "GemsTab", "OpenCurrencyGemsCallback" },
		new[] { "ShopMain", "BoostsTab", "OpenBoostsCallback" },
		new[] { "ShopMain", "CloseShop", "HideMenu" },
		new[] { "Character", "OutfitTab", "ShowOutfit_Callback" },
		new[] { "Character", "TrolleyTab", "ShowTrolley_Callback" },
		new[] { "Character", "BoostTab", "ShowBoost_Callback" },
		new[] { "Character", "Purchase/ManagedButton GearBuyUpgrade", "Item_BuyCallback" },
		new[] { "Character", "CloseCharacter", "HideMenu" },
		new[] { "GoalsMenu", "Achievements", "OSAchievements" },
		new[] { "GoalsMenu", "CloseGoals", "HideMenu" },
		new[] { "FriendsLeaderboard", "OSLeaderboards", "OSLeaderboards" },
		new[] { "FriendsLeaderboard", "CloseLeaderboards", "HideMenu" },
		new[] { "FriendsLeaderboard", "m_NotConnected/Connect", "ConnectPressed" },
		new[] { "ChallengeRewardScreen", "CollectRewards", "CollectPressed" },
		new[] { "NeedMorePopup", "GetMore", "ShowStore_Callback" },
		new[] { "NeedMorePopup", "CloseNeedMore", "HideMenu" },
		new[] { "SaveMeGemsPopup", "GetGems", "ShowStore_Callback" },
		new[] { "FacebookUpsellPopup", "Login", "Login" },
		new[] { "FacebookUpsellPopup", "CloseFacebook", "HideMenu" },
		new[] { "FacebookUpsellFullScreen", "LoginNow", "Login" },
		new[] { "FacebookUpsellFullScreen", "NotNow", "HideMenu" },
		new[] { "FacebookReward", "Claim", "ApplyRewards" },
		new[] { "NotificationsUpsellPopup", "NotifyYes", "NotifyYesCallback" },
		new[] { "NotificationsUpsellPopup", "NotifyLater", "NotifyLaterCallback" },
		new[] { "StarterPackPromoPopup", "BuyStarterPack", "OnPurchasePressed" },
		new[] { "StarterPackPromoPopup", "CloseStarterPack", "HideMenu" },
		new[] { "DoubleCoinsPromoPopup", "BuyDoubleCoins", "PurchasePressed" },
		new[] { "DoubleCoinsPromoPopup", "CloseDoubleCoins", "HideMenu" },
		new[] { "OutfitPromoPopup", "BuyOutfit", "PurchasePressed" },
		new[] { "OutfitPromoPopup", "CloseOutfitOffer", "HideMenu" },
		new[] { "FlashSalePopup", "CloseFlashSale", "HideMenu" },
		new[] { "DoubleGemsPopup", "BuyDoubleGems", "PurchaseProduct" },
		new[] { "DoubleGemsPopup", "CloseDoubleGems", "HideMenu" },
		new[] { "CloudConflictScreen", "UseLocal", "UseLocal_Callback" },
		new[] { "CloudConflictScreen", "UseCloud", "UseCloud_Callback" },
		new[] { "CloudUpdateRequiredScreen", "UpdateGame", "Update_Callback" },
		new[] { "GemTutorial", "TakeGems", "HideMenu" },
		new[] { "TopRunResults", "TopRunOk", "OnPressed" },
	};

	/// <summary>Screen class, widget (a path under the screen's panel) the code finds by name or type, its component.</summary>
	private static readonly string[][] s_Widgets =
	{
		new[] { "MainMenuScreen", "m_flashSale/Timer", "UILabel" },
		new[] { "MainMenuScreen", "m_DoubleCoinTimerTile/Timer", "UILabel" },
		new[] { "MainMenuScreen", "m_OutfitTimerTile/Timer", "UILabel" },
		new[] { "MainMenuScreen", "m_OutfitTimerTile/ManagedTexture OutfitTile", "UITexture" },
		new[] { "MainMenuScreen", "m_StarterPackTile/Timer", "UILabel" },
		new[] { "HUDEndlessPage", "m_ScoreUI/ManagedLabel HUDScore", "UILabel" },
		new[] { "HUDEndlessPage", "m_ScoreUIBoost/ManagedLabel HUDScoreBoost", "UILabel" },
		new[] { "HUDEndlessPage", "m_CoinUI/ManagedLabel HUDCoins", "UILabel" },
		new[] { "HUDEndlessPage", "m_CoinUIMultiplier/ManagedLabel HUDCoinsBooster", "UILabel" },
		new[] { "HUDEndlessPage", "m_GemsAnchor/ManagedLabel HUDDiamonds", "UILabel" },
		new[] { "HUDEndlessPage", "ManagedLabel ScoreMultiplier", "UILabel" },
		new[] { "HUDEndlessPage", "ManagedLabel ScoreMultiplier", "TweenColor" },
		new[] { "SaveMeScreen", "SaveMe Gems Cost", "UILabel" },
		new[] { "Character", "ManagedLable GearName", "UILabel" },
		new[] { "Character", "ManagedLable GearSubName", "UILabel" },
		new[] { "ScoreEndFlow", "m_ScoreGroup", "TweenScale" },
		new[] { "ScoreEndFlow", "m_ScoreGroup", "TweenPosition" },
		new[] { "ScoreEndFlow", "m_ScoreProgressOld", "TweenProgress" },
		new[] { "ScoreEndFlow", "m_ScoreProgressNew", "TweenProgress" },
		new[] { "ScoreEndFlow", "m_TileGrid", "FFGrid" },
		new[] { "SettingsScreen", "m_table", "FFGrid" },
		new[] { "LanguagePopup", "m_table", "FFGrid" },
		new[] { "FacebookReward", "m_FaceBookRewardLeft/DescriptionAnchor/Description", "UILabel" },
		new[] { "FacebookReward", "m_FaceBookRewardLeft/Item/Sprite", "UISprite" },
		new[] { "FacebookReward", "m_FaceBookRewardLeft/Item/Texture", "UITexture" },
		new[] { "FacebookReward", "m_Grid", "UIGrid" },
		new[] { "FacebookUpsellPopup", "m_Grid", "UIGrid" },
		new[] { "FacebookUpsellFullScreen", "m_Grid", "UIGrid" },
	};

	public static void Wire()
	{
		foreach (string[] row in s_Buttons)
		{
			GameObject button = Path(Panel(row[0]), row[1]);
			button.AddComponent<UIButton>().onClick.Add(new EventDelegate(Target(button.transform, row[2]), row[2]));
		}
		foreach (string[] row in s_Widgets) Path(Panel(row[0]), row[1]).AddComponent(Scene.GameType(row[2]));
	}

	private static Transform Panel(string screen) { return Scene.UIRoot.Find(screen).GetChild(0); }

	/// <summary>The component whose method a button calls: the nearest one up from the button that has it (the screen, as a rule).</summary>
	private static MonoBehaviour Target(Transform t, string method)
	{
		for (; t.GetComponent<UIScreen>() == null; t = t.parent)
		{
			foreach (MonoBehaviour m in t.GetComponents<MonoBehaviour>()) if (System.Array.Exists(m.GetType().GetMethods(), x => x.Name == method)) return m;
		}
		return t.GetComponent<UIScreen>();
	}

	/// <summary>The GameObject at a path under root, made where missing.</summary>
	private static GameObject Path(Transform root, string path)
	{
		foreach (string part in path.Split('/'))
		{
			Transform t = root.Find(part);
			root = t != null ? t : Scene.Child(root, part).transform;
		}
		return root.gameObject;
	}
}
