/*
 * Shows a friend's target distance and a progress bar toward it, with the label counting down the
 * distance still to cover.
 */
using UnityEngine;

public class FriendChaserController : MonoBehaviour
{
    [SerializeField]
    private UILabel m_Score;

    [SerializeField]
    private UITexture m_Texture;

    [SerializeField]
    private UISprite m_ProgressBar;

    private int m_Distance;

    public void Init(int lDistance, int lMyDistance)
    {
        m_Distance = lDistance;
        m_Score.text = lDistance.ToString();
        SetProgress(lMyDistance);
    }
    public void SetProgress(int lDistance)
    {
        // Example: a target of 1000 and an own distance of 500 give 0.5, so the fill is about
        // 0.637 and the label reads 500.
        float lProgress = (float)lDistance / (float)m_Distance;
        m_ProgressBar.fillAmount = Mathf.Lerp( 0.274f, 1f, lProgress);
        int lScore = m_Distance - lDistance;
        m_Score.text = lScore > 0 ? lScore.ToString() : "0";
    }

    public UITexture texture { get{ return m_Texture; } }
}
