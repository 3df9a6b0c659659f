/*
 * Extends the basic challenge goal with display text, an image address, an open window and bronze
 * and silver tiers, each tier with its own reward. SerialiseMembers writes the base members first
 * and then overwrites "$classname" with this class's name, so a cached copy rebuilds as an event
 * challenge. Deserialise reads the same keys and then lets the base fill in the goal fields.
 */
using System;
using UnityEngine;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// A challenge open from m_StartTime to m_EndTime (epoch milliseconds) with three tiers:
	/// bronze, silver and gold (m_TargetValue), each with its reward. The completion flags are the
	/// client's own and kept in its cache.
	/// </summary>
	public class FuzznetEventChallenge : FuzznetChallengeBasic
	{
		public string m_ChallengeName;
		public string m_ChallengeSummary;
		public string m_ImageURL;
		/// <summary>
		/// These are epoch milliseconds, matching the default unit of FuzzNetTime.EpochToDateTime
		/// that GetStartTime and GetEndTime use.
		/// </summary>
		public long m_StartTime;
		public long m_EndTime;
		public int m_TargetValueBronze;
		public int m_TargetValueSilver;
		public FuzznetChallengeReward m_BronzeReward;
		public FuzznetChallengeReward m_SilverReward;
		public FuzznetChallengeReward m_GoldReward;
		public bool m_IsBronzeComplete;
		public bool m_IsSilverComplete;
		public bool m_IsComplete;
		/// <summary>
		/// This is held only in memory: SerialiseMembers and Deserialise both skip it.
		/// </summary>
		public Texture2D m_CachedThumbnail;

		public DateTime GetStartTime()
		{
			// Returns a UTC DateTime; for example, 86400000 becomes midnight UTC one day after the
			// epoch.
			return FuzzNetTime.EpochToDateTime(m_StartTime);
		}

		public DateTime GetEndTime()
		{
			return FuzzNetTime.EpochToDateTime(m_EndTime);
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.Challenge.FuzznetEventChallenge";
			json["m_ChallengeName"] = m_ChallengeName;
			json["m_ChallengeSummary"] = m_ChallengeSummary;
			json["m_ImageURL"] = m_ImageURL;
			json["m_StartTime"] = m_StartTime;
			json["m_EndTime"] = m_EndTime;
			json["m_TargetValueBronze"] = m_TargetValueBronze;
			json["m_TargetValueSilver"] = m_TargetValueSilver;
			// The rewards are stored here as FuzznetChallengeReward objects, not as JSON tables.
			json["m_BronzeReward"] = m_BronzeReward;
			json["m_SilverReward"] = m_SilverReward;
			json["m_GoldReward"] = m_GoldReward;
			json["m_IsBronzeComplete"] = m_IsBronzeComplete;
			json["m_IsSilverComplete"] = m_IsSilverComplete;
			json["m_IsComplete"] = m_IsComplete;
		}

		public override void Deserialise(JSONObject json)
		{
			m_ChallengeName = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ChallengeName");
			m_ChallengeSummary = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ChallengeSummary");
			m_ImageURL = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ImageURL");
			m_StartTime = SafeDeserialisation.GetValueOrDefault<long>(json, "m_StartTime");
			m_EndTime = SafeDeserialisation.GetValueOrDefault<long>(json, "m_EndTime");
			m_TargetValueBronze = SafeDeserialisation.GetValueOrDefault<int>(json, "m_TargetValueBronze");
			m_TargetValueSilver = SafeDeserialisation.GetValueOrDefault<int>(json, "m_TargetValueSilver");
			// The as cast leaves the reward null whenever ConvertObject gives anything but a
			// FuzznetChallengeReward, so callers must check each reward.
			m_BronzeReward = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "m_BronzeReward")) as FuzznetChallengeReward;
			m_SilverReward = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "m_SilverReward")) as FuzznetChallengeReward;
			m_GoldReward = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "m_GoldReward")) as FuzznetChallengeReward;
			m_IsBronzeComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsBronzeComplete");
			m_IsSilverComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsSilverComplete");
			m_IsComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsComplete");

			// The base call runs last and reads m_ChallengeID and the goal fields from the same
			// table.
			base.Deserialise(json);
		}
	}
}
