// Stand-in for NGUI's PropertyReference: names a field or property of a component and reads it by reflection.
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PropertyReference
{
	[SerializeField] Component mTarget;
	[SerializeField] string mName;

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public PropertyReference()
	{
	}

	public Component target
	{
		get { return mTarget; }
		set { mTarget = value; }
	}

	public string name
	{
		get { return mName; }
		set { mName = value; }
	}

	public bool isValid
	{
		get { return mTarget != null && !string.IsNullOrEmpty(mName); }
	}

	public object Get()
	{
		if (!isValid)
		{
			return null;
		}
		for (Type lType = mTarget.GetType(); lType != null; lType = lType.BaseType)
		{
			PropertyInfo lProperty = lType.GetProperty(mName, Flags | BindingFlags.DeclaredOnly);
			if (lProperty != null && lProperty.CanRead && lProperty.GetIndexParameters().Length == 0)
			{
				return lProperty.GetValue(mTarget, null);
			}
			FieldInfo lField = lType.GetField(mName, Flags | BindingFlags.DeclaredOnly);
			if (lField != null)
			{
				return lField.GetValue(mTarget);
			}
		}
		Debug.LogError("Unable to get " + mTarget.GetType() + "." + mName);
		return null;
	}
}
