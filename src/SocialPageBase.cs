/*
 * Switches a social page between a logged-in and a logged-out view based on the Facebook login
 * state, and gives subclasses a hook to load content once connected. Each enable resets the error
 * label and drag control and then picks a view, and each disable clears what was spawned under the
 * grid. The connect button goes through the UI login flow, whose callback re-enters the same
 * connected hook.
 */
using UnityEngine;
using System.Collections.Generic;

public class SocialPageBase : MonoBehaviour
{
    [Header("-= Online/Offline =-")]

    [SerializeField]
    protected GameObject    m_Connected;
    [SerializeField]
    protected GameObject    m_NotConnected;
    [SerializeField]
    protected GameObject    m_LoadingIndicator;

    [SerializeField]
    protected UILabel       m_ErrorLabel;

    [SerializeField]
    [Header("-= Scrolling List List =-")]
    protected GameObject    m_ListTemplate;

    [SerializeField]
    protected FFGrid             m_FFGrid;

    [SerializeField]
    protected UITable       m_ItemTable;


    [SerializeField]
    protected GameObject    m_DragControll;

    //================================================
    // INITIALIZATION
    //================================================

    public virtual void OnEnable()
    {
        // The error label is optional; it is hidden on every enable so an error from an earlier
        // visit does not linger.
        if( m_ErrorLabel != null)
        {
            m_ErrorLabel.gameObject.SetActive( false );
        }

        m_DragControll.SetActive(false);

        _SetupMenu();
    }

    public virtual void OnDisable()
    {
        if( m_FFGrid != null )
        {
            // Removes the list entries spawned under the grid, so the next enable starts from an
            // empty list.
            Generic.DestroyChildren( m_FFGrid.transform );
        }
    }

    /// <summary>
    /// Ends the loading state by hiding the indicator, then shows the label with the given text;
    /// either object may be unassigned.
    /// </summary>
    protected void _DisplayError( string lError )
    {
        if ( m_LoadingIndicator != null )
        {
            m_LoadingIndicator.SetActive( false );
        }

        if ( m_ErrorLabel != null)
        {
            m_ErrorLabel.gameObject.SetActive( true );
            m_ErrorLabel.text = lError;
        }
    }

    /// <summary>
    /// Logged out shows only the not-connected group with no spinner; logged in shows the connected
    /// group, turns the spinner on and calls OnConnected so subclasses can start their content.
    /// </summary>
    protected virtual void _SetupMenu()
    {
        if( _LoggedIn() == false)
        {
            m_Connected.SetActive( false );
            m_NotConnected.SetActive( true );
            
            if (m_LoadingIndicator != null)
            {
                m_LoadingIndicator.SetActive( false );
            }
        }
        else
        {
            m_Connected.SetActive( true );
            m_NotConnected.SetActive( false );
            
            if (m_LoadingIndicator != null)
            {
                m_LoadingIndicator.SetActive( true );
            }

            OnConnected();
        }
    }

    private bool _LoggedIn()
    {
        return FacebookLoginManager.Singleton.IsLoggedIn();
    }

    //================================================
    // SOCIAL LOGIN
    //================================================
    
    public void ConnectPressed()
    {
        UI.Instance.MainMenuFacebookCallback(_FacebookCallback, null);
    }

    private void _FacebookCallback(EvneDor.FuzzNetRequest lConnectFacebookRequest)
    {
        // A null error with a still-logged-in manager is the only path that reaches OnConnected; a
        // failed request only logs its message and changes no view.
        if( lConnectFacebookRequest.fuzznetError == null )
        {
            if( FacebookLoginManager.Singleton.IsLoggedIn() == true )
            {
                OnConnected();
            }
        }
        else
        {
            Debug.LogError("FacebookLoginError: " + lConnectFacebookRequest.fuzznetError.message);
        }

    }

    //================================================
    // INITIALIZATION
    //================================================

    protected virtual void OnConnected()
    {
        // Overrides that skip this base call leave group visibility unchanged.
        m_NotConnected.SetActive( false );
        m_Connected.SetActive( true );
    }
}
