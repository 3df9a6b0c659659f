/*
 * Unity component that creates one static data cache per scene object and makes it findable by
 * name. On Start it registers itself in a static ManagerCollection shared by all instances, builds
 * its FuzzNetStaticDataCache from the document, variation and connection names set on the
 * component, and can start a fetch that only logs the outcome. OnDestroy unregisters it, so
 * lookups by its name return null afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.StaticDataAPI.Core;
using EvneDor.StaticDataAPI.FuzzNetStaticDataCache;

namespace EvneDor.StaticDataAPI.StaticDataManager
{
    public class StaticDataManager : MonoBehaviour 
    {
        /// <summary>
        /// Null until Start has run.
        /// </summary>
        public FuzzNetStaticDataCache.FuzzNetStaticDataCache Data
        { get {return m_Data;} }
        //------ Static members ----------//
        public static ManagerCollection Managers
        {
            get { return StaticDataManager.m_Managers; }
        }
        private static ManagerCollection m_Managers = new ManagerCollection();
        /// <summary>
        /// A collection of manager instances, accessible by name.
        /// </summary>
        public class ManagerCollection
        {
            public StaticDataManager this[string lName]
            {
                // Returns null instead of throwing for an unregistered name.
                get { return (m_ActiveManagers != null && m_ActiveManagers.ContainsKey(lName)) ? m_ActiveManagers[lName] : null; }
            }

            public bool ContainsValue(StaticDataManager lManager) { return m_ActiveManagers.ContainsValue(lManager); }
            public bool ContainsKey(string lName) { return m_ActiveManagers.ContainsKey(lName); }

            public void Add(string lName, StaticDataManager lManager)
            {
                // Skips an instance already registered under any name; a new instance under an
                // existing name replaces the older entry, since the indexer assignment overwrites.
                if (!m_ActiveManagers.ContainsValue(lManager))
                {
                    m_ActiveManagers[lName] = lManager;
                }
            }

            public void Remove(string lName) { m_ActiveManagers.Remove(lName); }

            private Dictionary<string, StaticDataManager> m_ActiveManagers = new Dictionary<string, StaticDataManager>();
        };
        [SerializeField]
        private string m_ManagerName = null, m_DocumentName = null, m_FuzzNetterName = null;
        [SerializeField]
        private string m_VariantName = "Default";

        [SerializeField]
        private bool m_UpdateRequestOnStart = false;

        //Instance members
        private FuzzNetStaticDataCache.FuzzNetStaticDataCache m_Data;
        //------- MonoBehaviour hooks -------------// 
        void Start()
        {
            // The check is by instance, not by name, so this branch is reached only when this same
            // component is already registered.
            if (!Managers.ContainsValue(this))
            {
                Managers.Add(m_ManagerName, this);
            }
            else
            {
                Debug.LogError("Duplicate name detected for StaticDataManager > '" + m_ManagerName + "'. Ensure your managers have unique names or you may get the wrong manager back at runtime when requesting it.");
            }

			m_Data = new FuzzNetStaticDataCache.FuzzNetStaticDataCache (FuzzNetterManager.Instance [m_FuzzNetterName],m_DocumentName,m_VariantName);
				if(m_UpdateRequestOnStart)
				{
                // The received data is not kept here; the fetch only refreshes the PlayerPrefs
                // cache, which later Data.GetCachedStaticData calls read.
                m_Data.GetLatestStaticData ((FuzzNetError lError,GetStaticDataResponse lData) => 
                    {
                        if(lError == null)
                        {
                            Debug.Log("Data recieved.");
                        }
                        else
                        {
                            Debug.LogError("Error getting data: " + lError.message);
                        }
                    });
				}
		}

        void OnDestroy()
        {
            // Removal is by name but only while this instance is still registered, so a newer
            // manager that took over the same name stays in place.
            if(Managers.ContainsValue(this))
            {
                Managers.Remove(m_ManagerName);
            }
        }
        //-----------------------------------//
    }
}
