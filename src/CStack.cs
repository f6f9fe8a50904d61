/*
 * Pairs an item with a count and a probability, and builds arrays of such pairs from a flat
 * argument list of item, count, probability triples.
 */
using System;
using UnityEngine;

public class CStack
{
    public CItem m_item;
    public int m_nb = 1;
    public float m_probability = 1.0f;

    public CStack(CItem item, int nb = 1, float probability = 1)
    {
        m_item = item; m_nb = nb; m_probability = probability;
    }

    public static CStack[] CreateList(params object[] items)
    {
        if (items.Length % 3 != 0)
        {
            Debug.LogError("Error creating a stack list " + ((items.Length > 0 && items[0] is CItem) ? "(id=" + (items[0] as CItem).m_id + ")" : string.Empty));
        }
        CStack[] list = new CStack[items.Length / 3];
        for (int i = 0; i * 3 < items.Length; ++i)
        {
            // Counts are unboxed straight to int, so they must be passed as ints, while
            // probabilities go through Convert.ToSingle and can be any numeric type; (ore, 3, 0.5)
            // makes one stack of three with probability 0.5.
            list[i] = new CStack(items[i * 3] as CItem, (int)items[i * 3 + 1],Convert.ToSingle(items[i * 3 + 2]));
        }
        return list;
    }
}
