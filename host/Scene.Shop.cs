// The start: the shop's and the character screen's contents, as the scene holds them: the store tile
// prefab (its boost/upgrade and pack layouts, with their buy buttons), the tile of the "need more"
// popup, the currency counters, the score screen's progress panels, the mystery box stage, and the
// character screen's item wheel, its cell prefabs and its buy panel.
using UnityEngine;

public static partial class Scene
{
	private static void Shop()
	{
		ShopMain shop = (ShopMain)s_Placed[typeof(ShopMain)];
		JsonUtility.FromJsonOverwrite("""
			{ "m_TabCoins": { "m_TitleLocalisation": "Coins" }, "m_TabGems": { "m_TitleLocalisation": "Gems" }, "m_TabBoosts": { "m_TitleLocalisation": "Boosts" } }
			""", shop);
		shop.m_StoreItemTemplate = StoreTile(Child(s_Prefabs, "StoreItemTile"));
		// The earn-coins tab button, shown while the global config enables it, selects its tab.
		shop.m_EarnCoinsButton = Child(shop.transform.GetChild(0), "m_EarnCoinsButton");
		EventDelegate earnCoins = new EventDelegate(shop, "SelectTab");
		earnCoins.parameters[0].value = ShopBase.ETabs.EarnCoins;
		Child(shop.m_EarnCoinsButton.transform, "EarnCoinsTab").AddComponent<UIButton>().onClick.Add(earnCoins);
		Set(s_Placed[typeof(NeedMorePopup)], "m_ProductTile", StoreTile(Child(UIRoot.Find("NeedMorePopup").GetChild(0), "m_ProductTile")).GetComponent<StoreItemTile>());

		foreach (string screen in new[] { "MainMenuScreen", "ShopMain", "Character" }) CurrencyBar(UIRoot.Find(screen).GetChild(0));

		// The score screen's progress bar, whose complete state holds the button collecting its mystery box.
		Transform score = UIRoot.Find("ScoreEndFlow").GetChild(0);
		Panel(score, "ScoreProgress_Normal");
		Panel(score, "ScoreProgress_Complete");

		// The mystery box stage that the rewards page opens: its starburst, the opening effect and the prize models' parent.
		HugoController hugo = (HugoController)s_Placed[typeof(HugoController)];
		hugo.m_CutsceneMysteryBox = Child(hugo.transform, "m_CutsceneMysteryBox");
		Child(hugo.m_CutsceneMysteryBox.transform, "StarburstMysteryBox");
		Child(hugo.m_CutsceneMysteryBox.transform, "OpenEffect").AddComponent<ParticleSystem>();

		// The character screen: the wheel of items (a scroll view centring on the tapped cell), one cell
		// prefab a category (trolley, outfit, boost), the panels it shows and its buy button's parts.
		Character character = (Character)s_Placed[typeof(Character)];
		Transform panel = character.transform.GetChild(0);
		character.gameObject.AddComponent<BoxCollider2D>().enabled = false;
		GameObject items = Child(Panel(panel, "CustomisationPanel"), "Items");
		items.AddComponent<UIScrollView>();
		character.m_ItemGrid = Child(items.transform, "m_ItemGrid").transform;
		character.m_ItemGrid.gameObject.AddComponent<FFGridWrap>();
		character.m_ItemPenels = new[] { ItemCell("TrolleyCell"), ItemCell("OutfitCell"), ItemCell("BoostCell") };
		character.m_TrolleyPlinth = Child(Child(panel, "TrolleyPlinthRoot").transform, "m_TrolleyPlinth");
		character.m_BoostTable = Child(Panel(panel, "BoostPanel"), "m_BoostTable").AddComponent<UITable>();
		Transform purchase = Panel(panel, "Purchase");
		Transform buy = Child(purchase, "ManagedButton GearBuyUpgrade").transform;
		Transform price = Child(buy, "PriceInfo").transform;
		foreach (string label in new[] { "Label Collect", "LabelFree", "Label Cost", "Label DiscountCost" }) Child(price, label).AddComponent<UILabel>();
		Child(price, "Sprite Icon").AddComponent<UISprite>();
		Child(buy, "BuyUpgradeLabel").AddComponent<UILabel>();
		Child(purchase, "FullyUpgraded");
		Child(purchase, "NoUpgrades");
		Transform tokens = Child(purchase, "Tokens").transform;
		Child(tokens, "Label Tokens").AddComponent<UILabel>();
		Child(tokens, "Sprite Icon").AddComponent<UISprite>();
	}

