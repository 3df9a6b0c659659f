using System;
using UnityEngine;

namespace EvneDor
{
	/// <summary>
	/// The identifier this device signs in to the server with. A new one is provisional until the
	/// server has accepted it; the server may hand out another one, and a social login may switch
	/// the device to the identifier already linked to that social account.
	/// </summary>
	public static class AnonymousIdentifierManager
	{
		private const string kIdentifierKey = "AnonymousIdentifier";
		private const string kProvisionalKey = "AnonymousIdentifierIsProvisional";

		public static string AnonymousIdentifier
		{
			get
			{
				if (PlayerPrefs.GetString(kIdentifierKey, string.Empty) == string.Empty)
				{
					SetIdentifier(Guid.NewGuid().ToString("N"), true);
				}
				return PlayerPrefs.GetString(kIdentifierKey, string.Empty);
			}
		}

		public static bool AnonymousIdentifierIsProvisional
		{
			get { return PlayerPrefs.GetInt(kProvisionalKey, 1) != 0; }
		}

		public static void ConfirmProvisionalIdentifier()
		{
			PlayerPrefs.SetInt(kProvisionalKey, 0);
			PlayerPrefs.Save();
		}

		public static void OnNewIdentifierProvidedByServer(string lIdentifier)
		{
			SetIdentifier(lIdentifier, false);
		}

		//Takes on the identifier the social account is linked to and signs in again with it.
		public static void OnSocialNetworkLogin(string lExistingIdentifier, Action lOnComplete)
		{
			if (string.IsNullOrEmpty(lExistingIdentifier) || lExistingIdentifier == AnonymousIdentifier)
			{
				lOnComplete();
				return;
			}

			SetIdentifier(lExistingIdentifier, false);
			ConnectivityMonitor.Primary.Monitor.RefreshSession(lSignIn => lOnComplete());
		}

		//The old identifier stays with the social account; the device starts a fresh one and signs in with it.
		public static void OnSocialNetworkLogout()
		{
			SetIdentifier(Guid.NewGuid().ToString("N"), true);
			ConnectivityMonitor.Primary.Monitor.RefreshSession(lSignIn => { });
		}

		private static void SetIdentifier(string lIdentifier, bool lProvisional)
		{
			PlayerPrefs.SetString(kIdentifierKey, lIdentifier);
			PlayerPrefs.SetInt(kProvisionalKey, lProvisional ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
