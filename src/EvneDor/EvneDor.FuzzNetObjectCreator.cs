using System;
using System.Collections.Generic;

namespace EvneDor
{
	/// <summary>
	/// Builds the FuzzNetObject that a "$classname" names (the full class name).
	/// </summary>
	public static class FuzzNetObjectCreator
	{
		private static Dictionary<string, Type> m_Types = new Dictionary<string, Type>();

		/// <summary>
		/// Null if no FuzzNetObject class has that name.
		/// </summary>
		public static object CreateObject(string lClassName)
		{
			Type tType;
			if (!m_Types.TryGetValue(lClassName, out tType))
			{
				foreach (System.Reflection.Assembly tAssembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					tType = tAssembly.GetType(lClassName);
					if (tType != null)
					{
						break;
					}
				}
				m_Types[lClassName] = tType;
			}

			if (tType == null || !typeof(FuzzNetObject).IsAssignableFrom(tType) || tType.IsAbstract)
			{
				return null;
			}

			return Activator.CreateInstance(tType);
		}
	}
}
