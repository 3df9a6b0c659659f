using System;
using System.Collections.Generic;
using MiniJSON;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// Run results added up for the challenges: a table of stats for each challenge key ("DAILY"
	/// for the daily challenge, else an event challenge's ID), with stat keys such as "Coins_HUGO"
	/// (goal type, "_", character). The tables are kept in the user settings.
	/// </summary>
	public class ChallengeStats
	{
		private const string SETTINGS_KEY = "Challenge_Stats";
		private const string DAILY_KEY = "DAILY";

		private Dictionary<string, object> m_Tables;

		public ChallengeStats()
		{
			string lContent;
			User.Instance.GetSetting(SETTINGS_KEY, out lContent);
			m_Tables = Json.Deserialize(lContent) as Dictionary<string, object>;
			if (m_Tables == null)
			{
				m_Tables = new Dictionary<string, object>();
			}
		}

		/// <summary>
		/// Adds to the daily table and to the table of each event challenge the ChallengeManager holds.
		/// </summary>
		public void AddToStats(string lStatKey, int lValue)
		{
			_Add(DAILY_KEY, lStatKey, lValue);

			List<FuzznetChallengeBasic> lEvents = SingletonMonoBehaviour<ChallengeManager>.Instance.EventChallenges;
			for (int i = 0; i < lEvents.Count; i++)
			{
				_Add(lEvents[i].m_ChallengeID.ToString(), lStatKey, lValue);
			}

			_Save();
		}

		public int GetStatsValue(string lChallengeKey, string lStatKey)
		{
			Dictionary<string, object> lTable = _GetTable(lChallengeKey);
			object lValue;
			if (lTable != null && lTable.TryGetValue(lStatKey, out lValue))
			{
				return Convert.ToInt32(lValue);
			}
			return 0;
		}

		/// <summary>
		/// The sum of the challenge's stats whose key contains lKeyPart, e.g. "Coins" for the coins
		/// of every character.
		/// </summary>
		public int GetTotalStatValueForKeysContaining(string lChallengeKey, string lKeyPart)
		{
			int lTotal = 0;
			Dictionary<string, object> lTable = _GetTable(lChallengeKey);
			if (lTable != null)
			{
				foreach (KeyValuePair<string, object> lStat in lTable)
				{
					if (lStat.Key.Contains(lKeyPart))
					{
						lTotal += Convert.ToInt32(lStat.Value);
					}
				}
			}
			return lTotal;
		}

		public void RemoveChallenge(string lChallengeKey)
		{
			m_Tables.Remove(lChallengeKey);
			_Save();
		}

		public void ResetDailyStats()
		{
			RemoveChallenge(DAILY_KEY);
		}

		private Dictionary<string, object> _GetTable(string lChallengeKey)
		{
			object lTable;
			m_Tables.TryGetValue(lChallengeKey, out lTable);
			return lTable as Dictionary<string, object>;
		}

		private void _Add(string lChallengeKey, string lStatKey, int lValue)
		{
			Dictionary<string, object> lTable = _GetTable(lChallengeKey);
			if (lTable == null)
			{
				lTable = new Dictionary<string, object>();
				m_Tables[lChallengeKey] = lTable;
			}
			lTable[lStatKey] = GetStatsValue(lChallengeKey, lStatKey) + lValue;
		}

		private void _Save()
		{
			User.Instance.SetSetting(SETTINGS_KEY, Json.Serialize(m_Tables));
		}
	}
}
