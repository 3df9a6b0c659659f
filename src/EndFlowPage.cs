/*
 * Base for pages in the end-of-run flow. A full-screen button and the back button both lead to
 * Next, which hides the page by default. Subclasses can override Next and NeedToShow to change how
 * the page moves on or whether it appears.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndFlowPage<T> : UISingletonScreen<T> where T : class
{
	#region Custom Screen impementatoin
    [SerializeField]
    UIButton m_FullScreenButton;

    public override void ShowMenu()
    {
        base.ShowMenu();

        m_FullScreenButton.gameObject.SetActive(true);
        // Replacing the whole onClick list, rather than adding to it, stops handlers from stacking
        // up over repeated shows.
        m_FullScreenButton.onClick = new List<EventDelegate>() { new EventDelegate(Next) };
    }


    public override void HideMenu()
    {
        base.HideMenu();

        m_FullScreenButton.gameObject.SetActive(false);
    }
    #endregion
    
    #region Public Methods
    public virtual void Next()
    {
        HideMenu();
    }
    #endregion

    #region Virtual
    protected override void BackButton()
    {
        Next();
    }

    public virtual bool NeedToShow()
    {
        return true;
    }
    #endregion
}
