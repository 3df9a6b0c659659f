/*
 * Lets the player choose between a local and a remote cloud document when the two conflict.
 * Initialise must run before ShowMenu, because ShowMenu fills both grids from the documents it
 * stored. Either button passes its document to the stored callback and then hides the screen.
 * Hiding clears the documents and the callback, so the callback runs first.
 */
using EvneDor.CloudDocument.Core;
using UnityEngine;

public class CloudConflictScreen : UISingletonScreen<CloudConflictScreen>
{
    public GameObject m_DataPanel;
    public UIGrid m_LocalGrid;
    public UIGrid m_CloundGrid;

    /// <summary>
    /// Set only by Initialise; if it is still null when a button is pressed, the invoke throws.
    /// </summary>
    private System.Action<CloudDocument> m_AcceptState;

    private CloudDocument m_LocalCloudDocument;
    private CloudDocument m_RemoteCloudDocument;

    protected override string m_ScreenName
    {
        get
        {
            return "CloudConflict";
        }
    }

    #region API

    public override void ShowMenu()
    {
        Populate(m_LocalGrid, m_LocalCloudDocument);
        Populate(m_CloundGrid, m_RemoteCloudDocument);

        base.ShowMenu();
    }

    public override void HideMenu()
    {
        // Clearing these releases the documents and means a stale callback cannot run the next
        // time the screen opens.
        m_LocalCloudDocument = null;
        m_RemoteCloudDocument = null;
        m_AcceptState = null;

        base.HideMenu();
    }

    public void Initialise(CloudDocument local, CloudDocument remote, System.Action<CloudDocument> acceptState)
    {
        m_LocalCloudDocument = local;
        m_RemoteCloudDocument = remote;
        m_AcceptState = acceptState;
    }

    #endregion
    #region UI Callbacks

    public void UseLocal_Callback()
    {
        m_AcceptState(m_LocalCloudDocument);
        HideMenu();
    }
    public void UseCloud_Callback()
    {
        m_AcceptState(m_RemoteCloudDocument);
        HideMenu();
    }

    #endregion
    #region Helpers

    void Populate(UIGrid lGrid, CloudDocument lDoc)
    {
        // Removing the old panels first stops them from piling up when the screen is shown again.
        Generic.DestroyChildren(lGrid.transform);

        DisplayItem(lGrid.transform, "Icon_Graphic_Time", "12:02 - 7/7/1973");
        DisplayItem(lGrid.transform, "Icon_Graphic_Coin", "2000");
        DisplayItem(lGrid.transform, "Icon_Graphic_Gem", "5");
        DisplayItem(lGrid.transform, "Icon_Graphic_Score", "65535");
        DisplayItem(lGrid.transform, "Icon_Shop", "5");

        // Asks the grid to lay out the panels it has just been given.
        lGrid.repositionNow = true;
    }

    void DisplayItem(Transform lGrid, string lSpriteName, string lAmount)
    {
        // Each row is a copy of the m_DataPanel template. The template must have children named
        // "Sprite" and "Amount" for the lookups below.
        GameObject go = Instantiate(m_DataPanel);
        Generic.ObjectAttach(go.transform, lGrid);

        UI.Instance.SetSprite(go.transform.FindChild("Sprite").GetComponent<UISprite>(), lSpriteName);
        go.transform.FindChild("Amount").GetComponent<UILabel>().text = lAmount;
    }

    #endregion
}
