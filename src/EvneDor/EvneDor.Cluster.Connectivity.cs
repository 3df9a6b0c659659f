/*
 * Tracks whether a network client can reach its servers by sending a server-list request at
 * intervals, and turns the results into online and offline events plus session re-authentication.
 * ConnectivityMonitor owns one FuzzNetterLink, which wraps the client, keeps its starting
 * endpoints as seeds, and holds the online state and the up and down events; the first monitor
 * built also fills the static Primary slot. Update must be called regularly and polls once the
 * interval has passed; a successful reply rebuilds the endpoints from the seeds plus the server's
 * list and syncs the clock. Session errors, whether from a poll or from any response batch the
 * link intercepts, are queued until the re-authentication handler reports back, and are resent if
 * it succeeds. IndicatorController combines the link's state with a zone flag to decide whether an
 * offline indicator shows.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using EvneDor.Ribbit.LoadBalancing;

namespace EvneDor
{
    public class ConnectivityMonitor
    {
        /// <summary>
        /// Minimum number of seconds between polls, compared in Update against real time elapsed
        /// since LastPollTime.
        /// </summary>
        public int PollingIntervalInSeconds;
        protected FuzzNetterLink _linkedFuzzNetter;

        /// <summary>
        /// Wires up the link before anything else: the response hook goes on the client, and
        /// EnableRibbit captures the client's current endpoints as seeds, so the seeds are whatever
        /// endpoints the client held at construction.
        /// </summary>
        public ConnectivityMonitor(BasicFuzzNetter lFuzzNetter, int lPollingIntervalInSeconds)
        {
            PollingIntervalInSeconds = lPollingIntervalInSeconds;

            _linkedFuzzNetter = new FuzzNetterLink();
            _linkedFuzzNetter.FuzzNetter = lFuzzNetter;
            _linkedFuzzNetter.Monitor = this;
            // From here on every response batch the client reports passes through
            // OnResponseCallback before reaching its requesters.
            _linkedFuzzNetter.FuzzNetter.OnResponseReceivedForRequests += new BasicFuzzNetter.AllRequestResponsesDelegate(_linkedFuzzNetter.OnResponseCallback);
            _linkedFuzzNetter.EnableRibbit();

            // Only authenticated clients get a re-authentication handler; for any other client
            // ResolveSessionErrors logs an error and returns before the handler would be used.
            if (lFuzzNetter is AuthenticatedFuzzNetter)
            {
                // The handler signs in again and reports success when the sign-in request came
                // back without an error; ResolveSessionErrors uses that flag to either resend
                // queued requests or take the link offline.
                _linkedFuzzNetter.OnSessionRequiresReauthentication += (fuzzNetter, sessionReauthenticationComplete) =>
                {
                    RefreshSession((signInRequest) =>
                    {
                        sessionReauthenticationComplete(signInRequest.fuzznetError == null);
                    });
                };
            }

            // The first monitor constructed claims the static slot and later ones never replace
            // it, so CheckForInternetConnectionInstantly polls this link even when it is called on
            // another monitor.
            if (m_Primary == null)
            {
                m_Primary = _linkedFuzzNetter;
            }
        }

        /// <summary>
        /// Static and therefore shared by all monitors; it stays null until the first monitor is
        /// constructed.
        /// </summary>
        private static FuzzNetterLink m_Primary;

        [Obsolete("Typically used to connect to connection up/down events. These are pointless, unreliable, and will be deprecated soon. ye be warned, this will become private in the near future. If you want to check internet connection. use Application.InternetReachability instead, or write your code to respond to a failed connection.")]
        public static FuzzNetterLink Primary 
        {
            get
            {
                if (m_Primary == null && FuzzNetterManager.Instance == null)
                {
                    // this is probably enough; I don't think we want to force every game to use the main
                    // fuzznetter manager instance anymore.
                }

                return m_Primary;
            }
        }

        public void Update()
        {
            // Polls when the interval has passed or when LastPollTime is exactly 0, which is the
            // starting value and also the value OnResponseCallback writes after it sees an offline
            // response, so the next call polls at once. Example: with an interval of 10 and a last
            // poll at 5, the next poll happens once real time is past 15.
            if( (Time.realtimeSinceStartup - _linkedFuzzNetter.LastPollTime > PollingIntervalInSeconds) || _linkedFuzzNetter.LastPollTime == 0.0f )
            {
                PollFuzzNetter(_linkedFuzzNetter);
            }
        }

        /// <summary>
        /// Sends one server-list request and, when it completes, updates endpoints, clock and
        /// online state; the optional callback receives true on success and false on any error.
        /// </summary>
        private void PollFuzzNetter(FuzzNetterLink link, Action<bool> HasInternetCallback = null)
        {
            // Truncated to whole seconds. During the first second this gives 0, which Update would
            // read as never polled, so 0.1 is written instead to stop a poll on every frame.
            link.LastPollTime = (int)Time.realtimeSinceStartup;
            if(link.LastPollTime == 0)
            {
                link.LastPollTime = 0.1f;
            }

            if (link.SupportsRibbit)
            {
                var updaterequest = new GetServerList();
                // Network failures are requested as errors, so the completion callback below sees
                // them through fuzznetError instead of getting an empty response.
                link.FuzzNetter.Send(updaterequest, new BasicFuzzNetter.Options { 
                    networkErrorAsFuzzNetError = true 
                });
                updaterequest.fuzznetRequestCompleteCallback = (req) =>
                {
                    if (req.fuzznetError != null)
                    {
                        if (req.fuzznetError is FuzznetNetworkAccessError)
                        {
                            // If we get an error, we should set our seeds back to their defaults
                            link.FuzzNetter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());
                            // The endpoints were just reset to the seeds; going offline raises
                            // OnConnectionDown only when the link was online or had no known state
                            // yet.
                            link.SetToOfflineMode();
                        }
                        else if (req.fuzznetError is SessionAuthenticationError)
                        {
                            Debug.Log("[Connectivity] Session error - may be in need of re-authentication.");
                            // A session error on the poll itself joins the same queue as
                            // intercepted ones, so the poll request is resent after
                            // re-authentication.
                            ResolveSessionErrors(link, new[]{ req });
                        }
                        else
                        {
                            Debug.LogError("[Connectivity] An unknown connection error has occurred while updating the load balancing list.");
                        }

                        // The callback gets false for all three error kinds, including session
                        // errors that may later be resolved.
                        if (HasInternetCallback != null)
                        {
                            HasInternetCallback(false);
                        }
                    }
                    else
                    {
                        var response = (GetServerListResponse)req.fuzznetResponse;

                        // Rebuilt from the seeds on every successful poll, so endpoints from
                        // earlier replies don't pile up. Example: with seeds [A], each reply's
                        // entries are passed in turn to SafelyAddEndpoint starting again from [A].
                        link.FuzzNetter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());
                        for (int i = 0; i < response.serverList.Length; i++)
                        {
                            link.FuzzNetter.SafelyAddEndpoint(response.serverList[i]);
                        }

                        FuzzNetTime.SynchroniseWithServerTime(response.dateTime);

                        // Raises OnConnectionUp only on a change from offline or from unknown.
                        link.SetToOnlineMode();

                        if (HasInternetCallback != null)
                        {
                            HasInternetCallback(true);
                        }
                    }
                };
            }
            else
            {
                // No request is sent on this path, LastPollTime has already been updated, and
                // HasInternetCallback is not invoked.
                Debug.LogWarning("[Connectivity] Non-ribbit clusters are not currently supported - skipping FuzzNetter");
            }
        }

        public void CheckForInternetConnectionInstantly(Action<bool> hasInternetCallback)
        {
            PollFuzzNetter(m_Primary, hasInternetCallback);
        }

        /// <summary>
        /// Per-client state: last poll time, seeds, a three-way online flag and the up and down
        /// events. It also acts as the filter that the client runs on every response batch.
        /// </summary>
        public class FuzzNetterLink
        {
            /// <summary>
            /// Zero means poll at the next Update.
            /// </summary>
            public float LastPollTime;

            public event ConnectivityStatusChangeDelegate OnConnectionUp;
            public event ConnectivityStatusChangeDelegate OnConnectionDown;

            public AttemptSessionReauthenticationDelegate OnSessionRequiresReauthentication;

            /// <summary>
            /// Null means no status has been reported yet. CurrentlyOnline reads null as false, but
            /// SetToOfflineMode treats null as a change, so the very first failure still raises
            /// OnConnectionDown.
            /// </summary>
            private bool? _CurrentlyOnline;
            public bool CurrentlyOnline
            {
                get
                {
                    return _CurrentlyOnline ?? false;
                }
            }

            public BasicFuzzNetter FuzzNetter;

            public ConnectivityMonitor Monitor;

            // supported modes

            private bool _SupportsRibbit;
            public bool SupportsRibbit
            {
                get
                {
                    return _SupportsRibbit;
                }
            }

            /// <summary>
            /// Turns on server-list polling and takes a snapshot of the current endpoints as seeds;
            /// FuzzNetter must already be set. Returns the link itself.
            /// </summary>
            public FuzzNetterLink EnableRibbit()
            {
                _SupportsRibbit = true;
                InitialSeeds = new List<string>(FuzzNetter.endPointUrls.ToArray());
                return this;
            }

            public List<string> InitialSeeds;



            public void SetToOnlineMode()
            {
                // Also true when the state is still unknown, so the first success always raises
                // OnConnectionUp.
                if (!CurrentlyOnline)
                {
                    Debug.Log("[Connectivity] Connection has come up.");
                    _CurrentlyOnline = true;
                    if (OnConnectionUp != null)
                    {
                        OnConnectionUp(FuzzNetter);
                    }
                    else
                    {
                        Debug.LogWarning("[Connectivity] OnConnectionUp has no listeners.");
                    }
                }
            }

            public void SetToOfflineMode()
            {
                if (CurrentlyOnline || _CurrentlyOnline == null)
                {
                    Debug.Log("[Connectivity] Connection has gone down.");
                    _CurrentlyOnline = false;
                    if (OnConnectionDown != null)
                    {
                        OnConnectionDown(FuzzNetter);
                    }
                    else
                    {
                        Debug.LogWarning("[Connectivity] OnConnectionDown has no listeners.");
                    }
                }
                else
                {
                    // Reached only when the state is already false, so repeated failures log
                    // without raising the event again.
                    Debug.Log("[Connectivity] Connection is still down.");
                }
                
            }

            /// <summary>
            /// Filters a response batch before it reaches requesters. Requests that failed with a
            /// session error are held back and handed to ResolveSessionErrors, and the rest go on
            /// through continueProcessing. Example: with three requests where one has a session
            /// error and one has neither an error nor a response, the link goes offline, the first
            /// is queued for resending, and the other two are passed on.
            /// </summary>
            public void OnResponseCallback(FuzzNetRequest[] requests, BasicFuzzNetter.HandleCallbacksDelegate continueProcessing)
            {
                List<FuzzNetRequest> tempRequests = new List<FuzzNetRequest>(requests);

                bool needReauth = false;

                bool offlineModeReported = false;

                List<FuzzNetRequest> finishedRequests = new List<FuzzNetRequest>();

                for (int i = 0; i < requests.Length; i++)
                {
                    if (requests[i].fuzznetError == null && requests[i].fuzznetResponse == null)
                    {
                        // a request with neither an error nor a response indicates that there
                        // probably was no internet connection.
                        offlineModeReported = true;
                    }

                    if (requests[i].fuzznetError != null && requests[i].fuzznetError is SessionAuthenticationError)
                    {
                        needReauth = true;
                        finishedRequests.Add(requests[i]);
                        // Removal happens on the copy, not on the array being looped over, so the
                        // loop indices stay valid.
                        tempRequests.Remove(requests[i]);
                    }
                }

                if (offlineModeReported)
                {
                    SetToOfflineMode();
                    // Zero makes the next Update poll straight away to check whether the
                    // connection has come back.
                    LastPollTime = 0;
                }

                if (needReauth)
                {
                    needReauth = true;
                    Monitor.ResolveSessionErrors(this, finishedRequests.ToArray());
                }

                // If every request failed with a session error, continueProcessing is not called
                // at all.
                if (tempRequests.Count > 0)
                {
                    continueProcessing(tempRequests.ToArray());
                }
            }
        }

        /// <summary>
        /// Requests waiting for re-authentication to finish. A non-null list means a
        /// re-authentication is already in progress, so new session errors are appended to it
        /// instead of starting another one.
        /// </summary>
        private List<FuzzNetRequest> m_RequestsToBeSentAfterSessionResolution;
        /// <summary>
        /// Returns false when the client isn't authenticated or no handler is set, and true once
        /// the requests are queued. The session is cleared before the handler is checked, so it is
        /// cleared even when false is returned for a missing handler.
        /// </summary>
        private bool ResolveSessionErrors(FuzzNetterLink link, FuzzNetRequest[] requests)
        {
            var authenticatedFuzzNetter = link.FuzzNetter as AuthenticatedFuzzNetter;
            if(authenticatedFuzzNetter == null)
            {
                Debug.LogError("[Connectivity] ResolveSessionErrors called on FuzzNetter which is not of type AuthenticatedFuzzNetter.");
                return false;
            }

            // clear our session so that subsequent requests are not made with it
            authenticatedFuzzNetter.Session = null;

            // All subsequent calls that fail need to follow the same process; and should not propage up to the requester;
            if (link.OnSessionRequiresReauthentication != null)
            {
                // wait for authentication to complete
                // this means we'll keep a list of requests and iteratively add to them when a new auth error is returned.
                if(m_RequestsToBeSentAfterSessionResolution != null)
                {
                    // A re-authentication is already running; these requests go out in the same
                    // batch when it finishes.
                    m_RequestsToBeSentAfterSessionResolution.AddRange(requests);
                }
                else
                {
                    m_RequestsToBeSentAfterSessionResolution = new List<FuzzNetRequest>();
                    m_RequestsToBeSentAfterSessionResolution.AddRange(requests);

                    // Only the first error of a burst calls the handler. Its completion either
                    // resends everything queued so far as one batch or takes the link offline,
                    // then clears the queue so the next error starts a new cycle.
                    link.OnSessionRequiresReauthentication(authenticatedFuzzNetter, (success) =>
                    {
                        if (success)
                        {
                            // If the session has been successfully refreshed, re-attempt the failed operation.
                            link.FuzzNetter.Send(m_RequestsToBeSentAfterSessionResolution.ToArray(), new BasicFuzzNetter.Options());
                        }
                        else
                        {
                            Debug.LogError("[Connectivity] OnSessionRequiresReauthentication handler was unable to restore session validity.");
                            link.SetToOfflineMode();
                        }
                        // Clear up the pending request list
                        m_RequestsToBeSentAfterSessionResolution = null;
                    });
                }
            }
            else
            {
                // Returns false without resending; the session has already been cleared and the
                // queued requests are dropped.
                Debug.LogWarning("[Connectivity] OnSessionRequiresReauthentication has no listeners.");
                return false;
            }            

            return true;
        }

        /// <summary>
        /// Signs in anonymously with the stored identifier and, on success, installs the response
        /// as the client's session. OnComplete receives the sign-in request whether or not it
        /// failed, but it is never called for a client that isn't authenticated.
        /// </summary>
        public void RefreshSession(Action<FuzzNetRequest> OnComplete)
        {
            if (!(_linkedFuzzNetter.FuzzNetter is AuthenticatedFuzzNetter))
                return;

            var lFuzzNetter = _linkedFuzzNetter.FuzzNetter as AuthenticatedFuzzNetter;
#pragma warning disable CS0618
            var signInRequest = new EvneDor.Session.Simple.SimpleSignIn(AnonymousIdentifierManager.AnonymousIdentifier);
            // Tells the server whether this identifier is still provisional, meaning it has not
            // been confirmed yet.
            signInRequest.IsFirstUseOfIdentifier = AnonymousIdentifierManager.AnonymousIdentifierIsProvisional;
            lFuzzNetter.Send(signInRequest);
            signInRequest.fuzznetRequestCompleteCallback = (reqB) =>
            {
                if (signInRequest.fuzznetError == null)
                {
                    var response = (EvneDor.Session.Simple.SimpleSignInResponse)signInRequest.fuzznetResponse;
                    // An identifier issued by the server replaces the local one; otherwise this
                    // successful sign-in confirms a provisional identifier.
                    if (response.NewIdentifier != null)
                    {
                        AnonymousIdentifierManager.OnNewIdentifierProvidedByServer(response.NewIdentifier);
                    }
                    else if (AnonymousIdentifierManager.AnonymousIdentifierIsProvisional)
                    {
                        AnonymousIdentifierManager.ConfirmProvisionalIdentifier();
                    }

                    lFuzzNetter.Session = response;
                }
                OnComplete(signInRequest);
            };
#pragma warning restore CS0618
        }

        /// <summary>
        /// The handler must call sessionReauthenticationComplete once with the outcome; until it
        /// does, the pending queue stays open and keeps collecting failed requests.
        /// </summary>
        public delegate void AttemptSessionReauthenticationDelegate(AuthenticatedFuzzNetter fuzzNetter, Action<bool> sessionReauthenticationComplete);

        public delegate void ConnectivityStatusChangeDelegate(BasicFuzzNetter fuzzNetter);

        /// <summary>
        /// Shows the indicator only when the zone flag is set and the link is not online, with an
        /// unknown state counting as not online. It re-checks on every zone assignment and every up
        /// or down event.
        /// </summary>
        public class IndicatorController
        {
            public delegate void DisplayStatusChangeDelegate(bool showIndicator);
            public event DisplayStatusChangeDelegate OnDisplayStatusChange;

            private bool _IsInsideDisplayableZone;
            public bool IsInsideDisplayableZone
            {
                get
                {
                    return _IsInsideDisplayableZone;
                }

                set
                {
                    _IsInsideDisplayableZone = value;
                    // Raised on every assignment, even when the value has not changed.
                    StatusChangeOccured();
                }
            }

            private FuzzNetterLink _FuzzNetterLink;

            public IndicatorController(FuzzNetterLink fuzzNetterLink)
            {
                fuzzNetterLink.OnConnectionDown += OnConnectionChanged;
                fuzzNetterLink.OnConnectionUp += OnConnectionChanged;
                _FuzzNetterLink = fuzzNetterLink;
            }

            private void OnConnectionChanged(BasicFuzzNetter fuzzNetter)
            {
                StatusChangeOccured();
            }

            private void StatusChangeOccured()
            {
                // With no listeners nothing is checked, so the display state is only computed once
                // someone subscribes.
                if (OnDisplayStatusChange == null)
                    return;

                if(_IsInsideDisplayableZone && !_FuzzNetterLink.CurrentlyOnline)
                {
                    OnDisplayStatusChange(true);
                }
                else
                {
                    OnDisplayStatusChange(false);
                }
            }
        }
    }
}
