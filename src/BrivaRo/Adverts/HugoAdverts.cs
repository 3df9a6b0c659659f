using System;
using System.Collections.Generic;

using UnityEngine;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// The game's adverts: each AdSector is a place that shows ads (menu offers, save-me, double coins,
	/// the earn-coins waterfall and the boost-start video). Sectors and provider ids come from the
	/// AdvertSettings resource; a sector with no ready provider is unavailable, and showing it reports
	/// NotReady.
	/// </summary>
	public class HugoAdverts : SingletonMonoBehaviour<HugoAdverts>
	{
		public enum AdSector
		{
			MENU_OFFERS,
			SAVE_ME,
			WATERFALL,
			START_BOOST,
			DOUBLE_VIDEO,
		}

		public string m_SettingsResource = "AdvertSettings";

		private Dictionary<AdSector, FFAdSector> m_Sectors = new Dictionary<AdSector, FFAdSector>();

		/// <summary>
		/// True while an ad covers the game, from DisplayAdvert until the provider reports back.
		/// </summary>
		public bool isTakeoverAdActive { get; private set; }

		public override void Awake()
		{
			base.Awake();

			TextAsset lSettingsAsset = Resources.Load<TextAsset>(m_SettingsResource);
			if (lSettingsAsset == null)
			{
				Debug.LogError("[HugoAdverts] No advert settings: " + m_SettingsResource);
				return;
			}
			Dictionary<string, object> lSettings = MiniJSON.Json.Deserialize(lSettingsAsset.text) as Dictionary<string, object>;

			Dictionary<string, object> lSectors = lSettings["sectors"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> lEntry in lSectors)
			{
				Dictionary<string, object> lSectorData = lEntry.Value as Dictionary<string, object>;
				FFAdSector lSector = new FFAdSector();
				lSector.Name = lEntry.Key;
				lSector.Type = (FFAdSector.AdType)Enum.Parse(typeof(FFAdSector.AdType), (string)lSectorData["type"]);
				foreach (object lProvider in (List<object>)lSectorData["providers"])
				{
					lSector.Providers.Add((string)lProvider);
				}
				m_Sectors[(AdSector)Enum.Parse(typeof(AdSector), lEntry.Key)] = lSector;
			}

			FuzzNetAdManager.Initialise(transform, lSettings["providers"] as Dictionary<string, object>);
		}

		public bool IsAdSectorAvailable(AdSector lSector)
		{
			FFAdSector lAdSector;
			return m_Sectors.TryGetValue(lSector, out lAdSector) && FuzzNetAdManager.IsAvailable(lAdSector);
		}

		/// <summary>
		/// The callback gets the provider's result: the reward is only given on Complete.
		/// </summary>
		public void DisplayAdvert(AdSector lSector, Action<AdvertDisplayResult> lCallback)
		{
			FFAdSector lAdSector;
			if (!m_Sectors.TryGetValue(lSector, out lAdSector))
			{
				lCallback(AdvertDisplayResult.NotReady);
				return;
			}

			isTakeoverAdActive = true;
			FuzzNetAdManager.ShowAd(lAdSector, (AdvertDisplayResult lResult) =>
			{
				isTakeoverAdActive = false;
				lCallback(lResult);
			});
		}
	}
}
