using UnityEngine;
using System.Collections.Generic;
using System;

//! Displays the screen where the player can access options to their account, social site, restore purchases etc..
public class SettingsScreen : UISingletonScreen<SettingsScreen>
{
	[System.Serializable]
	public class SettingInfo
	{
		public string iconName;
		[SerializeField][EnumFlags(typeof(EnabledFlags))] EnabledFlags enabledFlags;
		public bool iconIsSnug;

		[UILocalisation]
		public string settingName;

		[UILocalisation]
		public string buttonNameEnabled;

		[UILocalisation]
		public string buttonNameDisabled;

		public bool oneShot;

		public bool subMenu;

		public EventDelegate onClick;

		public PropertyReference currentValue;

		public bool availableInPause;

		public bool m_ChinaBuild;

		//! This is only used for setting up buttons that instead of toggling a setting allows you to execute a function callback. E.g. turn music on Vs play a tuack.
		[System.NonSerialized]
		public bool oneShotActivated;

		//! This is so the game can signpost the use that it's busy doing something and they have to wait until the setting's value has finished being updated e.g. whem logging into social sites,
		//! resakining characters.
		[System.NonSerialized]
		public bool greyedOutToggle;

		private enum EnabledFlags
		{
			iOS = (1<<0),
			Android = (1<<1),
			Webplayer = (1<<2),
		};

		/// <summary>
		/// Only the Android bit is read here, so iOS and Webplayer flags set in the inspector have
		/// no effect on whether a row is built.
		/// </summary>
		public bool enabled { get { return (enabledFlags & EnabledFlags.Android) != 0; } }
	}

	public GameObject m_settingPrefab;
	public UITable m_table;

	public Color m_enabledColour;
	public Color m_disabledColour;
	public Color m_toggleColour;

	public bool m_RestoringiOSTransactions = false;

	public SettingInfo[] AllSettings;

	[SerializeField]
	UILabel m_VersionLabel;

	UILabel m_facebookSetting;

	protected override string m_ScreenName
	{
		get { return "Settings"; }
	}

	#region Update Settings Menu

	List<UIPanel> restorePanels = new List<UIPanel>();

	bool m_UpdatePanelPending;

	public override void ShowMenu()
	{
		for (int i=0; i<AllSettings.Length; i++)
		{
			SettingInfo Setting = AllSettings[i];
			Setting.oneShotActivated = false;
		}

		base.ShowMenu();
	}

	public override void ShowMenu_InvokeNextFrame ()
	{
		base.ShowMenu_InvokeNextFrame();
		// Runs after the base class so the table is populated on the frame the screen becomes
		// visible. Rebuild is forced because HideMenu destroyed all rows.
		UpdateSettingsPanels(true);

		// The scroll reset is delayed a frame, after the table has laid out the new rows.
		this.InvokeFrameFF("ResetScroll", 1);
	}

	public void ResetScroll()
	{
		m_table.GetComponent<FFGrid>().ResetPosition();
	}

	public override void HideMenu()
	{
		base.HideMenu ();
		// Rows are destroyed on hide, so each ShowMenu starts from an empty table.
		Generic.DestroyChildren(m_table.gameObject);
	}

	int GetNumPanelsEnabled()
	{
		int lNumSettings = 0;
		for (int i = 0; i < AllSettings.Length; i++)
		{
			if (AllSettings[i].enabled)
				lNumSettings++;
		}
		return lNumSettings;
	}

