using System;
using System.Collections.Generic;

namespace ResourceMan
{
	/// <summary>
	/// An ordered list of theme names that assets are looked up in; later themes override earlier
	/// ones. Written as the names joined by dots, e.g. "Core.Day".
	/// </summary>
	[Serializable]
	public class Context
	{
		[UnityEngine.SerializeField]
		private string[] themes = new string[0];

		public Context()
		{
		}

		public Context(string pThemes)
		{
			themes = pThemes.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public Context(string[] pThemes)
		{
			themes = pThemes;
		}

		public int count { get { return themes.Length; } }

		public string this[int pIndex] { get { return themes[pIndex]; } }

		public override bool Equals(object pOther)
		{
			Context other = pOther as Context;
			if (other == null || other.themes.Length != themes.Length)
			{
				return false;
			}
			for (int i = 0; i < themes.Length; i++)
			{
				if (themes[i] != other.themes[i])
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return string.Join(".", themes);
		}
	}
}
