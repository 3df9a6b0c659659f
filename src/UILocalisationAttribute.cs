using UnityEngine;

/// <summary>
/// Marks a string field as a localisation key (LocalisationManager.GetLocalisation), optionally
/// limited to the keys starting with a prefix.
/// </summary>
public class UILocalisationAttribute : PropertyAttribute
{
	public string m_Prefix;

	public UILocalisationAttribute(string lPrefix = "")
	{
		m_Prefix = lPrefix;
	}
}
