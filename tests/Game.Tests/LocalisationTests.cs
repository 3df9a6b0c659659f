using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's text tables (Resources/Localisation/(code).json): one for each language the Language
/// screen offers, each holding every key of the English table, which holds every key the code reads.
/// </summary>
public class LocalisationTests
{
	private static Dictionary<string, object> Table(string lCode)
	{
		TextAsset lAsset = Resources.Load<TextAsset>("Localisation/" + lCode);
		return lAsset == null ? null : MiniJSON.Json.Deserialize(lAsset.text) as Dictionary<string, object>;
	}

	[Fact]
	public void EveryOfferedLanguageHasATableWithEveryEnglishKey()
	{
		using (Session session = new Session())
		{
			session.Run("frames 300");
			LanguagePopup popup = UnityEngine.Object.FindObjectOfType<LanguagePopup>();
			string[] codes = (string[])typeof(LanguagePopup).GetField("_allLanguages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);
			Dictionary<string, object> english = Table("en");
			foreach (string code in codes)
			{
				Dictionary<string, object> table = Table(code);
				Assert.True(table != null, "no table for " + code);
				Assert.Empty(english.Keys.Where(lKey => !table.ContainsKey(lKey)).Select(lKey => code + ": " + lKey));
			}
		}
	}

	/// <summary>
	/// The LocalisationEnum members the code names, the Store_ name of each item of the catalogue,
	/// and the name and sub-line of each outfit, trolley and board (the character screen's).
	/// </summary>
	[Fact]
	public void EveryKeyTheCodeReadsIsInTheEnglishTable()
	{
		string src = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(src, "src", "Resources"))) src = Path.GetDirectoryName(src);
		List<string> keys = Directory.GetFiles(Path.Combine(src, "src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(lFile => Regex.Matches(File.ReadAllText(lFile), @"LocalisationEnum\.(\w+)").Select(lMatch => lMatch.Groups[1].Value)).ToList();

		JsonNode catalogue = JsonNode.Parse(Resources.Load<TextAsset>("Cache/PreCached_StoreFronts").text);
		foreach (JsonNode front in catalogue["StoreFronts"].AsArray())
		{
			bool gear = new[] { "Outfit", "Trolley", "Skateboard" }.Contains((string)front["Name"]);
			foreach (JsonNode item in front["Items"].AsArray())
			{
				string name = (string)item["Name"];
				keys.Add("Store_" + name);
				if (gear) keys.AddRange(new[] { name, name + "_sub" });
			}
		}

		Dictionary<string, object> english = Table("en");
		Assert.Empty(keys.Distinct().Where(lKey => !english.ContainsKey(lKey)));
	}
}
