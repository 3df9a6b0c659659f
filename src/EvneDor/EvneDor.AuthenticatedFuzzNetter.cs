using System.Collections.Generic;
using UnityEngine;

namespace EvneDor
{
	/// <summary>
	/// A fuzznetter that sends its session and client description with every request. The session
	/// comes from a sign-in (see ConnectivityMonitor.RefreshSession); requests made without a valid
	/// one are answered with a SessionAuthenticationError.
	/// </summary>
	public class AuthenticatedFuzzNetter : EncryptedFuzzNetter
	{
		public FuzzNetSession Session;
		public string ClientVersion;
		public string ClientBuildType;

		/// <summary>
		/// The lowest client version the server accepts, as it last reported; empty if it names none.
		/// </summary>
		public string RequiredClientVersion;

		public AuthenticatedFuzzNetter(List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions)
		{
		}

		public override void PopulateRequestHeaders(Dictionary<string, string> headers, Options options)
		{
			base.PopulateRequestHeaders(headers, options);

			headers["clientversion"] = ClientVersion ?? string.Empty;
			headers["clientbuildtype"] = ClientBuildType ?? string.Empty;
			if (Session != null)
			{
				headers["session"] = Session.SessionId;
			}
		}

		public override void HandleResponses(WWW www, FuzzNetRequest[] requests, Options options)
		{
			if (www.responseHeaders.ContainsKey("REQUIREDCLIENTVERSION"))
			{
				RequiredClientVersion = www.responseHeaders["REQUIREDCLIENTVERSION"];
			}

			base.HandleResponses(www, requests, options);
		}
	}
}
