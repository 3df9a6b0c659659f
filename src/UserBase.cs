using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using EvneDor;
using EvneDor.CloudDocument.CloudDocumentManager;
using EvneDor.CloudDocument.Core;
using UnityEngine;


public abstract class UserBase<T> : SingletonMonoBehaviour<T> where T : UserBase<T>
{
	public enum eCloudActionRequired
	{
		None = 0,
		NotifyClientUpdateRequired = 1,
		ConflictResolution = 2,
	}
	
	/// <summary>
	/// Lets the cloud document manager store its local copy through ObscuredPrefs rather than plain
	/// prefs.
	/// </summary>
	public class ObscuredStorageAdapter : CloudDocumentManager.StorageAdaptor
	{
		protected override String GetString(string name)
		{
			return ObscuredPrefs.GetString(name, String.Empty);
		}

		protected override void SetString(String name, String value)
		{
			ObscuredPrefs.SetString(name, value);
		}

		protected override void Save()
		{
			ObscuredPrefs.Save();
		}
	}

	//@@ CLOUD Storage stuff

	//Difference between storing the document and forcing a check.

	//A sync pushes any changes.

	//Request sync is like storing a document, but opens up debounce / delay before pushing the response.

	//Received should be called after the data is sync'd
	private bool m_LocalSave = false;	//Save if we changed something.
	/// <summary>
	/// Set only when a cloud value actually changes, and cleared after a sync is started.
	/// </summary>
	private bool m_CloudSave = false;	//WHEN TRUE THEN TryCloudSync WILL NEED TO PERFORM A SYNC

	[SerializeField]private eCloudActionRequired m_CloudActionRequired = eCloudActionRequired.None;
	public eCloudActionRequired CloudActionRequired
	{
		get { return m_CloudActionRequired; } 
		private set
		{
			m_CloudActionRequired = value;
		} 
	}
	
	public abstract int CloudDataStructureVersion { get; }
	public abstract float CloudSyncPeriod { get; }

	
	private float lastSyncTime = 0f;
	private CloudDocumentManager m_CloudDocumentManager;
	
	protected UserBase()
	{
	}
	
	public virtual void Start()
	{
		// InitialiseCloud always returns null and its result is not kept, so
		// m_CloudDocumentManager stays null and every cloud branch below is skipped.
		InitialiseCloud(FuzzNetterManager.Instance.GetFuzzNetter(null));
	}
	
	/// <summary>
	/// Runs every frame after Update, so changes made during a frame reach disk by the end of that
	/// frame.
	/// </summary>
	public virtual void LateUpdate()
	{
		//We need to commit the local data in case the game crashes.
		TryCommitChanges();
	}
	
	public virtual void TryCommitChanges(bool lForce = false)
	{
		if (m_LocalSave == true)
		{
			m_LocalSave = false;
			ObscuredPrefs.Save();	//Save to disk.
		}
		
		TryCloudSync(lForce);
	}
	

	//Same as before, but adds saving of the data after calling the default setting.
	public void DeleteKey (string lKey)
	{
		m_LocalSave = true;
		ObscuredPrefs.DeleteKey(lKey);
	}
	
