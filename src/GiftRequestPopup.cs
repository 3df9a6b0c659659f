/*
 * A message popup telling the player that a friend sent a gift request. CreateMessage queues it
 * with the friend's info, the message manager passes that to MessageSetup, and ShowMenu then fills
 * the subtitle and downloads the friend's picture with WWW, showing the face only once a texture
 * arrives. HideMenu stops an unfinished download and releases the loaded texture.
 */
using System.Collections;
using UnityEngine;
using EvneDor.UserAccount.Common;

public class GiftRequestPopup : UISingletonScreen<GiftRequestPopup>, MessageScreens.IMessage
{
    [SerializeField]
    UITexture friendFace;
    [SerializeField]
    UILabel subtitle;

    /// <summary>
    /// Kept so HideMenu can stop an unfinished download; the completion callback clears it.
    /// </summary>
    IEnumerator loadPictureTask;
    private BasicSocialUserInformation friendInfo;

    protected override string m_ScreenName
    {
        get
        {
            return "GiftRequest";
        }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        friendFace.gameObject.SetActive(false);

        // friendInfo comes from MessageSetup, so that must run before ShowMenu; the {0} in the
        // localised text becomes the friend's name.
        subtitle.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FriendGiftPopupMessage).Replace("{0}", friendInfo.DisplayName);
        friendFace.mainTexture = null;

        friendFace.gameObject.SetActive(false);

        loadPictureTask = LoadSocialPicture(friendInfo.ImageUrl, delegate(Texture2D texture)
        {
            // Unity objects test false when null or destroyed, so a failed download leaves the
            // face hidden.
            if (texture)
            {
                friendFace.mainTexture = texture;
                friendFace.gameObject.SetActive(true);
            }
            loadPictureTask = null;
        });

        StartCoroutine(loadPictureTask);
    }

    public override void HideMenu()
    {
        base.HideMenu();

        if (loadPictureTask != null)
        {
            StopCoroutine(loadPictureTask);
        }

        // ShowMenu also nulls the texture before each new download, so only a texture loaded
        // during this showing is released here.
        if (friendFace.mainTexture != null)
        {
            Resources.UnloadAsset(friendFace.mainTexture);
            Destroy(friendFace.mainTexture);

            friendFace.mainTexture = null;
        }
    }

    private static IEnumerator LoadSocialPicture(string url, System.Action<Texture2D> onComplete)
    {
        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;

        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
            // The error path calls back with null, which the callback treats as no picture.
            onComplete(null);
        }
        else
        {
            onComplete(getImageWWW.textureNonReadable);
        }

        getImageWWW.Dispose();
    }

    public static void CreateMessage(BasicSocialUserInformation requestingFriend)
    {
        MessageScreens.MessageManager.Instance.CreateMessage("GiftRequest", requestingFriend);
    }


    #region IMessage
    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
        friendInfo = (BasicSocialUserInformation) pMsg.messageData;
    }

    public bool ReadyToDisplayMessage()
    {
        // Always ready, since the popup needs only the friend data passed in MessageSetup.
        return true;
    }

    public void OnMessageManagerWillShow()
    {
    }
    #endregion

    public void OnTestMessage(out object pMessageData)
    {
        // Sample friend data for testing the message.
        pMessageData = new BasicSocialUserInformation
        {
            DisplayName = "Spit the Dog",
            ImageUrl = "http://newsimg.bbc.co.uk/media/images/40235000/jpg/_40235533_spit203.jpg"
        };
    }


    bool MessageScreens.IMessage.IsScreenActive {  get { return IsScreenActive; } }
}
