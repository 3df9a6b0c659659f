using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Marks a string field as a theme name, for the editor's theme picker.
	/// </summary>
	public class ResManThemePopup : PropertyAttribute
	{
	}
}
