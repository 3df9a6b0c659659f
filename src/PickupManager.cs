/*
 * Runs timed power-up pickups and the collection of pickup objects for a runner-style game from
 * one singleton component. Start builds particle-effect instances for each configured Pickup
 * definition, sets up the placeholder manager and sizes the collection, magnet and double-jump
 * boxes. Each frame in play or intro, UpdatePickups ticks the timed PickupHandlers, then
 * UpdateCollection tests every registered PickupBase against those boxes, feeding hits into
 * OnPickup and pulling the rest toward the player. Active types live in the m_PickupBits bitmask,
 * with a matching handler in m_PickupList. Registration changes made during an update are queued
 * and applied afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Start must run before OnPickup or UpdatePickups, because it creates the effect arrays and
/// m_PickupList that both index into.
/// </summary>
public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
    #region Pickup Callback Identifiers
    /// <summary>
    /// Tag names for pickups. IsCoinPickup matches by the "Pickup_Coin" prefix, so the three coin
    /// sizes, the coin multiplier and the coin jump all count as coin tags.
    /// </summary>
    public const string kPickup_DoubleJump      = "Pickup_DoubleJump";
    public const string kPickup_CoinSmall       = "Pickup_CoinSmall";
    public const string kPickup_CoinMedium      = "Pickup_CoinMedium";
    public const string kPickup_CoinLarge       = "Pickup_CoinLarge";
    public const string kPickup_Token           = "Pickup_Token";
    public const string kPickup_Magnet          = "Pickup_Magnet";
    public const string kPickup_Trollcopter     = "Pickup_Trollcopter";         
    public const string kPickup_ScoreMultiplier = "Pickup_ScoreMultiplier";
    public const string kPickup_CoinMultiplier  = "Pickup_CoinMultiplier";
    public const string kPickup_Invincibility   = "Pickup_Invincibility";
    public const string kPickup_CoinJump        = "Pickup_CoinJump";
    public const string kPickup_MysteryBox      = "Pickup_MysteryBox";
    public const string kPickup_LetterPickup    = "Pickup_LetterPickup";
    public const string kPickup_BoostStart      = "Pickup_BoostStart";
    #endregion

    #region Members
    #region Editor Variables
    
    //Pickup Setup
    [Header("~ Pickup Setup ~")]
    [SerializeField] Material m_CoinMaterial;

    /// <summary>
    /// Configuration handed to PlaceholderPickupMgr.Initialise in Start, together with the
    /// qualifying placeholder entries from m_Pickups.
    /// </summary>
    [SerializeField] PlaceholderPickupMgr.Data m_PlaceholderPickupMgrData;

    /// <summary>
    /// Definitions that name-based and type-based lookups search in order. Index a here also
    /// indexes m_PickupsEffects and m_PickupsLoopingEffects.
    /// </summary>
    [SerializeField] Pickup[] m_Pickups;

    /// <summary>
    /// Added only to the position of each instantiated on-pickup effect, not to looping effects.
    /// </summary>
    [SerializeField] Vector3 m_PickupEffectOffset = Vector3.zero;

    [SerializeField]
    [Header("~ Placeholder Pickups ~")]
    float m_PlaceholderPickupSelectionRange = 120f;

    //Coin Glow
    [SerializeField]
    [Header("~ Coin Glow Control ~")]
    float m_MinCoinGlowScale = 0.5f;
    /// <summary>
    /// Glow scale runs from max when the coin is near the camera to min when it is far, across the
    /// distance range set by the next two fields.
    /// </summary>
    [SerializeField] float m_MaxCoinGlowScale = 1.1f;
    [SerializeField] float m_MinCoinGlowDist = 5f;
    [SerializeField] float m_MaxCoinGlowDistance = 60f;

    [Header("~ Pickup Global ~")]
    public float m_PickupYOffset = 0.75f;
    public Transform m_PickupCollection;
    public Vector3 m_PickupCollectionSize = new Vector3(0.65f, 1.5f, 1.5f);

    //Magnet FX
    [Header("~ Pickup Magnet ~")]
    public float m_MagnetStrengthMin = 50;
    public float m_MagnetStrengthMax = 150;
    public Vector3 m_MagnetSize = new Vector3(8f, 5f, 4f);
    public Transform m_MagnetTransform;

    //Double Jump FX
    [Header("~ Pickup DoubleJump ~")]
    public float m_DoubleJumpStrength = 200f;
    public Vector3 m_DoubleJumpSize = new Vector3(0.8f, 5f, 1.5f);
    public Transform m_DoubleJumpTransform;

    //Coin Jump FX
    public float m_MaxCoinArcAudioPitch = 0.20f;
    [Header("~ Pickup Coin Jump ~")]
    public CoinJumpUpgrade[] m_CoinJumpUpgrades;

    // Coin bag values
    [Header("~ Coin Bag ~")]
    public int[] CoinBagUpgrades;

    //Flash curve
    public AnimationCurve m_FlashCurve;
    #endregion

    #region Internal Variables
    /// <summary>
    /// Written when a pitch-stepping pickup sound plays.
    /// </summary>
    float m_LastPickupTime;

    /// <summary>
    /// Not read or written in the methods shown here.
    /// </summary>
    ObscuredInt m_CoinCombo = 0;
    /// <summary>
    /// Current pitch for coin-arc pickup sounds. It restarts at 1 whenever a coin from a different
    /// arc is collected.
    /// </summary>
    float m_Pitch = 1.0f;

    /// <summary>
    /// One handler per active or cooling-down pickup type. AddPickup reuses an existing handler
    /// instead of adding a second one.
    /// </summary>
    [SerializeField]
    List<PickupHandler> m_PickupList;

    /// <summary>
    /// Upgrade level per ePickups value, 22 entries, filled by PreparePickups.
    /// </summary>
    private ObscuredInt[] m_Upgrades;

    PlaceholderPickupMgr placeholderMgr;

    /// <summary>
    /// Bit n is set while a handler for ePickups value n is in m_PickupList, including during its
    /// cooldown.
    /// </summary>
    ObscuredInt m_PickupBits = 0;

    Transform m_CameraTransform;

    /// <summary>
    /// Coins added through RegisterCoin, so the coin-multiplier model can be switched on all of
    /// them at once.
    /// </summary>
    List<CoinPickup> m_ActiveCoins = new List<CoinPickup>();
    /// <summary>
    /// Moving pickups, checked each frame by UpdateCollection. New entries are inserted at the
    /// front.
    /// </summary>
    List<PickupBase> m_ActiveCollection = new List<PickupBase>(1024);
    /// <summary>
    /// Pickups whose InternalStatic is true. Their loop also honours OnlyConsiderZ and
    /// NoCoinRotation.
    /// </summary>
    List<PickupBase> m_ActiveCollectionStatic = new List<PickupBase>(1024);
    /// <summary>
    /// Queues for register and release calls that arrive while m_IsUpdatingPickups is set.
    /// UpdatePickups drains them once the collection loops are done.
    /// </summary>
    List<PickupBase> m_PendingRegister = new List<PickupBase>(1024);
    List<PickupBase> m_PendingRelease = new List<PickupBase>(1024);

    /// <summary>
    /// Sum of pickup weights for each coin-jump upgrade level, built lazily by
    /// GetCoinJumpTotalWeight.
    /// </summary>
    int[] m_CoinJumpUpgradeCachedTotalWeight;

    /// <summary>
    /// Extents come from the serialized sizes in Start, and centres are moved every frame in
    /// UpdateCollection.
    /// </summary>
    Bounds m_CollisionBounds = new Bounds();
    Bounds m_MagnetBounds = new Bounds();
    Bounds m_DoubleJumpBounds = new Bounds();


    /// <summary>
    /// Mirrors the CoinMultiplier begin/end events, so newly registered coins take the current
    /// model.
    /// </summary>
    bool m_IsCoinMultiplierActive;

    public event System.Action<CoinPickup> OnCoinRegistered; 
    public event System.Action<CoinPickup> OnCoinDeregistered;

    /// <summary>
    /// Per-definition particle instances created in Start, parallel to m_Pickups. An entry is null
    /// when its definition has no effect.
    /// </summary>
    ParticleSystem[] m_PickupsEffects;
    ParticleSystem[] m_PickupsLoopingEffects;

    // Magnet Magnitude
    float m_MagnetStrength;
    /// <summary>
    /// Pitch added per coin. It is recalculated from the arc's pickup count whenever the arc
    /// changes.
    /// </summary>
    float m_CoinArcPitchOffset = 0.01f;
    JumpPathTrackView m_CoinArc;

    public delegate void PickupStateChanged(ePickups pPickup, bool pNewState);
    /// <summary>
    /// One multicast delegate slot per ePickups value, indexed by casting the enum to int.
    /// </summary>
    PickupStateChanged[] m_OnPickupChanged = new PickupStateChanged[22];

    /// <summary>
    /// True while UpdatePickups runs its loops. CollectionRegisterPickup and
    /// CollectionReleasePickup defer their work while it is set.
    /// </summary>
    bool m_IsUpdatingPickups = false;
    #endregion
    #endregion

    #region Properties
    /// <summary>
    /// These read through PickupActive, so a paused pickup reports false even though its bit is
    /// still set.
    /// </summary>
    public bool ScoreMultipler { get { return PickupActive(ePickups.ScoreMultiplier); } }
    public bool CoinMultipler { get { return PickupActive(ePickups.CoinMultiplier); } }
    public bool Invincibility { get { return PickupActive(ePickups.Invincibility); } }
    public bool Trollcopter { get { return PickupActive(ePickups.Trollcopter); } }
    public bool DoubleJump { get { return PickupActive(ePickups.DoubleJump); } }
    public bool CoinJump { get { return PickupActive(ePickups.CoinJump); } }
    public bool Magnet { get { return PickupActive(ePickups.Magnet); } }
    /// <summary>
    /// Write-only. It switches the shared coin material's outline width, so it affects every coin
    /// using that material at once.
    /// </summary>
    public bool CoinGlow {
        set
        {
            if(value == true)
            {
                m_CoinMaterial.SetFloat("_Outline", 2.5f);
            }
            else
            {
                m_CoinMaterial.SetFloat("_Outline", 0.8f);
            }
        }
    }
    public float PlaceholderPickupSelectionRange { get { return m_PlaceholderPickupSelectionRange; } }
    #endregion

    #region Methods
    /// <summary>
    /// += on a null slot creates the delegate, so no setup is needed before the first subscriber.
    /// </summary>
    public void AddPickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
    {
        m_OnPickupChanged[(int)pPickup] += pDelegate;
    }

    public void RemovePickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
    {
        m_OnPickupChanged[(int)pPickup] -= pDelegate;
    }

    /// <summary>
    /// Raised with true when a pickup is collected or refreshed in OnPickup, and with false from
    /// ClearPickup when its handler leaves the list.
    /// </summary>
    void OnPickupChanged(ePickups pPickup, bool pBegan)
    {
        if(m_OnPickupChanged[(int)pPickup] != null)
        {
            m_OnPickupChanged[(int)pPickup](pPickup, pBegan);
        }
    }

    /// <summary>
    /// C# masks an int shift count to its low five bits, so this matches the "&amp; 31" used
    /// wherever bits are set.
    /// </summary>
    public bool IsPickupEnabled(ePickups pPickup)
    {
        return ((m_PickupBits & (1 << (int)pPickup)) != 0) ? true : false;
    }
    #endregion

    #region MonoBehaviour
    public void Start()
    {
        // Nothing is active at start, and any handlers are built fresh below.
        m_PickupBits = 0;

        int lLength = m_Pickups.Length;
        m_PickupsEffects = new ParticleSystem[lLength];
        m_PickupsLoopingEffects = new ParticleSystem[lLength];

        // Effect instances are parented under this child of the character anchor, so they follow
        // the player.
        Transform lPickupEffectParent = HugoController.Instance.m_CharacterAnchor.FindChild("PickupEffects");
        GameObject lPickupEffectGameObject;

        for (int a = 0; a < lLength; a++)
        {
            if(m_Pickups[a].m_EffectOnPickedUp != null)
            {
                // When the prefab root has no ParticleSystem, the first one found in its children
                // is used instead.
                lPickupEffectGameObject = (GameObject)GameObject.Instantiate(m_Pickups[a].m_EffectOnPickedUp.gameObject);
                Generic.ObjectAttach(lPickupEffectGameObject.transform, lPickupEffectParent);
                m_PickupsEffects[a] = lPickupEffectGameObject.GetComponent<ParticleSystem>();
                if(m_PickupsEffects[a] == null)
                {
                    m_PickupsEffects[a] = lPickupEffectGameObject.GetComponentInChildren<ParticleSystem>();
                }

                // If neither the root nor its children have a ParticleSystem, this dereference has
                // nothing to act on.
                m_PickupsEffects[a].gameObject.transform.position += m_PickupEffectOffset;
            }

            if(m_Pickups[a].m_EffectLooping != null)
            {
                lPickupEffectGameObject = (GameObject)GameObject.Instantiate(m_Pickups[a].m_EffectLooping.gameObject);
                Generic.ObjectAttach(lPickupEffectGameObject.transform, lPickupEffectParent);
                m_PickupsLoopingEffects[a] = lPickupEffectGameObject.GetComponent<ParticleSystem>();
                if (m_PickupsLoopingEffects[a] == null)
                {
                    m_PickupsLoopingEffects[a] = lPickupEffectGameObject.GetComponentInChildren<ParticleSystem>();
                }
            }
        }

        m_PickupList = new List<PickupHandler>();

        // A new GameObject, parented to this manager, carries the placeholder manager.
        placeholderMgr = new GameObject("PlaceholderPickupMgr").AddComponent<PlaceholderPickupMgr>();
        placeholderMgr.transform.parent = transform;

        // Store all placeholder pickups
        List<PlaceholderPickupMgr.PickupData> lPickupData = new List<PlaceholderPickupMgr.PickupData>();
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            // Only definitions that have a model path and also carry the PlaceholderPickup flag
            // are passed on.
            if (string.IsNullOrEmpty(m_Pickups[a].m_PlaceholderPickupData.modelPath)) continue;
            if (!m_Pickups[a].HasFlags(Pickup.eFlags.PlaceholderPickup)) continue;

            lPickupData.Add(m_Pickups[a].m_PlaceholderPickupData);
        }

        placeholderMgr.Initialise(m_PlaceholderPickupMgrData, lPickupData);

        // Starts coins with the normal outline width of 0.8.
        CoinGlow = false;

        m_CameraTransform = CameraController.Instance.mainCameraTransform;

        // Extents are half-sizes, so the default collection box of (0.65, 1.5, 1.5) is 1.3 by 3 by
        // 3 units.
        m_CollisionBounds.extents = m_PickupCollectionSize;
        m_MagnetBounds.extents = m_MagnetSize;
        m_DoubleJumpBounds.extents = m_DoubleJumpSize;

        // Keeps m_IsCoinMultiplierActive and every registered coin's model in step with the
        // CoinMultiplier pickup.
        AddPickupEventDelegate(ePickups.CoinMultiplier, OnCoinMultiplierPickupChanged);
    }

    void Update()
    {
        // Pickups keep ticking during the intro as well as during the run.
        if(HugoController.Instance.GameRunning || GameController.Instance.state == GameController.State.Intro)
        {
            UpdatePickups();
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Sums each level's weights, for example 2, 3 and 5 give 10. The cache is rebuilt on every
    /// call outside play mode, so edits in the editor are picked up.
    /// </summary>
    public int GetCoinJumpTotalWeight(int pUpgradeLevel)
    {
        if(m_CoinJumpUpgradeCachedTotalWeight == null || !Application.isPlaying)
        {
            m_CoinJumpUpgradeCachedTotalWeight = new int[m_CoinJumpUpgrades.Length];
            for (int a = 0; a < m_CoinJumpUpgrades.Length; a++)
            {
                int lWeightingTotal = 0;
                for (int b = 0; b < m_CoinJumpUpgrades[a].m_Pickups.Length; ++b)
                {
                    lWeightingTotal += m_CoinJumpUpgrades[a].m_Pickups[b].m_PickupWeight;
                }
                m_CoinJumpUpgradeCachedTotalWeight[a] = lWeightingTotal;
            }
        }

        // pUpgradeLevel must be a valid index into m_CoinJumpUpgrades.
        return m_CoinJumpUpgradeCachedTotalWeight[pUpgradeLevel];
    }

    /// <summary>
    /// Weighted choice driven by position instead of chance. Cumulative positive weights are
    /// compared with total times pNormalisedJumpPos. With weights 2, 3 and 5 at position 0.45, the
    /// threshold is 4.5: 2 is below it, 5 meets it, so the second path is returned.
    /// </summary>
    public string GetCoinJumpPickup(int pUpgradeLevel, float pNormalisedJumpPos)
    {
        string lPickupPath = null;
        int lWeightingTotal = GetCoinJumpTotalWeight(pUpgradeLevel);

        int lCurrentWeight = 0;
        CoinJumpPickup[] lPickups = m_CoinJumpUpgrades[pUpgradeLevel].m_Pickups;
        for (int b = 0; b < lPickups.Length; b++)
        {
            if (lPickups[b].m_PickupWeight > 0)
            {
                lCurrentWeight += lPickups[b].m_PickupWeight;
                // A position of 0 picks the first entry with a positive weight. Zero-weight
                // entries are skipped and can never be chosen.
                if (lCurrentWeight >= lWeightingTotal * pNormalisedJumpPos)
                {
                    lPickupPath = lPickups[b].m_PickupPath;
                    break;
                }
            }
        }

        // Null when no entry reaches the threshold, for example when every weight is 0.
        return lPickupPath;
    }

    /// <summary>
    /// Returns the instance made in Start for the first definition whose m_Name matches. Returns
    /// null when the name is unknown or the definition has no effect.
    /// </summary>
    public ParticleSystem GetPickupEffect(string lTag)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Name == lTag) return m_PickupsEffects[a];
        }

        return null;
    }

    public ParticleSystem GetPickupLoopingEffect(string lTag)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Name == lTag) return m_PickupsLoopingEffects[a];
        }

        return null;
    }

    /// <summary>
    /// Central collect path for both collected objects (lPickupBase set) and code-granted pickups
    /// (lPickupBase null). It looks up the definition by name, updates missions, then either starts
    /// the pickup or refreshes one already running. Last it hides the object. The return value is
    /// the handler created or refreshed, or null.
    /// </summary>
    public PickupHandler OnPickup(PickupBase lPickupBase, string lTag, bool lEffect)
    {
        Pickup lPickup = null;
        ParticleSystem lEffectOnPickedUp = null;
        ParticleSystem lEffectLooping = null;
        AudioSource lAudio = null;
        PickupHandler lPickupHandler = null;
        float lDuration = 0f;

        // The first definition whose m_Name matches wins, and its effect instances share the same
        // index.
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Name == lTag)
            {
                lPickup = m_Pickups[a];
                lEffectOnPickedUp = m_PickupsEffects[a];
                lEffectLooping = m_PickupsLoopingEffects[a];
                break;
            }
        }

        // An unknown tag skips all pickup logic but still runs the object's OnPickup and the hide
        // step below.
        if (lPickup != null)
        {
            // Increment mission progress for collecting different pickups.
            if (lPickup.m_Type == ePickups.CoinMultiplier ||
                lPickup.m_Type == ePickups.DoubleJump ||
                lPickup.m_Type == ePickups.Invincibility ||
                lPickup.m_Type == ePickups.Magnet ||
                lPickup.m_Type == ePickups.ScoreMultiplier ||
                lPickup.m_Type == ePickups.Trollcopter)
            {
                MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPickups, 1);
            }
            // Ring and bag objectives count every collection, whether or not the pickup was
            // already active.
            if (lPickup.m_Type == ePickups.CointRing) MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_flyThroughRings, 1);
            if (lPickup.m_Type == ePickups.CoinBag) MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectStarBags, 1);

            // Fail the 'no gold run' mission if we collected coins
            if (lPickup.m_Type == ePickups.Coin ||
                lPickup.m_Type == ePickups.CoinBag ||
                lPickup.m_Type == ePickups.CointRing)
            {
                // Coins, coin bags and coin rings fail this objective.
                MissionManager.Instance.FailNoGoldRun();
            }

            MissionManager.Instance.UsedPickup(lPickup.m_Type);

            // True while a handler for this type is in the list, including during cooldown, so
            // collection at that time takes the refresh branch.
            bool lPickedUp = IsPickupEnabled(lPickup.m_Type);

            if (!lPickedUp)
            {
                switch (lPickup.m_Type)
                {
                case ePickups.Coin:
                case ePickups.CoinBag:
                    // Coins award the definition's m_Value. Coin bags instead index
                    // CoinBagUpgrades by the bag's upgrade level read straight from m_Upgrades, so
                    // PreparePickups must already have run.
                    int lCoins = lPickup.m_Value;
                    if (lPickup.m_Type == ePickups.CoinBag)
                    {
                        lCoins = CoinBagUpgrades[m_Upgrades[(int)lPickup.m_Type]];
                    }

                    UISingletonScreen<HUDEndlessPage>.Instance.AddCoins(lCoins);
                    break;
                case ePickups.CoinMultiplier:
                    // Only switches the outline here. The model change follows from the
                    // OnPickupChanged event raised below.
                    CoinGlow = true;
                    break;
                }

                if (lEffect && lPickup.m_AudioOnPickedUp != null)
                {
                    // Objects flagged NoAudio stay silent. Code-granted pickups always play.
                    if(lPickupBase == null || (lPickupBase != null && (lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.NoAudio) == 0))
                    { 
                        if(lPickup.m_PitchChange)
                        {
                            JumpPathTrackView lCoinArc = lPickupBase.m_Transform.parent.GetComponent<JumpPathTrackView>();
                            // Moving to a new arc resets the pitch and spreads the range over its
                            // coins. For a range of 0.2 and 10 coins the step is 0.02, so pitch
                            // climbs 1.02, 1.04 … and stays at 1.2.
                            if(m_CoinArc != lCoinArc)
                            {
                                m_CoinArc = lCoinArc;
                                m_Pitch = 1.0f;
                                m_CoinArcPitchOffset = m_MaxCoinArcAudioPitch / m_CoinArc.pickupCount;
                            }

                            m_Pitch += m_CoinArcPitchOffset;
                            // The clamp keeps the pitch within 1 to 1 plus m_MaxCoinArcAudioPitch
                            // if an arc yields more pickups than its count.
                            m_Pitch = Mathf.Clamp(m_Pitch, 1.0f, 1.0f + m_MaxCoinArcAudioPitch);

                            lAudio = lPickup.m_AudioOnPickedUp.PlayClip(null);
                            lPickup.m_AudioOnPickedUp.Pitch = m_Pitch;
                            m_LastPickupTime = Time.realtimeSinceStartup;
                        }
                        else
                        {
                            // Any sound without pitch stepping breaks the arc, so the next arc
                            // coin starts again from pitch 1.
                            m_CoinArc = null;
                            lAudio = lPickup.m_AudioOnPickedUp.PlayClip(null);
                        }
                    }
                }

                if (lEffect && lEffectOnPickedUp != null)
                {
                    // A playing effect is stopped and replayed so that rapid pickups restart it
                    // instead of being ignored.
                    if (!lEffectOnPickedUp.isPlaying)
                    {
                        lEffectOnPickedUp.gameObject.SetActive(true);

                        lEffectOnPickedUp.Play();
                    }
                    else
                    {
                        lEffectOnPickedUp.Stop();
                        lEffectOnPickedUp.Play();
                    }
                }

                // Starts a timed pickup only when the duration is positive and either no object
                // was given or the definition is not a collect type. A collect type touched by an
                // object goes to the broadcast branch instead.
                if ((lPickupBase != null && lPickup.m_Collect == false && lPickup.m_Duration > 0) ||     // called by a placeholder
                    (lPickupBase == null && lPickup.m_Duration > 0))                                    // called by code and gets an auto popup
                {
                    // flag this pickup as active
                    m_PickupBits |= (1 << ((int)lPickup.m_Type & 31));

                    // Duration includes upgrades, for example base 10, level 2, step 2.5 and power
                    // 1 give 15 seconds.
                    lDuration = GetUpgradedDuration(lPickup);
                    lPickupHandler = AddPickup(lPickup.m_Type, lPickupBase, lDuration, false, lPickup.m_CoolDown);
                    // The handler swaps to the loop clip on this same AudioSource once the pickup
                    // sound has finished.
                    if (lPickup.m_AudioLoop != null && lAudio != null)
                    {
                        lPickupHandler.m_LoopigSound = lPickup.m_AudioLoop;
                        lPickupHandler.m_SoundEffect = lAudio;
                    }

                    if(lEffectLooping != null)
                    {
                        lPickupHandler.m_EffectLooping = lEffectLooping;
                        lPickupHandler.m_EffectLooping.Play();
                    }
                }
                else if (lPickupBase != null && lPickup.m_Collect)
                {
                    // Callback message.
                    HugoController.Instance.BroadcastMessage("PickupCollect_" + lPickup.m_Type.ToString(), SendMessageOptions.DontRequireReceiver);
                }

                // Subscribers hear begin for every first collection, timed or not.
                OnPickupChanged(lPickup.m_Type, true);
            }
            else
            {
                // Callback message.
                if (lPickup.m_Collect)
                {
                    //Pickup already active, add score to overcollect amount
                    HugoController.Instance.BroadcastMessage("PickupCollect_" + lPickup.m_Type.ToString(), SendMessageOptions.DontRequireReceiver);
                }
                else if (lPickup.m_Duration > 0f)
                {
                    // Refreshing either adds time or restarts the timer, depending on the
                    // definition's m_AddTime.
                    lDuration = GetUpgradedDuration(lPickup);
                    lPickupHandler = AddPickup(lPickup.m_Type, lPickupBase, lDuration, lPickup.m_AddTime, lPickup.m_CoolDown);
                }

                OnPickupChanged(lPickup.m_Type, true);
            }
        }

        if (lPickupBase != null)
        {
            lPickupBase.OnPickup();
        }

        // Objects flagged DontDisableOnCollect stay active after their own OnPickup has run.
        if(lPickupBase != null && (lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.DontDisableOnCollect) == 0)
        {
            lPickupBase.gameObject.SetActive(false);
        }

        return lPickupHandler;
    }

    /// <summary>
    /// Called every frame from Update during play or intro. It ticks handlers, runs the collection
    /// pass, then applies register and release calls that were queued during the pass.
    /// </summary>
    public void UpdatePickups()
    {
        // OnPickup and object callbacks triggered below may register or release pickups. The flag
        // queues those calls so the lists being iterated do not change.
        m_IsUpdatingPickups = true;

        if (m_PickupList.Count > 0)
        {
            // Runs backwards because ClearPickup removes the current entry.
            for (int a = m_PickupList.Count - 1; a >= 0; a--)
            {
                if (!m_PickupList[a].Update())
                {
                    ClearPickup(m_PickupList[a]);

                    UISingletonScreen<HUDEndlessPage>.Instance.UpdatePickups();
                }
            }
        }

        UpdateCollection();

        m_IsUpdatingPickups = false;

        // Releases are applied before registrations, so a pickup both released and registered in
        // one pass ends up registered.
        for(int a = 0; a < m_PendingRelease.Count; a++)
        {
            CollectionReleasePickup(m_PendingRelease[a]);
        }

        for (int a = 0; a < m_PendingRegister.Count; a++)
        {
            CollectionRegisterPickup(m_PendingRegister[a]);
        }

        m_PendingRelease.Clear();
        m_PendingRegister.Clear();
    }

    /// <summary>
    /// Ends every handler immediately with end callbacks and UI bar hiding. Cooldowns are zeroed
    /// first so nothing keeps a handler alive.
    /// </summary>
    public void ClearPickups()
    {
        if (m_PickupList.Count > 0)
        {
            for (int a = m_PickupList.Count - 1; a >= 0; a--)
            {
                m_PickupList[a].StopCooldown();
                m_PickupList[a].Destroy(true);
                ClearPickup(m_PickupList[a]);
            }
        }

        // Resets the mask outright, whatever state the per-handler toggles left it in.
        m_PickupBits = 0;
    }

    void ClearPickup(PickupHandler lHandler)
    {
        // XOR flips the type's bit. AddPickup set it when the handler was created, so here it
        // clears it.
        m_PickupBits ^= 1 << ((int)lHandler.Pickup & 31);

        // The callback is empty or null when Finish ran without callbacks or TimeEnd already sent
        // it, so the end message is not sent twice.
        if (string.IsNullOrEmpty(lHandler.m_Callback) == false)
        {
            HugoController.Instance.BroadcastMessage(lHandler.m_Callback, false, SendMessageOptions.DontRequireReceiver);
        }

        m_PickupList.Remove(lHandler);

        OnPickupChanged(lHandler.Pickup, false);
    }

    /// <summary>
    /// Static, so the limit of 20 logged errors is shared by all instances. Once it is used up,
    /// checks still return true but log nothing.
    /// </summary>
    static int m_ErrorLogCountLimit = 20;
    /// <summary>
    /// Returns true when the pickup or its cached transform is missing. lCaller only appears in the
    /// log text.
    /// </summary>
    bool CheckForError(int lCaller, PickupBase lPickupBase)
    {
        if (lPickupBase == null)
        {
            if (m_ErrorLogCountLimit > 0)
            {
                MoonBug.LogError("Null pickup base. caller:" + lCaller);
            }
            m_ErrorLogCountLimit--;

            return true;
        }

        if (lPickupBase.m_Transform == null)
        {
            if (m_ErrorLogCountLimit > 0)
            {
                MoonBug.LogError(string.Format("Null  lPickupBase.m_Transform: {0} Caller:{1}", lPickupBase.name, lCaller));
            }
            m_ErrorLogCountLimit--;

            return true;
        }

        return false;
    }

    /// <summary>
    /// For each registered pickup this either collects it when its position is inside the
    /// collection box or applies magnet pull and coin spin and glow. Static pickups are handled
    /// before moving ones.
    /// </summary>
    void UpdateCollection()
    {
        // Squared distances avoid a square root per coin. Glow therefore fades linearly in squared
        // distance, not in distance.
        float lMinGlowDistSqr = m_MinCoinGlowDist * m_MinCoinGlowDist;
        float lMaxGlowDistSqr = m_MaxCoinGlowDistance * m_MaxCoinGlowDistance;
        float lRotAngle = 0;
        float lGlowSqrDist = 0;
        float lScaleLerp = 0;
        float lNewGlowScale = 0;
        CoinPickup lCoin = null;

        PickupBase lPickupBase;
        
        Vector3 lScale;
        Vector3 lCenter;
        Vector3 lCameraPosition;
        

        // Read once, so every pickup in this pass sees the same double-jump state.
        bool DJEnabled = false || DoubleJump;
        
        lCenter = m_PickupCollection.position;
        // The box follows the collection transform but takes its x from the player's stand
        // collision point.
        lCenter.x = HugoController.Instance.StandCollisionPoint.position.x;
        m_CollisionBounds.center = lCenter;
        m_MagnetBounds.center = m_MagnetTransform.position;
        m_DoubleJumpBounds.center = m_DoubleJumpTransform.position;

        lScale = Vector3.one;
        lCameraPosition = m_CameraTransform.position;
        // Mathf.Lerp clamps its factor, so strength stays between the min and max. Normalised
        // speed 0.5 with the defaults gives 100.
        m_MagnetStrength = Mathf.Lerp(m_MagnetStrengthMin, m_MagnetStrengthMax, HugoController.Instance.NormalisedSpeed);

        if (m_ActiveCollectionStatic.Count > 0)
        {
            for(int a = m_ActiveCollectionStatic.Count - 1; a >= 0; a--)
            {
                // Unity's overloaded bool is false for destroyed objects, so destroyed entries are
                // dropped here.
                if(!m_ActiveCollectionStatic[a])
                {
                    m_ActiveCollectionStatic.RemoveAt(a);
                    continue;
                }

                lPickupBase = m_ActiveCollectionStatic[a];

                if((lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.OnlyConsiderZ) != 0)
                {
                    // Scales the x and y extents by 100, for example 0.65 to 65, so in practice
                    // only z decides whether the pickup is collected. The extents are restored
                    // after this pickup.
                    m_CollisionBounds.extents = Vector3.Scale(m_CollisionBounds.extents, new Vector3(100.0f, 100.0f, 1.0f));
                }
                
                // IgnoredByPickup objects are never collected here, but they still get magnet and
                // spin handling.
                if ((lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup) == 0 && m_CollisionBounds.Contains(lPickupBase.m_Transform.position))
                {
                    OnPickup(lPickupBase, lPickupBase.tag, true);
                }
                else
                {
                    // Attraction only moves the object. Collection happens on a later frame once
                    // it is inside the box.
                    DoMagnet(lPickupBase, DJEnabled);

                    lCoin = lPickupBase.m_CoinPickup;
                    if(lCoin != null && (lCoin.m_BehaviourFlags & PickupBase.eBehaviour.NoCoinRotation) == 0)
                    {
                        // Each coin's angle is offset by its distance and its own offset, so a row
                        // of coins turns out of phase.
                        lRotAngle = CoinPickup.rotationSpeed * Time.time + lCoin.distance * CoinPickup.offsetFactor + lCoin.localRotOffset;
                        lCoin.coinTransform.rotation = Quaternion.Euler(0, lRotAngle, 0);

                        //Coin Glow
                        if (lCoin.glowTrans != null && lCoin.glowRenderer != null)
                        {
                            // Billboards the glow so it faces away from the camera position.
                            lCoin.glowTrans.rotation = Quaternion.LookRotation(lCoin.glowTrans.position - lCameraPosition);

                            lGlowSqrDist = Vector3.SqrMagnitude(lCoin.glowTrans.position - lCameraPosition);

                            // With min 5 and max 60, squared 25 and 3600, a coin 30 units away
                            // gives (900−25)/3575 ≈ 0.245 and a scale of about 0.5 + 0.6 × 0.755 ≈
                            // 0.95. Closer than 5 gives the full 1.1.
                            lScaleLerp = Mathf.Clamp01((lGlowSqrDist - lMinGlowDistSqr) / (lMaxGlowDistSqr - lMinGlowDistSqr));
                            // At or beyond the max distance the factor clamps to 1 and the glow
                            // renderer is switched off.
                            lCoin.glowRenderer.enabled = (lScaleLerp < 1);
                            lNewGlowScale = Mathf.Lerp(m_MinCoinGlowScale, m_MaxCoinGlowScale, 1.0f - lScaleLerp);
                            lCoin.glowTrans.localScale = lScale * lNewGlowScale;
                        }
                    }
                }

                // Reset bounds
                if ((lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.OnlyConsiderZ) != 0)
                {
                    // Restores the extents scaled above before the next pickup is tested.
                    m_CollisionBounds.extents = m_PickupCollectionSize;
                }
            }
        }

        // Moving pickups follow the same steps without the OnlyConsiderZ widening or the
        // NoCoinRotation check.
        if (m_ActiveCollection.Count > 0)
        {
            for (int a = m_ActiveCollection.Count - 1; a >= 0; a--)
            {
                if (!m_ActiveCollection[a])
                {
                    m_ActiveCollection.RemoveAt(a);
                    continue;
                }

                lPickupBase = m_ActiveCollection[a];

                if ((lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup) == 0 && m_CollisionBounds.Contains(lPickupBase.m_Transform.position))
                {
                    OnPickup(lPickupBase, lPickupBase.tag, true);
                }
                else
                {
                    DoMagnet(lPickupBase, DJEnabled);

                    lCoin = lPickupBase.m_CoinPickup;
                    if (lCoin != null)
                    {
                        lRotAngle = CoinPickup.rotationSpeed * Time.time + lCoin.distance * CoinPickup.offsetFactor + lCoin.localRotOffset;
                        lCoin.coinTransform.rotation = Quaternion.Euler(0, lRotAngle, 0);

                        //Coin Glow
                        if (lCoin.glowTrans != null && lCoin.glowRenderer != null)
                        {
                            lCoin.glowTrans.rotation = Quaternion.LookRotation(lCoin.glowTrans.position - lCameraPosition);

                            lGlowSqrDist = Vector3.SqrMagnitude(lCoin.glowTrans.position - lCameraPosition);

                            lScaleLerp = Mathf.Clamp01((lGlowSqrDist - lMinGlowDistSqr) / (lMaxGlowDistSqr - lMinGlowDistSqr));
                            lCoin.glowRenderer.enabled = (lScaleLerp < 1);
                            lNewGlowScale = Mathf.Lerp(m_MinCoinGlowScale, m_MaxCoinGlowScale, 1.0f - lScaleLerp);
                            lCoin.glowTrans.localScale = lScale * lNewGlowScale;
                        }
                    }
                }
            }
        }
    }

    //Magnet behaviour for a coin.
    void DoMagnet(PickupBase lPickupBase, bool lDoubleJump)
    {
        // Objects flagged IgnoredByMagnet are never marked for attraction by this method.
        if ((lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByMagnet) == PickupBase.eBehaviour.IgnoredByMagnet)
        {
            return;
        }
        
        //Magnet for a given time.
        if (Magnet && lPickupBase.m_CoinPickup != null && !lPickupBase.m_AttractMagnet && m_MagnetBounds.Contains(lPickupBase.m_Transform.position))
        {
            // Both attract flags latch: once set here they stay set even after the object leaves
            // the box or the pickup ends.
            lPickupBase.m_AttractMagnet = true;
        }

        //Magnet for immediately activating Double Jump.
        if (lDoubleJump && !lPickupBase.m_AttractDoubleJump && m_DoubleJumpBounds.Contains(lPickupBase.m_Transform.position))
        {
            // Double-jump pull applies to any pickup type, while the magnet above applies only to
            // coins.
            lPickupBase.m_AttractDoubleJump = true;
        }

        // Double-jump strength wins when both flags are set. Both pull toward the collection box
        // centre.
        if (lPickupBase.m_AttractDoubleJump)
        {
            lPickupBase.Attract(m_CollisionBounds.center, m_DoubleJumpStrength);
        }
        else if (lPickupBase.m_AttractMagnet)
        {
            lPickupBase.Attract(m_CollisionBounds.center, m_MagnetStrength);
        }
    }

    /// <summary>
    /// Pauses or resumes every handler, whatever its type.
    /// </summary>
    public void PausePickups(bool lPause)
    {
        if (m_PickupList.Count > 0)
        {
            for (int a = 0; a < m_PickupList.Count; a++)
            {
                m_PickupList[a].Pause(lPause);
            }
        }
    }

    /// <summary>
    /// Same first-match-by-name rule as OnPickup, returning the definition itself.
    /// </summary>
    public Pickup FindPickupFromTag(string lTag)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Name == lTag) return m_Pickups[a];
        }

        return null;
    }

    public Pickup FindPickup(ePickups lPickup)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Type == lPickup) return m_Pickups[a];
        }

        return null;
    }

    /// <summary>
    /// Fills m_Upgrades on first use. lPickup must be below 22, the array size.
    /// </summary>
    public int GetPickupUpgrade(ePickups lPickup)
    {
        if (m_Upgrades == null || m_Upgrades.Length == 0)
        {
            PreparePickups();
        }

        return m_Upgrades[(int)lPickup];
    }

    public float GetUpgradedDuration(Pickup lPickup)
    {
		// Base duration plus upgrade level times per-level extra, scaled by the outfit power for
		// this type.
		return lPickup.m_Duration + GetPickupUpgrade(lPickup.m_Type) * lPickup.m_UpgradeDuration * OutfitPowerManager.Instance.PickupPower(lPickup.m_Type);

    }

    public float GetUpgradedDuration(ePickups lPickup)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Type == lPickup) return GetUpgradedDuration(m_Pickups[a]);
        }

        // −1 means no definition of that type exists.
        return -1;
    }

    public Pickup GetPickup(ePickups lPickup)
    {
        for (int a = 0; a < m_Pickups.Length; a++)
        {
            if (m_Pickups[a].m_Type == lPickup) return m_Pickups[a];
        }

        return null;
    }
    #endregion

    #region PickupHandling
    
    /// <summary>
    /// Creates a handler for a new type or refreshes the existing one. Both paths send
    /// "PickupCallback_&lt;type&gt;" with true to the player, unless the type is None.
    /// </summary>
    PickupHandler AddPickup(ePickups lPickupType, PickupBase lPickupBase, float lTime, bool lAddTime, float lCooldown)
    {
        PickupHandler lPickupHandler = null;

        if (m_PickupList.Count > 0)
        {
            for (int a = 0; a < m_PickupList.Count; a++)
            {
                if (m_PickupList[a].Pickup == lPickupType)
                {
                    lPickupHandler = m_PickupList[a];
                    break;
                }
            }
        }

        // OnPickup may already have set this bit. OR-ing it again is harmless.
        if (lPickupHandler == null)
        {
            // flag this pickup as active
            m_PickupBits |= (1 << ((int)lPickupType & 31));

            lPickupHandler = new PickupHandler(lPickupType, lPickupBase, lTime, lCooldown);
            m_PickupList.Add(lPickupHandler);
        }
        else if (lAddTime)
        {
            // AddTime extends the remaining time, while Reset restarts the timer at lTime.
            lPickupHandler.AddTime(lTime);
        }
        else
        {
            lPickupHandler.Reset(lTime);
        }
        
        //Send the Pickup event?
        if (lPickupType != ePickups.None)
        {
            HugoController.Instance.BroadcastMessage("PickupCallback_" + lPickupType.ToString(), true, SendMessageOptions.DontRequireReceiver);
        }

        return lPickupHandler;
    }

    /// <summary>
    /// Shortens the timer to half a frame so the next unpaused Update normally reaches zero. The
    /// pickup then ends through TimeEnd, with its callbacks and cooldown, instead of being removed
    /// here.
    /// </summary>
    public void EndPickup(ePickups lPickupType)
    {
        if (m_PickupList.Count > 0)
        {
            for (int a = m_PickupList.Count - 1; a >= 0; a--)
            {
                if (m_PickupList[a].Pickup == lPickupType)
                {
                    PickupHandler lPickupHandler = m_PickupList[a];
                    if(lPickupHandler != null)
                    {
                        lPickupHandler.End();
                        return;
                    }
                }
            }
        }
    }

    public PickupHandler GetActivePickupHandler(ePickups lPickupType)
    {
        for(int a = 0; a < m_PickupList.Count; ++a)
        {
            if(m_PickupList[a].Pickup == lPickupType)
            {
                return m_PickupList[a];
            }
        }

        return null;
    }

    /// <summary>
    /// There is at most one handler per type, so the loop stops at the first match.
    /// </summary>
    public void PausePickup(ePickups lPickupType, bool lPaused)
    {
        if (m_PickupList.Count > 0)
        {
            for (int a = m_PickupList.Count - 1; a >= 0; a--)
            {
                if (m_PickupList[a].Pickup == lPickupType)
                {
                    m_PickupList[a].Pause(lPaused);

                    break;
                }
            }
        }
    }

    internal bool PickupPaused(ePickups lPickupType)
    {
        if (m_PickupList.Count > 0)
        {
            for (int a = m_PickupList.Count - 1; a >= 0; a--)
            {
                if (m_PickupList[a].Pickup == lPickupType)
                {
                    return (m_PickupList[a].IsPaused());
                }
            }
        }

        return false;
    }

    public bool IsCoinPickup(string tag)
    {
        // A prefix test, so any tag that starts with "Pickup_Coin" counts, including the
        // multiplier and coin-jump tags.
        return tag.StartsWith("Pickup_Coin");
    }

    /// <summary>
    /// Reads each type's saved "Upgrade_&lt;type&gt;" level into m_Upgrades. Outside play mode no
    /// settings are read, so every level is 0.
    /// </summary>
    public void PreparePickups()
    {
        m_Upgrades = new ObscuredInt[22];

        int lUpgradeValue = 0;
        // Walks every enum value from None up to 21, which matches the 22 delegate and upgrade
        // slots.
        for (ePickups lPickup = ePickups.None; (int)lPickup < 22; lPickup += 1)
        {
            if (Application.isPlaying)
                User.Instance.GetSetting(string.Format("Upgrade_{0}", lPickup.ToString()), out lUpgradeValue);

            m_Upgrades[(int)lPickup] = lUpgradeValue;
        }
    }
    #endregion Pickup Handling

    #region Private Methods
    /// <summary>
    /// True only when the type's bit is set and its handler is not paused. The bit is set only
    /// while a handler is in the list, so the lookup finds one.
    /// </summary>
    bool PickupActive(ePickups lType)
    {
        bool lActive = (m_PickupBits & (1 << (int)lType)) != 0;
        if(lActive)
        {
            PickupHandler lHandler = GetActivePickupHandler(lType);
            return !lHandler.Paused;
        }
        return lActive;
    }
    #endregion

    #region Coin Events
    public IEnumerator<CoinPickup> GetActiveCoinEnumerator()
    {
        return m_ActiveCoins.GetEnumerator();
    }

    /// <summary>
    /// Subscribed in Start to CoinMultiplier changes. It records the state and swaps the model on
    /// every registered coin.
    /// </summary>
    public void OnCoinMultiplierPickupChanged(ePickups lPickup, bool lMultiplier)
    {
        m_IsCoinMultiplierActive = lMultiplier;
        if(lMultiplier)
        {
            for(int a = 0; a < m_ActiveCoins.Count; ++a)
            {
                m_ActiveCoins[a].SetCoinMultiplierModel(true);
            }
        }
        else
        {
            for (int a = 0; a < m_ActiveCoins.Count; ++a)
            {
                m_ActiveCoins[a].SetCoinMultiplierModel(false);
            }
        }
    }

    public void RegisterCoin(CoinPickup lCoin)
    {
        m_ActiveCoins.Add(lCoin);
        if(OnCoinRegistered != null)
        {
            OnCoinRegistered(lCoin);
        }

        // Gives a coin spawned mid-multiplier the current model straight away.
        lCoin.SetCoinMultiplierModel(m_IsCoinMultiplierActive);
    }

    public void DeregisterCoin(CoinPickup lCoin)
    {
        m_ActiveCoins.Remove(lCoin);
        if (OnCoinDeregistered != null)
        {
            OnCoinDeregistered(lCoin);
        }
    }

    #endregion

    #region Pickup Events
    /// <summary>
    /// Moving pickups go to m_ActiveCollection and static ones to m_ActiveCollectionStatic. During
    /// an update the call is queued instead.
    /// </summary>
    public void CollectionRegisterPickup(PickupBase lPickupBase)
    {
        if(m_IsUpdatingPickups)
        {
            m_PendingRegister.Add(lPickupBase);
            return;
        }

        if(!lPickupBase.InternalStatic)
        {
            m_ActiveCollection.Insert(0, lPickupBase);
        }
        else
        {
            m_ActiveCollectionStatic.Insert(0, lPickupBase);
        }
    }

    /// <summary>
    /// Same list choice as registration. InternalStatic must not change between register and
    /// release, or the remove looks in the wrong list.
    /// </summary>
    public void CollectionReleasePickup(PickupBase lPickupBase)
    {
        if (m_IsUpdatingPickups)
        {
            m_PendingRelease.Add(lPickupBase);
            return;
        }

        if(!lPickupBase.InternalStatic)
        {
            m_ActiveCollection.Remove(lPickupBase);
        }
        else
        {
            m_ActiveCollectionStatic.Remove(lPickupBase);
        }
    }
    #endregion

    /// <summary>
    /// Draws the three boxes at their last computed centres. Extents are half-sizes, hence the
    /// doubling.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(m_CollisionBounds.center, m_CollisionBounds.extents * 2);
        Gizmos.DrawWireCube(m_MagnetBounds.center, m_MagnetBounds.extents * 2);
        Gizmos.DrawWireCube(m_DoubleJumpBounds.center, m_DoubleJumpBounds.extents * 2);
    }

    #region Class PickupHandler
    /// <summary>
    /// Tracks one timed pickup: its countdown, optional cooldown, UI bar, sounds, looping effect
    /// and end or flash broadcasts. UpdatePickups removes it once Update returns false.
    /// </summary>
    [System.Serializable]
    public class PickupHandler
    {
        public AudioSource m_SoundEffect = null;
        public AudioPoolClip m_LoopigSound = null;
        public ParticleSystem m_EffectLooping = null;
        /// <summary>
        /// Message sent with false when the pickup ends. It is set to null once sent, or when
        /// ending without callbacks.
        /// </summary>
        public string m_Callback = string.Empty;
        /// <summary>
        /// Set only for Invincibility. Broadcast whenever the flash curve's rounded value changes.
        /// </summary>
        public string m_FlashCallback = string.Empty;
        /// <summary>
        /// Baseline volume that fades down during the last second.
        /// </summary>
        float m_Volume = 1f;

        ePickups m_Pickup;
        float m_TimeLeft;
        float m_MaxTime;
        /// <summary>
        /// Reciprocal of the max time, so the bar's progress is one multiply, for example 6 seconds
        /// left of 15 gives 0.4.
        /// </summary>
        float m_OOMaxTime;
        PickupBar m_PickupBar;
        bool m_Paused;
        PickupBase m_ParentObject;
        /// <summary>
        /// Seconds the handler stays in the list after its time runs out. While it counts down, the
        /// type's bit remains set.
        /// </summary>
        float m_Cooldown;

        bool m_Flash = false;

        internal PickupHandler(ePickups lPickup, PickupBase lPickupBase, float lTime, float lCooldown)
        {            
            m_Cooldown = lCooldown;

            m_MaxTime = m_TimeLeft = lTime;
            m_OOMaxTime = 1f / lTime;

            m_Pickup = lPickup;

            m_ParentObject = lPickupBase;

            // BoostStart gets no UI bar. Every other type creates one sized to lTime.
            if(lPickup != ePickups.BoostStart)
            {
                m_PickupBar = UI.Instance.CreatePickupBar(m_Pickup, lTime);
            }

            if (m_Pickup != ePickups.None)
            {
                m_Callback = "PickupCallback_" + m_Pickup.ToString();
            }

            if(m_Pickup == ePickups.Invincibility)
            {
                m_FlashCallback = "PickupFlash_" + m_Pickup.ToString();
            }
        }

        #region Properties
        public ePickups Pickup { get { return m_Pickup; } }
        public float Duration { get { return m_MaxTime; } }
        public float TimeLeft { get { return m_TimeLeft; } }
        public bool Paused { get { return m_Paused; } }
        public PickupBase ParentObject { get { return m_ParentObject; } }
        public AudioSource SoundEffect 
        { 
            set
            {
                m_SoundEffect = value;
                m_Volume = m_SoundEffect.volume;
            }
        }
        #endregion

        #region Pickup Handling
        /// <summary>
        /// Returns false when the handler should be removed, either when time ends without cooldown
        /// or when the cooldown finishes. It returns true while counting down, cooling down, or
        /// idle with no cooldown left.
        /// </summary>
        internal bool Update()
        {
            if (m_TimeLeft > 0f)
            {
                // When the one-shot pickup sound stops, the same AudioSource switches to the loop
                // clip. m_LoopigSound is cleared so this happens once.
                if (m_LoopigSound != null && m_SoundEffect != null && !m_SoundEffect.isPlaying)
                {
                    m_SoundEffect.pitch = 1f; ;
                    m_SoundEffect.loop = true;
                    m_SoundEffect.volume = m_Volume = m_LoopigSound.m_Volume;
                    m_SoundEffect.clip = m_LoopigSound.m_Clip;
                    m_SoundEffect.Play();

                    m_LoopigSound = null;
                }

                if(!m_Paused)
                {
                    // Paused handlers keep their time, but the sound fade and bar update below
                    // still run.
                    m_TimeLeft -= Time.deltaTime;
                    if (string.IsNullOrEmpty(m_FlashCallback) == false)
                    {
                        // The curve is read at the remaining seconds and rounded, so 1 means flash
                        // on. The message is sent only when the state changes.
                        bool lFlash = Mathf.RoundToInt(PickupManager.Instance.m_FlashCurve.Evaluate(m_TimeLeft)) == 1;
                        if (m_Flash != lFlash)
                        {
                            m_Flash = lFlash;
                            HugoController.Instance.BroadcastMessage(m_FlashCallback, m_Flash, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }

                //Pickup GUI.
                if (m_PickupBar != null)
                {
                    m_PickupBar.progress = m_OOMaxTime * (m_TimeLeft);
                }

                if (m_SoundEffect != null)
                {
                    // In the final second volume falls by one per second. Scaling by timeScale
                    // silences the sound while game time is stopped.
                    if(m_TimeLeft <= 1f)
                    {
                        m_Volume -= Time.deltaTime;
                    }
                    m_SoundEffect.volume = m_Volume * Time.timeScale;
                }

                // Time just ran out. TimeEnd decides between starting the cooldown and finishing
                // now.
                if (m_TimeLeft <= 0)
                {
                   return TimeEnd();
                }
            }
            else if (m_Cooldown > 0f)
            {
                // Cooldown only ticks once the timer has reached zero. When it ends the handler is
                // destroyed without sending its callback, since TimeEnd already sent it.
                m_Cooldown -= Time.deltaTime;
                if (m_Cooldown <= 0f)
                {
                    Destroy(false);

                    return false;
                }
            }

           return true;
        }

        /// <summary>
        /// With false the end callback is dropped so ClearPickup will not broadcast it. Sound and
        /// looping effect are stopped either way.
        /// </summary>
        internal void Finish(bool lPlayCallback)
        {
            if (!lPlayCallback)
            {
                m_Callback = null;
            }

            if (m_SoundEffect != null)
            {
                m_SoundEffect.Stop();
            }

            if(m_EffectLooping != null)
            {
                m_EffectLooping.Stop();
            }
        }

        public void Destroy(bool lPlayCallback)
        {
            Finish(lPlayCallback);

            if (m_PickupBar != null)
            {
                // Plays the bar's slide-in tween backwards to hide it. The HUD is notified when
                // the tween finishes.
                TweenPosition lTweener = m_PickupBar.tweenPosition;
                lTweener.AddOnFinished(UI.Instance.GetHUDEndlessPage.PickupBarOutComplete);
                lTweener.PlayReverse();
                lTweener.ResetToBeginning();
            }
        }

        /// <summary>
        /// With cooldown it ends the effects, sends the end callback now, fades the bar and keeps
        /// the handler. Without cooldown it destroys and returns false so the manager removes it,
        /// and ClearPickup then sends the callback.
        /// </summary>
        bool TimeEnd()
        {
            if(m_Cooldown > 0f)
            {
                m_TimeLeft = 0f;
                Finish(true);
                HugoController.Instance.BroadcastMessage(m_Callback, false, SendMessageOptions.DontRequireReceiver);
                // Cleared so ClearPickup does not send the end message again when the cooldown
                // expires.
                m_Callback = null;
                if(m_PickupBar != null) 
                {
                    m_PickupBar.progress = 0f;

                    m_PickupBar.tweenAlpha.PlayForward();
                }
            }
            else
            {
                Destroy(true);
                return false;
            }

            return true;
        }

        public void End()
        {
            // Half a frame's delta, so the next unpaused tick normally takes the timer to zero or
            // below.
            m_TimeLeft = Time.deltaTime / 2f;
        }

        /// <summary>
        /// Restarts at lTime and rescales the bar, but m_MaxTime and so Duration keep their old
        /// value.
        /// </summary>
        internal void Reset(float lTime)
        {
            m_TimeLeft = lTime;
            m_OOMaxTime = 1f / lTime;
        }

        internal void AddTime(float lAddedTime)
        {
            m_TimeLeft += lAddedTime;

            // Raises the max when the new total exceeds it, keeping bar progress at most 1. For
            // example max 10 with 4 left plus 10 gives 14, a new max of 14 and progress 1.
            if (m_TimeLeft > m_MaxTime)
            {
                m_MaxTime = m_TimeLeft;
                m_OOMaxTime = 1f / m_MaxTime;
            }
        }

        /// <summary>
        /// Pausing pauses the sound, stops the looping effect and forces the flash off. Resuming
        /// plays both again.
        /// </summary>
        internal void Pause(bool lPause)
        {
            m_Paused = lPause;
            if (lPause)
            {
                if (m_SoundEffect != null && m_SoundEffect.isPlaying)
                {
                    m_SoundEffect.Pause();
                }

                if(m_EffectLooping != null)
                {
                    m_EffectLooping.Stop();
                }

                if (string.IsNullOrEmpty(m_FlashCallback) == false)
                {
                    m_Flash = false;
                    HugoController.Instance.BroadcastMessage(m_FlashCallback, m_Flash, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (m_SoundEffect != null)
                {
                    m_SoundEffect.Play();
                }

                if(m_EffectLooping != null)
                {
                    m_EffectLooping.Play();
                }
            }
        }

        internal bool IsPaused()
        {
            return m_Paused;
        }
        #endregion

        #region Public Extra Time Methods
        //Given percentage of maxTime
        public void ExtraTime(float lPercent)
        {
            // For example max 10, 3 left and 0.5 gives 8. With 7 left the result is capped at 10.
            m_TimeLeft += lPercent * m_MaxTime;
            if (m_TimeLeft > m_MaxTime)
            {
                m_TimeLeft = m_MaxTime;
            }
        }

        /// <summary>
        /// With no cooldown left, the handler is removed as soon as its time reaches zero.
        /// </summary>
        public void StopCooldown()
        {
            m_Cooldown = 0f;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// One entry per coin-jump upgrade level, indexed by that level in the coin-jump lookups.
    /// </summary>
    [System.Serializable]
    public class CoinJumpUpgrade
    {
        public CoinJumpPickup[] m_Pickups;
    }

    [System.Serializable]
    public class CoinJumpPickup
    {
        /// <summary>
        /// Resource path of the prefab to spawn, limited to the given folder and extension.
        /// </summary>
        [ResourceMan.ResManAsset("Prefabs/Models/Pickups", ".prefab")]
        public string m_PickupPath;
        /// <summary>
        /// Relative share of the jump path. An entry with weight 0 or less is never picked.
        /// </summary>
        public int m_PickupWeight;
    }
}
