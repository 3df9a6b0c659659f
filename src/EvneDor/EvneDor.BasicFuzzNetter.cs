using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using EvneDor.MiniJSON;

namespace EvneDor
{
	/// <summary>
	/// Sends FuzzNetRequests to the FuzzNet servers through the FuzzNetWWWSpool. Each Update posts
	/// the queued requests to an endpoint + REQUEST_PATH as a JSON array of the serialised
	/// requests; the server answers with a JSON array holding one response or error object per
	/// request, in the same order.
	/// </summary>
	public class BasicFuzzNetter
	{
		public const string REQUEST_PATH = "/fuzznet";

		public enum ErrorMode
		{
			NONE,
			/// <summary>
			/// Errors are logged, for requests that nobody waits on.
			/// </summary>
			REPORT_ERROR
		}

		[Serializable]
		public class Options
		{
			/// <summary>
			/// A network failure gives the requests a FuzznetNetworkAccessError instead of leaving
			/// both their response and error null.
			/// </summary>
			public bool networkErrorAsFuzzNetError;
			public ErrorMode errorMode;
		}

		public delegate void HandleCallbacksDelegate(FuzzNetRequest[] requests);

		/// <summary>
		/// Sees every answered batch before the requests' callbacks run; it calls continueProcessing
		/// with the requests whose callbacks should run now.
		/// </summary>
		public delegate void AllRequestResponsesDelegate(FuzzNetRequest[] requests, HandleCallbacksDelegate continueProcessing);

		public event AllRequestResponsesDelegate OnResponseReceivedForRequests;

		public List<string> endPointUrls;

		private class PendingRequest
		{
			public FuzzNetRequest request;
			public Options options;
		}

		private Options m_DefaultOptions;
		private int m_MaxRequestsPerBatch;
		private List<PendingRequest> m_PendingRequests = new List<PendingRequest>();

		public BasicFuzzNetter(List<string> lEndPointUrls, int lMaxRequestsPerBatch) : this(lEndPointUrls, null, lMaxRequestsPerBatch)
		{
		}

		public BasicFuzzNetter(List<string> lEndPointUrls, Options lDefaultOptions, int lMaxRequestsPerBatch)
		{
			m_DefaultOptions = lDefaultOptions ?? new Options();
			m_MaxRequestsPerBatch = lMaxRequestsPerBatch;

			endPointUrls = new List<string>();
			for (int i = 0; i < lEndPointUrls.Count; i++)
			{
				// A seed may name a build setting in braces, e.g. "127.0.0.1:{GAME_SERVER_PORT}".
				SafelyAddEndpoint(Regex.Replace(lEndPointUrls[i], @"\{(\w+)\}", lMatch => BuildConfig.GetData(lMatch.Groups[1].Value)));
			}
		}

		/// <summary>
		/// Adds an endpoint unless it is already known.
		/// </summary>
		public void SafelyAddEndpoint(string lEndPointUrl)
		{
			if (!string.IsNullOrEmpty(lEndPointUrl) && !endPointUrls.Contains(lEndPointUrl))
			{
				endPointUrls.Add(lEndPointUrl);
			}
		}

		public void Send(FuzzNetRequest lRequest, Options lOptions = null)
		{
			Send(new FuzzNetRequest[] { lRequest }, lOptions);
		}

		/// <summary>
		/// Queues the requests for the next Update. The answers arrive on a later frame, so callbacks
		/// may be attached after this call.
		/// </summary>
		public void Send(FuzzNetRequest[] lRequests, Options lOptions = null)
		{
			for (int i = 0; i < lRequests.Length; i++)
			{
				m_PendingRequests.Add(new PendingRequest() { request = lRequests[i], options = lOptions ?? m_DefaultOptions });
			}
		}