	//! Depending if called upon menu creation or button toggle - fill out panel settings e.g. the buttons - with appropriate icons, text and colours.
	public void UpdateSettingsPanels(bool rebuild)
	{
		// A child count that differs from the enabled count means the cached rows no longer line
		// up with AllSettings, so indexing children by lActualIndex would be wrong; forcing a
		// rebuild avoids that.
		if (m_table.transform.childCount != GetNumPanelsEnabled())
		{
			// Collection changed so create new objects when refreshing
			rebuild = true;
		}

		if (rebuild)
		{
			Generic.DestroyChildren(m_table.gameObject);
		}

		// Counts only enabled settings, so it indexes table children in the same order they were
		// created on rebuild. Rows skipped by the pause check below still advance it, leaving
		// their child untouched.
		int lActualIndex = -1;
		for (int lIndex=0; lIndex<AllSettings.Length; lIndex++)
		{
			if (!AllSettings[lIndex].enabled)
				continue;
			lActualIndex++;

			SettingInfo lSetting = AllSettings[lIndex];

			// Outside the main menu only settings marked availableInPause get a row, but on
			// rebuild the loop has still counted the skipped ones. The table then holds fewer
			// children than GetNumPanelsEnabled, so every refresh outside the main menu rebuilds.
			if (GameController.Instance.state != GameController.State.MainMenu && !lSetting.availableInPause)
				continue;

			//GameCenter -> GooglePlay hack
			if (lSetting.iconName == "##GAMECENTER##" || lSetting.iconName == "GooglePlay_icon" || lSetting.iconName == "ButtonIcon_GameCenter")
			{
				// All three icon names collapse to GooglePlay_icon, and settingName is rewritten
				// every refresh so the label follows the current sign-in state.
				lSetting.iconName = "GooglePlay_icon";
				if (FFAchievementManager.Instance.LoggedIn)
					lSetting.settingName = "LogOut";
				else
					lSetting.settingName = "Login";
			}

			GameObject lSettingObject;
			if (rebuild)
			{
				lSettingObject = Instantiate(m_settingPrefab) as GameObject;
				Generic.ObjectAttach(lSettingObject.transform, m_table.transform);
			}
			else
			{
				lSettingObject = m_table.transform.GetChild(lActualIndex).gameObject;
			}

			lSettingObject.SetActive(true);
			SettingsPanel lSettingPanel = lSettingObject.GetComponent<SettingsPanel>();

			lSettingPanel.name.text = LocalisationManager.Instance.GetLocalisation(lSetting.settingName);

			//GameCenter -> GooglePlay hack
			if (lSetting.iconName == "##GAMECENTER##" || lSetting.iconName == "GooglePlay_icon" || lSetting.iconName == "ButtonIcon_GameCenter")
			{
				lSettingPanel.icon.color = Color.white;
				lSettingPanel.iconSnug.color = Color.white;
			}

			UI.Instance.SetSprite(lSettingPanel.icon, lSetting.iconName);
			UI.Instance.SetSprite(lSettingPanel.iconSnug, lSetting.iconName);

			lSettingPanel.icon.gameObject.SetActive(!lSetting.iconIsSnug);
			lSettingPanel.iconSnug.gameObject.SetActive(lSetting.iconIsSnug);
			// Set button callbacks
			EventDelegate SettingToggled = new EventDelegate(this, "SettingChanged");
			// SettingChanged takes the SettingInfo as its one parameter; it only raises the
			// pending flag so the next Update refreshes every row.
			SettingToggled.parameters[0].value = lSetting;

			// onClick is expected to take exactly one parameter, the SettingInfo. With none, the
			// assignment below throws after the error is logged.
			if (lSetting.onClick.parameters.Length != 1)
			{
				Debug.LogError(@"Expected setting callback to have an argument for passing the SettingInfo object");
			}

			// Pass the SettingInfo in to the on button press event (done to keep the lSettingInfo referenced local i.e. scoped).
			lSetting.onClick.parameters[0] = new EventDelegate.Parameter(lSetting);

			// Both lists are cleared before adding so a refresh without rebuild does not stack
			// duplicate handlers on a reused row.
			lSettingPanel.toggle.onClick.Clear();
			lSettingPanel.button.onClick.Clear();

			// Distinct enabled and disabled names mark a two-state toggle that needs currentValue;
			// matching names mark a plain button.
			if (lSetting.buttonNameDisabled != lSetting.buttonNameEnabled)
			{
				if (lSetting.currentValue == null)
				{
					Debug.LogError(@"Setting doesn't have currentValue setup to get and set it's current state. Setting:" + lSetting.settingName);
				}
				lSettingPanel.button.gameObject.SetActive(false);
				lSettingPanel.toggle.gameObject.SetActive(true);
				lSettingPanel.toggle.onClick.Add(lSetting.onClick);
				lSettingPanel.toggle.onClick.Add(SettingToggled);
				// Stays disabled while greyedOutToggle is set, for example during a game-service
				// sign-in, so a second tap cannot start another one.
				lSettingPanel.toggle.isEnabled = !lSetting.greyedOutToggle;
			}
			else
			{
				lSettingPanel.button.gameObject.SetActive(true);
				lSettingPanel.toggle.gameObject.SetActive(false);
				if (!lSetting.subMenu)
				{	// HOTFIX: Except for setting sub-menu's otherwise this prevents the right sub-button from opening.
					// Marks a one-shot button as used; the row hides its button and shows the tick
					// on the next refresh. ShowMenu clears this flag each time the screen opens.
					lSettingPanel.button.onClick.Add(new EventDelegate(delegate {
						lSetting.oneShotActivated = true;
					}));

					lSettingPanel.button.gameObject.SetActive(!lSetting.oneShotActivated);
				}
				lSettingPanel.button.onClick.Add(lSetting.onClick);
				lSettingPanel.button.onClick.Add(SettingToggled);
			}

			lSettingPanel.tick.gameObject.SetActive(lSetting.oneShotActivated);

			// Depending if there is a currentValue attached to a setting - set the current toggle state of the panel (could also use this to allow current values to change the names of the buttons)
			if (lSetting.currentValue.isValid && (bool)lSetting.currentValue.Get())
			{
				lSettingPanel.buttonBG.color = lSettingPanel.mainBG.color = m_enabledColour;
				lSettingPanel.buttonText.text = LocalisationManager.Instance.GetLocalisation(lSetting.buttonNameEnabled);
				lSettingPanel.SetToggle(true, !rebuild);
			}
			else
			{
				lSettingPanel.buttonBG.color = lSettingPanel.mainBG.color = m_disabledColour;
				lSettingPanel.buttonText.text = LocalisationManager.Instance.GetLocalisation(lSetting.buttonNameDisabled);
				lSettingPanel.SetToggle(false, !rebuild);
			}

			// One-shot rows and rows without a value keep a fixed colour scheme whatever the state
			// branch above chose.
			if(lSetting.oneShot || !lSetting.currentValue.isValid)
			{
				lSettingPanel.mainBG.color = m_enabledColour;
				lSettingPanel.buttonBG.color = m_toggleColour;
			}

		}

		//Update Version Label
		if (m_VersionLabel != null)
		{
			string _buildDescriptor = BuildConfig.GetData("BuildNumber");
			// The version label is hidden unless both parts exist. For example VersionNo "1.4" and
			// BuildNumber "212" show "v1.4.212".
			if (string.IsNullOrEmpty(FFSettings.VersionNo) || string.IsNullOrEmpty(_buildDescriptor))
			{
				m_VersionLabel.gameObject.SetActive(false);
			}
			else
			{
				m_VersionLabel.gameObject.SetActive(true);
				m_VersionLabel.text = string.Format("v{0}.{1}", FFSettings.VersionNo	, _buildDescriptor);
			}
		}

		// Reposition is only needed when rows were recreated; refreshed rows keep their places.
		if (rebuild)
		{
			m_table.Reposition();
		}
	}

