/*
 * Builds and owns the named FuzzNet connections. FuzzNetterDefinitions is an asset loaded from
 * Resources that lists each connection's dev and live seed addresses and options.
 * FuzzNetterManager, a persistent singleton, reads build settings through BuildConfig, creates an
 * AuthenticatedFuzzNetter and a ConnectivityMonitor for every entry, and then updates them each
 * frame. It also makes sure a FuzzNetWWWSpool component exists. Lookups by name go through
 * GetFuzzNetter and the string indexer, and return null until initialisation has succeeded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FullSerializer;
using SysRandom = System.Random;

namespace EvneDor
{
    [Serializable]
    public class FuzzNetterDefinitions : ScriptableObject
    {
        public const string RESOURCE_DIR_LEGACY = "Assets/BrivaRo/Scripts/EvneDor/Resources";
        public const string RESOURCE_DIR = "Assets/FuzzNet/Resources";
        public const string ASSET_NAME = "FuzzNetterDefinitions";
        /// <summary>
        /// Resources.Load finds the asset by ASSET_NAME only inside a Resources folder; these paths
        /// say where it is expected in the editor.
        /// </summary>
        public const string EDITOR_FULL_PATH = RESOURCE_DIR + "/" + ASSET_NAME + ".asset";
        public const string EDITOR_FULL_LEGACY_PATH = RESOURCE_DIR_LEGACY + "/" + ASSET_NAME + ".asset";

        [Serializable]
        internal class FuzzNetter
        {
            public string Name;
            public string[] DevSeedAddresses;
            public string[] LiveSeedAddresses;
            public EvneDor.BasicFuzzNetter.Options Options;

            [HideInInspector]
            public AuthenticatedFuzzNetter m_FuzzNetter;
            public ConnectivityMonitor m_Monitor;

            /// <summary>
            /// lIsDev picks the dev or live seed list; the netter is built from a copy of that list
            /// and then given build type, version and encryption settings.
            /// </summary>
            public void Init(FuzzNetterManager lManager, string lClientVersion, string lClientBuildType, bool lEncryptTraffic, bool lIsDev)
            {
                List<string> seedAddresses = new List<string>();
                seedAddresses.AddRange(lIsDev ? DevSeedAddresses : LiveSeedAddresses);

                m_FuzzNetter = new AuthenticatedFuzzNetter(seedAddresses, Options);
                m_FuzzNetter.ClientBuildType = lClientBuildType;
                m_FuzzNetter.ClientVersion = lClientVersion;
                m_FuzzNetter.EncryptionEnabled = lEncryptTraffic;
                m_Monitor = new ConnectivityMonitor(m_FuzzNetter, 30);
            }
        }

        [SerializeField]
        internal FuzzNetter[] FuzzNetters;
    }
    
    /* A (probably) stateless FuzzNet data request locator service. Rely on the AuthenticatedFuzzNetter class for state. */
    public class FuzzNetterManager : MonoBehaviour
    {
        static private FuzzNetterManager m_Instance;

        public static FuzzNetterManager Instance
        {
            get {
                // Finds or creates the component on first access, and runs _Init whenever it has
                // not yet succeeded, so a failed asset load is retried on each access.
                if (m_Instance == null)
                {
                    m_Instance = FindObjectOfType<FuzzNetterManager>() ?? new GameObject("FuzzNet").AddComponent<FuzzNetterManager>();
                }

                if (!m_Instance.m_Initialized)
                {
                    m_Instance._Init();
                }
                
                return m_Instance;
            }
        }

        private string m_ClientBuildType;
        public string ClientBuildType
        {
            get {
                // Reads BuildConfig on every access until initialised and returns the cached value
                // afterwards; a missing setting becomes Default.
                if (!m_Initialized) {
                    m_ClientBuildType = BuildConfig.GetData("ClientBuildType");
                    if (string.IsNullOrEmpty(m_ClientBuildType)) {
                        m_ClientBuildType = "Default";
                    }
                }
                return m_ClientBuildType;
            }
        }

        private bool m_UseDevServer;
        public string ServerType
        {
            get {
                if (!m_Initialized) {
                    string tFuzznetUseDevServerString = BuildConfig.GetData("FuzzNetUseDevServer");
                    // A missing FuzzNetUseDevServer setting means dev; bool.Parse throws
                    // FormatException for any value other than true or false in any letter case.
                    m_UseDevServer = string.IsNullOrEmpty(tFuzznetUseDevServerString) ? true : bool.Parse(tFuzznetUseDevServerString);
                }
                return m_UseDevServer ? "Dev" : "Live";
            }
        }

        [SerializeField]
        private FuzzNetterDefinitions m_FuzznetConnections;

        // Get access to a connection to FuzzNet by name, or get the default.
        public AuthenticatedFuzzNetter this[string lName]
        {
            get
            {
                return GetFuzzNetter(lName);
            }
        }

        private bool m_Initialized;
        private bool m_Encrypt;
        
        private void Awake()
        {
            // The first instance becomes the singleton and initialises; later ones destroy their
            // own GameObject.
            if (m_Instance == null)
            {
                m_Instance = this;
                _Init();
            }
            else
            {
                Debug.Log("FuzzNetterManager already exists. Destroying new duplicate.");
                Destroy(gameObject);
            }
        }
        
        private void Update()
        {
            // Each connection and its monitor are pumped here once per frame, only after
            // initialisation.
            if (m_Initialized && m_FuzznetConnections != null && m_FuzznetConnections.FuzzNetters.Length > 0)
            {
                for (int i = 0; i < m_FuzznetConnections.FuzzNetters.Length; i++)
                {
                    m_FuzznetConnections.FuzzNetters[i].m_FuzzNetter.Update();
                    m_FuzznetConnections.FuzzNetters[i].m_Monitor.Update();
                }
            }
        }

        private void _Init()
        {
            // Persists across scenes even if the definitions fail to load below.
            DontDestroyOnLoad(gameObject);

            if(!m_Initialized)
            {
                FuzzNetWWWSpool spool = FindObjectOfType<FuzzNetWWWSpool>();
                // Queued requests only run while a spool exists; one is added to this GameObject
                // if none is found.
                if(spool == null)
                    spool = gameObject.AddComponent<FuzzNetWWWSpool>();

                m_FuzznetConnections = Resources.Load<FuzzNetterDefinitions>(FuzzNetterDefinitions.ASSET_NAME);
                if(m_FuzznetConnections == null)
                {
                    Debug.LogError("Error loading FuzzNetterDefinitions asset, ensure definitions asset exists in editor: " + FuzzNetterDefinitions.EDITOR_FULL_PATH);
                    // Returns without setting m_Initialized, so Update and GetFuzzNetter stay
                    // inactive and the next Instance access calls _Init again.
                    return;
                }

                string tFuzznetUseEncryption = BuildConfig.GetData("FuzzNetUseEncryption");
                // Encryption is off unless the setting is present; a present value that cannot be
                // parsed throws.
                bool tFuzznetEncryptTraffic = string.IsNullOrEmpty(tFuzznetUseEncryption) ? false : bool.Parse(tFuzznetUseEncryption);
                string tAppVersion = BuildConfig.GetData("AppVersion");

                for (int i = 0; i < m_FuzznetConnections.FuzzNetters.Length; i++)
                {
                    // ClientBuildType and ServerType still read BuildConfig here because
                    // m_Initialized is false, and these reads fill their cached values.
                    m_FuzznetConnections.FuzzNetters[i].Init(this, tAppVersion, ClientBuildType, tFuzznetEncryptTraffic, ServerType.Equals("Dev", StringComparison.OrdinalIgnoreCase));
                }

                m_Initialized = true;

                Debug.Log("[FuzzNetterManager] Initialization complete, FuzzNetter count = " + m_FuzznetConnections.FuzzNetters.Length);
            }
        }

        public AuthenticatedFuzzNetter GetFuzzNetter(string lName = null)
        {
            if(!m_Initialized)
            {
                Debug.LogWarning("Attempting to get FuzzNetter before they have been initialized. Wait until Initialized.");
                return null;
            }

            // A null or empty name returns the first entry; other names need an exact,
            // case-sensitive match, and an unknown name returns null.
            if(m_FuzznetConnections.FuzzNetters.Length > 0)
            {
                if (string.IsNullOrEmpty(lName))
                {
                    return m_FuzznetConnections.FuzzNetters[0].m_FuzzNetter;
                }
                else
                {
                    for(int i = 0; i < m_FuzznetConnections.FuzzNetters.Length; i++)
                    {
                        if(m_FuzznetConnections.FuzzNetters[i].Name.Equals(lName))
                        {
                            return m_FuzznetConnections.FuzzNetters[i].m_FuzzNetter;
                        }
                    }
                }
            }

            return null;
        }
    }
}
