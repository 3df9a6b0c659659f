/*
 * Builds the friends leaderboard and handles poke and coin-collect actions from its rows. Once
 * connected, it fetches friends' scores and then their run counts, and only when both arrive does
 * it build one tile per score, pairing each with the run counter of the same user. Each tile gets
 * collect and poke delegates bound by method name to OnCollect and OnPoke, with that counter as
 * the argument. Both actions send a request through the game's fuzzNetter. A poke records its time
 * and hides the pressed button, and a successful collect zeroes the counter, adds coins and
 * refreshes the tile.
 */
using System;
using UnityEngine;
using VacuumShaders.CurvedWorld;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Leaderboards.Standard;
using EvneDor.HugoTrollRace2.FriendInteraction;
using EvneDor.HugoTrollRace2.LeaderboardOverride;

public class FriendsPage : SocialPageBase
{
    //Serializers
    [SerializeField]
    private float m_RepositionOffset = 0f;

    [Header("-= Colours =-")]
    [SerializeField]
    protected ColourData m_RowColour = new ColourData { BgColor = new Color(0.77f, 0.77f, 0.77f, 1f), FgColor = new Color(1f, 1f, 1f, 1f) };

    [SerializeField]
    protected ColourData m_MeRowColour = new ColourData { BgColor = new Color(0.33f, 0.41f, 0.8f, 1f), FgColor = new Color(1f, 1f, 1f, 1f) };