	#endregion

	// This just sets a boolean update flag that the settings buttons are in need of updating - wholesale. Hmmm wonder why it's not SettingNeedsUpdating hmm ;)
	void SettingChanged(SettingInfo setting)
	{
		m_UpdatePanelPending = true;
	}

	/// <summary>
	/// Read live from the login manager, so a currentValue bound to it needs no stored copy.
	/// </summary>
	public bool SignedInToFacebook => FacebookLoginManager.Singleton.IsLoggedIn();

	#region Button Callbacks
	
	public void SettingsFacebookCallback (SettingInfo lSettingInfo)
	{
		if (!FacebookLoginManager.Singleton.IsLoggedIn ()) {
			MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Login", "1" } } );
			
			UiInstance.MainMenuFacebookCallback (
				new FacebookLoginManager.FacebookLoginCompleteHandler ((lConnectFacebookRequest) => {
					// Only a null error counts as success; on failure nothing is refreshed and the
					// row keeps its logged-out state.
					if(lConnectFacebookRequest.fuzznetError == null) {
						//success!
						UpdateSettingsPanels(false); //update the display to reflect change in log in state
						MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Logged In", "1" } } );
					}
				}),null);
		} else {
			MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Logout", "1" } } );
			
			FacebookLoginManager.Singleton.DisconnectFacebook(GameController.Instance.fuzzNetter,(success) => {
				if(success) {
					MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Logged Out", "1" } } );
					//unlink from profile and destroy token locally
					m_UpdatePanelPending = true;
					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
						LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Facebook.ToString()),
						LocalisationManager.Instance.GetLocalisation(LocalisationEnum.LoggedOut.ToString()),null,null);
					
					ChallengeManager.Instance.RespondToFacebookLogout();
				}
				else //fail
				{
					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
						LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
					          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()),null,null);
				}
			});
		}
	}
	
	public void SettingsSoundCallback(SettingInfo lSettingInfo)
	{
		AudioController.Instance.sfxEnabled = !AudioController.Instance.sfxEnabled;
	}

	public void SettingsMusicCallback(SettingInfo lSettingInfo)
	{
		AudioController.Instance.musicEnabled = !AudioController.Instance.musicEnabled;
	}
	
	public void SettingsRestoreCallback(SettingInfo lSettingInfo)
	{
		UI.Instance.DisplayWaitPanelWithCancelButton(true);
		// The cancel handler and the restore handler each remove both subscriptions, so whichever
		// fires first leaves nothing attached and a later result is ignored.
		UI.Instance.OnWaitBackButtonPressed+= p_CancelButtonCallback;
		
		Unibiller.onTransactionsRestored += p_RestorePurchaseCallback;
		Unibiller.restoreTransactions();
	}
	
	private void p_RestorePurchaseCallback(bool lResult)
	{
		Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;
		UI.Instance.DisplayWaitPanelWithCancelButton(false);
		UI.Instance.OnWaitBackButtonPressed-= p_CancelButtonCallback;
		
		if (lResult == true)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
				LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
			          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Restore_Successful.ToString()),null,null);
		}
		else
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
				LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
			          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Restore_Failed.ToString()),null,null);
		}
	}

	void p_CancelButtonCallback()
	{
		Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;
		UI.Instance.DisplayWaitPanelWithCancelButton(false);
		UI.Instance.OnWaitBackButtonPressed-= p_CancelButtonCallback;
	}

	void Update()
	{
		// Pending refreshes wait while the screen is inactive; the flag stays set until it is next
		// shown.
		if (!IsScreenActive) {
			return;
		}

		if (m_UpdatePanelPending) {
			UpdateSettingsPanels(false); //update the display to reflect change in log in state
			m_UpdatePanelPending = false;
		}
		
		// Polled each frame because the iOS restore reports state by query rather than by
		// callback; the flag is cleared on either outcome so the message shows once.
		if (m_RestoringiOSTransactions) {
			if (FFInAppPurchaseIOS.HasRestorePurchasesCompleted()) {
				// All restore transactions finished, eg. successful login
				m_RestoringiOSTransactions = false;
				UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
					LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
				          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Finished.ToString()),null,null);

				UI.Instance.DisplayPanel("Wait",false);
			}
			else if (FFInAppPurchaseIOS.HasRestorePurchasesFailed())
			{	// Restore failed (due to connection error?)
				m_RestoringiOSTransactions = false;
				UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
					LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error.ToString()),
				          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.NeedConnection.ToString()),null,null);

				UI.Instance.DisplayPanel("Wait",false);
			}
		}
	}

	//! Does nothing.
	public void SettingsCreditsCallback(SettingInfo lSettingInfo)
	{
	}
	
	//! Does nothing.
	public void SettingsSuggestionCallback(SettingInfo lSettingInfo)
	{
	}
	
	public void SettingsTutorialCallback(SettingInfo lSettingInfo)
    {
        // Resets only when the tutorial is complete, yet the reset message shows either way.
        if (GameController.Instance.tutorialComplete)
        {
            GameController.Instance.ResetTutorial();
            Scylla.Instance.ResetTutorial();

			UiInstance.FrontendCharacterUpdate();
        }

		UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
			LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TutorialTitle.ToString()),
		          LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TutorialReset.ToString()),null,null);
    }

	//! The player can toggle log in state from Game Center/Google Play depending on platform.
	public void FFAchievementManagerCallback(SettingInfo lCaller)
	{
		if (!FFAchievementManager.Instance.LoggedIn)
		{
			// Greys the toggle until the sign-in callback returns. If SignIn reports it did not
			// start, the callback may never run, so the toggle is re-enabled at once.
			lCaller.greyedOutToggle = true;
			m_UpdatePanelPending = true;
			bool signInStarted = FFAchievementManager.Instance.SignIn(delegate(bool success)
				{
					lCaller.greyedOutToggle = false;
					m_UpdatePanelPending = true;
					Debug.Log("FFAchievementManagerCallback result:" + success);
				}
				);
			if (!signInStarted) 
			{
				lCaller.greyedOutToggle = false;
				m_UpdatePanelPending = true;
			}
		}
		else
		{
			FFAchievementManager.Instance.SignOut();
		}
	}

	//! Show's the language select screen.
	public void SettingsLanguageCallback(SettingInfo lSettingInfo)
	{
		UISingletonScreen<LanguagePopup>.Instance.ShowMenu();
	}

	//! Shows the debug console.
	public void SettingsDebugCallback(SettingInfo lSettingInfo)
	{
		MoonBug.Show();
	}

	public void SettingsNotificationsCallback(SettingInfo lSettingInfo)
	{
		GameController.Instance.UserNotificationsEnabled = !GameController.Instance.UserNotificationsEnabled;
		// Starts the coroutine on GameController so it keeps running after this screen is hidden.
		GameController.Instance.StartCoroutine(GameController.Instance.UpdatePushNotificaitonRegistration(0)); //Don't request before unregistering!
	}

	#endregion
}
