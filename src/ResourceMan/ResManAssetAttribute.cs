using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Marks a string field as a ResMan asset path, for the editor's asset picker: the folder and
	/// extension it is chosen from, an optional name filter and the themes searched.
	/// </summary>
	public class ResManAssetAttribute : PropertyAttribute
	{
		public ResManAssetAttribute(string pFolder, string pExtension, string pFilter = null, string[] pThemes = null, string pLabel = null)
		{
		}
	}
}
