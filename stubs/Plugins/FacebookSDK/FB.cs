// Stand-in for the Facebook Unity SDK's FB: signs in the local user that the settings name, with no
// Facebook service involved. Settings (environment variables): FB_USER_ID (required to sign in) and
// FB_USER_NAME. The access token is "local|<FB_USER_ID>|<FB_USER_NAME>". Login with no FB_USER_ID answers
// with an error. As the SDK keeps its session on the device, the signed-in id is kept in PlayerPrefs
// ("FB.SessionUserId") and Init restores it while FB_USER_ID still names the same user.
using System;
using Facebook;
using UnityEngine;

public static class FB
{
	const string SessionKey = "FB.SessionUserId";

	static bool s_IsInitialized;
	static string s_UserId = "";
	static string s_AccessToken = "";

	public static bool IsInitialized
	{
		get { return s_IsInitialized; }
	}

	public static bool IsLoggedIn
	{
		get { return !string.IsNullOrEmpty(s_AccessToken); }
	}

	public static string UserId
	{
		get { return s_UserId; }
	}

	public static string AccessToken
	{
		get { return s_AccessToken; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		s_IsInitialized = true;
		string lUserId = SettingUserId();
		if (!string.IsNullOrEmpty(lUserId) && PlayerPrefs.GetString(SessionKey, "") == lUserId)
		{
			SignIn(lUserId);
		}
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// Signs in the user named by FB_USER_ID; the callback gets an FBResult, with an Error when no user is set.
	/// </summary>
	public static void Login(string scope, FacebookDelegate callback = null)
	{
		string lUserId = SettingUserId();
		FBResult lResult;
		if (string.IsNullOrEmpty(lUserId))
		{
			lResult = new FBResult("No Facebook user is set (FB_USER_ID).");
		}
		else
		{
			SignIn(lUserId);
			PlayerPrefs.SetString(SessionKey, lUserId);
			PlayerPrefs.Save();
			lResult = new FBResult(null);
		}
		if (callback != null)
		{
			callback(lResult);
		}
	}

	public static void Logout()
	{
		s_UserId = "";
		s_AccessToken = "";
		PlayerPrefs.DeleteKey(SessionKey);
		PlayerPrefs.Save();
	}

	static string SettingUserId()
	{
		return Environment.GetEnvironmentVariable("FB_USER_ID");
	}

	static void SignIn(string userId)
	{
		s_UserId = userId;
		s_AccessToken = "local|" + userId + "|" + (Environment.GetEnvironmentVariable("FB_USER_NAME") ?? "");
	}
}
