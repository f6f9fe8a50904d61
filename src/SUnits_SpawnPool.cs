/*
 * The monster descs that may spawn at the current conditions: the mode's list for the places
 * around the players. In Defense mode the hordes come at night only, from the species unlocked so
 * far. A desc listed by several places weighs more.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SUnits_SpawnPool
{
	static List<CUnitMonster.CDesc> m_pool = new List<CUnitMonster.CDesc>();

	public static void Reset()
	{
		m_pool.Clear();
	}
	/// <summary>
	/// Adds what may spawn around each living player.
	/// </summary>
	public static void AddDynamic()
	{
		foreach (CUnit unit in SUnits.Units)
		{
			if (unit is CUnitPlayer && unit.IsAlive())
				Add(unit.PosCenter);
		}
	}
	/// <summary>
	/// Adds what may spawn at the position.
	/// </summary>
	internal static void Add(Vector2 pos)
	{
		if (SOutgame.Mode is CModeDefense)
		{
			if (SGame.IsNight())
				m_pool.AddRange(GUnits.UDescs.OfType<CUnitMonster.CDesc>().Where(x => !(x is CUnitBoss.CDesc) && SUnits.IsSpeciesKilled(x)));
			return;
		}
		CUnitMonster.CDesc[] list = SOutgame.Mode.GetMonstersList(pos);
		if (list != null)
			m_pool.AddRange(list.Where(x => x != null));
	}
	/// <summary>
	/// A random desc of the pool, or null when it is empty.
	/// </summary>
	internal static CUnitMonster.CDesc Pick()
	{
		return m_pool.Count > 0 ? m_pool[Random.Range(0, m_pool.Count)] : null;
	}
	/// <summary>
	/// The pool as "codeName xN" entries.
	/// </summary>
	public static string GetDebugPoolShort()
	{
		return string.Join(" ", m_pool.GroupBy(x => x.m_codeName).Select(g => g.Key + "x" + g.Count()));
	}
}
