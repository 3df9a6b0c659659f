using System.Collections.Generic;

/// <summary>
/// Hands out the items in a random order; every item comes out once before the bag is refilled
/// and shuffled again.
/// </summary>
public class ShuffleBag<T>
{
	private List<T> m_Items;
	private int m_Cursor;

	public ShuffleBag(T[] lItems)
	{
		m_Items = new List<T>(lItems);
		m_Cursor = m_Items.Count;
	}

	public T Next()
	{
		if (m_Cursor >= m_Items.Count)
		{
			Random_Shuffle.Shuffle(m_Items);
			m_Cursor = 0;
		}
		return m_Items[m_Cursor++];
	}
}
