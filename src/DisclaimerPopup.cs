/*
 * Names the disclaimer screen; everything else comes from the base class.
 */
using UnityEngine;

public class DisclaimerPopup : UISingletonScreen<DisclaimerPopup>
{
    protected override string m_ScreenName
    {
        get
        {
            return "Disclaimer";
        }
    }
}
