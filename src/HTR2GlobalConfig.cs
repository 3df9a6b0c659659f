/*
 * Turns the remote config dictionary held by the base class into typed game data: earn-coins links
 * and waterfall entries, score progress levels, Facebook sign-in rewards, mystery box prize
 * tables, message data and a free video limit. A scene singleton keeps the first instance alive
 * across scene loads. The two earn-coins arrays are built on first read and cached until the
 * dictionary is replaced, because the ConfigKeyValues setter clears both caches. Missing keys give
 * null, an empty collection or zero, usually with a logged message. Malformed entries generally
 * throw from casts and conversions; the exception is an unknown mystery box type in score levels,
 * which falls back to Tier0.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class HTR2GlobalConfig : FuzzNetGlobalConfig<HTR2GlobalConfig> {
	/// <summary>
	/// Non-serialized, so this list comes from code rather than from saved scene data.
	/// </summary>
	[System.NonSerialized]
	public string[] DailyWordFallbacks = {
		"Hugo",
		"Troll",
		"Star",
		"Witch",
		"Race",
        "Lava",
		"Rock",
		"Kart",
		"Kart",
		"Kart",
		"Croco",
		"Chest",
		"Coin",
		"Gems",
		"Boost",
		"Spring",
		"Wings",
		"Secret",
		"Crash",
		"Train",
		"Speed",
		"Maze",
		"Mile",
		"Stone",
		"Game",
		"Happy",
		"Monkey",
		"Safari",
		"Acorn",
		"Mirror",
		"Crush",
		"Flower",
		"Flush",
		"Rit",
		"Rat",
		"Rut",
		"Toucan",
		"Music",
		"Candy"
	};

    /// <summary>
    /// Caches for EarnCoinsLinks and EarnCoinsWaterfall; null means not built yet.
    /// </summary>
    ShopBase.EarnCoinsData[] _EarnCoinsLinksCache = null;
    ShopBase.EarnCoinsWaterfall[] _EarnCoinsWaterfallCache = null;

    #region Singleton
    static HTR2GlobalConfig m_Instance = null;
    public static HTR2GlobalConfig Instance { get { return m_Instance; } }

    /// <summary>
    /// A second instance logs a warning and returns without taking over. The first instance stays
    /// registered and survives scene loads.
    /// </summary>
    public virtual void Awake()
    {
        if (null != m_Instance)
        {
            if (this != m_Instance)
            {
                Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
                return;
            }
        }
        
        m_Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    #endregion

	protected override Dictionary<string, object> ConfigKeyValues {
		get {
			return base.ConfigKeyValues;
		}
		// Replacing the dictionary drops both caches, so the next read parses the new values.
		set {
			base.ConfigKeyValues = value;
            ClearCache();
		}
	}
	/// <summary>
	/// Returns null when there is no config or no such key, and otherwise the value converted to
	/// bool.
	/// </summary>
	public bool? EarnCoinsEnabled {						
		get {
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsEnabled")) {
                return Convert.ToBoolean(ConfigKeyValues["EarnCoinsEnabled"]);
			} else {
				Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsEnabled");
			}
			return null;
		}
	}
	public ShopBase.EarnCoinsData[] EarnCoinsLinks{
		get {
            // Once built, the array is returned unchanged until ClearCache runs. A missing key is
            // not cached, so every such read logs again.
            if (_EarnCoinsLinksCache != null)
                return _EarnCoinsLinksCache;

			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsLinks")) {
				object[] cpkvs = ConfigKeyValues.GetValueOrDefault<List<object>>("EarnCoinsLinks").SafelyToArray<object>();
				ShopBase.EarnCoinsData[] returnValue =new ShopBase.EarnCoinsData[cpkvs.Length];		
				for (int i = 0; i < cpkvs.Length; i++) {
					ShopBase.EarnCoinsData earnCoinsPair = new ShopBase.EarnCoinsData();
					// Each entry must be a dictionary. "reward" and "rewardIsCoins" are read
					// through the indexer, so an entry lacking either throws KeyNotFoundException.
					Dictionary<string, object> earnCoinsKVPs = (Dictionary<string, object>)cpkvs[i];
					earnCoinsPair.localisationID = earnCoinsKVPs.GetValueOrDefault<string>("localisationID");
					earnCoinsPair.reward= Convert.ToInt32(earnCoinsKVPs["reward"]);
					earnCoinsPair.url= earnCoinsKVPs.GetValueOrDefault<string>("url");
					
					bool rewardIsCoins = Convert.ToBoolean(earnCoinsKVPs["rewardIsCoins"]);
					// A false flag maps to gems, so rewardIsCoins false gives ERewardType.Gems.
					earnCoinsPair.rewardType = rewardIsCoins ? ShopBase.EarnCoinsData.ERewardType.Coins : ShopBase.EarnCoinsData.ERewardType.Gems;
					
					returnValue[i]=earnCoinsPair;
				}
                _EarnCoinsLinksCache = returnValue;
                return returnValue;
			} else {
				Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsLinks");
			}
			return null;
		}
	}

    protected override void OnConfigKeyValuesUpdated()
    {
        base.OnConfigKeyValuesUpdated();
    }


    [System.Serializable]
    public class ScoreProgressLevel
    {
        public int targetPoints = 0;
        public MysteryBox.EMysteryBoxType mysteryBoxType = MysteryBox.EMysteryBoxType.Tier0;
    }

    /// <summary>
    /// Builds one level per config entry, in config order. The mysteryBoxType string is parsed
    /// case-sensitively, and a parse failure falls back to Tier0 with an error log.
    /// </summary>
    public ScoreProgressLevel[] GetScoreProgressLevels()
    {
        object[] ppkvs = ConfigKeyValues.GetValueOrDefault<List<object>>("ScoreProgressLevels").SafelyToArray<object>();
        if (ppkvs != null)
        {
            List<ScoreProgressLevel> levels = new List<ScoreProgressLevel>();
            for (int i = 0; i < ppkvs.Length; i++)
            {
                ScoreProgressLevel level = new ScoreProgressLevel();
                Dictionary<string, object> rewardConfig = (Dictionary<string, object>)ppkvs[i];
                level.targetPoints = Convert.ToInt32(rewardConfig.GetValueOrDefault<long>("targetPoints"));
                string boxTypeString = rewardConfig.GetValueOrDefault<string>("mysteryBoxType");
                try
                {
                    level.mysteryBoxType = (MysteryBox.EMysteryBoxType)Enum.Parse(typeof(MysteryBox.EMysteryBoxType), boxTypeString);
                }
                catch(Exception e)
                {
                    level.mysteryBoxType = MysteryBox.EMysteryBoxType.Tier0;
                    Debug.LogError(string.Format("Could not parse mysteryBoxType: {0} with exception: {1} defaulting to: {2}", boxTypeString, e.Message, level.mysteryBoxType.ToString()));
                }
                levels.Add(level);
            }
            return levels.ToArray();
        }
        return null;        
    }

    public ShopBase.EarnCoinsWaterfall[] EarnCoinsWaterfall
    {
        get
        {
            if (_EarnCoinsWaterfallCache != null)
                return _EarnCoinsWaterfallCache;

            if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsWaterfall"))
            {
                object[] cpkvs = ConfigKeyValues.GetValueOrDefault<List<object>>("EarnCoinsWaterfall").SafelyToArray<object>();
                ShopBase.EarnCoinsWaterfall[] returnValue = new ShopBase.EarnCoinsWaterfall[cpkvs.Length];
                for (int i = 0; i < cpkvs.Length; i++)
                {
                    ShopBase.EarnCoinsWaterfall wf = new ShopBase.EarnCoinsWaterfall();
                    Dictionary<string, object> wfKVPs = (Dictionary<string, object>)cpkvs[i];
                    wf.localisationID = wfKVPs.GetValueOrDefault<string>("localisationID");
                    wf.reward = Convert.ToInt32(wfKVPs["reward"]);
                    // Unlike EarnCoinsLinks, the reward type stays a string here. "reward" and
                    // "rechargeTime" are required keys converted to int.
                    wf.rewardType = wfKVPs.GetValueOrDefault<string>("rewardType");
                    wf.rechargeTime = Convert.ToInt32(wfKVPs["rechargeTime"]);
                    wf.uniqueID = wfKVPs.GetValueOrDefault<string>("uniqueID");

                    returnValue[i] = wf;
                }
                _EarnCoinsWaterfallCache = returnValue;
                return returnValue;
            }
            else
            {
                Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsWaterfall");
            }
            return null;
        }
    }


    /// <summary>
    /// Called from the ConfigKeyValues setter. After it, the next read of either earn-coins
    /// property rebuilds its array.
    /// </summary>
    public void ClearCache()
    {
        _EarnCoinsLinksCache = null;
        _EarnCoinsWaterfallCache = null;
    }


	/// <summary>
	/// Returns null when the key is missing or holds something other than a dictionary.
	/// </summary>
	public Dictionary<string, object> MessageManagementData {
		get {
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MessageManagement")) {
				return ConfigKeyValues["MessageManagement"] as Dictionary<string, object>;
			} 
			return null;
		}
	}

	/// <summary>
	/// Reward type names are parsed ignoring case, and an unknown name throws. A missing key logs
	/// an error and gives an empty array.
	/// </summary>
	public FacebookReward.FacebookSigninRewards[] FacebookRewards() {
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("FacebookRewards")) {
			List<object> facebookRewards = (List<object>)ConfigKeyValues["FacebookRewards"]; 
            List<FacebookReward.FacebookSigninRewards> rewrds = new List<FacebookReward.FacebookSigninRewards>();
			FacebookReward.FacebookSigninRewards fsr = null;
			for (int i = 0; i < facebookRewards.Count; i++) {
				fsr = new FacebookReward.FacebookSigninRewards();
				fsr.quantity = Convert.ToInt32(((Dictionary<string, object>)facebookRewards[i])["quantity"]);
                fsr.rewardType = (FacebookReward.ERewardType)Enum.Parse(typeof(FacebookReward.ERewardType), (string)((Dictionary<string, object>)facebookRewards[i])["rewardType"], true);
				rewrds.Add(fsr);
			}
			return rewrds.ToArray();
		} else {
			Debug.LogError("Expected to get FacebookRewards from ConfigKeyValues");
			return new FacebookReward.FacebookSigninRewards[]{};
		}


	}



    #region MysteryBox

    /// <summary>
    /// Looks for one list per enum name under "MysteryBox_" plus that name, for example
    /// "MysteryBox_Tier0". Names with no key or a non-list value are skipped, so the result may
    /// hold fewer boxes than the enum has.
    /// </summary>
    public List<MysteryBox.BoxData> GetMysteryBoxRewards()
    {
        List<MysteryBox.BoxData> returnValue = new List<MysteryBox.BoxData>();
        if (ConfigKeyValues != null)
        {
            string[] names = Enum.GetNames(typeof(MysteryBox.EMysteryBoxType));

            for (int i = 0; i < names.Length; i++)
            {
                object obj;
                if (ConfigKeyValues.TryGetValue("MysteryBox_" + names[i], out obj))
                {
                    List<object> boxRows;
                    if ((boxRows = obj as List<object>) != null)
                    {
                        MysteryBox.BoxData boxData = new MysteryBox.BoxData();
                        // The type comes from the name's position i, which matches the name only
                        // while the enum values run 0, 1, 2 in declaration order.
                        boxData.type = (MysteryBox.EMysteryBoxType)i;
                        boxData.prizes = new List<MysteryBox.PrizeData>();
                        for (int j = 0; j < boxRows.Count; j++)
                        {
                            Dictionary<string, object> prizeConfig = (Dictionary<string, object>)boxRows[j];

                            MysteryBox.PrizeData prizeData = new MysteryBox.PrizeData();
                            prizeData.localisedName = (string)prizeConfig["id"];
                            prizeData.quantityMax = Convert.ToInt32(prizeConfig["quantityMax"]);
                            prizeData.quantityMin = Convert.ToInt32(prizeConfig["quantityMin"]);
                            // "probability" becomes a float weight, and the box normalises the
                            // weights once all its prizes are added.
                            prizeData.probabilityWeight = (float)Convert.ToDouble(prizeConfig["probability"]);
                            boxData.prizes.Add(prizeData);
                        }
                        boxData.NormaliseProbabilityWeightings();
                        returnValue.Add(boxData);
                    }                    
                }
            }
        }

        return returnValue;

    }

    #endregion


    /// <summary>
    /// Returns 0 when the config or the key is missing.
    /// </summary>
    public int MaxFreeVideos()
    {
        if ((ConfigKeyValues != null) && (ConfigKeyValues.ContainsKey("MaxFreeVideos")))
        {
            return Convert.ToInt32(ConfigKeyValues["MaxFreeVideos"]);
        }
        return 0;
    }
}