		/// <summary>
		/// Sends the queued requests, those with like options together, at most m_MaxRequestsPerBatch
		/// to a POST.
		/// </summary>
		public virtual void Update()
		{
			while (m_PendingRequests.Count > 0)
			{
				Options tOptions = m_PendingRequests[0].options;
				List<FuzzNetRequest> tBatch = new List<FuzzNetRequest>();
				for (int i = 0; i < m_PendingRequests.Count && tBatch.Count < m_MaxRequestsPerBatch; )
				{
					Options tOther = m_PendingRequests[i].options;
					if (tOther.networkErrorAsFuzzNetError == tOptions.networkErrorAsFuzzNetError && tOther.errorMode == tOptions.errorMode)
					{
						tBatch.Add(m_PendingRequests[i].request);
						m_PendingRequests.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}

				SendBatch(tBatch.ToArray(), tOptions);
			}
		}

		private void SendBatch(FuzzNetRequest[] lRequests, Options lOptions)
		{
			// Headers first: an encrypting fuzznetter picks the key for the body there.
			Dictionary<string, string> tHeaders = new Dictionary<string, string>();
			PopulateRequestHeaders(tHeaders, lOptions);

			StringBuilder tBody = new StringBuilder("[");
			for (int i = 0; i < lRequests.Length; i++)
			{
				tBody.Append((i > 0 ? "," : string.Empty) + lRequests[i].Serialise());
			}
			tBody.Append("]");

			FuzzNetWWWSpool.SendRequest(endPointUrls.ToArray(), REQUEST_PATH, GenerateRequestBytes(tBody.ToString()), tHeaders, (WWW www) =>
			{
				if (!string.IsNullOrEmpty(www.error))
				{
					HandleNetworkError(lRequests, lOptions, www.error);
				}
				else
				{
					HandleResponses(www, lRequests, lOptions);
				}
			});
		}

		public virtual void PopulateRequestHeaders(Dictionary<string, string> headers, Options options)
		{
			headers["Content-Type"] = "application/json";
		}

		protected virtual byte[] GenerateRequestBytes(string requestString)
		{
			return Encoding.UTF8.GetBytes(requestString);
		}

		public virtual void HandleResponses(WWW www, FuzzNetRequest[] requests, Options options)
		{
			HandleResponses(Encoding.UTF8.GetString(www.bytes), requests, options);
		}

		/// <summary>
		/// Hands each request the object at its position in the answer: a FuzzNetError becomes its
		/// fuzznetError, any other FuzzNetResponse its fuzznetResponse.
		/// </summary>
		public void HandleResponses(string responseString, FuzzNetRequest[] requests, Options options)
		{
			List<object> tAnswers = Json.Deserialize(responseString) as List<object> ?? new List<object>();

			for (int i = 0; i < requests.Length; i++)
			{
				object tAnswer = i < tAnswers.Count ? EvneDorTools.ConvertObject(tAnswers[i]) : null;

				requests[i].fuzznetError = tAnswer as FuzzNetError;
				requests[i].fuzznetResponse = requests[i].fuzznetError == null ? tAnswer as FuzzNetResponse : null;
				if (requests[i].fuzznetResponse == null && requests[i].fuzznetError == null)
				{
					requests[i].fuzznetError = new FuzzNetError() { message = "[FuzzNet] No usable answer to " + requests[i].GetType().Name + "." };
				}
			}

			DispatchResponses(requests, options);
		}

		private void HandleNetworkError(FuzzNetRequest[] lRequests, Options lOptions, string lMessage)
		{
			for (int i = 0; i < lRequests.Length; i++)
			{
				lRequests[i].fuzznetResponse = null;
				lRequests[i].fuzznetError = lOptions.networkErrorAsFuzzNetError ? new FuzznetNetworkAccessError() { message = lMessage } : null;
			}

			DispatchResponses(lRequests, lOptions);
		}

		private void DispatchResponses(FuzzNetRequest[] lRequests, Options lOptions)
		{
			if (lOptions.errorMode == ErrorMode.REPORT_ERROR)
			{
				for (int i = 0; i < lRequests.Length; i++)
				{
					if (lRequests[i].fuzznetError != null)
					{
						Debug.LogError("[FuzzNet] " + lRequests[i].GetType().Name + " failed: " + lRequests[i].fuzznetError.message);
					}
				}
			}

			if (OnResponseReceivedForRequests != null)
			{
				OnResponseReceivedForRequests(lRequests, InvokeCallbacks);
			}
			else
			{
				InvokeCallbacks(lRequests);
			}
		}

		private void InvokeCallbacks(FuzzNetRequest[] lRequests)
		{
			for (int i = 0; i < lRequests.Length; i++)
			{
				if (lRequests[i].fuzznetRequestCompleteCallback != null)
				{
					lRequests[i].fuzznetRequestCompleteCallback(lRequests[i]);
				}
			}
		}
	}
}
