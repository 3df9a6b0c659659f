/*
 * Runs a character customisation screen with trolley, outfit and boost tabs. It fills a scrolling
 * grid with store items for the current tab, previews the centred item on the character or
 * trolley, and shows buy or equip controls. Show*Screen sets the tab and then calls ShowMenu.
 * ShowMenu_InvokeNextFrame, which ChangeTab also schedules one frame later, builds the grid and
 * schedules Item_Invoke to set up the 3D display. When a cell is centred, Item_OnCenterCallback
 * resolves its item from the cell name, and ChangeItem_Invoke applies it a frame later. Update
 * turns the model from the m_Rotation and m_DragTime that OnDrag writes.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.StoreItems;

/// <summary>
/// The tab lives in m_CurrentScreenType and must be set before the deferred setup runs, because
/// every later step switches on it.
/// </summary>
public class Character : UISingletonScreen<Character>
{
    /// <summary>
    /// The integer values index m_ItemPenels. The names, through ToString, form store categories
    /// and settings keys, and Screen_PreviewItem parses store front names into them. Renaming or
    /// reordering members changes all of these.
    /// </summary>
    private enum eCustomisationPanels
    {
        Trolley = 0,
        Outfit,
        Boost,
        None,
    }

    protected override string m_ScreenName
    {
        get { return "CharacterUpdate"; }
    }
    [Header("~ Items ~")]
    public Transform m_ItemGrid;
    /// <summary>
    /// Indexed by (int)eCustomisationPanels in SetupRadialMenu, so element 0 is the trolley cell
    /// prefab and element 1 the outfit cell prefab.
    /// </summary>
    public GameObject[] m_ItemPenels;

    [Header("~ Outfit ~")]
    public Vector2 m_OutfitFocalPosition = Vector2.zero;
    public float m_OutfitFocalScale = 1;
    /// <summary>
    /// Copied into FFGridWrap.itemSize, which FillGrid also uses as the spacing between consecutive
    /// cells.
    /// </summary>
    public int m_OutfitCellWidth = 132;
    /// <summary>
    /// Also added as a yaw offset in Update, so the outfit model settles back to this angle rather
    /// than to zero.
    /// </summary>
    public float m_OutfitFocalRotation;
    public GameObject m_OutfitPlinth;
    public GameObject m_OutfitHilight;
    public TwitchInfo m_TwitchInfo;

    [Header("~ Trolley ~")]
    public Vector2 m_TrolleyFocalPosition = Vector2.zero;
    public float m_TrolleyFocalScale = 1;
    public int m_TrolleyCellWidth = 132;
    public float m_TrolleyFocalRotation;
    public GameObject m_TrolleyPlinth;
    public GameObject m_TrolleyHilight;
    public GameObject m_ScreenEffectControl;
    public UISlider m_ScreenEffectSlider;

    [Header("~ Boost ~")]
    public GameObject m_BoostHilight;
    public UITable m_BoostTable;

    [Header("~ Shader ~")]
    public Shader m_ItemOwnedShader;
    public Shader m_ItemUnOwnedShader;
    
    [Header("~ Audio ~")]
    public AudioPoolClip m_CoinPurchase;
    public AudioPoolClip m_GemPurchase;


    /// <summary>
    /// Stays None until a Show*Screen or tab callback sets it, and None makes SetupRadialMenus and
    /// Item_Invoke do nothing tab-specific.
    /// </summary>
    private eCustomisationPanels m_CurrentScreenType = eCustomisationPanels.None;
    /// <summary>
    /// A preview request from Screen_PreviewItem. Init clears it at the start of each ShowMenu, so
    /// it only takes effect if it is set after that call and before the grid is built.
    /// </summary>
    private eCustomisationPanels m_ItemOverrideType = eCustomisationPanels.None;
    private string m_ItemOverride = string.Empty;
    private StoreItem m_PreviousItem;
    /// <summary>
    /// Set from SetupRadialMenu's selected item, which can be null, and replaced on each centre
    /// callback. Buy, equip and badge checks all read it.
    /// </summary>
    private StoreItem m_CurrentItem;
    /// <summary>
    /// The last centred cell. Item_BuyCallback copies it into m_ThumbnailTransform before the
    /// purchase so that Purchase updates that cell.
    /// </summary>
    private Transform m_ThumbnailTransformOutfit;

    private Transform m_StartTransform;

    private Transform m_ThumbnailTransform;

    private bool m_TutorialPush = false;

    private string m_DefaultIdle = "Idle";

    /// <summary>
    /// Yaw in degrees, driven by OnDrag and by Update's automatic motion. The offset is added only
    /// for the outfit display.
    /// </summary>
    private Vector3 m_Rotation = Vector3.zero;
    private Vector3 m_RotationOffset = Vector3.zero;

    /// <summary>
    /// Countdown in seconds. While it is non-negative the automatic spin or settle is paused, and
    /// OnDrag sets it to 2.
    /// </summary>
    private float m_DragTime = 0;

    private BoxCollider2D m_Collider;

    private string[] m_OutfitPowerNames = new string[]
    {
        string.Empty, //None
        "Icon_Graphic_Magnet",
        "Icon_Graphic_DoubleJump",//AirJump
        "Icon_Graphic_ScoreMultiplier",
        "Icon_Graphic_CoinMultiplier",
        "Icon_Graphic_Rocket",
        "Icon_Graphic_Skateboard",
        "Icon_Graphic_Grind",//Powergrind
        string.Empty, //empty bubble
        "Icon_Graphic_100m",
        "Icon_Graphic_Jump", //Magnetic boost
        string.Empty
    };

	/// <summary>
	/// Init runs before base.ShowMenu so the override is cleared first. The BoxCollider2D that
	/// HideMenu disables is enabled again here.
	/// </summary>
	public override void ShowMenu ()
	{
        Init();

        base.ShowMenu();

        m_Collider = GetComponent<BoxCollider2D>();
        m_Collider.enabled = true;
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        SetupRadialMenus();
        // Delays the 3D display setup by 0.4 seconds. HideMenu and ChangeTab call CancelInvoke, so
        // a pending call cannot bring the display back after the screen has left.
        Invoke("Item_Invoke", 0.4f);
    }

    /// <summary>
    /// Teardown starts with CancelInvoke so no scheduled Item_Invoke re-enables what follows. Grid
    /// and boost children are destroyed so the next open rebuilds them, and the Hugo rotation that
    /// Update wrote is reset to identity.
    /// </summary>
    public override void HideMenu()
    {
        CancelInvoke();

        CharacterManager.Instance.StopDisplayWindow();

        Generic.DestroyChildren(m_ItemGrid);
        Generic.DestroyChildren(m_BoostTable.transform);

        HugoController.Instance.m_HugoTransform.localRotation = Quaternion.identity;

        CharacterManager.Instance.ResetCharacter();

        CharacterManager.Instance.InitOppositeCharacter(eAvatar.None);

        CharacterManager.Instance.CurrentCharacterHandler.End_Twitch();
        CharacterManager.Instance.TrolleyHandler.UIState(false);


        m_OutfitPlinth.SetActive(false);
        m_TrolleyPlinth.transform.parent.gameObject.SetActive(false);

        m_Collider.enabled = false;

        base.HideMenu();
    }

    public void ShowTrolleyScreen()
    {
        m_CurrentScreenType = eCustomisationPanels.Trolley;

        ShowMenu();
    }
    public void ShowOutfitScreen()
    {
        m_CurrentScreenType = eCustomisationPanels.Outfit;

        ShowMenu();
    }

    public void ShowBoostScreen()
    {
        m_CurrentScreenType = eCustomisationPanels.Boost;

        ShowMenu();
    }

    public void ShowTrolley_Callback()
    {
        ChangeTab(eCustomisationPanels.Trolley);
    }
    public void ShowOutfit_Callback()
    {
        ChangeTab(eCustomisationPanels.Outfit);
    }
    public void ShowBoost_Callback()
    {
        ChangeTab(eCustomisationPanels.Boost);
    }

    /// <summary>
    /// Choosing the tab already shown does nothing. Otherwise the display is stopped and the
    /// character reset before the new tab's idle animation starts.
    /// </summary>
    private void ChangeTab(eCustomisationPanels lPanel)
    {
        if(m_CurrentScreenType != lPanel)
        {
            CancelInvoke();
            CharacterManager.Instance.StopDisplayWindow();
            m_CurrentScreenType = lPanel;
            CharacterManager.Instance.ResetCharacter();

            m_ScreenEffectControl.SetActive(false);

            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Outfit:
                    HugoController.Instance.PlayAnimationInstant(m_DefaultIdle, true);
                    break;
                case eCustomisationPanels.Trolley:
                    HugoController.Instance.PlayAnimationInstant("Trolley", true);
                    break;
                case eCustomisationPanels.Boost:
                    break;
                default:
                    break;
            }
            // The grid is rebuilt one frame later through the same path ShowMenu uses.
            this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
        }
    }

    /// <summary>
    /// Resets rotation and drag state, so each newly displayed model starts facing front with
    /// automatic motion already due.
    /// </summary>
    public void Item_Invoke()
    {
        m_DragTime = 0;
        m_Rotation = Vector3.zero;
        CharacterManager.Instance.RemoveOppositeCharacter();

        CharacterManager.Instance.CurrentCharacterHandler.End_Twitch();

        switch (m_CurrentScreenType)
        {
            case eCustomisationPanels.Outfit:
                
                // For outfits the focal rotation becomes the resting yaw that Update adds to
                // m_Rotation.
                m_RotationOffset.y = m_OutfitFocalRotation;

                HugoController.Instance.PlayAnimationInstant(m_DefaultIdle, true);

                CharacterManager.Instance.CurrentCharacterHandler.Begin_Twitch(m_TwitchInfo);
                CharacterManager.Instance.DisplayCharacterWindow(m_OutfitFocalPosition, m_OutfitFocalScale, m_OutfitFocalRotation);

                m_OutfitPlinth.SetActive(true);
                m_OutfitPlinth.transform.localRotation = Quaternion.Euler(m_Rotation);

                break;
            case eCustomisationPanels.Trolley:

                m_RotationOffset.y = 0;

                HugoController.Instance.PlayAnimationInstant("Trolley", true);
                CharacterManager.Instance.DisplayTrolleyWindow(m_TrolleyFocalPosition, m_TrolleyFocalScale, m_TrolleyFocalRotation);
                CharacterManager.Instance.TrolleyHandler.UIState(true);

                m_TrolleyPlinth.transform.parent.gameObject.SetActive(true);
                m_TrolleyPlinth.transform.localRotation = Quaternion.Euler(m_Rotation);
                break;
            case eCustomisationPanels.Boost:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs only while this screen is active and the character camera window is showing.
    /// </summary>
    public void Update()
    {
        if (IsScreenActive && CharacterManager.Instance.IsCameraWindowActive)
        {
            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Trolley:
                    
                    if (m_DragTime >= 0)
                    {
                        m_DragTime -= Time.deltaTime;
                    }
                    else
                    {
                        // Once the drag pause runs out the trolley spins at 45 degrees per second,
                        // one full turn every 8 seconds. The same rotation is applied to the
                        // trolley and its plinth.
                        m_Rotation.y += 45f * Time.deltaTime;
                    }

                    var xTrans = m_TrolleyPlinth.transform;
                    var xRot = Quaternion.Euler(m_Rotation);
                    CharacterManager.Instance.TrolleyHandler.transform.localRotation = xRot;
                    xTrans.localRotation = xRot;


                    break;
                case eCustomisationPanels.Outfit:

                    if (m_DragTime >= 0)
                    {
                        m_DragTime -= Time.deltaTime;
                    }
                    else
                    {
                        // The outfit yaw decays by 10% per frame toward the resting offset, for
                        // example 100 to 90 to 81, so the speed of settling depends on frame
                        // count.
                        m_Rotation.y = m_Rotation.y * 0.9f;
                    }

                    xTrans = m_OutfitPlinth.transform;
                    xRot = Quaternion.Euler(m_Rotation + m_RotationOffset);

                    HugoController.Instance.m_HugoTransform.localRotation = xRot;
                    xTrans.localRotation = xRot;

                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Finds the item's store front and parses the front's name case-insensitively into the enum.
    /// Enum.Parse throws if the name matches no member. The item name is stored so the next grid
    /// build for that tab centres on it instead of on the saved setting.
    /// </summary>
    public void Screen_PreviewItem(StoreItem lItem)
    {
        StoreFront xStoreFront = StoreManager.Instance.FindStoreFront(lItem.ItemId);

        if (xStoreFront != null)
        {
            m_ItemOverrideType = (eCustomisationPanels)(int)System.Enum.Parse(typeof(eCustomisationPanels), xStoreFront.Name, true);
            m_ItemOverride = lItem.Name;

            switch (m_ItemOverrideType)
            {
                case eCustomisationPanels.Outfit:
                    break;
                case eCustomisationPanels.Trolley:
                    break;
            }
        }
    }

    /// <summary>
    /// A missing store front list only shows an error message. Execution continues and the override
    /// is cleared.
    /// </summary>
    private void Init()
    {
        if (StoreManager.Instance.StoreFrontList == null)
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));

        m_ItemOverrideType = eCustomisationPanels.None;
        m_ItemOverride = string.Empty;
    }

    /// <summary>
    /// Clears both gear labels, all three highlights and all three panels, then enables only those
    /// for the current tab. The outfit and trolley tabs build the item grid, and the boost tab
    /// rebuilds its table through ShopMain instead.
    /// </summary>
    public void SetupRadialMenus()
    {
        UILabel xLabel = GetLabel("ManagedLable GearName");
        string xText = string.Empty;
        GetLabel("ManagedLable GearSubName").text = xText;
        xLabel.text = xText;


        m_OutfitHilight.SetActive(false);
        m_TrolleyHilight.SetActive(false);
        m_BoostHilight.SetActive(false);

        DisplayPanel("BoostPanel", false);
        DisplayPanel("CustomisationPanel", false);
        DisplayPanel("Purchase", false);

        switch (m_CurrentScreenType)
        {
            case eCustomisationPanels.Outfit:

                m_OutfitHilight.SetActive(true);

                DisplayPanel("CustomisationPanel", true);
                m_CurrentItem = SetupRadialMenu(eCustomisationPanels.Outfit, "Outfit_Outfit", m_CurrentScreenType.ToString(), "Thumbnails/{0}", new SpringPanel.OnFinished(Item_OnFinishCallback), new UICenterOnChild.OnCenterCallback(Item_OnCenterCallback), m_OutfitCellWidth);

                break;
            case eCustomisationPanels.Trolley:

                m_TrolleyHilight.SetActive(true);

                DisplayPanel("CustomisationPanel", true);
                m_CurrentItem = SetupRadialMenu(eCustomisationPanels.Trolley, "Outfit_Trolley", m_CurrentScreenType.ToString(), "Thumbnails/{0}", new SpringPanel.OnFinished(Item_OnFinishCallback), new UICenterOnChild.OnCenterCallback(Item_OnCenterCallback), m_TrolleyCellWidth);

                break;
            case eCustomisationPanels.Boost:

                m_BoostHilight.SetActive(true);

                DisplayPanel("BoostPanel", true);
                GetLabel("ManagedLable GearName").text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Boosts.ToString());
                Generic.DestroyChildren(m_BoostTable.transform);
                ShopMain.Instance.PopulateBoostsTab(m_BoostTable);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The item to centre is the preview override when it targets this tab and is non-empty.
    /// Otherwise it is the user setting under lSettingsPrefix, for example "Outfit_Trolley", which
    /// is the key Item_EquipCallback writes for that tab.
    /// </summary>
    private StoreItem SetupRadialMenu(eCustomisationPanels lType, string lSettingsPrefix, string lCatagory, string lThumbnailPath, SpringPanel.OnFinished lOnFinishedCallback, UICenterOnChild.OnCenterCallback lOnCenterCallback, int lItemSize)
    {
        string xSelectName = string.Empty;

        if(m_ItemOverrideType == lType && !string.IsNullOrEmpty(m_ItemOverride))
        {
            xSelectName = m_ItemOverride;
        }
        else
        {
            User.Instance.GetSetting(lSettingsPrefix, out xSelectName);
        }


        FFGridWrap xDataGrid = m_ItemGrid.GetComponent<FFGridWrap>();
        // Set before FillGrid because FillGrid spaces cells by itemSize.
        xDataGrid.itemSize = lItemSize;

        StoreItem xItem = FillGrid(m_ItemGrid, StoreManager.Instance.FindStoreFront(lCatagory), lCatagory, m_ItemPenels[(int)lType], lThumbnailPath, xSelectName);

        // Callbacks are registered after FillGrid has already centred on the selected cell.
        xDataGrid.CenterOnChildCallback(lOnFinishedCallback, lOnCenterCallback);

        return xItem;
    }

    /// <summary>
    /// Rebuilds the grid from scratch and returns the item whose name equals lSelectName, or null
    /// if no shown item matches. Each cell is named "{category}_{ItemId}", the format GetStoreItem
    /// later splits to find the item again.
    /// </summary>
    public StoreItem FillGrid(Transform lGrid, StoreFront lStoreFront, string lCurrentCatagory, GameObject lItemPanel, string lThumbnailPath, string lSelectName)
    {
        GameObject xOutfitItem = null;
        StoreItem xFillItem = null;
        Transform xOutfitTransform;
        string xPath = string.Empty;
        string xDateGrid = string.Empty;

        Vector3 xPos = Vector3.zero;
        
        Generic.DestroyChildren(lGrid);

        Transform xSelectTransform = null;

        UITexture xIcon = null;

        FFGridWrap xDataGrid = lGrid.GetComponent<FFGridWrap>();


        xDataGrid.ResetPosition();

        for (int i = 0; i < lStoreFront.Items.Length; i++)
        {
            StoreItem xItem = lStoreFront.Items[i];

            // An item is shown only if it is enabled, not hidden for the character, passes its
            // performance check and has no GenericUpgrade reward above level 0.
            if (xItem.ItemEnabled && 
                !CharacterManager.CheckHidden(xItem) &&
                xItem.CheckPerformance() &&
                GetUpgrade(xItem) == 0)
            {
                xOutfitItem = NGUITools.AddChild(lGrid.gameObject, lItemPanel);
                xOutfitTransform = xOutfitItem.transform;

                xOutfitItem.name = string.Format("{0}_{1}", lCurrentCatagory, xItem.ItemId.ToString());
                // Cells are laid out one itemSize apart along the scroll axis. With itemSize 132
                // the third shown cell sits at 264.
                xOutfitTransform.localPosition = xPos;

                BadgeComponent xBadgeComp = xOutfitItem.GetComponent<BadgeComponent>();
                if (xBadgeComp != null)
                {
                    xBadgeComp.BadgeIdentifier = xOutfitItem.name;
                }

                xPath = string.Format(lThumbnailPath, xItem.Name);

                xIcon = xOutfitTransform.GetComponent<UITexture>();
                if (xIcon == null)
                {
                    xIcon = xOutfitTransform.GetComponentInChildren<UITexture>();
                }

                // Resources.Load returns null when no thumbnail exists at the path, which leaves
                // the icon without a texture.
                xIcon.mainTexture = (Texture2D)Resources.Load(xPath, typeof(Texture2D));

				// An item counts as owned when it has no costs or the user has bought it. Owned
				// items get the tick and the owned shader.
				if (xItem.Costs.Length == 0 || User.Instance.CheckPurchase(xItem.ItemId))
				{
					xOutfitTransform.FindChild("Tick").gameObject.SetActive(true);
					xIcon.shader = m_ItemOwnedShader;
				}
                else
                {
                    xIcon.shader = m_ItemUnOwnedShader;
                }

				PrepareOutfitItem(xOutfitTransform, xItem, lCurrentCatagory, xDateGrid == xItem.Name);
				// Matches on the exact item name. If several shown items share the name, the last
				// one is selected.
				if (lSelectName == xItem.Name)
				{
					xSelectTransform = xOutfitTransform;
					xFillItem = xItem;
				}

                // Advances along whichever axis the scroll view moves on.
                if (xDataGrid.ScrollView.movement == UIScrollView.Movement.Vertical)
                {
                    xPos.y += xDataGrid.itemSize;
                }
                else
                {
                    xPos.x += xDataGrid.itemSize;
                }
            }
        }

        // Initialises the grid only after all cells exist, then centres on the selected cell if
        // one was found.
        xDataGrid.Init();

        if (xSelectTransform != null)
        {
            xDataGrid.CenterOnChild(xSelectTransform);
        }

        return xFillItem;
    }

    /// <summary>
    /// Shows the lock sprite for unowned items that have a cost, and a percentage label for
    /// discounted items. Missing child objects are skipped.
    /// </summary>
    private void PrepareOutfitItem(Transform lOutfitItem, StoreItem lStoreItem, string lCurrentCatagory, bool Selected)
    {
        lOutfitItem.gameObject.name = string.Format("{0}_{1}", lCurrentCatagory, lStoreItem.ItemId.ToString());

        Transform xTransform = null;



        if (!User.Instance.CheckPurchase(lStoreItem.ItemId) && lStoreItem.Costs.Length > 0)
        {
            xTransform = lOutfitItem.FindChild("Sprite Locked");
            if (xTransform != null)
            {
                xTransform.gameObject.SetActive(true);
            }
        }

        if (lStoreItem.IsDiscounted)
        {
            xTransform = lOutfitItem.FindChild("Label Discount");
            if (xTransform != null)
            {
                // Passing true includes inactive children, so the label is found even while
                // hidden.
                UILabel xDisplay = xTransform.GetComponentsInChildren<UILabel>(true)[0];

                // A discount is a fraction strictly between 0 and 1: 0.25 is formatted as 25. The
                // coin discount is checked first, and the gem discount is used only if the coin
                // value is outside that range.
                if (lStoreItem.coinDiscount > 0 && lStoreItem.coinDiscount < 1)
                {
                    xDisplay.gameObject.SetActive(true);

                    float lDiff = 100f * lStoreItem.coinDiscount;
                    xDisplay.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt(lDiff));
                }
                else if (lStoreItem.gemDiscount > 0 && lStoreItem.gemDiscount < 1)
                {
                    xDisplay.gameObject.SetActive(true);

                    float lDiff = 100f * lStoreItem.gemDiscount;
                    xDisplay.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt(lDiff));
                }
            }
        }
    }

    /// <summary>
    /// Returns the level of the first GenericUpgrade among the rewards, or 0 when there are no
    /// rewards or none is a GenericUpgrade.
    /// </summary>
    private int GetUpgrade(StoreItem lItem)
    {
        if (lItem.Rewards == null || lItem.Rewards.Length == 0)
        {
            return 0;
        }

        for (int i = 0; i < lItem.Rewards.Length; i++)
        {
            GenericUpgrade xUpgrade = lItem.Rewards[i] as GenericUpgrade;

            if (xUpgrade != null)
            {
                return xUpgrade.Level;
            }
        }

        return 0;
    }

    /// <summary>
    /// Resolves the centred cell back to its store item through the cell name and remembers the
    /// cell for a later purchase. Setting m_DragTime to zero lets automatic motion resume after one
    /// frame. The item change itself is deferred a frame.
    /// </summary>
    private void Item_OnCenterCallback(GameObject lGo)
    {
        if (lGo != null)
        {

            m_PreviousItem = m_CurrentItem;
            m_CurrentItem = GetStoreItem(lGo.name, m_CurrentScreenType.ToString());
            m_ThumbnailTransformOutfit = lGo.transform;

            BadgeComponent xBadgeComp = lGo.GetComponent<BadgeComponent>();
            xBadgeComp.OnClick();

            m_DragTime = 0;

            this.InvokeFrameFF("ChangeItem_Invoke", 1);
        }
    }

    /// <summary>
    /// For outfits, item names starting with "hugolina" need the Hugolina avatar (index 1) and all
    /// others need Hugo (index 0). The avatar is switched only when it differs, and the idle
    /// animation is replayed after a switch. Owned or free items are equipped at once, while
    /// unowned items are only previewed.
    /// </summary>
    public void ChangeItem_Invoke()
    {
        bool changeState = false;
        if (m_CurrentScreenType == eCustomisationPanels.Outfit)
        {
            if (m_CurrentItem.Name.StartsWith("hugolina"))
            {
                if (CharacterManager.Instance.CharacterEnum == eAvatar.Hugo)
                {
                    CharacterManager.Instance.InitCharacter(1, false);
                    changeState = true;
                }
            }
            else
            {
                if (CharacterManager.Instance.CharacterEnum == eAvatar.Hugolina)
                {
                    CharacterManager.Instance.InitCharacter(0, false);
                    changeState = true;
                }
            }
        }
        CharacterManager.Instance.ChangeItem(m_CurrentScreenType.ToString(), m_CurrentItem.Name);
        if (changeState)
        {
            HugoController.Instance.PlayAnimationInstant(m_DefaultIdle, true);
        }
        if (m_CurrentScreenType == eCustomisationPanels.Trolley && CharacterManager.Instance.IsCameraWindowActive)
        {
            CharacterManager.Instance.TrolleyHandler.UIState(true);
        }
        Item_InfoWindowContent();
        if (User.Instance.CheckPurchase(m_CurrentItem.ItemId) || m_CurrentItem.Costs.Length == 0)
        {
            Item_EquipCallback();
        }

    }

    private void Item_OnFinishCallback()
    {
    }

    /// <summary>
    /// Both labels use the item name as localisation key, and the sub label uses name plus "_sub".
    /// The sibling panels are hidden before the buy button is set up again.
    /// </summary>
    private void Item_InfoWindowContent()
    {
        m_PreviousItem = m_CurrentItem;

        // Purchase
        Transform xButtonTransform = GetButton("ManagedButton GearBuyUpgrade").transform;
        ClearBuyPannels(xButtonTransform.parent);

        GetLabel("ManagedLable GearName").text = LocalisationManager.Instance.GetLocalisation(m_CurrentItem.Name);
        GetLabel("ManagedLable GearSubName").text = LocalisationManager.Instance.GetLocalisation(m_CurrentItem.Name + "_sub");

        DisplayPanel("Purchase", true);
        bool dontBuy = SetButtonDetails(xButtonTransform, m_CurrentItem, new EventDelegate.Callback(Item_BuyCallback));

        SetButtonLable(xButtonTransform, "BuyUpgradeLabel", LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
    }

    /// <summary>
    /// Stores the item under "Outfit_{tab}", the key SetupRadialMenu reads back. For outfits it
    /// also stores the character index and logs the equip under the character's name, and otherwise
    /// it logs under "Trolley".
    /// </summary>
    public void Item_EquipCallback()
    {
        User.Instance.SetSetting(string.Format("Outfit_{0}", m_CurrentScreenType.ToString()), m_CurrentItem.Name);

        if (m_CurrentScreenType == eCustomisationPanels.Outfit)
        {
            User.Instance.SetSetting("Outfit_Character", CharacterManager.Instance.CharacterIndex);
            string xMetricID = "Cosmetic_Equip";

            Dictionary<string, string> xParameters = new Dictionary<string, string>();
            xParameters.Add("Screen", m_CurrentScreenType.ToString());
            xParameters.Add(CharacterManager.Instance.CharacterName, m_CurrentItem.Name);

            MetricsManager.LogEventWithParameters(xMetricID, xParameters, false);
        }
        else
        {
            string xMetricID = "Cosmetic_Equip";

            Dictionary<string, string> xParameters = new Dictionary<string, string>();
            xParameters.Add("Screen", m_CurrentScreenType.ToString());
            xParameters.Add("Trolley", m_CurrentItem.Name);

            MetricsManager.LogEventWithParameters(xMetricID, xParameters, false);
        }
    }

    /// <summary>
    /// The thumbnail is captured before the purchase starts, so the completion handler updates the
    /// cell that was centred when Buy was pressed. A CoinPackage first cost plays the coin clip,
    /// and any other cost type plays the gem clip.
    /// </summary>
    public void Item_BuyCallback()
    {
        m_ThumbnailTransform = m_ThumbnailTransformOutfit;

        StoreManager.Instance.Purchase(m_CurrentItem, delegate(StoreItem lPurchasedItem)
        {
            Purchase(m_CurrentItem, m_CurrentScreenType.ToString(), false);

            if (lPurchasedItem.Costs[0] is CoinPackage)
            {
                m_CoinPurchase.PlayClip();
            }
            else
            {
                m_GemPurchase.PlayClip();
            }

            // UI refresh happens only if the screen is still open. The refreshed panel hides the
            // buy button because the item now counts as purchased.
            if (IsScreenActive)
            {
                m_PreviousItem = null;

                Item_InfoWindowContent();
                Item_EquipCallback();

                m_ThumbnailTransformOutfit.FindChild("Tick").gameObject.SetActive(true);

                UITexture xIcon = m_ThumbnailTransformOutfit.GetComponentInChildren<UITexture>();
                if (xIcon != null)
                {
                    xIcon.shader = m_ItemOwnedShader;
                }

                if (m_CurrentScreenType == eCustomisationPanels.Outfit)
                {
                    PlayActionAnimation("Purchase");
                }

                FFAchievementManager.Instance.CompleteChallengeTriple("A_StarSalesman", "Rank{0}_StarSalesman");
            }
        }, null);
    }

    /// <summary>
    /// Hides the three alternative panels that sit beside the buy button, so only the one
    /// SetButtonDetails enables is shown.
    /// </summary>
    private void ClearBuyPannels(Transform lRoot)
    {
        lRoot.FindChild("FullyUpgraded").gameObject.SetActive(false);
        lRoot.FindChild("Tokens").gameObject.SetActive(false);
        lRoot.FindChild("NoUpgrades").gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true and hides the button when there is nothing to buy. Because &amp;&amp; binds
    /// tighter than ||, the third condition is a FacebookPackage cost together with an earlier
    /// login. Only gift, coin and gem costs get a click handler and a visible button. Token and
    /// FacebookPackage costs fill their labels but leave the button hidden. A coin or gem amount of
    /// 0 shows "LabelFree" instead of a price.
    /// </summary>
    private bool SetButtonDetails(Transform lButtonTransform, StoreItem lStoreItem, EventDelegate.Callback lBuyCallback)
    {
        bool xCallbackSet = false;

        if (User.Instance.CheckPurchase(lStoreItem.ItemId) || lStoreItem.Costs.Length == 0 || 
            lStoreItem.Costs[0] is FacebookPackage && GameController.Instance.hasFBLoggedInEver)
        {
            lButtonTransform.gameObject.SetActive(false);

            return true;
        }

        Transform xPriceContainer = lButtonTransform.FindInChildren("PriceInfo");
        Generic.HideChildren(xPriceContainer);


        if (CharacterManager.Instance.CheckGift(lStoreItem))
        {
            xPriceContainer.FindChild("Label Collect").gameObject.SetActive(true);
            xCallbackSet = true;
        }
        else if (lStoreItem.Costs[0] is CoinPackage)
        {
            if (((CoinPackage)lStoreItem.Costs[0]).Coins == 0)
            {
                xPriceContainer.FindChild("LabelFree").gameObject.SetActive(true);
            }
            else
            {

                SetOutfitCost(xPriceContainer, ((CoinPackage)lStoreItem.Costs[0]).Coins.ToString(), lStoreItem.IsDiscounted);
                SetButtonIcon(xPriceContainer, "Icon_Graphic_Coin");
            }

            xCallbackSet = true;
        }
        else if (lStoreItem.Costs[0] is GemPackage)
        {
            if (((GemPackage)lStoreItem.Costs[0]).Gems == 0)
            {
                xPriceContainer.FindChild("LabelFree").gameObject.SetActive(true);
            }
            else
            {
                SetOutfitCost(xPriceContainer, ((GemPackage)lStoreItem.Costs[0]).Gems.ToString(), lStoreItem.IsDiscounted);
                SetButtonIcon(xPriceContainer, "Icon_Graphic_Gem");
            }

            xCallbackSet = true;
        }
        else if (lStoreItem.Costs[0] is TokenPackage)
        {
            xPriceContainer = lButtonTransform.parent.FindInChildren("Tokens");
            // Shows held versus needed tokens, for example "3/10", in the sibling Tokens panel
            // rather than inside the button.
            SetButtonLable(xPriceContainer, "Label Tokens", string.Format("{0}/{1}", UISingletonScreen<MainMenuScreen>.Instance.Tokens.ToString(), ((TokenPackage)lStoreItem.Costs[0]).Tokens.ToString()));

            SetButtonIcon(xPriceContainer, CharacterManager.Instance.TokenGraphicName);
            xPriceContainer.gameObject.SetActive(true);
        }

        else if (lStoreItem.Costs[0] is FacebookPackage)
        {
            SetButtonLable(xPriceContainer, "Label Cost", "Log In");
            SetButtonIcon(xPriceContainer, "Icon_Facebook");
        }

        if (xCallbackSet)
        {
            UIButton xButton = lButtonTransform.GetComponent<UIButton>();
            if (xButton != null)
            {
                // Replaces the whole onClick list, so calling this repeatedly never stacks buy
                // handlers.
                xButton.onClick = new List<EventDelegate>() { new EventDelegate(lBuyCallback) };
            }

            lButtonTransform.gameObject.SetActive(true);
        }
        else
        {
            lButtonTransform.gameObject.SetActive(false);
        }

        return false;
    }

    private void SetButtonIcon(Transform lRoot, string lIconName)
    {
        SetButtonIcon(lRoot, "Sprite Icon", lIconName);
    }

    /// <summary>
    /// The named child must exist, unlike SetButtonLable, which skips a missing label.
    /// </summary>
    private void SetButtonIcon(Transform lRoot, string lSpriteName, string lIconName)
    {
        Transform xSpriteIcon = lRoot.FindChild(lSpriteName);

        UiInstance.SetSprite(xSpriteIcon.GetComponent<UISprite>(), lIconName);
        xSpriteIcon.gameObject.SetActive(true);
    }

    private void SetButtonLable(Transform lRoot, string lLabelName, string lContent)
    {
        Transform xLabel = lRoot.FindChild(lLabelName);
        if (xLabel != null)
        {
            xLabel.GetComponent<UILabel>().text = lContent;
            xLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Discounted prices go to a separate label so it can be styled apart from the normal cost.
    /// </summary>
    private void SetOutfitCost(Transform lRoot, string pCost, bool pIsDiscount)
    {
        if(pIsDiscount)
        {
            SetButtonLable(lRoot, "Label DiscountCost", pCost);
        }
        else
        {
            SetButtonLable(lRoot, "Label Cost", pCost);
        }
    }

    /// <summary>
    /// The action plays only from idle, with idle queued after it, so it never cuts into another
    /// animation.
    /// </summary>
    private void PlayActionAnimation(string lAnimationName)
    {
        if (HugoController.Instance.IsAnimationPlaying(m_DefaultIdle))
        {

            HugoController.Instance.PlayAnimation(lAnimationName);
            HugoController.Instance.PlayAnimationQueued(m_DefaultIdle);
        }
    }

    /// <summary>
    /// Takes the second '_' segment of a name built by FillGrid as the item id. int.Parse throws if
    /// that segment is not a number.
    /// </summary>
    private StoreItem GetStoreItem(string lName, string lCurrentCatagory)
    {
        string[] xSplitName = lName.Split('_');

        int xItemId = int.Parse(xSplitName[1]);

        return StoreManager.Instance.FindItemID(lCurrentCatagory, xItemId);
    }

    /// <summary>
    /// Schedules at most one pending unload, one frame later, however many times it is called.
    /// </summary>
    public void ClearUpAssets()
    {
        if(!this.CheckInvokeFF("ClearUpInvoke"))
        {
            this.InvokeFrameFF("ClearUpInvoke", 1);
        }
    }

    public void ClearUpInvoke()
    {
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// If lUpgrade is false, the purchase is recorded under "Outfit_{character}_{category}", and
    /// the discount and daily event markers on the bought cell are hidden. The thumbnail reference
    /// is then cleared so this happens once.
    /// </summary>
    private void Purchase(StoreItem lStoreItem, string lCurrentCatagory, bool lUpgrade)
    {
        //Metrics Tracking
        MetricsManager.LogGoogleEvent("Purchase", lCurrentCatagory, lStoreItem.Name, lStoreItem.ItemId);
        if (m_CurrentScreenType == eCustomisationPanels.Outfit)
        {
            string xMetricID = "Purchase";

            Dictionary<string, string> xParameters = new Dictionary<string, string>();
            xParameters.Add("Item_" + CharacterManager.Instance.CharacterName, lStoreItem.Name);

            MetricsManager.LogEventWithParameters(xMetricID, xParameters, false);
        }
        else
        {
            string xMetricID = "Purchase";

            Dictionary<string, string> xParameters = new Dictionary<string, string>();
            xParameters.Add("Item_" + lCurrentCatagory, lStoreItem.Name);

            MetricsManager.LogEventWithParameters(xMetricID, xParameters, false);
        }

        if (!lUpgrade)
        {
            User.Instance.SetSetting(string.Format("Outfit_{0}_{1}", CharacterManager.Instance.CharacterName, lCurrentCatagory), lStoreItem.Name);

            if (m_ThumbnailTransform != null)
            {
                m_ThumbnailTransform.FindChild("Label Discount").gameObject.SetActive(false);
                m_ThumbnailTransform.FindChild("Sprite DailyEvent").gameObject.SetActive(false);
                m_ThumbnailTransform = null;
            }
        }
    }

    /// <summary>
    /// Reads the integer after the first '_' in the name of the button currently being clicked.
    /// </summary>
    private int UpgradeIndex()
    {
        string[] xTagBuff =  UIButton.current.name.Split('_');

        return int.Parse(xTagBuff[1]);
    }

    /// <summary>
    /// True only when both items exist and share an ItemId.
    /// </summary>
    public bool BadgeActiveHandler_CurrentSkateboardItem(StoreItem lStoreItem)
    {
        if (lStoreItem != null && m_CurrentItem != null)
        {
            return lStoreItem.ItemId == m_CurrentItem.ItemId;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A null name matches any character.
    /// </summary>
    public bool BadgeActiveHandler_CharacterIs(string pCharacterName)
    {
        return pCharacterName == null || pCharacterName == CharacterManager.Instance.CharacterName;
    }

    public void ShowMiniStore()
    {
        ShopMain.Instance.ShowMenu();
    }




    /// <summary>
    /// Half the horizontal drag becomes yaw, subtracted, so a delta of 40 turns the model by -20
    /// degrees. One wrap keeps the yaw near the -180 to 180 range: 175 with a delta of -20 gives
    /// 185, which wraps to -175. The 2-second pause keeps automatic motion from fighting the drag.
    /// </summary>
    public void OnDrag (Vector2 delta)
    {
        m_Rotation.y -= delta.x / 2;
        if (m_Rotation.y > 180)
        {
            m_Rotation.y -= 360;
        }
        else if (m_Rotation.y < - 180)
        {
            m_Rotation.y += 360;
        }

        m_DragTime = 2f;
   }

    public void SwipeTopWheelStart()
    {
    }

    public void SwipTopeWheelTick()
    {
    }

    public void SpinToTutorialHat()
    {
    }

    /// <summary>
    /// Acts only while the centred item has ItemId 426. It advances the purchase tutorial and moves
    /// the blackout object under the tutorial's transform and layer, deactivating it before the
    /// move and activating it after.
    /// </summary>
    public void SwipeBottomWheelTick()
    {
        if (m_CurrentItem != null && m_CurrentItem.ItemId == 426)
        {
            if (m_TutorialPush)
            {
                PurchaseTutorial.TutorialStep xCurrentStep = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();
                UIUtil.SetDepthRecursiveOnPanels(xCurrentStep.panel, -50);
                m_TutorialPush = false;
            }

            UISingletonScreen<PurchaseTutorial>.Instance.NextStep();

            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
            Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(true);


        }
    }
}
