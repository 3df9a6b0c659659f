/*
 * Drives the in-run HUD: score, coins, gems, the score multiplier, pickup timer bars, the distance
 * popup, the boss segment ring and the friend-chase widget. Points and coins come in through
 * AddCoins, AddScoreMultiplier and AddScore, which update the obscured totals, missions and
 * metrics and then refresh paired normal and boosted labels. Pickup bars are taken from a pool
 * built by Initialise and tracked in _tokenLookup until their out tween or DestroyCarrier returns
 * them. Initialise and ResetMetrics must run before bars are created or points are added, because
 * those paths use the pool and metric objects without null checks. Update feeds the friend chaser
 * and refreshes the multiplier label each frame while the screen is active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
	public UIGrid m_leftGrid;
	public UIGrid m_rightGrid;
	public Transform m_leftUI;
	public Transform m_rightUI;
	public Transform m_centerUI;
	public Transform m_assetPool;
	public GameObject m_pickupBar;
	public GameObject m_distancePopup;
	public GameObject m_friendChasePrefab;
	public GameObject m_tokenHUDRef;
	public GameObject m_FriendChaseAnchor;
	public GameObject m_GemsAnchor;
	public int tempAnimTest;
	public GameObject m_ScoreUI;
	public GameObject m_ScoreUIBoost;
	public GameObject m_CoinUI;
    public GameObject m_CoinUIMultiplier;

	[HideInInspector]
	public FriendChaser _friendChaser;
	
	
	// Boss
	[Header("Boss")]
	public Transform m_BossSegmentTransfrom;
	
	GameObject _friendChaseInstance;
	UILabel _scoreMultiplier;
	/// <summary>
	/// Drives the multiplier label: until IsComplete it supplies the interim value shown, and after
	/// that Update shows the live multiplier instead.
	/// </summary>
	UIUtil.TimedIntScoreUpdate _scoreMultiplierUpdater = new UIUtil.TimedIntScoreUpdate(3, 0);
	
	AssetPool _pickupPool;
	
	[Header("Audio")]
	public AudioPoolClip m_distanceIn;
	public AudioPoolClip m_distanceOut;


	public int noSkateboardUpsellTimeWindow = 10;
	public int noSkateboardUpsellDoubleTapCount = 2;
	int m_RandLast=-1;

	bool m_ScoreMultiplier;
	bool m_CoinMultiplier;
	public int m_CoinScore=1;
	
	List<DateTime> mSkateboardRequestTime = new List<DateTime>();

	/// <summary>
	/// Maps each active pickup bar's root GameObject to the pool token it came from, so a bar can
	/// be returned with only its object in hand.
	/// </summary>
	private Dictionary<GameObject, AssetToken> _tokenLookup = new Dictionary<GameObject, AssetToken>();

	private class AssetTokenLookup
	{
		public AssetToken token;
		public AssetPool pool;
	}

	private bool m_EndlessHudEnabled = true;

	private ObscuredInt m_BoostCoins = 0;

	private MetricStatInt m_MetricCoins;
	private MetricStatInt m_MetricScore;

	public ObscuredInt BoostCoins {
		get { return m_BoostCoins; }
		set { m_BoostCoins = value; }
	}

	public int Score {
		get { return m_Score; }
	}

	public int Coins {
		get { return m_Coins; }
	}
	
	protected override string m_ScreenName
	{
		get { return "HUDInternal"; }
	}

	/// <summary>
	/// Gap to the friend's score as reported by the chaser, or -1 before InitFriendChaser has run.
	/// </summary>
	public int m_FriendScore
	{
		get
		{
			if (_friendChaser != null)
			{
				return _friendChaser.DisplayableScoreDifference;
			}
			return -1;
		}
	}
	
	public override void ShowMenu()
	{
		base.ShowMenu();
		
		_scoreMultiplier = GetLabel("ManagedLabel ScoreMultiplier");

		// Before the tutorial is done, only the right-hand UI shows and no friend chaser is made;
		// TutorialComplete later enables the rest and creates it.
		if(!GameController.Instance.tutorialComplete)
		{
			m_leftUI.gameObject.SetActive(false);
			m_centerUI.gameObject.SetActive(false);
			m_rightUI.gameObject.SetActive(true);
		} else
		{
			m_leftUI.gameObject.SetActive(true);
			m_centerUI.gameObject.SetActive(true);
			m_rightUI.gameObject.SetActive(true);
			InitFriendChaser();				
		}

		// Reapply boost states and totals so a reopened HUD shows the values kept across hides.
		ScoreBoostUI(m_ScoreMultiplier);
		CoinBoostUI(m_CoinMultiplier);
		UpdateScore();
		UpdateCoins();

		m_GemsAnchor.SetActive(false);

	}
	
	public override void HideMenu()
	{
		base.HideMenu();
		FriendChaseHideDone();
	}
	
	public override void Start()
	{
		base.Start();
	}
	
	/// <summary>
	/// Clears totals and boost flags only; labels keep their old text until ShowMenu or the next
	/// score change refreshes them.
	/// </summary>
	public void Reset()
	{
		m_BoostCoins = 0;
		m_Score = 0;
		m_Coins = 0;

		m_ScoreMultiplier = false;
		m_CoinMultiplier = false;
	}
	
	/// <summary>
	/// Builds the pool of 10 pickup-bar instances under m_assetPool; must run before
	/// CreatePickupBar takes from it.
	/// </summary>
	public void Initialise()
	{
		_pickupPool = new AssetPool(m_pickupBar, 10, m_assetPool);
		PopulateAssetPool(_pickupPool);
	}
	
	void PopulateAssetPool(AssetPool _pickupPool)
	{
		_pickupPool.UpdateInstanceCountImmediately();
	}
	
	internal void EndGame()
	{
		// Cancel the pending out sound and detach the popup so a distance shown late in the run
		// does not carry into the next.
		if(_distanceInstance!=null)
		{
			CancelInvoke("DistanceOut");
			_distanceInstance.SetActive(false);
			_distanceInstance.transform.parent = null;
		}
		
		_scoreMultiplierUpdater.Reset();
		
		HideMenu();
	}
	
	public void Update()
	{		
		if(IsScreenActive)
		{
			if (_friendChaser != null)
			{
				// Totals and distance are passed each frame so the chaser can raise its show or
				// hide events.
				_friendChaser.UpdateProgress (UISingletonScreen<HUDEndlessPage>.Instance.Score, UISingletonScreen<HUDEndlessPage>.Instance.Coins, UiInstance.m_Distance);
			}
			
			_scoreMultiplierUpdater.Update();
			
			if(_scoreMultiplierUpdater.IsComplete)
			{
				_scoreMultiplier.text = "x" + FFEndlessRunnerBase<HugoController>.Instance.CurrentScoreMultiplier;
			}
			else
			{
				_scoreMultiplier.text = "x" + _scoreMultiplierUpdater.GetCurrentValue();
			}
			
			if (_friendChaseInstance != null)
			{
				_friendChaseInstance.GetComponent<FriendChaserController>().SetProgress(UISingletonScreen<HUDEndlessPage>.Instance.Score);
			}
		}
	}

	internal void UpdatePickups()
	{
		m_leftGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Removes any SpringPosition left on pickup bars in the left grid before the grid is
	/// repositioned.
	/// </summary>
	void ClearPickupPositionTweens()
	{
		for(int n=0; n<m_leftGrid.transform.childCount; ++n)
		{
			SpringPosition s = m_leftGrid.GetChild(n).GetComponent<SpringPosition>();
			
			if(s != null)
			{
				Destroy(s);
			}
		}
	}
	
	internal PickupBar CreatePickupBar(ePickups lPickup, float lTime)
	{
		// Dictionary.Add throws on a key already present, so a bar object must be returned and
		// removed from the lookup before it is handed out again.
		AssetToken token = _pickupPool.Take();
		_tokenLookup.Add(token.assetGameObject, token);

		SpringPosition s = token.assetGameObject.GetComponent<SpringPosition>();
		
		if(s != null)
		{
			Destroy(s);
		}
			
		PickupBar pickup = token.GetCachedComponent<PickupBar>();
			
		// A reused bar can still carry the out tween's callback and a faded alpha from its last
		// use; reset both before showing it.
		pickup.tweenPosition.onFinished.Clear();
		pickup.tweenPosition.ResetToBeginning();
		pickup.tweenAlpha.ResetToBeginning();
		pickup.tweenAlpha.enabled = false;
		pickup.tweenAlpha.gameObject.GetComponent<UIWidget>().alpha = 1;
		
		ClearPickupPositionTweens();
		
		Generic.ObjectAttach(token.assetGameObject.transform, m_leftGrid.transform);
		m_leftGrid.repositionNow = true;
						
		pickup.progress = 1;
		// BoostStart shows the M4Heart icon; every other pickup uses the sprite named
		// Icon_Graphic_ followed by its own enum name.
		ePickups lNoBoost = (lPickup == ePickups.BoostStart ? ePickups.M4Heart : lPickup);
		
		UI.Instance.SetSprite(pickup.icon, string.Format("Icon_Graphic_{0}", lNoBoost));
		
		token.assetGameObject.SetActive(true);
		
		return pickup;
	}
	
	/// <summary>
	/// Called from a bar's out tween through UITweener.current; the tween sits on a child, so its
	/// parent is the pooled root known to _tokenLookup. It unhooks itself so a later use of the bar
	/// does not trigger it again.
	/// </summary>
	public void PickupBarOutComplete()
	{
		UITweener curTween = UITweener.current;
				
		curTween.ResetToBeginning();
		curTween.RemoveOnFinished(new EventDelegate(PickupBarOutComplete));
		
		TweenAlpha lAlphaTween = UITweener.current.transform.parent.gameObject.GetComponentInChildren<TweenAlpha>();
		
		if(lAlphaTween != null)
		{
			lAlphaTween.ResetToBeginning();
			lAlphaTween.enabled = false;
			lAlphaTween.GetComponent<UIWidget>().alpha = 1;
		} 
		
		ReturnTokenToPool(UITweener.current.transform.parent.gameObject);
		
		ClearPickupPositionTweens();
		
		m_leftGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Reuses one popup instance, fills the localised metres text with the distance truncated to an
	/// int (152.8 shows 152), docks it in the right grid and schedules the out sound two seconds
	/// later.
	/// </summary>
	internal void ShowDistance(float lDistance)
	{
		if(_distanceInstance==null)
		{
			_distanceInstance = Instantiate(m_distancePopup) as GameObject;
		}
		
		UILabel score = Transform_FindInChildren.FindInChildren(_distanceInstance.transform, "Label").GetComponent<UILabel>();
		score.text = string.Format( LocalisationManager.Instance.GetLocalisation("X_Metres"), (int)lDistance);
		
		TweenPosition[] lgo = _distanceInstance.transform.GetChild(0).GetComponents<TweenPosition>();
		
		lgo[lgo.Length-1].AddOnFinished(DistanceAnimFinished);
		
		Generic.ObjectAttach(_distanceInstance.transform, m_rightGrid.transform);
		_distanceInstance.SetActive(true);
		m_rightGrid.repositionNow = true;
		
		m_distanceIn.PlayClip();
		
		Invoke("DistanceOut", 2f);
	}
	
	void DistanceOut()
	{
		m_distanceOut.PlayClip();
	}
	
	/// <summary>
	/// Fired by the popup's last position tween; hides and detaches the popup so it can be attached
	/// again next time.
	/// </summary>
	void DistanceAnimFinished()
	{
		_distanceInstance.SetActive(false);
		_distanceInstance.transform.parent = null;
	}
	

	/// <summary>
	/// Uses the challenge-specific chaser when a friend challenge is active and the generic one
	/// otherwise, then seeds it with zero score, coins and distance.
	/// </summary>
	private void InitFriendChaser()
	{
		if (ChallengeManager.Instance.ActiveFriendChallenge != null)
		{
			_friendChaser = new FriendChallengeChaser(ChallengeManager.Instance.ActiveFriendChallenge);
		}
		else
		{
			_friendChaser = new FriendChaser();
		}
		
		_friendChaser.OnShouldHideFriendChase += FriendChaseHideCallback;
		_friendChaser.OnShouldShowFriendChase += FriendChaseShowCallback;
		
		_friendChaser.UpdateProgress(0,0,0);
	}
	
	/// <summary>
	/// Replaces any existing widget at once, keeps the new one inactive while the friend's picture
	/// loads, and leaves FriendChaseShowReadyCallback to attach and reveal it.
	/// </summary>
	public void FriendChaseShowCallback(EvneDor.HugoTrollRace2.FriendChase.FriendChaseScore lFriendChaseScore)
	{
		Debug.Log ("TEST - FriendChaseShowCallback");
		if (_friendChaseInstance != null)
		{
			DestroyImmediate(_friendChaseInstance);
			_friendChaseInstance = null;
		}
		
		_friendChaseInstance = Instantiate(m_friendChasePrefab) as GameObject;
		
		FriendChaserController friendChaserController = _friendChaseInstance.GetComponent<FriendChaserController>();
		_friendChaseInstance.gameObject.SetActive(false);
		
		friendChaserController.Init(lFriendChaseScore.Score, m_Score);
		
		StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lFriendChaseScore.ImageUrl, friendChaserController.texture, FriendChaseShowReadyCallback, "HUDEndlessPage"));
	}
	
	public void FriendChaseShowReadyCallback() {
		Debug.Log ("TEST - FriendChaseShowReadyCallback");
		Generic.ObjectAttach(_friendChaseInstance.transform, m_FriendChaseAnchor.transform);

		_friendChaseInstance.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Plays the slide-in tween backwards and finishes hiding in FriendChaseHideDone.
	/// </summary>
	public void FriendChaseHideCallback()
	{
		if (_friendChaseInstance == null) return;
		
		Transform root = _friendChaseInstance.transform.FindChild("Transform");
		TweenPosition tp = root.GetComponent<TweenPosition>();
		tp.PlayReverse();
		tp.AddOnFinished(FriendChaseHideDone);
	}
	
	/// <summary>
	/// Also called directly from HideMenu; it unregisters itself from the tween and deletes the
	/// loaded picture texture.
	/// </summary>
	void FriendChaseHideDone()
	{
		if (_friendChaseInstance != null)
		{
			_friendChaseInstance.gameObject.SetActive(false);
			_friendChaseInstance.transform.parent = null;

			Transform root = _friendChaseInstance.transform.FindChild("Transform");
			TweenPosition tp = root.GetComponent<TweenPosition>();
			tp.RemoveOnFinished(new EventDelegate(FriendChaseHideDone));

			FriendChaserController fcc = _friendChaseInstance.GetComponent<FriendChaserController>();
			if (fcc != null)
			{
				FacebookLoginManager.DeleteProfielPicture(fcc.texture);
			}
		}
	}
	
	public void TutorialComplete()
	{
		m_leftUI.gameObject.SetActive(true);
		m_centerUI.gameObject.SetActive(true);
		m_rightUI.gameObject.SetActive(true);
		InitFriendChaser();			
	}

	ObscuredInt m_Score=0;
	ObscuredInt m_Coins=0;
	GameObject _distanceInstance;
	
	// Score
	public void AddToScoreMultiplier(int i)
	{
		// Seed the updater with the old multiplier before incrementing, so the label's interim
		// value starts from the previous multiplier rather than the new one.
		_scoreMultiplierUpdater.SetCurrentScore(FFEndlessRunnerBase<HugoController>.Instance.CurrentScoreMultiplier);
		FFEndlessRunnerBase<HugoController>.Instance.IncrementSessionScoreMultiplier(i);
		_scoreMultiplierUpdater.IncrementScore(i);
		_scoreMultiplier.GetComponent<TweenColor>().PlayForward();
	}

	internal void DestroyCarrier(GameObject gameObject)
	{
		ReturnTokenToPool(gameObject);
	}

	private void ReturnTokenToPool(GameObject gameObject)
	{
		if(_tokenLookup.ContainsKey(gameObject))
		{
			AssetToken token = _tokenLookup[gameObject];
			token.Return();
			_tokenLookup.Remove(gameObject);
		}
		else
		{
			Debug.LogError("This should not error!! Was the gameobject the root of the pooled prefab? Or Has the gameobject already been returned? See Morgan ");
		}
	}

	public void ReturnAllTokensToPool()
	{
		// Keys are copied first because ReturnTokenToPool removes entries, and changing a
		// Dictionary while iterating it with foreach throws.
		var tokens = new GameObject[_tokenLookup.Count];
		
		int index=0;

		foreach(var kvp in _tokenLookup)
		{
			tokens[index++] = kvp.Key;
		}

		for(index=0; index<tokens.Length; index++)
		{
			ReturnTokenToPool(tokens[index]);
		}
	}

	
	public void ButtonPause()
	{
		PauseMenu.Instance.ShowMenu();
	}

	protected override void BackButton()
	{
		ButtonPause();
	}
	
	public void AddGems(int lGems)
	{
		// The double-gem purchase doubles the award (3 gems become 6) before it is added to the
		// stored gem count whose new value the label shows.
		if((bool)UiInstance.DoubleGemIAP)
		{
			lGems = (lGems + lGems);
		}

		GetLabel("ManagedLabel HUDDiamonds").text = User.Instance.IncrementSettingCloud("Currency_Gems", lGems).ToString ();
		m_GemsAnchor.SetActive(true);
	}
	
	public void GemsEnd_Callback()
	{
		m_GemsAnchor.SetActive(false);
	}
	
	/// <summary>
	/// With the coin multiplier on, counted coins double: 5 coins add 10 to m_Coins, to boost coins
	/// during Trollcopter and to the metric, while missions get 5. Score gets 5 × m_CoinScore, then
	/// AddScoreMultiplier scales it by the run multiplier.
	/// </summary>
	public void AddCoins(int lCoins)
	{
		int lCounter = 1;
		
		if(PickupManager.Instance.CoinMultipler)
		{
			lCounter++;
		}
		
		// Reached on the first coin of a run, while the total is still zero.
		if(m_Coins == 0)
		{
			MissionManager.Instance.FailNoGoldRun();
		}
		
		m_Coins += (lCoins * lCounter); // add coins
		
		if(PickupManager.Instance.Trollcopter)//  add boost immediately
		{
			m_BoostCoins += (lCoins * lCounter); // add coins
		}
		
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectCoins, lCoins);
		
		if(PickupManager.Instance.Magnet)
		{
			MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_coinMagnet, lCoins);
		}

		m_MetricCoins.Increment(lCoins*lCounter);

		int lPoints = 1; 	//always 1 point for 1 coin
		lCoins *= m_CoinScore;

		AddScoreMultiplier(lCoins * lPoints);
		UpdateCoins();
	}
	
	/// <summary>
	/// Clamps at zero: holding 3 and removing 5 leaves 0.
	/// </summary>
	public void RemoveCoins(int lCoins)
	{
		m_Coins -= lCoins;
		
		if(m_Coins < 0)
		{
			m_Coins = 0;
		}
		
		UpdateCoins();
	}

	/// <summary>
	/// Scales by the run's current multiplier before adding, so 5 points at x3 add 15 to score,
	/// metric and missions; AddScore adds unscaled.
	/// </summary>
	public void AddScoreMultiplier(int lScore)
	{
		int lMulti = FFEndlessRunnerBase<HugoController>.Instance.CurrentScoreMultiplier;
		
		lScore = lScore * lMulti;
		
		m_Score += lScore;

		m_MetricScore.Increment(lScore);
		
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPoints, lScore);
		UpdateScore();
	}
	
	public void AddScore(int lScore)
	{
		m_Score += lScore;

		m_MetricScore.Increment(lScore);
		
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPoints, lScore);
		UpdateScore();
	}
	
	/// <summary>
	/// Normal and boost labels get the same text, so whichever one ScoreBoostUI has active stays
	/// current.
	/// </summary>
	void UpdateScore()
	{
		GetLabel("ManagedLabel HUDScore").text = m_Score.ToString ();
		GetLabel("ManagedLabel HUDScoreBoost").text = m_Score.ToString ();
	}
	
	void UpdateCoins()
	{
		GetLabel("ManagedLabel HUDCoins").text = m_Coins.ToString ();
		GetLabel("ManagedLabel HUDCoinsBooster").text = m_Coins.ToString ();
	}
	
	
	// Boss
	
	public void BossUISegments(int lSegmentCount)
	{
		// Spreads the first lSegmentCount children evenly round a circle and hides the rest. With
		// 4 segments lRot is 90, so children 0 to 3 get Z rotations 0, -90, -180 and -270; with 0
		// segments no child qualifies and all are hidden.
		Transform lgo = null;

		float lRot = 360f / (float)lSegmentCount;
		
		float lTotal = 0;
		
		for(int n=0; n<m_BossSegmentTransfrom.childCount; ++n)
		{
			lgo = m_BossSegmentTransfrom.GetChild(n);

			if(n < lSegmentCount)
			{
				lgo.localRotation = Quaternion.Euler(0f, 0f, (lTotal));
				lTotal -= lRot;
				lgo.gameObject.SetActive(true);
			}
			else
			{
				lgo.gameObject.SetActive(false);
			}
		}	
	}
	
	public void BossUI(bool lActive)
	{
		UI.Instance.DisplayPanel("Boss", lActive);
	}
	
	
	public void PickupUI(bool lActive)
	{
		m_leftGrid.gameObject.SetActive(lActive);
		
		if(lActive)
		{
			UpdatePickups();
		}
	}
	
	public void FriendChaseUI(bool lActive)
	{
		m_FriendChaseAnchor.SetActive(lActive);
	}
	
	/// <summary>
	/// The boosted and normal score displays are alternatives; exactly one is active.
	/// </summary>
	public void ScoreBoostUI(bool lState)
	{
		m_ScoreUIBoost.SetActive(lState);
		m_ScoreUI.SetActive(!lState);
	}
    
	public void CoinBoostUI(bool lState){
		m_CoinUIMultiplier.SetActive(lState);
		m_CoinUI.SetActive(!lState);
	}
	
	/// <summary>
	/// Raises the run multiplier by 5 and switches to the boosted score display; m_ScoreMultiplier
	/// keeps that state for the next ShowMenu.
	/// </summary>
	public void ActivateScoreBoost()
	{
		AddToScoreMultiplier(5);
		m_ScoreMultiplier = true;
		ScoreBoostUI(m_ScoreMultiplier);
	}
	
	public void ActivateCoinMultiplier(bool lState)
	{
		m_CoinMultiplier = lState;
		CoinBoostUI(m_CoinMultiplier);
	}

	//===============================================
	//					Analytics
	//===============================================
		
	public void ResetMetrics()
	{
		// Fresh counters for a run; AddCoins and the score methods increment them without null
		// checks, so call this first.
		m_MetricCoins = new MetricStatInt("Coins");
		m_MetricScore = new MetricStatInt("Score");
	}
	
	/// <summary>
	/// Each counter writes into lMetrics only if it has been created.
	/// </summary>
	public void SendMetrics(Dictionary<string, string> lMetrics)
	{
		if(m_MetricCoins != null)
		{
			m_MetricCoins.Metric(lMetrics);
		}
		
		if(m_MetricScore != null)
		{
			m_MetricScore.Metric(lMetrics);
		}
	}

	/// <summary>
	/// Stops the runner's controls and hands over to the purchase tutorial UI.
	/// </summary>
	public void LockControls()
	{
		FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Stopped;
		
		PurchaseTutorial.Instance.SetupTutorialUI();
	}
}
