/*
 * Extends FriendChaser so that one challenger's result is chased before ordinary friend-chase
 * fetching begins. While the current value is below the challenge result, each fetch pushes one
 * entry built from the challenge. Once that result is reached, the base fetch runs and the trail
 * range returns to the normal constant.
 */
using System;
using EvneDor.HugoTrollRace2.FriendChase;


public class FriendChallengeChaser : FriendChaser
{
    //-> Additional variables
    private int m_FriendChallengeScore;
    private string m_FriendChallengeDisplayName;
    private string m_FriendChallengeImageUrl;

    //---------------------------------------------------------------------
    // Constructor
    //---------------------------------------------------------------------
    public FriendChallengeChaser(EvneDor.HugoTrollRace2.FriendChallenge.FriendChallenge lChallenge) : base()
    {
        //-> Set data to be treated a stack
        m_FriendChallengeDisplayName = lChallenge.Challenger.DisplayName;
        m_FriendChallengeImageUrl = lChallenge.Challenger.ImageUrl;
        m_FriendChallengeScore = lChallenge.Result;
        // Enum.Parse throws if the challenge's leaderboard string is not a LeaderboardType member
        // name.
        m_LeaderboardType = (EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType)Enum.Parse(typeof(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType),lChallenge.LeaderboardType);
        // int.MaxValue makes the show-range test pass for any value below the challenge score, so
        // the challenger shows from the start.
        m_ScoreMaximumTrail = int.MaxValue;
    }

    //---------------------------------------------------------------------
    // Handles requesting of friends to chase
    //---------------------------------------------------------------------
    protected override void _FetchNextFriends(int lCurrentScore)
    {
        // Check if feature is disabled
        if (m_FriendChaserDisabled) return;

        //-> Check if grabbed challenge friend was beaten
        if (lCurrentScore >= m_FriendChallengeScore)
        {
            //-> Perform original code
            base._FetchNextFriends(lCurrentScore);
            // Restores the normal show range once ordinary friends are being chased.
            m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;
            return;
        }

        // Otherwise just create new chaser
        FriendChaseScore lChaseScore = new FriendChaseScore();
        lChaseScore.DisplayName = m_FriendChallengeDisplayName;
        lChaseScore.ImageUrl = m_FriendChallengeImageUrl;
        lChaseScore.Score = m_FriendChallengeScore;
        // Reached only when the stack is empty, so the challenger is the sole entry until beaten.
        m_FriendChaseScores.Push(lChaseScore); 
    }
}