	/// <summary>The counters of the player's coins and gems, at the top of a screen.</summary>
	private static void CurrencyBar(Transform panel)
	{
		Transform bar = Child(panel, "TopRightBar").transform;
		Set(Child(bar, "Coins").AddComponent<CurrencyContainerBase>(), "m_AmountLabel", Child(bar.Find("Coins"), "Label Coins").AddComponent<UILabel>());
		Set(Child(bar, "Gems").AddComponent<GemsContainer>(), "m_AmountLabel", Child(bar.Find("Gems"), "Label Gems").AddComponent<UILabel>());
	}

	/// <summary>
	/// A store tile: StoreItemTile with its two layouts. Each layout's buy button (holding the price)
	/// and upgrade button call BuyButtonPressed, the second button ExtraButtonPressed.
	/// </summary>
	private static GameObject StoreTile(GameObject go)
	{
		StoreItemTile tile = go.AddComponent<StoreItemTile>();
		ExpandableLayout expandable = Child(go.transform, "Expandable").AddComponent<ExpandableLayout>();
		expandable.m_BuyButton = TileButton(expandable.transform, "Buy", tile, "BuyButtonPressed").gameObject;
		expandable.m_Price = (PriceRewardLabel)ToFill(Child(expandable.m_BuyButton.transform, "Price").AddComponent<PriceRewardLabel>(), expandable.m_BuyButton.transform);
		expandable.m_PrimaryButton = TileButton(expandable.transform, "Upgrade", tile, "BuyButtonPressed");
		expandable.m_SecondButton = TileButton(expandable.transform, "Prizes", tile, "ExtraButtonPressed");
		NonExpandableLayout fixedLayout = Child(go.transform, "NonExpandable").AddComponent<NonExpandableLayout>();
		fixedLayout.m_FirstButton = TileButton(fixedLayout.transform, "Buy", tile, "BuyButtonPressed");
		fixedLayout.m_BuyButton = fixedLayout.m_FirstButton.gameObject;
		fixedLayout.m_Price = (PriceRewardLabel)ToFill(Child(fixedLayout.m_BuyButton.transform, "Price").AddComponent<PriceRewardLabel>(), fixedLayout.m_BuyButton.transform);
		fixedLayout.m_SecondButton = TileButton(fixedLayout.transform, "More", tile, "ExtraButtonPressed");
		Set(tile, "m_ExpandableGroup", ToFill(expandable, expandable.transform));
		Set(tile, "m_NonExpandableGroup", ToFill(fixedLayout, fixedLayout.transform));
		ToFill(tile, go.transform);
		return go;
	}

	private static UIButton TileButton(Transform parent, string name, StoreItemTile tile, string method)
	{
		UIButton button = Child(parent, name).AddComponent<UIButton>();
		button.onClick.Add(new EventDelegate(tile, method));
		Child(button.transform, "Label").AddComponent<UILabel>();
		return button;
	}

	/// <summary>A cell of the character screen's wheel: its thumbnail, owned tick, lock, discount and event marks; a tap centres it.</summary>
	private static GameObject ItemCell(string name)
	{
		GameObject cell = Child(s_Prefabs, name);
		cell.AddComponent<UITexture>();
		cell.AddComponent<BadgeComponent>();
		cell.AddComponent<UIButton>();
		cell.AddComponent<UICenterOnClick>();
		foreach (string mark in new[] { "Tick", "Sprite Locked", "Sprite DailyEvent" }) Child(cell.transform, mark).SetActive(false);
		GameObject discount = Child(cell.transform, "Label Discount");
		Child(discount.transform, "Label").AddComponent<UILabel>();
		discount.SetActive(false);
		return cell;
	}
}
