/*
 * A sale popup that, each frame while active, runs the base sale update and shows the time left
 * until _targetTime, measured against FuzzNetTime.
 */
using UnityEngine;
using EvneDor;


public class FlashSalePopup : SalePopupBase<FlashSalePopup>
{
    [Header("Flash Sale Variables")]
    public UILabel TimeLeft;

    protected override string m_ScreenName
    {
        get { return "FlashSale"; }
    }

    public override void Update()
    {
        // Skips both the base update and the label refresh while inactive.
        if (!IsScreenActive)
            return;

        base.Update();

        TimeLeft.text = GetTimeRemainString();
    }

    public string GetTimeRemainString()
    {
        var time = _targetTime - FuzzNetTime.UtcNow;
        return time.ToReadableString();
    }
}
