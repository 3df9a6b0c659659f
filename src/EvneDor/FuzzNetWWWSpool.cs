using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace EvneDor
{
    public class FuzzNetWWWSpool : MonoBehaviour
    {
        private const string PROTOCOL_PREFIX = "http://";
        private const string PROTOCOL_PREFIX_SECURE = "https://";
        private const int RETRIES_PER_NODE = 2;

        public class WWWTask
        {
            public static int indexCounter = 0;
            /// <summary>
            /// indexCounter increments on every construction, giving each task a distinct number
            /// for log lines.
            /// </summary>
            public int index = indexCounter++;

            public string[] endPoints;
            public string path;
            public byte[] postData;
            public Dictionary<string, string> headers;
            public Action<WWW> onWebRequestFinished;

            public WWW www;
            
        }

        private static Queue<WWWTask> wwwQueue = new Queue<WWWTask>();
        private static WWWTask currentTask = null;
        private static int lastSelectedServerIndex;
        /// <summary>
        /// Attempt counts for the current task only, indexed like its endPoints and reset on each
        /// dequeue.
        /// </summary>
        private static int[] endpointConnectionAttempts;
        
        private static FuzzNetWWWSpool m_Instance;

        public static int Count
        {
            // Includes the active task, so this is zero only when nothing is queued or running.
            get { return wwwQueue.Count + (currentTask == null ? 0 : 1); }
        }

        private void Awake()
        {
            if (m_Instance != null) {
                Debug.LogError("ASSERT: Reassigning FuzzNetWWWSpool. Is this intentional? Probably not.");
                Destroy(m_Instance.gameObject);
            }

            // Keeps the spool alive across scene loads so queued requests keep running.
            DontDestroyOnLoad(this.gameObject);
        }
        
        void Update()
        {
            _SpoolUpdate();
        }
        
        private static void _SpoolUpdate()
        {
            if (currentTask == null)
            {
                if (wwwQueue.Count > 0)
                {
                    currentTask = wwwQueue.Dequeue();
                    DebugLog("Unqueuing a request: " + currentTask.index);
                    endpointConnectionAttempts = new int[currentTask.endPoints.Length];
                    // If no endpoint can be tried, as with an empty endPoints array, the task is
                    // dropped here without its callback being called.
                    if (!PerformWWWInitiation())
                    {
                        DebugLog("Nulling a request: " + currentTask.index);
                        currentTask = null;
                    }
                }
            }
            else if (currentTask.www.isDone || !string.IsNullOrEmpty(currentTask.www.error))
            {
                DebugLog("Finished a request: " + currentTask.index);
                // Empty error means success: the callback runs once, and any exception it throws
                // is logged so the spool keeps going.
                if (string.IsNullOrEmpty(currentTask.www.error))
                {
                    try
                    {
                        DebugLog("Calling onWebRequestFinished for request: " + currentTask.index);
                        currentTask.onWebRequestFinished(currentTask.www);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    currentTask = null;
                }
                else if (!PerformWWWInitiation())
                {
                    // This is really only called either the request fails or when last retry fails
                    try
                    {
                        // Reached when the failed attempt cannot be restarted because every
                        // endpoint has used its attempts; the callback gets the failed WWW so it
                        // can read the error.
                        currentTask.onWebRequestFinished(currentTask.www);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    DebugLog("After retry, nulling a request: " + currentTask.index);
                    currentTask = null;
                }
            }
        }

        /// <summary>
        /// Without postData the request is a GET; the overloads differ only in which task fields
        /// they fill.
        /// </summary>
        public static void SendRequest(string[] endPoints, string path, Action<WWW> onWebRequestFinished)
        {
            wwwQueue.Enqueue(new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished });
        }

        public static void SendRequest(string[] endPoints, string path, byte[] postData, Action<WWW> onWebRequestFinished)
        {
            wwwQueue.Enqueue(new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished, postData = postData });
        }

        public static void SendRequest(string[] endPoints, string path, byte[] postData, Dictionary<string, string> headers, Action<WWW> onWebRequestFinished)
        {
            var task = new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished, postData = postData, headers = headers };
            wwwQueue.Enqueue(task);
            DebugLog("Queuing a request: " + task.index);
        }
        
        private static bool PerformWWWInitiation()
        {
            // Determine if there are still endpoints to try with
            bool endpointsStillToTry = false;
            for (int i = 0; i < endpointConnectionAttempts.Length; i++)
            {
                // An endpoint stays usable while its count is under RETRIES_PER_NODE.
                if (endpointConnectionAttempts[i] < RETRIES_PER_NODE)
                {
                    endpointsStillToTry = true;
                }
            }

            // Don't proceed if there are no endpoints left to resolve
            if (!endpointsStillToTry)
            {
                return false;
            }
            
            // Re-randomise the endpoint until we hit one that has not exceeded the retry count
            do
            {
                // The loop ends because the check above proved at least one endpoint is under the
                // limit. Example: three endpoints with counts 2, 1 and 2 leave only index 1, so
                // draws repeat until 1 comes up.
                lastSelectedServerIndex = UnityEngine.Random.Range(0, currentTask.endPoints.Length);
            } while (endpointConnectionAttempts[lastSelectedServerIndex] >= RETRIES_PER_NODE);

            // Send the request based on POST, POST(+headers) or GET
            if (currentTask.postData == null)
            {
                currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path));
                DebugLog("Started GET for request: " + currentTask.index);
            }
            else
            {
                if (currentTask.headers == null)
                {
                    currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path), currentTask.postData);
                    DebugLog("Started POST (without headers) for request: " + currentTask.index);
                }
                    
                else
                {
                    currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path), currentTask.postData, currentTask.headers);
                    DebugLog("Started POST (with headers) for request: " + currentTask.index);
                }
            }
            
            // Counted when the attempt starts, so a successful first attempt also uses one.
            endpointConnectionAttempts[lastSelectedServerIndex]++;

            return true;
        }

        private static string SanitiseEndpointUrl(string url) {
            if (url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX) || url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX_SECURE)) {
                return url;
            }
            return PROTOCOL_PREFIX + url;
        }

        public static void DebugLog(string msg)
        {
        }

        public static void ResetWWWSpoolQueue()
        {
            while(wwwQueue.Count > 0)
            {
                wwwQueue.Dequeue();
            }

            if (currentTask != null)
            {
                // The running request is not stopped; its callback is swapped for a no-op so its
                // result is discarded when it finishes.
                currentTask.onWebRequestFinished = delegate(WWW ignored) { };
            }
        }
    }
}
