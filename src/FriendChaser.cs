using System.Collections.Generic;

using EvneDor.HugoTrollRace2.FriendChase;
using EvneDor.HugoTrollRace2.Leaderboard;

//region Definition
/// <summary>
///     FriendChaser is a class that helps manage the friends data
///     and understanding when to send out delegates to show
///     score updates to the gameplay layer.
/// 
///     It does this by storing all of the FriendChaseScores within a stack
///     then when a score is updatet it peeks the friend.
///     If the score is higher it then pops the friend, calling passed delegates to show the changes.
/// </summary>
public class FriendChaser
{
    //-> Constants
    public const int SCORE_MAXIMUM_TRAIL = 999999999;

    //-> Delegates    
    public delegate void PassedFriendDelegate(FriendChaseScore lPassedFriend);

    public delegate void ShouldShowFriendChaseDelegate(FriendChaseScore lNewFriend);

    public delegate void ShouldHideFriendChaseDelegate();

    //-> Events
    public event PassedFriendDelegate OnPassedFriend;
    public event ShouldShowFriendChaseDelegate OnShouldShowFriendChase;
    public event ShouldHideFriendChaseDelegate OnShouldHideFriendChase;

    //-> Attributes
    protected System.Collections.Generic.Stack<FriendChaseScore> m_FriendChaseScores;
    protected bool m_IsFetchInProgress;
    protected bool m_FriendChaserDisabled;
    protected int m_CurrentValue;
    protected bool m_CurrentlyDisplayingFriendChase;
    protected LeaderboardType m_LeaderboardType = LeaderboardType.BestScore;
    protected int m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;
    
    public FriendChaseScore DisplayableFriendChase
    {
        get
        {
            if (m_CurrentlyDisplayingFriendChase && m_FriendChaseScores.Count > 0)
            {
                return m_FriendChaseScores.Peek();
            }
            return null;
        }
    }

    private FriendChaseScore m_LastBeaten;

    public FriendChaseScore LastFriendBeaten
    {
        get { return m_LastBeaten; }
    }

    public int DisplayableScoreDifference
    {
        get
        {
            if (m_CurrentlyDisplayingFriendChase && m_FriendChaseScores.Count > 0)
            {
                FriendChaseScore lNextChaseScore = m_FriendChaseScores.Peek();
                // Positive while the friend is ahead, e.g. friend 1200 and current 1000 gives 200.
                return (lNextChaseScore.Score - m_CurrentValue);
            }
            return (0);
        }
    }
    //---------------------------------------------------------------------
    // Constructor
    //---------------------------------------------------------------------
    public FriendChaser()
    {
        m_FriendChaseScores = new System.Collections.Generic.Stack<FriendChaseScore>();
    }

    //---------------------------------------------------------------------
    // Handles requesting of friends to chase
    //---------------------------------------------------------------------
    protected virtual void _FetchNextFriends(int lCurrentScore)
    {
        // Check if feature is disabled or if already fetching
        if (m_IsFetchInProgress || m_FriendChaserDisabled) return;

        m_IsFetchInProgress = true;

        // Create and send request
        GetFriendChaseStream lChaseStream = new GetFriendChaseStream(lCurrentScore, 10);
        // The callback is assigned after Send; this relies on the reply not arriving
        // synchronously.
        EvneDor.ConnectivityMonitor.Primary.FuzzNetter.Send(lChaseStream, new EvneDor.BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });

        // Handle result
        lChaseStream.fuzznetRequestCompleteCallback = _OnGetFriendChaseStreamComplete;
    }

    //---------------------------------------------------------------------
    // Receives results of FriendChaseStream
    //---------------------------------------------------------------------
    protected virtual void _OnGetFriendChaseStreamComplete(EvneDor.FuzzNetRequest lRequest)
    {
        //-> Request failed - disable feature
        if (lRequest.fuzznetError != null)
        {
            // A failed request turns the chaser off for the rest of its lifetime; nothing here
            // clears the flag.
            m_FriendChaserDisabled = true;
            m_IsFetchInProgress = false;
            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }
            return;
        }
        GetFriendChaseStreamResponse lCastResponse = lRequest.fuzznetResponse as GetFriendChaseStreamResponse;

        //-> Check if no friends returned
        if (lCastResponse.FriendChaseScores.Length == 0)
        {
            // With zero results the chaser is disabled, but m_IsFetchInProgress stays true.
            m_FriendChaserDisabled = true;
            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }
        }
        if (m_FriendChaseScores.Count > 0) UnityEngine.Debug.LogError("[FriendChaser] m_FriendChaseScores must be empty before filling from server.");



        //-> Populate friend chaser
        for (int i = 0; i < lCastResponse.FriendChaseScores.Length; i++)
        {
            // Pushing in array order leaves the last element on top, so the server list has to end
            // with the nearest score to beat.
            m_FriendChaseScores.Push(lCastResponse.FriendChaseScores[i]);
        }
        // A new batch resets LastFriendBeaten to null.
        m_LastBeaten = null;
        m_IsFetchInProgress = false;
    }

    //---------------------------------------------------------------------
    // Invokes nessecary actions to either pop or show friend to chase
    //---------------------------------------------------------------------
    public void UpdateProgress(int lScore, int lCoins, int lDistance)
    {
        //-> Check if chaser disabled
        if (m_FriendChaserDisabled) return;

        //-> Set variable depending on leaderboard type
        switch (m_LeaderboardType)
        {
            case LeaderboardType.BestScore:
                m_CurrentValue = lScore;
                break;
            case LeaderboardType.BestCoins:
                m_CurrentValue = lCoins;
                break;
            case LeaderboardType.BestDistance:
                m_CurrentValue = lDistance;
                // Any other leaderboard type leaves m_CurrentValue as it was.
                break;
        }

        //-> Check if top score
        FriendChaseScore lChaseScore = m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek() : null;
        if (lChaseScore == null)
        {
            // An empty stack hides the chaser and asks for the next batch starting at the current
            // value.
            m_CurrentlyDisplayingFriendChase = false;

            //-> Fetch next batch of friends
            _FetchNextFriends(m_CurrentValue);

            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();   
            }

            return;
        }

        //-> Pop if score beaten
        if (m_CurrentValue >= lChaseScore.Score)
        {
            // Passes at most one friend per update; several friends under the score are popped
            // over later updates.
            m_LastBeaten = m_FriendChaseScores.Pop();
            //-> Invoke pass friend
            if (OnPassedFriend != null) OnPassedFriend(lChaseScore);
            //-> Invoke hide
            m_CurrentlyDisplayingFriendChase = false;
            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }

        }          
        //-> Shower if in range
        else if (m_CurrentValue > (lChaseScore.Score - m_ScoreMaximumTrail))
        {
            //-> Invoke show if not showing already
            if (!m_CurrentlyDisplayingFriendChase && OnShouldShowFriendChase != null)
            {
                // The show event fires only on the transition, not every update.
                OnShouldShowFriendChase(lChaseScore);
            }
            m_CurrentlyDisplayingFriendChase = true;
        }
        //-> Hide if not in range
        else
        {
            //-> Invoke hide if showing
            if (m_CurrentlyDisplayingFriendChase && OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }
            m_CurrentlyDisplayingFriendChase = false;
        }
    }
}
//endregion