	public void DeleteKeyAll()
	{
		m_LocalSave = true;
		ObscuredPrefs.DeleteAll();	//delete local
		throw new NotImplementedException("TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
	}

	//No need to save because this updates the cloud.
	public void DeleteKeyCloud (string lKey)
	{
		DeleteKey(lKey);
		throw new NotImplementedException("TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
	}
	
	//Get Setting
	public bool GetSetting (string lKey, out int lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			lValue = ObscuredPrefs.GetInt(lKey);
			return true;		
		}
		else
		{
			// Missing keys give a default and false. Callers check the return value to tell
			// "absent" from a stored zero.
			lValue = 0;
			return false;
		}
	}	
	public bool GetSetting (string lKey, out string lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			lValue = ObscuredPrefs.GetString(lKey);
			return true;		
		}
		else
		{
			lValue = string.Empty;
			return false;
		}		
	}
	public bool GetSetting (string lKey, out float lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			lValue = ObscuredPrefs.GetFloat(lKey);
			return true;		
		}
		else
		{
			lValue = 0f;
			return false;
		}		
	}
	/// <summary>
	/// Reads the "RGBA(r, g, b, a)" string written by ColorToString.
	/// </summary>
	public bool GetSetting (string lKey, out Color lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			string lValue2 = ObscuredPrefs.GetString(lKey);
			lValue = StringToColor(lValue2);
			return true;		
		}
		else
		{
			lValue = Color.white;
			return false;
		}		
	}
	public bool GetSetting (string lKey, out bool lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			lValue = ObscuredPrefs.GetBool(lKey);
			return true;		
		}
		else
		{
			lValue = false;
			return false;
		}		
	}	
	
	public bool GetSetting (string lKey, out long lValue)
	{
		if (ObscuredPrefs.HasKey(lKey))
		{
			lValue = ObscuredPrefs.GetLong(lKey);
			return true;		
		}
		else
		{
			// Missing long keys default to -1, unlike the other overloads, which use zero.
			lValue = -1;
			return false;
		}		
	}


	
	public void SetSetting (string lKey, string lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetString(lKey, lValue);
	}
	
	public void SetSetting (string lKey, int lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetInt(lKey, lValue);
	}
	
	public void SetSetting (string lKey, float lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetFloat(lKey, lValue);
	}

	//Convert color to string before storing.
	public void SetSetting (string lKey, Color lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetString(lKey, ColorToString(lValue));
	}
	
	public void SetSetting (string lKey, bool lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetBool(lKey, lValue);
	}	
	
	public void SetSetting (string lKey, long lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetLong(lKey, lValue);
	}
	
	public void SetSetting (string lKey, object lValue)
	{	
		m_LocalSave = true;
		// Only int, bool, string, float and long are stored. Other types are logged and skipped,
		// but the save flag is still set. A null value throws on GetType in the log call.
		if (lValue is int) 
			ObscuredPrefs.SetInt(lKey, (int)lValue);
		else
		if (lValue is bool) 
			ObscuredPrefs.SetBool(lKey, (bool)lValue);
		else
		if (lValue is string) 
			ObscuredPrefs.SetString(lKey, (string)lValue);
		else
		if (lValue is float) 
			ObscuredPrefs.SetFloat(lKey, (float)lValue);
		else
		if (lValue is long) 
			ObscuredPrefs.SetLong(lKey, (long)lValue);		
		else
			LogError("[UserBase] Unsupported type for SetSetting(object overload): " + lValue.GetType().ToString());
	}
	
	//SAME as SetSetting above, but also stores the value in the cloud document.
	public void SetSettingCloud (string lKey, string lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetString(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}
	
	public void SetSettingCloud (string lKey, int lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetInt(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}
	
	public void SetSettingCloud (string lKey, float lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetFloat(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}

	public void SetSettingCloud (string lKey, Color lValue)
	{
		m_LocalSave = true;
		// Stored as a string, the same as SetSetting.
		// GetSetting(out Color) reads it as a string.
		ObscuredPrefs.SetString(lKey, ColorToString(lValue));
		SetCloudDocumentValue(lKey, lValue);
	}
	
	public void SetSettingCloud (string lKey, bool lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetBool(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}	
	
	public void SetSettingCloud (string lKey, long lValue)
	{
		m_LocalSave = true;
		ObscuredPrefs.SetLong(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}

	public void SetSettingCloud(string lKey, object lValue)
	{
		SetSetting(lKey, lValue);
		SetCloudDocumentValue(lKey, lValue);
	}

	private void SetCloudDocumentValue(string lKey, object lValue)
	{
		if (m_CloudDocumentManager != null)
		{
			object check;
			// Only marks a cloud sync when the key is new or the value differs. Equals compares
			// boxed values, so an int 5 does not equal a long 5.
			if (m_CloudDocumentManager.TryGet(lKey, out check) == false || !check.Equals(lValue))
			{
				m_CloudSave = true;
				m_CloudDocumentManager.Set(lKey, lValue);
			}
		}
	}

	//Not Cloud Saved version of increment
	public int  IncrementSetting (string lKey, int lValue)
	{
		int lCur = 0;
		// A missing key reads as 0, so the first increment stores lValue.
		GetSetting(lKey, out lCur);
		lCur += lValue;
		SetSetting(lKey, lCur);
		return lCur;
	}
	
	//Not Cloud Saved version of decrement
	public int  DecrementSetting (string lKey, int lValue)
	{
		int lCur = 0;
		GetSetting(lKey, out lCur);
		lCur -= lValue;
		// A result below zero is rejected: nothing is written and -1 is returned. For example, 3
		// minus 5 returns -1 and 3 stays stored.
		if (lCur >= 0)
		{
			SetSetting(lKey, lCur);
			return lCur;
		}
		else
			return -1;
		
	}

	//Cloud saved version of increment
	public int  IncrementSettingCloud (string lKey, int lValue)
	{
		int lCur = 0;
		GetSetting(lKey, out lCur);
		lCur += lValue;
		SetSettingCloud(lKey, lCur);
		return lCur;
	}
	
	//Cloud saved version of decrement
	public int  DecrementSettingCloud (string lKey, int lValue)
	{
		int lCur = 0;
		GetSetting(lKey, out lCur);
		lCur -= lValue;
		if (lCur >= 0)
		{
			SetSettingCloud(lKey, lCur);
			return lCur;
		}
		else
			return -1;
		
	}

	//Stored as "RGBA(r, g, b, a)".
	public string ColorToString(Color lColor)
	{
		// Goes through Color32, so each channel is rounded to a byte first. For example, 0.5 is
		// stored as 128.
		return ((Color32)lColor).ToString();
	}

	/// <summary>
	/// Expects at least three comma-separated integers and throws on anything else. Alpha is always
	/// forced to 255, whatever was stored.
	/// </summary>
	public Color StringToColor(string lString)
	{
		string[] lParts = lString.Replace("RGBA(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty).Split(new char[] { ',' });
		Color32 lColor = Color.white;
		lColor.r = (byte)int.Parse(lParts[0]);
		lColor.g = (byte)int.Parse(lParts[1]);
		lColor.b = (byte)int.Parse(lParts[2]);
		lColor.a = 255;
		return lColor;
	}
	
	public virtual void TryCloudSync(bool lForce = false)
	{
		// On the first call the last-sync time is backdated, so the periodic sync fires about 5
		// seconds after startup instead of a full period later.
		if (lastSyncTime == 0f) lastSyncTime = -CloudSyncPeriod + 5f;
		if (m_CloudDocumentManager != null) if(m_CloudSave || lForce || Time.realtimeSinceStartup - lastSyncTime > CloudSyncPeriod) CloudSync();
	}

	private void CloudSync()
	{
		if (m_CloudDocumentManager != null)
		{
			//Reset the timer
			lastSyncTime = Time.realtimeSinceStartup;
			// The timer is reset even when the sync is skipped, so a pending conflict or upgrade
			// notice delays retries by a full period.
			if (CloudActionRequired != eCloudActionRequired.None)
			{
				LogWarning("[User] Skipping cloud sync until existing actions have been dealt with: " + CloudActionRequired);
				return;
			}


			Log("[User] Cloud syncing...");
			m_CloudDocumentManager.Synchronise();
			m_CloudSave = false;

		}
	}

	//Check if there is a save within the cloud.
	bool SaveFromCloud()
	{
		if (m_CloudDocumentManager != null)
		{
			var cloudKeys = m_CloudDocumentManager.ListAllCloudKeys();
			if (cloudKeys != null && cloudKeys.Length > 0)
			{
				Log("[User] Cloud data downloaded and saved locally");
				for (int i = 0; i < cloudKeys.Length; i++)
				{
					object cloudValue;
					if(m_CloudDocumentManager.TryGet(cloudKeys[i], out cloudValue))
					{
						// Cloud values overwrite local ones through the object overload, so only
						// types that overload supports are written.
						SetSetting (cloudKeys[i], cloudValue);
					}
					else
					{
						LogError("This should never happen. Missing Key:" + cloudKeys[i]);
					}
				}

				//Data was saved.
				return true;
			}
		}
		return false;
	}
		
	//call this if this happens someday, for purposes of conflicts etc.
	public virtual void ResetCloudData()
	{
		if (m_CloudDocumentManager != null)
		{
			var cloudKeys = m_CloudDocumentManager.ListAllCloudKeys();
			if (cloudKeys != null && cloudKeys.Length > 0)
			{

				for (int i = 0; i < cloudKeys.Length; i++)
				{
					object cloudValue;
					if(m_CloudDocumentManager.TryGet(cloudKeys[i], out cloudValue) && cloudValue != null)
					{
						// Each value is replaced with a default-constructed instance of its own
						// type, such as 0 or false; a string, which has no parameterless
						// constructor, with an empty one.
						var newValue = cloudValue is string ? string.Empty : Activator.CreateInstance(cloudValue.GetType());
						SetSettingCloud (cloudKeys[i], newValue);
					}
				}
			}
		}
	}
	
	public CloudDocumentManager InitialiseCloud(AuthenticatedFuzzNetter fuzznetter)
	{
		return null;
	}

	private void Cloud_OnConflictOccurredInternal(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
	{
		// The flag is cleared when the subclass accepts a document, which lets CloudSync run
		// again.
		var modifiedAcceptState = new Action<CloudDocument>(document =>
			{
                CloudActionRequired = eCloudActionRequired.None;
				acceptState(document);
			});

		// Blocks further syncs until the conflict is resolved.
		CloudActionRequired = eCloudActionRequired.ConflictResolution;
		Cloud_OnConflictOccurred(local, remote, modifiedAcceptState);
	}
	
	private void Cloud_OnSynchronisationCompleteInternal(bool hasChanges)
	{
		//If there are changes then save the cloud data locally
		if (hasChanges)
		{
			//Take the cloud data and save it locally.
			SaveFromCloud();
            CloudActionRequired = eCloudActionRequired.None;
			Cloud_OnDataDownloaded();
		}
	}
	
	//Handle upgrades from a previous version of the save data.
	private void Cloud_OnDataRequiresUpgradeInternal(int savedVersion, Dictionary<String, object> content, 
	                                         Action<Dictionary<String, object>> storeUpgradedDocument)
	{
		// Only data saved by this version or an older one is passed on for upgrade. Newer saved
		// data is ignored here.
		if (this.CloudDataStructureVersion >= savedVersion)
		{
			Cloud_OnDataRequiresUpgrade(savedVersion, content, storeUpgradedDocument);
		}
	}
	
	protected void Cloud_OnRequireUpdateNotified()
	{
		//For now we will just auto handle this as one way and us waiting for the client to force users to update.
        CloudActionRequired = eCloudActionRequired.None;
	}
	
	protected void Cloud_OnSynchronisationErrorInternal(FuzzNetError error)
	{
        IncompatibleClientError incompatibleClientError = error as IncompatibleClientError;
        if (incompatibleClientError != null)
        {
            // Syncs stay blocked until Cloud_OnRequireUpdateNotified clears this flag.
            CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
            Cloud_OnClientUpgradeRequired();
        }
        else
        {
            UserBase<T>.LogError("[User] Cloud synchronization error type:" + error.GetType().Name + " message: " + error.message);
            Cloud_OnSynchronisationError(error);
        }
	}



    protected abstract void Cloud_OnDataDownloaded();
    protected abstract void Cloud_OnConflictOccurred(CloudDocument local, CloudDocument remote,
        Action<CloudDocument> acceptState);
    protected abstract void Cloud_OnClientUpgradeRequired();
    protected abstract void Cloud_OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, System.Action<Dictionary<string, object>> storeUpgradedDocument);
    protected abstract void Cloud_OnSynchronisationError(FuzzNetError error);
	
	
	//########
	
	//Simpler to call these in your code.
	protected static void Log(string lMsg)
	{
		MoonBug.Log(lMsg, false);
	}	
	protected static void LogWarning(string lMsg)
	{
		MoonBug.LogWarning(lMsg, false);
	}
	protected static void LogError(string lMsg)
	{
		MoonBug.LogError(lMsg, false);
	}
}
