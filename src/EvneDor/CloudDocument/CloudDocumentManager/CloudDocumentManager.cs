/*
 * Keeps one named key-value document in local storage and reconciles it with a server copy over an
 * AuthenticatedFuzzNetter. Callers read and write values with TryGet and Set, then call
 * Synchronise. Synchronise runs a SynchroniseOperation chain: it loads or creates local state and
 * merges values set before loading, asks for the server timestamp, and fetches the server document
 * when it is newer. It then adopts that document, pushes local changes with SetDocument, or raises
 * a conflict for the caller to settle. Each step moves on from a network or event callback, so
 * callers learn the outcome only through the four events.
 */
using EvneDor.CloudDocument.Core;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EvneDor.CloudDocument.CloudDocumentManager {
    /// <summary>
    /// m_LocalDocument stays null until the first Synchronise reaches step one, so reads need a
    /// sync first, while writes made before then collect in m_PreSyncPool.
    /// </summary>
    public class CloudDocumentManager {
        #region Protected Classes
        /// <summary>
        /// One pass of the sync chain: each method hands off to the next either directly or from a
        /// request or event callback, and every piece of state it changes lives on the parent
        /// manager except willResultInChanges.
        /// </summary>
        private class SynchroniseOperation {
            ////////
            // Step 1: Set up local document state
            // Step 2: Compare timestamp and set as result if newer
            // Step 3: Fetch document if result is old
            // Step 4: Resolve differences if SaveTime > SyncTime
            // Step 5: Resolve conflict by calling event
            // Step 6: Re-submit resolved document back to server
            ////////////////////////////////////////
            // Operational Overview
            // 1) Start with local document state
            // 2) Fetch server timestamp and compare with local.
            // 3) Fetch document from server if mismatched, otherwise skip to step 4.
            // 4) If local has changes, resolve them, else skip to step 6.
            // 5) On resolve, reset change set and update sync timestamp. If not resolved because no conflict data, call event to resolve then return to step 5.
            // 6) Call synchronisation complete.
            ////////////////////////////////////////
            
            private CloudDocumentManager CDM;
            /// <summary>
            /// Passed to OnSynchronisationComplete; set true when the server document is fetched or
            /// chosen in a conflict, and set false when a conflict is settled in favour of local
            /// content.
            /// </summary>
            private bool willResultInChanges = false;

            public SynchroniseOperation(CloudDocumentManager parent) {
                CDM = parent;
            }
            public void Begin() {                
                Synchronise_Step1();
            }

            // Step 1: Set up local document state
            private void Synchronise_Step1() {
                // Only a pass that finds no document in memory loads from storage; later passes
                // take the else branch and just persist the in-memory state.
                if (CDM.m_LocalDocument == null) {
                    CDM.m_LocalDocument = CDM.m_Storage.LoadLocalDocumentState(CDM.m_Name);
                    // Nothing stored under this name, so an empty document starts with sync time
                    // -1: the current save time is then ahead of it, and any server timestamp of 0
                    // or more counts as newer.
                    if (CDM.m_LocalDocument == null) {
                        CDM.m_LocalDocument = new LocalDocumentState() {
                            name = CDM.m_Name,
                            lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false),
                            lastSyncTime = -1,
                            content = new Dictionary<string, object>(),
                            changedKeys = new List<string>(),
                            dataStructureVersion = CDM.m_DataStructureVersion
                        };
                    }

                    // Values given to Set before the document existed overwrite stored values of
                    // the same key, and the save time is bumped so step four treats them as
                    // unsynced edits.
                    if (CDM.m_PreSyncPool != null) {
                        foreach (var key in CDM.m_PreSyncPool.Keys) {
                            CDM.m_LocalDocument.content[key] = CDM.m_PreSyncPool[key];
                        }
                        CDM.m_PreSyncPool = null;
                        CDM.m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false);
                    }
                        
                    // A stored document from another data structure version must be converted
                    // first; the chain resumes at step two only when the listener hands back new
                    // content.
                    if (CDM.m_LocalDocument.dataStructureVersion != CDM.m_DataStructureVersion) {
                        if (CDM.OnDataRequiresUpgrade != null) {
                            bool hasRan = false;
                            CDM.OnDataRequiresUpgrade(CDM.m_LocalDocument.dataStructureVersion, CDM.m_LocalDocument.content, delegate (Dictionary<string, object> newContent) {
                                if (hasRan) { // Catch double-call
                                    return;
                                }
                                hasRan = true;
        
                                CDM.m_LocalDocument.content = newContent;
                                CDM.m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false);
                                Synchronise_Step2();
                            });
                        } else {
                            // Without a listener the return below ends the chain here, and neither
                            // a completion nor an error event fires.
                            Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnDataRequiresUpgrade event.");
                        }
                        return;
                    }
                } else {
                    // Save document to be safe
                    CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);
                }

                Synchronise_Step2();
            }

            // Step 2: Compare timestamp and set as result if newer
            private void Synchronise_Step2() {
                // Only the server timestamp is asked for first, so a document the client already
                // holds is not downloaded again.
                var getTimestampRequest = new Core.GetTimestamp() {
                    Name = CDM.m_Name,
                    DataStructureVersion = CDM.m_DataStructureVersion
                };
                CDM.m_FuzzNetter.Send(getTimestampRequest, new BasicFuzzNetter.Options {
                    networkErrorAsFuzzNetError = true
                });
                getTimestampRequest.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest request) {
                    bool mustFetchDocument = true;
                    TimestampResponse response = null;

                    if (request.fuzznetError != null) {
                        // A missing server document is not treated as an error: mustFetchDocument
                        // is cleared and the local document goes on to step four without a fetch.
                        if (request.fuzznetError is Core.NoSuchDocumentError) {
                            mustFetchDocument = false;
                        } else {
                            // If an error occurs, abort and tell the client
                            CDM.FireSynchronisationError(request.fuzznetError);
                            return;
                        }
                    } else {
                        response = request.fuzznetResponse as TimestampResponse;
                        // Server copy is older than what this client last synced. Example: sync
                        // 100, save 90, server 80 gives save 101; step three fetches the
                        // timestamp-80 document, step four sees 101 > 100, step five sees 80 is
                        // not above 100, and step six pushes with safety timestamp 80.
                        if (response.Timestamp < CDM.m_LocalDocument.lastSyncTime) {
                            // Safety time needs to be enough greater than the max we know!
                            // So lets update the lastSaveTime if its lower than the timestamp on the server
                            // We will still trigger a SetDocument call because lastSyncTime < SaveTime
                            if (CDM.m_LocalDocument.lastSaveTime < CDM.m_LocalDocument.lastSyncTime) {
                                CDM.m_LocalDocument.lastSaveTime = CDM.m_LocalDocument.lastSyncTime + 1;
                            }
                            
                            Synchronise_Step3();
                            return;
                        }
                    }
                    
                    // response is null only when mustFetchDocument is false, so the short-circuit
                    // keeps Timestamp from being read on null. Equal timestamps skip the fetch and
                    // reuse local content stamped with the server time.
                    if (mustFetchDocument && response.Timestamp > CDM.m_LocalDocument.lastSyncTime) {
                        Synchronise_Step3();
                    } else {
                        if (response != null) {
                            Synchronise_Step4(CDM.ConstructLocalCloudDocument(response.Timestamp));
                        } else {
                            // No server document exists, so the local document is stamped with its
                            // own last sync time, which is -1 for a fresh one.
                            Synchronise_Step4(CDM.ConstructLocalCloudDocument());
                        }
                    }
                };
            }

            // Step 3: Fetch document if result is old
            private void Synchronise_Step3() {
                var getDocumentRequest = new Core.GetDocument() {
                    Name = CDM.m_Name,
                    DataStructureVersion = CDM.m_DataStructureVersion
                };
                CDM.m_FuzzNetter.Send(getDocumentRequest, new BasicFuzzNetter.Options {
                    networkErrorAsFuzzNetError = true
                });
                getDocumentRequest.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest request) {
                    if (request.fuzznetError != null) {
                        CDM.FireSynchronisationError(request.fuzznetError);
                    } else {
                        // Stays true if step five then pushes local content without a conflict; a
                        // conflict choice overwrites it.
                        willResultInChanges = true;
                        Synchronise_Step4((request.fuzznetResponse as GetDocumentResponse).Document);
                    }
                };
            }

            // Step 4: Resolve differences if SaveTime > SyncTime
            private void Synchronise_Step4(Core.CloudDocument incomingDocument) {
                // Local edits exist only when save time is past sync time; otherwise the incoming
                // document, fetched or built from local content, simply becomes the local state in
                // step seven.
                if (CDM.m_LocalDocument.lastSaveTime > CDM.m_LocalDocument.lastSyncTime) {
                    Synchronise_Step5(incomingDocument);
                } else {
                    Synchronise_Step7(incomingDocument);
                }
            }

            // Step 5a: Resolve conflict by calling event
            private void Synchronise_Step5(Core.CloudDocument incomingDocument) {
                // A conflict needs both local edits and a server copy newer than the last sync;
                // with no newer server copy the local content is pushed, carrying the incoming
                // timestamp as its safety timestamp.
                if (incomingDocument.Timestamp > CDM.m_LocalDocument.lastSyncTime) {
                    Synchronise_StepResolveConflict(incomingDocument);
                } else {
                    Synchronise_Step6(incomingDocument.Timestamp);
                }
            }

            // Step 5b: Resolve conflict by calling event in the middle of safety publish.
            private void Synchronise_StepResolveConflict(Core.CloudDocument incomingDocument) {
                CDM.FireConflictEvent(incomingDocument, delegate (Core.CloudDocument chosenDocument) {
                    // Reference comparison: only the exact incoming object counts as choosing the
                    // server side, and any other document leads to pushing the current local
                    // content, not that object's content.
                    if (chosenDocument == incomingDocument) {
                        willResultInChanges = true;
                        Synchronise_Step7(incomingDocument);
                    } else {
                        willResultInChanges = false;
                        Synchronise_Step6(incomingDocument.Timestamp);
                    }
                });
            }

            // Step 6: Re-submit resolved document back to server
            private void Synchronise_Step6(long safetyTimestamp) {
                // Content carries local data stamped with the last sync time, while the request's
                // Timestamp is the server version timestamp this push follows.
                Core.CloudDocument localCloudDocument = CDM.ConstructLocalCloudDocument();
                string localDocumentJSON = FuzzNetFullSerialiserBridge.Serialise(typeof(Core.CloudDocument), localCloudDocument);
                Debug.Log("[CloudDocumentManager] Triggering SetDocument because SaveTime (" + CDM.m_LocalDocument.lastSaveTime + ") is newer than SyncTime (" + CDM.m_LocalDocument.lastSyncTime + ")");
                Debug.Log("[CloudDocumentManager] SetDocument has changes to the following keys: " + string.Join(", ", CDM.m_LocalDocument.changedKeys.ToArray()));

                var setDocumentRequest = new Core.SetDocument() {
                    Name = CDM.m_Name,
                    Timestamp = safetyTimestamp,
                    DataStructureVersion = CDM.m_DataStructureVersion,
                    Content = localCloudDocument
                };
                CDM.m_FuzzNetter.Send(setDocumentRequest, new BasicFuzzNetter.Options {
                    networkErrorAsFuzzNetError = true
                });
                setDocumentRequest.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest request) {
                    if (request.fuzznetError != null) {
                        // A conflict reply carries the server document and loops back into
                        // conflict resolution; settling for local content then retries this step
                        // with that document's timestamp.
                        if (request.fuzznetError is Core.DocumentConflictError) {
                            Core.DocumentConflictError documentConflictError = request.fuzznetError as Core.DocumentConflictError;
                            Synchronise_StepResolveConflict(documentConflictError.Document);
                        } else {
                            CDM.FireSynchronisationError(request.fuzznetError);
                        }
                    } else {
                        Core.TimestampResponse timestampResponse = request.fuzznetResponse as Core.TimestampResponse;
                        // Success keeps local content and adopts the timestamp the server returns
                        // as the new sync time.
                        Synchronise_Step7(null, timestampResponse.Timestamp);
                    }
                };
            }

            // Step 7: Final save and call SynchronisationComplete
            private void Synchronise_Step7(Core.CloudDocument incomingDocument, long timestamp = -1) {
                // Every finishing path clears the change list and persists before notifying, so a
                // listener that reads or writes sees settled state.
                CDM.m_LocalDocument.changedKeys.Clear();
                if (incomingDocument == null) {
                    CDM.m_LocalDocument.lastSyncTime = timestamp;
                } else {
                    // When the incoming document was built by ConstructLocalCloudDocument, this
                    // assigns the same dictionary back; a fetched or conflict document replaces
                    // local content outright.
                    CDM.m_LocalDocument.lastSyncTime = incomingDocument.Timestamp;
                    CDM.m_LocalDocument.content = incomingDocument.Content;
                }
                CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);
                
                if (CDM.OnSynchronisationComplete != null) {
                    CDM.OnSynchronisationComplete(willResultInChanges);
                } else {
                    Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationComplete event.");
                }
            }
        }
        
        public delegate void SynchronisationCompleteDelegate(bool hasChanges);
        public delegate void SynchronisationErrorDelegate(FuzzNetError error);
        /// <summary>
        /// The listener gets the local and remote documents and must call acceptState once with the
        /// one to keep; passing the remote object itself keeps the server version.
        /// </summary>
        public delegate void SynchronisationConflictDelegate(Core.CloudDocument local, Core.CloudDocument remote, Action<Core.CloudDocument> acceptState);
        /// <summary>
        /// The listener must call storeUpgradedDocument with content in the current structure; sync
        /// resumes from that call.
        /// </summary>
        public delegate void SynchronisationDataRequiresUpgradeDelegate(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument);

        /// <summary>
        /// Stored form of the document: lastSaveTime marks the latest local edit and lastSyncTime
        /// the server timestamp last agreed on, -1 before any sync; comparing the two decides
        /// whether a push is needed.
        /// </summary>
        public class LocalDocumentState {
            public List<string> changedKeys;
            public string name;
            public Dictionary<string, object> content;
            public long lastSyncTime;
            public long lastSaveTime;
            public int dataStructureVersion;
        }

        /// <summary>
        /// Stores LocalDocumentState as serialised text under a per-name key in PlayerPrefs; a
        /// subclass can override the three protected primitives to store elsewhere while keeping
        /// the key scheme and serialisation.
        /// </summary>
        public class StorageAdaptor {
            protected virtual void SetString(string name, string value) {
                PlayerPrefs.SetString(name, value);
            }

            protected virtual string GetString(string name) {
                return PlayerPrefs.GetString(name, string.Empty);
            }

            protected virtual void Save() {
                PlayerPrefs.Save();
            }

            public void SaveLocalDocumentState(LocalDocumentState document) {
                SetString(GetLocalDocumentStorageKey(document.name), FuzzNetFullSerialiserBridge.Serialise(document));
                // Flushed after every write, so each save made by the sync chain is persisted at
                // once.
                Save();
            }

            public LocalDocumentState LoadLocalDocumentState(string name) {
                string localDocumentStateJSON = GetString(GetLocalDocumentStorageKey(name));
                // GetString yields string.Empty for a missing key, and that is read as no saved
                // state.
                if (localDocumentStateJSON == string.Empty) {
                    return null;
                } else {
                    return FuzzNetFullSerialiserBridge.Deserialise(typeof(LocalDocumentState), localDocumentStateJSON) as LocalDocumentState;
                }
            }

            protected string GetLocalDocumentStorageKey(string name) {
                // Each document name gets its own key, so managers with different names can share
                // one store.
                return "CloudDocument_" + name;
            }
        }
        #endregion
        
        private const bool USE_PARTIAL_SET = false;

        private string m_Name;
        private int m_DataStructureVersion;

        /// <summary>
        /// Null until step one of the first sync loads or creates it.
        /// </summary>
        private LocalDocumentState m_LocalDocument;
        /// <summary>
        /// Writes made before the local document exists; merged into content and cleared in step
        /// one.
        /// </summary>
        private Dictionary<string, object> m_PreSyncPool;
        private StorageAdaptor m_Storage;
        private AuthenticatedFuzzNetter m_FuzzNetter;

        public event SynchronisationCompleteDelegate OnSynchronisationComplete;
        public event SynchronisationErrorDelegate OnSynchronisationError;
        public event SynchronisationConflictDelegate OnConflictOccurred;
        public event SynchronisationDataRequiresUpgradeDelegate OnDataRequiresUpgrade;

        /// <summary>
        /// Nothing is read from storage here; loading waits for the first Synchronise. A null
        /// engine falls back to the PlayerPrefs adaptor.
        /// </summary>
        public CloudDocumentManager(string name, int dataStructureVersion, AuthenticatedFuzzNetter fuzzNetter, StorageAdaptor engine = null) {
            this.m_Name = name;
            this.m_DataStructureVersion = dataStructureVersion;
            this.m_LocalDocument = null;
            this.m_FuzzNetter = fuzzNetter;
            this.m_Storage = engine;
            if (this.m_Storage == null) {
                this.m_Storage = new StorageAdaptor();
            }
        }

        /// <summary>
        /// Reads m_LocalDocument without a null check, so it needs the first sync step to have run;
        /// keys still held in m_PreSyncPool are not listed.
        /// </summary>
        public string[] ListAllCloudKeys() {
            string[] output = new string[m_LocalDocument.content.Keys.Count];
            m_LocalDocument.content.Keys.CopyTo(output, 0);
            return output;
        }
        
        /// <summary>
        /// Returns false both for a missing key and for a value of another type; a stored null also
        /// returns false, since null is never an instance of T.
        /// </summary>
        public bool TryGet<T>(string key, out T output) {
            if (m_LocalDocument == null) {
                Debug.LogError("[CloudDocumentManager] Local document not ready (TryGet<T>). Please Sync first!");
                output = default(T);
                return false;
            }
            if (m_LocalDocument.content.ContainsKey(key)) {
                if (m_LocalDocument.content[key] is T) {
                    output = (T)m_LocalDocument.content[key];
                    return true;
                }
            }
            output = default(T);
            return false;
        }

        /// <summary>
        /// Before the first sync step, values go to the pool and are merged later; afterwards each
        /// write records the key once in changedKeys and stamps lastSaveTime, which step four
        /// compares with lastSyncTime.
        /// </summary>
        public void Set<T>(string key, T value) {
            if (m_LocalDocument == null) {
                if (m_PreSyncPool == null) {
                    m_PreSyncPool = new Dictionary<string, object>();
                }
                m_PreSyncPool[key] = value;
            } else {
                m_LocalDocument.content[key] = value;
                if (!m_LocalDocument.changedKeys.Contains(key)) {
                    m_LocalDocument.changedKeys.Add(key);
                }
                m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false);
            }
        }

        /// <summary>
        /// Each call starts a fresh operation on the shared manager state; Begin returns before the
        /// outcome is known, and the result arrives through the events.
        /// </summary>
        public void Synchronise() {
            SynchroniseOperation sync = new SynchroniseOperation(this);
            sync.Begin();
        }

        /// <summary>
        /// Wraps the listener's callback so only its first call continues the chain; with no
        /// listener the chain stops without a completion or error event.
        /// </summary>
        private void FireConflictEvent(Core.CloudDocument incomingDocument, System.Action<Core.CloudDocument> callback) {
            if (OnConflictOccurred != null) {
                Core.CloudDocument localCloudDocument = ConstructLocalCloudDocument();
                bool hasRan = false;
                OnConflictOccurred(localCloudDocument, incomingDocument, delegate (Core.CloudDocument chosenDocument) {
                    if (hasRan) { // Catch double-call
                        return;
                    }
                    hasRan = true;

                    callback(chosenDocument);
                });
            } else {
                Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnConflictOccurred event.");
            }
        }

        private void FireSynchronisationError(FuzzNetError fuzzNetError) {
            if (OnSynchronisationError != null) {
                OnSynchronisationError(fuzzNetError);
            } else {
                Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationError event.");
            }
        }

        private Core.CloudDocument ConstructLocalCloudDocument() {
            // Stamps local content with lastSyncTime; Content shares the live dictionary rather
            // than a copy, so later Set calls show through any document built here.
            return ConstructLocalCloudDocument(m_LocalDocument.lastSyncTime);
        }

        private Core.CloudDocument ConstructLocalCloudDocument(long timestamp) {
            return new Core.CloudDocument() {
                Name = this.m_Name,
                Timestamp = timestamp,
                Content = this.m_LocalDocument.content
            };
        }
    }
}
