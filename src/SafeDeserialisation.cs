using System;
using System.Collections.Generic;

/// <summary>
/// Reading values out of deserialised JSON (Dictionary of string to object) without throwing: a
/// missing key, null or a value of another type gives the type's default.
/// </summary>
public static class SafeDeserialisation
{
	public static T GetValueOrDefault<T>(this Dictionary<string, object> lDictionary, string lKey)
	{
		object lValue;
		if (lDictionary == null || !lDictionary.TryGetValue(lKey, out lValue) || lValue == null)
			return default(T);
		if (lValue is T)
			return (T)lValue;
		//Numbers come back as long or double, whatever the field's type.
		if (!(lValue is string) && lValue is IConvertible && typeof(T).IsPrimitive)
			return (T)Convert.ChangeType(lValue, typeof(T));
		return default(T);
	}

	//A missing list gives an empty array.
	public static T[] SafelyToArray<T>(this List<T> lList)
	{
		if (lList == null)
			return new T[0];
		return lList.ToArray();
	}
}
