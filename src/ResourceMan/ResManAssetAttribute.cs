using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Marks a string field as a ResMan asset path, for the editor's asset picker: the folder and
	/// extension it is chosen from, an optional name filter and the themes searched.
	/// </summary>
	public class ResManAssetAttribute : PropertyAttribute
	{
		public string folder { get; private set; }
		public string extension { get; private set; }
		public string filter { get; private set; }
		public string[] themes { get; private set; }
		public string label { get; private set; }

		public ResManAssetAttribute(string pFolder, string pExtension, string pFilter = null, string[] pThemes = null, string pLabel = null)
		{
			folder = pFolder;
			extension = pExtension;
			filter = pFilter;
			themes = pThemes;
			label = pLabel;
		}
	}
}
