/*
 * Defines mystery box prize tables and picks and pays out prizes from them. BoxData and PrizeData
 * hold the server-supplied prize weights and quantity ranges. MysteryBoxManager keeps a copy of
 * the tables, refreshed from HTR2GlobalConfig after updates while in the main menu and again
 * before each draw. RandomPrize chooses the box by type, a weighted prize, a quantity and the
 * matching UI data, and RewardPrize pays the result according to its localised name. The daily
 * video ad methods count views per UTC day in User settings and decide between a gem reward and a
 * mystery box.
 */
using System;

using EvneDor;

using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace MysteryBox
{
    /*
     * Edit via server data (uses settings provider)
     */
    [Serializable]
    public class BoxUIData
    {
        [TooltipAttribute("Exists in scene, turned on/off. Usually stored as a child of CutsceneManager")]
        public GameObject box3dModel;
        public Texture2D texture;

    }

    [Serializable]
    public class PrizeUIData
    {
        [UILocalisationAttribute("MysteryBox_")]
        public string localisedName;

        public string atlasSprite;

        [TooltipAttribute("Prefab instantiated into scene")]
        public GameObject rewardModelPrefab;
    }

    /*
     * Used to remember what prize we're up for (i.e it's a static container)
     * - Also isn't "Static" in the C# class sense; without more information the prize could be used
     *   on any tier of box, or boss-box or regular-box, for that matter.
     */
    public class PrizeInstance
    {
        /// <summary>
        /// Only Boss and Default are handled by GetBoxUIData; any other style returns no box UI
        /// data.
        /// </summary>
        public EMysteryBoxStyle style;

        public BoxData boxData;
        public PrizeData prizeData;
        public PrizeUIData prizeUIData;
        public BoxUIData boxUIData;
        /// <summary>
        /// Set from PrizeData.RandomQuantity when the prize is drawn, and used as the amount
        /// granted by RewardPrize.
        /// </summary>
        public int quantity;
    }

    /*
     * Edit via server data (uses settings provider)
     */
    [Serializable]
    public class PrizeData
    {
        [UILocalisationAttribute("MysteryBox_")]
        public String localisedName;

        /*
         * This is a relative weighting against other data
         */
        public float probabilityWeight;

        public int quantityMin;
        public int quantityMax;

        public Int32 RandomQuantity()
        {
            // Unity's integer Random.Range excludes its upper bound. For example, a minimum of 1
            // and a maximum of 3 gives 1 or 2.
            return Random.Range(quantityMin,quantityMax);
        }
    }

    /*
     * Edit via server. (uses settings provider)
     */
    [Serializable]
    public class BoxData
    {
        public EMysteryBoxType type;

        public System.Collections.Generic.List<PrizeData> prizes;


        /// <summary>
        /// Adds up the weights of every prize. Both normalising and drawing depend on this sum.
        /// </summary>
        public float GetTotalWeighting()
        {
            float lTotalWeight = 0;

            for (int i = 0; i < prizes.Count; i++)
            {
                lTotalWeight += prizes[i].probabilityWeight;
            }

            return lTotalWeight;
        }

        /// <summary>
        /// Divides each weight by the total so that the weights add up to 1. This step is skipped
        /// when the total is zero or already exactly 1.
        /// </summary>
        public void NormaliseProbabilityWeightings()
        {
            float lTotalWeight = GetTotalWeighting();

            // Every prize has to be weighted equally to normalise
            if (lTotalWeight > 0 && lTotalWeight != 1)
            {
                for (int p = 0; p < prizes.Count; p++)
                {
                    prizes[p].probabilityWeight /= lTotalWeight;
                }
            }
        }


        /*
         * Supports probability weightings and does no data checking.
         */
        public PrizeData RandomPrize()
        {
            // Picks a point within the total weight and returns the first prize whose running
            // weight passes it. For example, with weights 1 and 3 the total is 4, and a pick of
            // 2.5 fails the first test (1 > 2.5) but passes the second (4 > 2.5), so the second
            // prize is chosen. If no prize passes, the result is null.
            float lTotalWeight = GetTotalWeighting();
            float lPickedWeight = Random.Range(0f, lTotalWeight);

            float lPreviousWeights = 0;

            for (int i = 0; i < prizes.Count; i++)
            {
                if (lPreviousWeights + prizes[i].probabilityWeight > lPickedWeight)
                {
                    return prizes[i];
                }
                lPreviousWeights += prizes[i].probabilityWeight;
            }

            return null;
        }
    }

    /// <summary>
    /// Keeps the prize UI set up in the inspector together with the box tables loaded from global
    /// config, and turns them into prize instances and payouts.
    /// </summary>
    public class MysteryBoxManager : SingletonMonoBehaviour<MysteryBoxManager>
    {
        /*
         * UI/ rewards are determined by prize name. 
         */
        [SerializeField]
        [Header("-= UI Prize Data =-")]
        PrizeUIData[] m_UIPrizeData;

        [SerializeField]
        [Header("-= UI Box Data =-")]
        BoxUIData m_UIBoxDataBoss;
        [SerializeField]
        [FormerlySerializedAs("m_UIBoxDataTiers")]
        BoxUIData[] m_UIBoxDataDefaultTiers;


        [Header("-= Debug - Downloaded from server =-")]
        [SerializeField]
        System.Collections.Generic.List<BoxData> m_boxData;


        private bool RewardBoxEnabled
        {
            // The reward box is only offered when the configured number of free videos is above
            // zero.
            get { return RewardBoxMax > 0; }
        }

        public Int32 RewardBoxMax
        {
            get { return HTR2GlobalConfig.Instance.MaxFreeVideos(); }
        }

        /// <summary>
        /// Set at Start and whenever global config values update. Update clears it by reloading the
        /// box data.
        /// </summary>
        bool m_DataUpdatePending;

        void Start()
        {
            // Initialise the box; the data might have been fetched before this components Awake is called.
            m_DataUpdatePending = true;


            // When data updates again update our box data local copy
            HTR2GlobalConfig.Instance.OnValuesUpdated += () =>
            {
                m_DataUpdatePending = true;
            };

            // Warns when the number of box tiers and the number of default-tier UI entries differ.
            // GetBoxUIData then falls back to the last entry for any tier that has no UI entry.
            if (Enum.GetNames(typeof(EMysteryBoxType)).Length != m_UIBoxDataDefaultTiers.Length)
            {
                Debug.LogError("[MysteryBoxMgr] Mismatch between number of tiers and UI data.", this.gameObject);
            }
        }

        void Update()
        {
            // Only update the data while in the main menu.
            if (GameController.Instance.state == GameController.State.MainMenu && m_DataUpdatePending)
            {
                UpdateFromGlobalConfig();
            }
        }

        [ContextMenu("Update From Global Config")]
        public void UpdateFromGlobalConfig()
        {
            // Replaces the whole local list with the config's current mystery box rewards.
            m_boxData = HTR2GlobalConfig.Instance.GetMysteryBoxRewards();
            m_DataUpdatePending = false;
        }

        public BoxUIData GetBoxUIData(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
        {
            switch (lStyle)
            {
                case EMysteryBoxStyle.Boss: return m_UIBoxDataBoss;
                // Default-style boxes use the tier's value as an index into the tier UI array.
                // Boss boxes share one UI entry whatever their tier.
                case EMysteryBoxStyle.Default:
                    // Make sure we don't go out of bounds.
                    if (((Int32)lType) < m_UIBoxDataDefaultTiers.Length)
                    {
                        return m_UIBoxDataDefaultTiers[(Int32)lType];
                    }
                    else
                    {
                        // Our ui data length should always matche, but if not; return the last box.
                        return m_UIBoxDataDefaultTiers[m_UIBoxDataDefaultTiers.Length - 1];
                    }
            }

            return null;
        }
        PrizeUIData GetPrizeUIData(String lLocalisedPrizeName)
        {
            // Prize UI entries are matched by exact localised name, and the first match wins. If
            // nothing matches, the result is null.
            for (int i = 0; i < m_UIPrizeData.Length; i++)
            {
                if (m_UIPrizeData[i].localisedName == lLocalisedPrizeName)
                {
                    return m_UIPrizeData[i];
                }
            }

            return null;
        }
        BoxData GetBoxData(EMysteryBoxType lType)
        {
            // Returns the first table of the requested type. If none matches, it logs an error and
            // falls back to the first table.
            for (int i = 0; i < m_boxData.Count; i++)
            {
                if (m_boxData[i].type == lType)
                {
                    return m_boxData[i];
                }
            }

            Debug.LogError("Expected data for MysteryBoxType:" + lType, this.gameObject);

            return m_boxData[0];
        }

        /*
        * Generates a prize, which contains links to the potential boxes; boxdata, prizedata, prize ui data, box ui data and quantity of prizes
        */
        public PrizeInstance RandomPrize(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
        {
            // Update when fetching a new box in case the data has changed.
            UpdateFromGlobalConfig();

            PrizeInstance lPrize = new PrizeInstance();

            lPrize.style = lStyle;
            lPrize.boxData = GetBoxData(lType);
            // The box type chooses the prize table, and the style only affects which box UI is
            // used.
            lPrize.prizeData = lPrize.boxData.RandomPrize();
            lPrize.quantity = lPrize.prizeData.RandomQuantity();

            lPrize.prizeUIData = GetPrizeUIData(lPrize.prizeData.localisedName);
            lPrize.boxUIData = GetBoxUIData(lType, lStyle);

            return lPrize;
        }

        // Use the PrizeInstance (containing PrizeData, PrizeUIData, BoxData, BoxUIData and quantity)
        // to grab the appropriate prize within our normal game data.
        public void RewardPrize(PrizeInstance lPrize)
        {
            String lName = lPrize.prizeData.localisedName;



            // Payouts depend on the localised prize name. Jackpot and Coin both add coins, and a
            // name not listed here changes nothing except refreshing the UI.
            switch (lName)
            {
                case "MysteryBox_Jackpot":
                case "MysteryBox_Coin":
                    User.Instance.IncrementSettingCloud("Currency_Coins", lPrize.quantity);
                    break;
                case "MysteryBox_ScoreBoost":
                    User.Instance.IncrementSettingCloud("Boost_ScoreBoost", lPrize.quantity);
                    break;
                case "MysteryBox_StartBoost":
                    User.Instance.IncrementSettingCloud("Boost_BoostStart", lPrize.quantity);
                    break;
                case "MysteryBox_Token":
					Int32 lCurrentTokenCount = 0;
					User.Instance.GetSetting(string.Format("Tokens_{0}", CharacterManager.Instance.CharacterName), out lCurrentTokenCount);
					// Tokens are capped at the character's maximum. For example, a prize of 5 with
					// a maximum of 10 and 8 already held adds only 2.
					Int32 lAmount = Mathf.Min(lPrize.quantity, CharacterManager.Instance.MaxTokens - lCurrentTokenCount);
					FFEndlessRunnerBase<HugoController>.Instance.AddTokens(lAmount, true);
                    break;
                case "MysteryBox_Gem":
                    User.Instance.IncrementSettingCloud("Currency_Gems", lPrize.quantity);
                    break;
            }

            UI.Instance.UpdateValues();
        }

        /*
         * Called from button.
         */
        public void RewardDailyVideoAd()
        {
            Int32 lRewardValue = GameController.Instance.dailyVideoGemRewards;

            // The view that reaches the last allowed slot pays gems instead of a mystery box.
            if (FreeRewardType())
            {
                User.Instance.IncrementSettingCloud("Currency_Gems", lRewardValue);
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Congratulations"), string.Format(LocalisationManager.Instance.GetLocalisation("VideoRewardComplete"), lRewardValue));
			}
            else 
            {
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(RandomPrize(EMysteryBoxType.Tier0,EMysteryBoxStyle.Default));
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
            }

            // The view is counted after the reward, so FreeRewardType and
            // CanDisplayMysteryBoxReward see it on the next check.
            User.Instance.IncrementSetting("RewardBoxViews", 1);

        }

        public bool FreeRewardType()
        {
            Int32 lViews = 0;
            User.Instance.GetSetting("RewardBoxViews", out lViews);
            // True when the views already counted today are at least RewardBoxMax minus one. For
            // example, with a maximum of 3, views 0 and 1 give boxes and view 2 gives gems.
            if (RewardBoxEnabled && lViews >= RewardBoxMax - 1)
            {
                return true;
            }
            return false;
        }

        public Boolean WatchedGemVideoToday()
        {
            Int32 lLastWatched = 0;
            User.Instance.GetSetting("LastGemVideo", out lLastWatched);

            // Packs today's UTC day, month and year into one integer so it can be compared with
            // the stored value.
            Int32 lCurrentDate = DateTime.UtcNow.Year + DateTime.UtcNow.Month * 10000 + DateTime.UtcNow.Day * 1000000;

            return lLastWatched == lCurrentDate;
        }

        public Boolean CanDisplayMysteryBoxReward()
        {
            Int32 lViews = 0;

            Int32 lLastWatched = 0;
            User.Instance.GetSetting("LastGemVideo", out lLastWatched);

            // On the first check of a new UTC day, the stored view count is reset to zero and
            // today's packed date is saved. So this check also writes settings.
            Int32 lCurrentDate = DateTime.UtcNow.Year + DateTime.UtcNow.Month * 10000 + DateTime.UtcNow.Day * 1000000;
            if (lCurrentDate != lLastWatched)
            {
                User.Instance.SetSetting("RewardBoxViews", 0);
                User.Instance.SetSetting("LastGemVideo", lCurrentDate);
            }
            else
            {
                User.Instance.GetSetting("RewardBoxViews", out lViews);
            }

            // The reward can be shown while today's views are below RewardBoxMax.
            if (RewardBoxEnabled && lViews < RewardBoxMax)
            {
                return true;
            }
            return false;
        }

    }
}
