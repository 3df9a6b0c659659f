/*
 * Drives a Facebook sign-in in two stages: first the Facebook SDK, then a ConnectFacebook request
 * sent through a stored FuzzNetter. Login puts up a cancellable wait panel, then either calls
 * FB.Login or, when the SDK already has a session, goes straight to FBLoginCallback. A successful
 * SDK result reaches LoginToFacebookWithAuthToken, and the server reply then reaches
 * CompleteFacebookLogin. That method saves PlayerPrefs, updates AnonymousIdentifierManager and
 * raises FacebookLoginComplete. RestoreFacebookSession reuses that path at startup and defers
 * itself through FB.Init until the SDK is ready; cancels and errors clear the stored id and token
 * and take down the panel. _selnorel must be set by Login or RestoreFacebookSession before any
 * connect request is sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook;

using EvneDor.Facebook.SignIn;

public class FacebookLoginManager : MonoBehaviour
{

    /// <summary>
    /// Joined with commas by GetPermisssionsAsString and passed to FB.Login.
    /// </summary>
    [SerializeField] private string[] permissions;
    [SerializeField] private string appSecret;
    public string facebookAppId = string.Empty;

    // events
    public delegate void FacebookLoginCompleteHandler(ConnectFacebook request);
    /// <summary>
    /// Raised from CompleteFacebookLogin after the identifier update even when the server reply was
    /// not a ConnectFacebookResponse, so handlers must inspect the request's response themselves.
    /// </summary>
    public event FacebookLoginCompleteHandler FacebookLoginComplete;

    public delegate void FacebookLoginCancelledHandler();
    /// <summary>
    /// Raised by CancelFacebookLogin, both from the wait panel's back button and when the SDK
    /// callback finds no session.
    /// </summary>
    public event FacebookLoginCancelledHandler FacebookLoginCancelled;


    // static attributes
    public static FacebookLoginManager Singleton { get; private set; }

    // instance attributes
    [System.NonSerialized] public string facebookConnectedUserId = string.Empty;
    /// <summary>
    /// Null means not connected; IsLoggedIn reads only this field, which holds the server's
    /// NewAccessToken rather than the SDK token.
    /// </summary>
    [System.NonSerialized] public string facebookConnectedAuthToken = string.Empty;

    // required for logging in
    private EvneDor.BasicFuzzNetter _selnorel;
    /// <summary>
    /// A single delegate instance is kept so every exit path can remove exactly what Login added to
    /// OnWaitBackButtonPressed.
    /// </summary>
    private UI.WaitBackButtonPressedDelegate cancelButtonCallback;
    /// <summary>
    /// Held so the next RestoreFacebookSession can unsubscribe the wrapper added by the previous
    /// one.
    /// </summary>
    private FacebookLoginCompleteHandler restoreCompleteCallback;

    public string selnorelFacebookLoginUrl = "http://toybox.example:6500";

    void Awake()
    {
        // clear the auth key
        facebookConnectedUserId = null;
        facebookConnectedAuthToken = null;
    }

    void Start()
    {
        // Only the first instance becomes Singleton and survives scene loads; later instances
        // still run FB.Init but are left alone here.
        if (Singleton == null) {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // Initialised without callbacks; RestoreFacebookSession checks FB.IsInitialized and calls
        // FB.Init again with a callback when the SDK is not ready.
        FB.Init(null, null);
    }

    public bool IsLoggedIn()
    {
        // Both null and empty count as logged out.
        return !string.IsNullOrEmpty(facebookConnectedAuthToken);
    }

    public bool HasFacebookAccount()
    {
        // An empty default covers a fresh install, and "none" is the marker DisconnectFacebook
        // writes; both read as no account.
        string fuserid = PlayerPrefs.GetString("FacebookUserId");
        return !string.IsNullOrEmpty(fuserid) && fuserid != "none";
    }

    private string GetPermisssionsAsString()
    {
        StringBuilder permissionsSB = new StringBuilder ();
        // For {"a","b","c"} the loop yields "a,b,c"; an empty array yields an empty string.
        for (int i = 0; i < permissions.Length; i++)
        {
            if (i > 0) permissionsSB.Append(",");
            permissionsSB.Append (permissions[i]);
        }
        return permissionsSB.ToString ();
    }

    /// <summary>
    /// Facebook login calls are an async call to spawn up the login process.  Once the process has
    /// completed the login will invoke FacebookLoginComplete call event.  It is important that that call event
    /// is used as the end point of the login rather than the method of invocation.
    /// </summary>
    /// <param name="selnorel">Selnorel.</param>
    public void Login(EvneDor.BasicFuzzNetter selnorel)
    {
        // build the call back if not done already
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
        // Built lazily once and reused, so later Login calls subscribe the same instance that the
        // teardown code unsubscribes.
        if (cancelButtonCallback == null) {
            cancelButtonCallback = delegate()
            {
                Debug.Log("Running FacebookLoginManager.cancelButtonCallback");
                // CancelFacebookLogin already hides the panel and unsubscribes; removing a
                // delegate that is no longer subscribed leaves the event unchanged.
                CancelFacebookLogin(0);

                SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
                SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
            };
        }
        // invoke buttons
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        // Stored for LoginToFacebookWithAuthToken, which sends through this field after the SDK
        // callback returns.
        _selnorel = selnorel;

        // With a null result FBLoginCallback skips the error check, and since FB.IsLoggedIn is
        // true it takes the success branch.
        if (FB.IsLoggedIn) {
            MoonBug.Log("[Facebook] FB.Login called - signed in to SDK, calling callback directly.", false);
            // no need to login, just call the callback directly!
            FBLoginCallback(null);
        }
        else {
            MoonBug.Log("[Facebook] FB.Login called - not signed in yet, invoking login", false);
            FB.Login(GetPermisssionsAsString(), FBLoginCallback);            
        }
           
    }

    private void FBLoginCallback(FBResult result = null)
    {
        MoonBug.Log("[Facebook] FBLoginCallback", false);
        // Three outcomes: error text shows a message and tears down the panel; no SDK session is
        // treated as a cancel; otherwise the SDK user id and token go to the server.
        if (result != null && result.Error != null)
        {
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Failed Login", result.Error } });
            MoonBug.Log("[Facebook] FB.LoginCallback, error has occured. Displaying message.", false);
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()), null, null);

            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        } else if (!FB.IsLoggedIn) {
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string> { { "Cancelled Login", "1" } });
            CancelFacebookLogin (0);
            MoonBug.Log("[Facebook] FB.LoginCallback, IsLoggedIn is false, likely cancelled.  Call cancelling logic.", false);
        } else {
            // The wait panel stays up here until CompleteFacebookLogin's identifier callback
            // removes it.
            MoonBug.Log("[Facebook] FB.LoginCallback, success, continue with login flow.", false);
            // invoke our own method
            LoginToFacebookWithAuthToken(FB.UserId, FB.AccessToken);
        }
    }

    private void InitialiseNewWebView() {
    }

    public void RestoreFacebookSession(EvneDor.AuthenticatedFuzzNetter selnorel, System.Action<ConnectFacebook> callback)
    {
        _selnorel = selnorel;
        Debug.Log("[Facebook] RestoreFacebookSession called");

        // Facebook initialisation has not yet completed, ensure that the callback is deferred
        if (FB.IsInitialized)
        {
            // Each call replaces the previous restore's handler, so only the latest restore's
            // callback runs on later login completions.
            FacebookLoginComplete -= restoreCompleteCallback;
            restoreCompleteCallback = delegate(ConnectFacebook cf)
            {
                callback(cf);
            };
            FacebookLoginComplete += restoreCompleteCallback;
         
            // The "none" default only shapes the log text; the branch depends on FB.IsLoggedIn
            // alone.
            string fuserid = PlayerPrefs.GetString("FacebookUserId", "none");
            if (FB.IsLoggedIn)
            {
                Debug.Log("[Facebook] Session is restorable, begin restoration. Existing Fbuid: " + fuserid);
                LoginToFacebookWithAuthToken(FB.UserId, FB.AccessToken);            
            }
            else
            {
                Debug.Log("[Facebook] Session is not to be restored. FB.IsLoggedIn: " +
                          FB.IsLoggedIn + " FacebookUserId: " + fuserid);

                // The callback gets null directly, but its wrapper stays subscribed, so a later
                // successful Login also invokes it.
                callback(null);
            }
        }
        else
        {
            Debug.Log("[Facebook] FB.Init not complete, defferring session restoration.");
            // Re-enters with the same arguments once initialisation finishes.
            FB.Init(delegate() { RestoreFacebookSession(selnorel, callback); } );
        }
        
    }

    public void DisconnectFacebook(EvneDor.AuthenticatedFuzzNetter selnorel, System.Action<bool> callback)
    {
        // Uses the connected id, which is null if no connect has completed since Awake or the last
        // cancel.
        DisconnectFacebook request = new DisconnectFacebook () { UserId = facebookConnectedUserId };
        request.fuzznetRequestCompleteCallback = (req) =>
        {
            // A FacebookRequiresLogin error is treated the same as success, so local state is
            // still cleared.
            if (req.fuzznetError == null ||
                req.fuzznetError is FacebookRequiresLogin)
            {
                Debug.Log("[Facebook] Logged out successfully");

                // Writes the "none" marker that HasFacebookAccount treats as no account.
                PlayerPrefs.SetString("FacebookUserId", "none");
                PlayerPrefs.Save();
                facebookConnectedAuthToken = null;
                facebookConnectedUserId = null;
                EvneDor.AnonymousIdentifierManager.OnSocialNetworkLogout();
                callback(true);
            }
            else
            {
                Debug.LogError("[Facebook] Failed to log out with error: " + req.fuzznetError.message);
                callback(false);
            }
        };
        selnorel.Send(request);
        // Runs right after Send without waiting for the reply, so the SDK session ends even if the
        // server call fails.
        FB.Logout();
    }

    #region LOGIN STATE MANAGMENT

    public void LoginToFacebookWithAuthToken(string info)
    {
        // "123:abc" gives user id "123" and token "abc"; with "123:abc:x" the third part is
        // ignored.
        string[] split = info.Split(':');
        string facebookUserId = split[0];
        string facebookAccessToken = split[1];
        LoginToFacebookWithAuthToken(facebookUserId, facebookAccessToken);
    }

    public void LoginToFacebookWithAuthToken(string facebookUserId, string facebookAccessToken)
    {
        ConnectFacebook request = new ConnectFacebook (facebookUserId, facebookAccessToken);
        request.fuzznetRequestCompleteCallback = (req) =>
        {
            CompleteFacebookLogin ((ConnectFacebook)req);
        };
        // Every reply, failed or not, goes to CompleteFacebookLogin, which decides success by the
        // response type.
        _selnorel.Send (request, new EvneDor.BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
    }

    private void LoginToFacebookWithUserIdOnly(string facebookUserId)
    {
        ConnectFacebook connectFacebook = new EvneDor.Facebook.SignIn.ConnectFacebook(facebookUserId);
        connectFacebook.fuzznetRequestCompleteCallback = (req) =>
        {
            // The error is only logged; completion still runs below.
            if (req.fuzznetError != null)
            {
                Debug.LogError(req.fuzznetError.message);
            }

            Debug.Log("[Facebook] Completing facebook login: " + ((ConnectFacebookResponse)req.fuzznetResponse).NewAccessToken);

            CompleteFacebookLogin (connectFacebook);
        };
        _selnorel.Send (connectFacebook);   
    }

    protected void CompleteFacebookLogin(ConnectFacebook connectFacebook)
    {
        // Prefs and fields are only updated on a valid response; a failed connect keeps the
        // identifier.
        if (connectFacebook.fuzznetResponse != null &&
            connectFacebook.fuzznetResponse is ConnectFacebookResponse)
        {
            Debug.Log("[Facebook] Success, storing facebook details in PlayerPrefs");
            // store details in prefs for autologin later
            PlayerPrefs.SetString("FacebookUserId", connectFacebook.UserId);
            PlayerPrefs.SetString("FacebookName", ((ConnectFacebookResponse)connectFacebook.fuzznetResponse).DisplayName);
            PlayerPrefs.Save();
            Debug.Log("[Facebook] PlayerPrefs saved.");
            // store the variables on the class
            facebookConnectedUserId = connectFacebook.UserId;
            facebookConnectedAuthToken = ((ConnectFacebookResponse)connectFacebook.fuzznetResponse).NewAccessToken;
        }

        // switched to the combined ID with FID and top level ID, update the Identifier with what is returned
        Debug.Log("[Facebook] Updating IdentifierManager");
        // Passes ExistingIdentifier only for a valid response and null otherwise; the event and
        // the panel teardown wait for the identifier manager's callback.
        EvneDor.AnonymousIdentifierManager.OnSocialNetworkLogin(
            connectFacebook.fuzznetResponse is ConnectFacebookResponse ? ((ConnectFacebookResponse)connectFacebook.fuzznetResponse).ExistingIdentifier : null,
            delegate() {
                if (FacebookLoginComplete != null)
                {
                    Debug.Log("[Facebook] Invoking FacebookLoginComplete delegate");
                    FacebookLoginComplete(connectFacebook);
                }
                else
                {
                    Debug.LogWarning("[Facebook] No callback assigned to FacebookLoginComplete delegate.");
                }

                SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
                SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
            });
    }

    public void CancelFacebookLogin(int unused)
    {
        // Clearing both fields makes IsLoggedIn return false.
        this.facebookConnectedAuthToken = null;
        this.facebookConnectedUserId = null;
        if (FacebookLoginCancelled != null)
        {
            FacebookLoginCancelled();
        }

        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    #endregion

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        return;
    }

    static public IEnumerator LoadSocialNetworkProfilePictureAsync(  string url
                                                                   , UITexture texture
                                                                   , System.Action OnProfilePictureReady
                                                                   , string lName)
    {
        // A null url ends the coroutine at once, and OnProfilePictureReady is not called.
        if (url == null)
        {
            yield break;
        }
        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;

        // check for errors
        if (!string.IsNullOrEmpty(getImageWWW.error)) {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        }
        else {
            // A 4x4 placeholder that LoadImageIntoTexture replaces with the downloaded image and
            // its size.
            texture.mainTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            // assign texture
            getImageWWW.LoadImageIntoTexture((Texture2D) texture.mainTexture);
            // With lName "Top" and the url being the graph prefix plus "123/picture?type=large",
            // the name becomes "Top_ProfilePic_123/picture".
            texture.mainTexture.name = lName + url.Replace("http://graph.facebook.com/", "_ProfilePic_").Split('?')[0];
            
            // Waits one frame before notifying the caller.
            yield return null;

            if(OnProfilePictureReady != null)
            {
                OnProfilePictureReady();
            }

        }

        // Reached on both the error and success paths, so the request is always disposed once the
        // download finishes.
        getImageWWW.Dispose();
        getImageWWW = null;
    }


    //debug function to prevent or at leat soften memory problems
    static public void DeleteProfielPicture(UITexture lTexture)
    {
        if (lTexture != null && lTexture.mainTexture != null)
        {
            // Frees the texture at once; clearing the field afterwards leaves no reference to the
            // destroyed object.
            Texture2D.DestroyImmediate(lTexture.mainTexture);
            lTexture.mainTexture = null;
        }
    }
}
