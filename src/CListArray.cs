using UnityEngine;
using System;

public class CListElement
{
	public ushort m_id;
	public bool m_active;
}

/* CListArray is a list, where every element is an struct and the elements that 
 * not assigned contens any informaition, so do not count int the list. 
 * 
 * T -> type of the list element.
 * T_disableValue -> is the value given to every element. */
public class CListArray<T> where T : struct
{
	T[] m_list;
	T m_disableValue;
	int m_capacityAdds;
	int m_count;

	public CListArray( T disableValue, int capacityAdds = 256 )
	{
		m_list = new T[capacityAdds];
		m_disableValue = disableValue;
		m_capacityAdds = capacityAdds;

		Clear();
	}

	public T[] GetArray()
	{
		// This is the live array. Growth replaces it, so don't keep the reference across Add.
		return  m_list;
	}

	public int Count
	{
		get
		{
			return m_count;
		}
	}

	/* Clear -> Clears the list, every element is set to Disable Value*/
	public void Clear()
	{
		for ( int i=0; i<m_list.Length; i++ )
		{
			m_list[i] = m_disableValue;
		}

		m_count = 0;
	}

	/* Add -> Adds an element at the end, it increases the array of m_capacityAdds 
	 * more positions if the inserted element doesnt fit. */
	public void Add( T value )
	{
		if ( m_count >= m_list.Length )
		{
			// Grows by a fixed step, not by doubling: with 256, the length goes 256, 512, 768.
			T[] newList = new T[m_list.Length + m_capacityAdds];
			Array.Copy( m_list, newList, m_list.Length );

			// New slots get the disable value rather than default(T), so every slot from Count
			// onward stays empty.
			for ( int i=m_list.Length; i<newList.Length; i++ )
			{
				newList[i] = m_disableValue;
			}

			m_list = newList;
		}

		m_list[m_count++] = value;
	}

	/* RemoveFirst -> Removes the first appearance of "value" copied 
	 * on the last element and then setting
	 * the last position to the start value. */
	public void RemoveFirst( T value )
	{
		for ( int i=0; i<m_count; i++ )
		{
			if ( m_list[i].Equals( value ) == true )
			{
				m_count--;
				// Removal does not keep order: the last item fills the freed slot. If the match is
				// the last item, it copies onto itself and is then reset.
				m_list[i] = m_list[m_count];
				m_list[m_count] = m_disableValue;
				return;
			}
		}
	}

	public void Remove( int k )
	{
		m_count--;
		m_list[k] = m_list[m_count];
		m_list[m_count] = m_disableValue;
	}
}
