using System;
using UnityEngine;

/// <summary>
/// Marks an enum field as a set of flags, naming the enum type, so the inspector shows it as a mask.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute(Type lEnumType)
	{
	}
}
