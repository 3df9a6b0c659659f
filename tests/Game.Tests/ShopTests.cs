/*
 * Drives a running game session through text commands (advancing frames, clicking named buttons
 * and dumping the visible screen) to check coin purchases, outfit buying, real-money packs,
 * mystery boxes and offers sent by the server. Each test seeds user settings, runs a command
 * script, then asserts on the screen dump and on settings read back through Session.Setting. xUnit
 * builds a new instance for each test, so every test gets its own Session, which Dispose tears
 * down. Most tests end with NoExceptions, asserting that no exception surfaced during the flow.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// The shop, the character screen's outfits, real-money purchases and mystery boxes, played from
/// the main menu of a player who has finished the tutorial.
/// </summary>
public sealed class ShopTests : IDisposable
{
	/// <summary>
	/// One session per test, because xUnit creates the class anew for each test method.
	/// </summary>
	private readonly Session m_Session = new Session();

	public ShopTests()
	{
		// Written before any frames run, so every test starts already past the tutorial.
		User.Instance.SetSetting("TutorialComplete", true);
	}

	public void Dispose()
	{
		m_Session.Dispose();
	}

	[Fact]
	public void AShopBoostIsPaidInCoinsAndGrantedAndTooFewCoinsOpenNeedMore()
	{
		// With 1500 coins, a boost costing 1000 leaves 500, which the coin label shows. The second
		// purchase then falls 500 short, so it opens the shortage popup and the boost count stays
		// at 1.
		User.Instance.SetSetting("Currency_Coins", 1500);
		m_Session.Run("frames 300", "click Shop", "frames 2", "click BoostsTab", "frames 2", "click Score boost", "frames 2");
		Assert.Contains("label Label Coins: 500\n", m_Session.Run("show"));
		Assert.Equal(1, Session.Setting("Boost_ScoreBoost"));

		m_Session.Run("click Score boost", "frames 2");
		string shown = m_Session.Run("show");
		Assert.StartsWith("screen: NeedMorePopup\nlabel m_title: Not enough Coins\nlabel m_msg: You need 500 more Coins.\n", shown);
		Assert.Equal(1, Session.Setting("Boost_ScoreBoost"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AFullyUpgradedTileTakesNoCoins()
	{
		User.Instance.SetSetting("Currency_Coins", 30000);
		// Starting one level below the top, the upgrade costs 9000 (30000 down to 21000) and
		// raises the level to 3. After that the tile's button is no longer active, and a click is
		// refused without spending anything.
		User.Instance.SetSetting("Upgrade_Magnet", 2);
		m_Session.Run("frames 300", "click Shop", "frames 2", "click BoostsTab", "frames 2", "click Magnet", "frames 2");
		Assert.Equal(21000, Session.Setting("Currency_Coins"));
		Assert.Equal(3, Session.Setting("Upgrade_Magnet"));

		Assert.Equal("no active button Magnet\n", m_Session.Run("click Magnet"));
		m_Session.Run("frames 2");
		Assert.Equal(21000, Session.Setting("Currency_Coins"));
		Assert.Equal(3, Session.Setting("Upgrade_Magnet"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void ClosingAPopupOverTheShopThenTheShopReturnsToTheMainMenuWithItsButtons()
	{
		// Prizes opens a popup over the shop. Closing it must return to the Boosts tab, and
		// closing the shop must restore the main menu with its buttons.
		m_Session.Run("frames 300", "click Shop", "frames 2", "click BoostsTab", "frames 2", "click Prizes", "frames 2");
		Assert.StartsWith("screen: FacebookUpsellPopup\n", m_Session.Run("show"));

		string shown = m_Session.Run("click CloseFacebook", "frames 2", "show");
		Assert.StartsWith("screen: ShopMain\n", shown);
		Assert.Contains("label m_TitleLabel: Boosts\n", shown);

		shown = m_Session.Run("click CloseShop", "frames 2", "show");
		Assert.StartsWith("screen: MainMenu\n", shown);
		Assert.Contains("buttons: Play, Settings, Shop, ", shown);
		m_Session.NoExceptions();
	}

	[Fact]
	public void AnEarnCoinsLinkRewardsOnce()
	{
		// The link pays 300 coins and opens its address. Switching tabs away and back rebuilds the
		// list, which must no longer offer the link or pay for it again.
		m_Session.Run("frames 300", "click Shop", "frames 2", "click EarnCoinsTab", "frames 2", "click Follow us on Twitter", "frames 2");
		Assert.Equal(300, Session.Setting("Currency_Coins"));
		Assert.Equal("https://microblog.example/game-account", UnityEngine.EngineHost.LastOpenedURL);

		m_Session.Run("click CoinsTab", "frames 2", "click EarnCoinsTab", "frames 2");
		Assert.DoesNotContain("Follow us on Twitter", m_Session.Run("show"));
		Assert.Equal(300, Session.Setting("Currency_Coins"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheCharacterScreenBuysAnOutfitWithCoinsAndEquipsIt()
	{
		User.Instance.SetSetting("Currency_Coins", 6000);
		// The outfit costs 5000, so 6000 coins drop to 1000 and the buy button disappears. The
		// equipped outfit is saved as a setting and is applied once the character screen closes.
		m_Session.Run("frames 300", "click Outfits", "frames 20", "click Outfit_401", "frames 2");
		Assert.Contains("label Label Cost: 5000\n", m_Session.Run("show"));

		m_Session.Run("click ManagedButton GearBuyUpgrade", "frames 2");
		string shown = m_Session.Run("show");
		Assert.Contains("label Label Coins: 1000\n", shown);
		Assert.DoesNotContain("ManagedButton GearBuyUpgrade", shown);
		string outfit;
		User.Instance.GetSetting("Outfit_Outfit", out outfit);
		Assert.Equal("hugocharacter_adventurer_outfit", outfit);

		m_Session.Run("click CloseCharacter", "frames 2");
		Assert.Equal("hugocharacter_adventurer_outfit", CharacterManager.Instance.CurrentOutfit["Outfit"]);
		m_Session.NoExceptions();

		// A restarted session must reload the saved outfit after startup.
		m_Session.Restart();
		m_Session.Run("frames 300");
		Assert.Equal("hugocharacter_adventurer_outfit", CharacterManager.Instance.CurrentOutfit["Outfit"]);
	}

	[Fact]
	public void AnUnpaidGemPackGrantsNothingAndAPaidOneIsVerifiedAndGranted()
	{
		// Without the paid flag, the store purchase ends in an error message and grants no gems.
		// After SetPaidForTests, the same pack is verified, and its 50 gems are checked after the
		// success message is dismissed.
		m_Session.Run("frames 300", "click Shop", "frames 2", "click Handful of gems", "frames 30");
		Assert.StartsWith("screen: Message\nlabel m_Title: Error\n", m_Session.Run("show"));
		Assert.Equal(0, Session.Setting("Currency_Gems"));

		Unibiller.SetPaidForTests(true);
		m_Session.Run("click OK", "frames 2", "click Handful of gems");
		// Settle is used instead of a fixed frame count before the verified purchase's result is
		// read.
		m_Session.Settle();
		Assert.StartsWith("screen: Message\nlabel m_Title: Success\n", m_Session.Run("show"));
		m_Session.Run("click OK", "frames 2");
		Assert.Equal(50, Session.Setting("Currency_Gems"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AMysteryBoxFromTheShopGrantsAPrizeOfItsTable()
	{
		User.Instance.SetSetting("Currency_Coins", 2000);
		m_Session.Run("frames 300", "click Shop", "frames 2", "click BoostsTab", "frames 2", "click Mystery box", "frames 2");
		Assert.StartsWith("screen: MysteryBoxInternal\n", m_Session.Run("show"));

		m_Session.Run("click OpenBox", "frames 60");
		string shown = m_Session.Run("show");
		Assert.Contains("label m_RewardLabel: ", shown);
		// Adds up the settings a box prize could raise; any positive total counts as a granted
		// prize.
		int prizes = Session.Setting("Currency_Coins") + Session.Setting("Currency_Gems") + Session.Setting("Boost_ScoreBoost") + Session.Setting("Boost_BoostStart") + Session.Setting("Tokens_Hugo");
		Assert.True(prizes > 0, shown);

		m_Session.Run("click BoxContinue", "frames 2");
		Assert.StartsWith("screen: ShopMain\n", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AFlashSaleFromTheServerShowsOnTheMenuAndBuysThroughTheStore()
	{
		// The sale window runs from 3600000 before the current epoch value to 3600000 after it, so
		// the sale is active now. It costs 10 gems (20 is shown as the old price) and grants 5000
		// coins, so 15 gems become 5.
		long now = EvneDor.FuzzNetTime.DateTimeToEpoch(EvneDor.FuzzNetTime.UtcNow, false);
		m_Session.ServerStandIn.AddBulletin(JsonNode.Parse("{ \"$classname\": \"EvneDor.HugoTrollRace2.GameBulletins.SalesBulletin\", " +
			"\"RewardItem\": { \"$classname\": \"EvneDor.Store.Core.StoreItem\", \"ItemId\": 100, \"Name\": \"Coin_1\", \"ItemEnabled\": true, \"Consumable\": true, " +
			"\"Costs\": [ { \"$classname\": \"EvneDor.HugoTrollRace2.StoreItems.GemPackage\", \"Gems\": 10 } ], " +
			"\"Rewards\": [ { \"$classname\": \"EvneDor.HugoTrollRace2.StoreItems.CoinRewardPackage\", \"Coins\": 5000 } ] }, " +
			"\"OldCosts\": [ { \"$classname\": \"EvneDor.HugoTrollRace2.StoreItems.GemPackage\", \"Gems\": 20 } ], " +
			"\"StartTimestamp\": " + (now - 3600000) + ", \"EndTimestamp\": " + (now + 3600000) + " }").AsObject());
		User.Instance.SetSetting("Currency_Gems", 15);
		m_Session.Run("frames 300");
		m_Session.Settle();
		m_Session.Run("click FlashSale", "frames 2");
		string shown = m_Session.Run("show");
		Assert.StartsWith("screen: FlashSale\n", shown);

		m_Session.Run("click m_BuyButton", "frames 2");
		Assert.Equal(5, Session.Setting("Currency_Gems"));
		Assert.Equal(5000, Session.Setting("Currency_Coins"));
		m_Session.NoExceptions();
	}

	/// <summary>The outfit offer of the start command's server content: its tile on the menu opens it; it is bought with gems.</summary>
	[Fact]
	public void AnOutfitOfferFromTheServerOpensFromTheMenuAndBuysWithGems()
	{
		m_Session.ServerStandIn.LoadContent(Server.ContentPath);
		User.Instance.SetSetting("Currency_Gems", 10);
		// Its tile is on the menu once the offer has come up by itself (after some runs).
		User.Instance.SetSetting("OutfitPromoHasFirstShown_ItemV2900", true);
		m_Session.Run("frames 300");
		m_Session.Settle();
		Assert.StartsWith("screen: OutfitPromo\n", m_Session.Run("click OutfitOffer", "frames 30", "show"));

		// The offer costs 5 gems, so 10 gems become 5, and item 900 is recorded as purchased.
		m_Session.Run("click BuyOutfit", "frames 30");
		Assert.Equal(5, Session.Setting("Currency_Gems"));
		Assert.True(User.Instance.CheckPurchase(900));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheStarterPackOffersItselfOnTheMenuAfterARunAndWithNoStorePriceItsBuyGrantsNothing()
	{
		User.Instance.SetSetting("Currency_Gems", 0);
		m_Session.Run("frames 300", "click Play");
		// Until waits for the score screen of the run that Play started. Continuing from that
		// screen brings up the starter pack offer of 10000 coins.
		m_Session.Until("ScoreEndFlowInner");
		string shown = m_Session.Run("click Continue", "frames 30", "show");
		Assert.StartsWith("screen: StarterPackPromo\n", shown);
		Assert.Contains("label Description: 10000 coins\n", shown);

		// The store has no price for the pack, so buying ends in an error message and item 800 is
		// not recorded as purchased.
		m_Session.Run("click BuyStarterPack", "frames 30");
		Assert.StartsWith("screen: Message\nlabel m_Title: Error\n", m_Session.Run("show"));
		Assert.False(User.Instance.CheckPurchase(800));
		m_Session.NoExceptions();
	}
}
