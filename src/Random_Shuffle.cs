using System.Collections.Generic;

/// <summary>
/// Shuffles a list or array in place (Fisher-Yates), using Unity's seeded random.
/// </summary>
public static class Random_Shuffle
{
	public static void Shuffle<T>(this IList<T> lList)
	{
		for (int i = lList.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T lTemp = lList[i];
			lList[i] = lList[j];
			lList[j] = lTemp;
		}
	}
}
