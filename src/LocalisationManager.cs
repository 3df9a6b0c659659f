using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's text by key. Each language is a JSON table of key to text in
/// Resources/Localisation/(code).json. The language is the one LanguagePopup saved as "GameLanguage"
/// (English by default), read when Init runs. A key missing from the language falls back to the
/// English table, then to the key itself.
/// </summary>
public class LocalisationManager : SingletonMonoBehaviour<LocalisationManager>
{
	private const string kLanguageKey = "GameLanguage";
	private const string kDefaultLanguage = "en";
	private const string kTablePath = "Localisation/";

	public Action LoadLanguageCallback;

	public string CurrentLanguage { get; private set; }

	private Dictionary<string, object> m_Table = null;
	private Dictionary<string, object> m_DefaultTable = null;

	public void Init()
	{
		LoadLanguage();
		if (LoadLanguageCallback != null)
			LoadLanguageCallback();
	}

	private void LoadLanguage()
	{
		CurrentLanguage = PlayerPrefs.GetString(kLanguageKey, kDefaultLanguage);
		m_DefaultTable = LoadTable(kDefaultLanguage) ?? new Dictionary<string, object>();
		m_Table = LoadTable(CurrentLanguage) ?? m_DefaultTable;
		MoonBug.Log("[Localisation] Language " + CurrentLanguage + ", " + m_Table.Count + " texts", false);
	}

	private Dictionary<string, object> LoadTable(string lLanguage)
	{
		TextAsset lAsset = Resources.Load<TextAsset>(kTablePath + lLanguage);
		if (lAsset == null)
			return null;
		return MiniJSON.Json.Deserialize(lAsset.text) as Dictionary<string, object>;
	}

	public bool HasLocalisation(string lKey)
	{
		if (m_Table == null)
			LoadLanguage();
		return m_Table.ContainsKey(lKey) || m_DefaultTable.ContainsKey(lKey);
	}

	public string GetLocalisation(string lKey)
	{
		if (m_Table == null)
			LoadLanguage();

		object lText;
		if (m_Table.TryGetValue(lKey, out lText) || m_DefaultTable.TryGetValue(lKey, out lText))
			return (string)lText;
		return lKey;
	}

	public string GetLocalisation(LocalisationEnum lKey)
	{
		return GetLocalisation(lKey.ToString());
	}

	//The text for one of lKey, else the plural key (lKey + "s") where there is one.
	public string GetLocalisationPlural(string lKey, int lCount)
	{
		if (lCount != 1 && HasLocalisation(lKey + "s"))
			return GetLocalisation(lKey + "s");
		return GetLocalisation(lKey);
	}

	//The ISO 639-1 code of the language ("us" and "pt_br" are regional variants of "en" and "pt").
	public string GetLocalisationAs2CharCode()
	{
		if (m_Table == null)
			LoadLanguage();
		return CurrentLanguage == "us" ? "en" : CurrentLanguage.Substring(0, 2);
	}

	//Puts every character the current texts use into the font's texture at that size ahead of use.
	public void PrepareDynamicFont(Font lFont, int lSize)
	{
		if (m_Table == null)
			LoadLanguage();

		StringBuilder lCharacters = new StringBuilder();
		foreach (object lText in m_Table.Values)
			lCharacters.Append(lText);
		lFont.RequestCharactersInTexture(lCharacters.ToString(), lSize);
	}
}
