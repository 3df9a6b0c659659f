/*
 * Turns equipped outfit pieces and skateboard upgrades into gameplay modifiers. RegisterOutfit and
 * RegisterSkateboard rebuild the active-power dictionaries from the serialized power lists,
 * keeping only purchased items or free board upgrades. The getters then answer from those
 * dictionaries. Outfit values are percentages turned into multipliers, above 1 for timers and
 * below 1 for cooldowns, with 1 when the power is absent. Both dictionaries are created in Awake,
 * so registration and queries need Awake to have run.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using EvneDor.Store;
using EvneDor.Store.Core;

public class OutfitPowerManager : SingletonMonoBehaviour<OutfitPowerManager>
{
	[Serializable]
	public class OutfitPower
	{
		public string m_Name = string.Empty;

		public eOutfitPower m_PowerType;

		public int m_Value;

		/// <summary>
		/// Copies the power type and value; the copy's name stays empty.
		/// </summary>
		public OutfitPower(OutfitPower lPower)
		{
			this.m_PowerType = lPower.m_PowerType;
			this.m_Value = lPower.m_Value;
		}

		public OutfitPower(string lName)
		{
			this.m_Name = lName;
		}
	}

	[Serializable]
	public class SkateboardPower
	{
		public string m_Name = string.Empty;

		public eSkateboardPower m_PowerType;

		public int m_Value;

		public float m_ValueFloat;

		public int m_Upgrade;

		public GameObject m_Particles;

		public SkateboardPower(SkateboardPower lPower)
		{
			this.m_PowerType = lPower.m_PowerType;
			this.m_Value = lPower.m_Value;
			this.m_ValueFloat = lPower.m_ValueFloat;
			this.m_Upgrade = lPower.m_Upgrade;
			this.m_Particles = lPower.m_Particles;
		}

		public SkateboardPower(string lName, int lUpgrade)
		{
			this.m_Name = lName;
			this.m_Upgrade = lUpgrade;
		}
	}

	public List<OutfitPower> m_OutfitPowers;

	public List<SkateboardPower> m_SkateboardPowers;

	private Dictionary<eOutfitPower, OutfitPower> m_CurrentPowers;

	private Dictionary<eSkateboardPower, SkateboardPower> m_CurrentSkateboardPower;

	private HUDEndlessPage m_HUDEndlessPage;

	public override void Awake()
	{
		base.Awake();
		this.m_CurrentPowers = new Dictionary<eOutfitPower, OutfitPower>();
		this.m_CurrentSkateboardPower = new Dictionary<eSkateboardPower, SkateboardPower>();
	}

	public void Start()
	{
		this.m_HUDEndlessPage = SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage;
	}

	/// <summary>
	/// Linear search returning the first entry with that name, or null for a null, empty or unknown
	/// name.
	/// </summary>
	public OutfitPower GetPower(string lName)
	{
		if (!string.IsNullOrEmpty(lName))
		{
			for (int i = 0; i < this.m_OutfitPowers.Count; i++)
			{
				if (this.m_OutfitPowers[i].m_Name == lName)
				{
					return this.m_OutfitPowers[i];
				}
			}
		}
		return null;
	}

	public void RegisterOutfit(Dictionary<string, string> lOutfit)
	{
		// Starts from empty so powers of a previous outfit do not linger.
		this.m_CurrentPowers.Clear();
		OutfitPower outfitPower = null;
		foreach (KeyValuePair<string, string> current in lOutfit)
		{
			string lItemName = current.Value;
			string key = current.Key;
			// Headgear is checked and looked up under its "_Upgrade1" name.
			if (key == "Headgear")
			{
				lItemName += "_Upgrade1";
			}
			if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItemName))
			{
				outfitPower = this.GetPower(lItemName);
				if (outfitPower != null)
				{
					// The first piece of a type is stored as a copy and later ones add to it, so
					// the templates in m_OutfitPowers are never changed; two pieces with
					// MagnetTimer 10 give 20.
					if (!this.m_CurrentPowers.ContainsKey(outfitPower.m_PowerType))
					{
						this.m_CurrentPowers.Add(outfitPower.m_PowerType, new OutfitPower(outfitPower));
					}
					else
					{
						this.m_CurrentPowers[outfitPower.m_PowerType].m_Value += outfitPower.m_Value;
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a pickup to its timer power; pickups outside the four cases stay None and get 1. A
	/// summed value of 20 returns 20 × 0.01 + 1 = 1.2.
	/// </summary>
	public float PickupPower(ePickups lPickup)
	{
		eOutfitPower eOutfitPower = eOutfitPower.None;
		switch (lPickup)
		{
		case ePickups.Magnet:
			eOutfitPower = eOutfitPower.MagnetTimer;
			break;
		case ePickups.DoubleJump:
			eOutfitPower = eOutfitPower.DoubleJumpTimer;
			break;
		case ePickups.ScoreMultiplier:
			eOutfitPower = eOutfitPower.ScoreMultiplierTimer;
			break;
		case ePickups.Trollcopter:
			eOutfitPower = eOutfitPower.WingSuitTimer;
			break;
		}
		if (eOutfitPower != eOutfitPower.None && this.m_CurrentPowers.ContainsKey(eOutfitPower))
		{
			return (float)this.m_CurrentPowers[eOutfitPower].m_Value * 0.01f + 1f;
		}
		return 1f;
	}

	public void DistancePower()
	{
		if (this.m_CurrentPowers.ContainsKey(eOutfitPower.PointsDistance))
		{
		}
	}

	public void DuckJunmpPower()
	{
		if (this.m_CurrentPowers.ContainsKey(eOutfitPower.PointsDuckJump))
		{
		}
	}

	public float ManualPower()
	{
		if (this.m_CurrentPowers.ContainsKey(eOutfitPower.ManualTimer))
		{
			return (float)this.m_CurrentPowers[eOutfitPower.ManualTimer].m_Value * 0.01f + 1f;
		}
		return 1f;
	}

	public float ScyllaPower()
	{
		if (this.m_CurrentPowers.ContainsKey(eOutfitPower.ScyllaTimer))
		{
			// Shortens rather than extends: a value of 25 gives 1 - 0.25 = 0.75.
			return 1f - (float)this.m_CurrentPowers[eOutfitPower.ScyllaTimer].m_Value * 0.01f;
		}
		return 1f;
	}

	public float SkateboardCooldownPower()
	{
		if (this.m_CurrentPowers.ContainsKey(eOutfitPower.SkateboardCooldownTimer))
		{
			return 1f - (float)this.m_CurrentPowers[eOutfitPower.SkateboardCooldownTimer].m_Value * 0.01f;
		}
		return 1f;
	}

	public SkateboardPower GetSkateboardPower(string lName)
	{
		if (!string.IsNullOrEmpty(lName))
		{
			for (int i = 0; i < this.m_SkateboardPowers.Count; i++)
			{
				if (this.m_SkateboardPowers[i].m_Name == lName)
				{
					return this.m_SkateboardPowers[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Checks upgrade levels 0, 1 and 2 of the named board in the store's Skateboard category. A
	/// level counts if it was purchased or has no costs, and if it has a matching skateboard power.
	/// Its power is stored by reference under its type; Dictionary.Add throws if two counted levels
	/// share a type. Returns true only for two or more counted levels, for example a free level 0
	/// plus a bought level 1.
	/// </summary>
	public bool RegisterSkateboard(string lName)
	{
		this.m_CurrentSkateboardPower.Clear();
		string lUpgradeName = string.Empty;
		SkateboardPower skateboardPower = null;
		int lLevelCount = 0;
		for (int i = 0; i < 3; i++)
		{
			lUpgradeName = string.Format("{0}_Upgrade{1}", lName, i.ToString());
			StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", lUpgradeName);
			if (storeItem != null)
			{
				if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId) || storeItem.Costs.Length == 0)
				{
					skateboardPower = this.GetSkateboardPower(lUpgradeName);
					if (skateboardPower != null)
					{
						lLevelCount++;
						this.m_CurrentSkateboardPower.Add(skateboardPower.m_PowerType, skateboardPower);
					}
				}
			}
		}
		return lLevelCount > 1;
	}

	/// <summary>
	/// Returns the trail particle prefab of the active board, or null without a TrailEffect power.
	/// </summary>
	public GameObject SkateboardTrail()
	{
		if (this.m_CurrentSkateboardPower.ContainsKey(eSkateboardPower.TrailEffect))
		{
			return this.m_CurrentSkateboardPower[eSkateboardPower.TrailEffect].m_Particles;
		}
		return null;
	}

	public bool SkateboardPowerActive(eSkateboardPower lType)
	{
		return this.m_CurrentSkateboardPower.ContainsKey(lType);
	}

	/// <summary>
	/// Gives the integer value of an active board power, or 0 when the type is not active.
	/// </summary>
	public int SkateboardPowerValue(eSkateboardPower lType)
	{
		if (this.m_CurrentSkateboardPower.Count > 0 && this.m_CurrentSkateboardPower.ContainsKey(lType))
		{
			return this.m_CurrentSkateboardPower[lType].m_Value;
		}
		return 0;
	}
}
