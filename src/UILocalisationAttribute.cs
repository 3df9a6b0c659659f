using UnityEngine;

/// <summary>
/// Marks a string field as a localisation key (LocalisationManager.GetLocalisation), optionally
/// limited to the keys starting with a prefix.
/// </summary>
public class UILocalisationAttribute : PropertyAttribute
{
	public UILocalisationAttribute(string lPrefix = "")
	{
	}
}
