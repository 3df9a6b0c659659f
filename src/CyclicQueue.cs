/// <summary>
/// Fixed-capacity ring buffer used as a double-ended queue. Index 0 is the front.
/// </summary>
public class CyclicQueue<T>
{
	private T[] m_Items;
	private int m_Front;
	private int m_Count;

	public CyclicQueue(int pCapacity)
	{
		m_Items = new T[pCapacity];
	}

	public int count { get { return m_Count; } }
	public int capacity { get { return m_Items.Length; } }

	public T this[int pIndex]
	{
		// Adds m_Front to the logical index and wraps by capacity: with capacity 4 and m_Front 3,
		// index 2 reads slot 1.
		get { return m_Items[(m_Front + pIndex) % m_Items.Length]; }
		set { m_Items[(m_Front + pIndex) % m_Items.Length] = value; }
	}

	public void PushBack(T pItem)
	{
		if (m_Count == m_Items.Length)
		{
			throw new System.InvalidOperationException("CyclicQueue is full");
		}
		m_Count++;
		// The count grows first, so the new item lands at the new last index, one past the old
		// back.
		this[m_Count - 1] = pItem;
	}

	public T PopFront()
	{
		T item = this[0];
		// The vacated slot is reset to default so the array keeps no reference to the popped item.
		this[0] = default(T);
		m_Front = (m_Front + 1) % m_Items.Length;
		m_Count--;
		return item;
	}

	public T PopBack()
	{
		T item = this[m_Count - 1];
		this[m_Count - 1] = default(T);
		// Only the count shrinks; m_Front stays where it is.
		m_Count--;
		return item;
	}

	public T PeekFront()
	{
		return this[0];
	}

	public T PeekBack()
	{
		return this[m_Count - 1];
	}

	public int IndexOf(T pItem)
	{
		for (int i = 0; i < m_Count; i++)
		{
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(this[i], pItem))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Takes the item at pFrom out and puts it back at pTo, shifting the items between.
	/// </summary>
	public void Move(int pFrom, int pTo)
	{
		T item = this[pFrom];
		// Only one of the two loops runs, by direction: Move(0, 2) shifts items 1 and 2 toward the
		// front and writes item 0 at index 2.
		for (int i = pFrom; i < pTo; i++)
		{
			this[i] = this[i + 1];
		}
		for (int i = pFrom; i > pTo; i--)
		{
			this[i] = this[i - 1];
		}
		this[pTo] = item;
	}

	public void Clear()
	{
		for (int i = 0; i < m_Count; i++)
		{
			this[i] = default(T);
		}
		m_Front = 0;
		m_Count = 0;
	}
}