    protected override void OnConnected()
    {
        base.OnConnected();

        // The fetches are nested so run counts are requested only after scores arrive; a null from
        // either shows the refresh error and builds no rows.
        LeaderboardHelper.GetFriendsLeaderboard(true, delegate(LeaderboardEntry[] lScores)
                                                            {
                                                                if (lScores == null)
                                                                {
                                                                    _DisplayError(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
                                                                }
                                                                else
                                                                {
                                                                    LeaderboardHelper.GetFriendsRunCounts(delegate(FriendRunCounter[] lRuns)
                                                                                                                {
                                                                                                                    if (lRuns == null)
                                                                                                                    {
                                                                                                                        _DisplayError(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        _GenerateFriendsLeaderboardContent(lScores, lRuns);
                                                                                                                    }
                                                                                                                });
                                                                }
                                                            });
    }

    private void _GenerateFriendsLeaderboardContent(LeaderboardEntry[] lScores, FriendRunCounter[] lRunCounts)
    {
        // Clears tiles from an earlier fetch so repeated connections don't stack rows.
        Generic.DestroyChildren(m_FFGrid.transform);

        for (int i = 0; i < lScores.Length; i++)
        {
            LeaderboardEntry entry = lScores[i];

            GameObject scroller = Instantiate(m_ListTemplate);
            scroller.name = string.Format("LBEntry_{0}", i);
            Generic.ObjectAttach(scroller.transform, m_FFGrid.transform);
            
            FriendRunCounter r = null;
            // Linear search for the counter with the same user identifier; r stays null when a
            // friend has none, and the tile is then given a count of 0.
            for(int j = 0; j < lRunCounts.Length; j++)
            {
                if(lRunCounts[j].User.Identifier.Equals(lScores[i].User.Identifier))
                {
                    r = lRunCounts[j];
                    break;
                }
            }

            RunCountLeaderboardTile runCountLeaderboardTile = scroller.GetComponent<RunCountLeaderboardTile>();
            
            // EventDelegate finds the method by name, including the private OnCollect, and
            // parameters[0] is its single FriendRunCounter argument, so renaming either method
            // breaks the binding.
            EventDelegate collectDelegate = new EventDelegate(this, "OnCollect");
            collectDelegate.parameters[0].value = r;
            EventDelegate pokeDelegate = new EventDelegate(this, "OnPoke");
            pokeDelegate.parameters[0].value = r;

            // Without a counter or a user identifier there is nobody to poke, so the tile gets no
            // poke delegate, while the collect delegate is still passed.
            if(r == null || r.User == null || string.IsNullOrEmpty(r.User.Identifier))
            {
                pokeDelegate = null;
            }

            ColourData colours = entry.IsMe ? m_MeRowColour : m_RowColour;

            // Rank is one-based from list order, so the first score is rank 1.
            runCountLeaderboardTile.Init(entry, r == null ? 0 : r.Count, i + 1, colours.BgColor, colours.FgColor, collectDelegate, pokeDelegate, this);
        }

        if (lScores.Length > 0)
        {
            // Dragging is turned on only when there is at least one row; it is not turned off here
            // for an empty list.
            m_DragControll.SetActive(true);
        }

        // Layout runs only after every tile is attached, and the offset is subtracted last, after
        // the reset.
        m_ItemTable.Reposition();
        m_FFGrid.ResetPosition();

        m_FFGrid.transform.localPosition -= (Vector3.up * m_RepositionOffset);

        m_LoadingIndicator.SetActive(false);

        BadgeManager.Instance.RefreshBadgesForScreen(GetComponent<UIPanel>());
    }

    #region Pokes

    public void OnPoke(FriendRunCounter lFriendRunCounter)
    {
        string identifier = lFriendRunCounter.User.Identifier;

        string facebookName;
        User.Instance.GetSetting("FacebookName", out facebookName);
        // The localised poke text takes the player's stored Facebook name as {0}.
        string pokeMessage = string.Format(LocalisationManager.Instance.GetLocalisation("PokeMessage"), facebookName);

        PokeFriend req = new PokeFriend(identifier)
        {
            fuzznetRequestCompleteCallback = (lReq) =>
            {
                // The error message is read here, so this branch expects fuzznetError to be set
                // whenever the response is null.
                if (lReq.fuzznetResponse == null || lReq.fuzznetError is FuzznetNetworkAccessError)
                {
                    Debug.LogError("Could not poke friend. " + lReq.fuzznetError.message);
                    MetricsManager.LogEventWithParameters("PokeFriendFailed",
                        new Dictionary<string, string> { { "Error Message", lReq.fuzznetError.message } }, false);
                }
                else
                {
                    MetricsManager.LogEvent("PokeFriend", false, true);
                }
            }
        };

        // With this option set, the callback tests fuzznetError for FuzznetNetworkAccessError to
        // detect network failure.
        BasicFuzzNetter.Options options = new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true };
        GameController.Instance.fuzzNetter.Send(req, options);
        // Stored right after sending rather than on success, as milliseconds since the Unix epoch
        // under a per-friend key; 1970-01-01 00:00:01 UTC would store 1000.
        User.Instance.SetSetting(string.Format("LastPoke-{0}", identifier),
            (long)FuzzNetTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);

        // UIButton.current is the button being clicked, so clearing its listeners and hiding it
        // stops a second poke from the same row.
        UIButton.current.onClick.Clear();
        UIButton.current.gameObject.SetActive(false);
    }

    #endregion

    #region Magnet

    private void OnCollect(FriendRunCounter lFriendRunCounter)
    {
        // Captured now because UIButton.current refers to the clicked button only during the
        // click, and the callback runs later.
        UIButton activeButton = UIButton.current;

        CollectFriendRaceCount req = new CollectFriendRaceCount()
        {
            Identifiers = new string[] { lFriendRunCounter.User.Identifier },
            fuzznetRequestCompleteCallback = (lReq) =>
            {
                // On error nothing changes locally, so the tile keeps its count and the collect
                // can be tried again.
                if (lReq.fuzznetError != null)
                {
                    MoonBug.LogWarning("[Leaderboards]Error collecting from friend: " + lReq.fuzznetError.message);
                    return;
                }

                // On success the counter is zeroed and 250 coins are added to the cloud coin
                // setting, then the tile is found from the captured button and redrawn with a
                // count of 0.
                const int currency = 250;

                //localy adding the 250 coins
                lFriendRunCounter.Count = 0;
                SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", currency);

                RunCountLeaderboardTile lb = activeButton.GetComponentInParent<RunCountLeaderboardTile>();
                lb.RefreshUI(0);

            }
        };


        BasicFuzzNetter.Options options = new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true };
        GameController.Instance.fuzzNetter.Send(req, options);
    }

    #endregion
}
