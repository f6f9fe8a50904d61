using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// Grid route finder (A*) for the units, on the scratch fields of the cells' CCellLocal. The
	/// unit's kind sets the moves: flying units (birds, drones) go through open air, fish through
	/// water, wall dwellers along blocks and backgrounds, and the others walk: they stand on
	/// ground (or swim), step or jump up to two cells and drop down. The route is written as
	/// offsets from the start cell (so it stays within 127 cells); when the objective cannot be
	/// reached, it leads to the reached cell closest to it.
	/// </summary>
	public class SWorld_PF : SSingleton<SWorld_PF>
	{
		enum Move { Walk, Fly, Swim, Climb }

		const int MaxRange = 127;
		const int MaxExpanded = 4000;
		const int JumpHeight = 2;
		const int FallHeight = 8;

		int m_searchId;
		PriorityQueue<int2, float> m_open = new PriorityQueue<int2, float>();

		public void GetPath(CUnit.CDesc uDesc, Vector2 startPosCenter, int2 objective, List<sbyte2> path)
		{
			path.Clear();
			// Cells are the unit's feet cells; the offsets are from the cell of its centre.
			int2 origin = new int2(startPosCenter);
			int2 start = new int2(new Vector2(startPosCenter.x, startPosCenter.y - 0.5f * uDesc.m_size.y + 0.01f));
			Move move = uDesc is CUnitBird.CDesc || uDesc is CUnitDrone.CDesc ? Move.Fly : uDesc is CUnitFish.CDesc ? Move.Swim : uDesc is CUnitWall.CDesc ? Move.Climb : Move.Walk;
			int2 size = new int2(Mathf.Max(1, Mathf.CeilToInt(uDesc.m_size.x - 0.01f)), Mathf.Max(1, Mathf.CeilToInt(uDesc.m_size.y - 0.01f)));
			if (!SWorld.GridRectM2.Contains(start) || start == objective)
				return;

			m_searchId++;
			m_open.Clear();
			CCellLocal startLocal = Visit(start);
			startLocal.m_pfG = 0;
			startLocal.m_pfParentCellPos = start;
			m_open.Enqueue(start, Dist(start, objective));
			int2 best = start;
			float bestH = Dist(start, objective);
			for (int n = 0; n < MaxExpanded && m_open.Count > 0; n++)
			{
				int2 cur = m_open.Dequeue();
				CCellLocal curLocal = SWorld.GetCellLocal(cur.x, cur.y);
				if (curLocal.m_pfClosed)
					continue;
				curLocal.m_pfClosed = true;
				float h = Dist(cur, objective);
				if (h < bestH)
				{
					best = cur;
					bestH = h;
				}
				if (cur == objective)
					break;
				for (int dx = -1; dx <= 1; dx++)
				{
					int dyMin = move == Move.Walk ? -FallHeight : -1;
					int dyMax = move == Move.Walk ? (dx == 0 ? 0 : JumpHeight) : 1;
					for (int dy = dyMin; dy <= dyMax; dy++)
					{
						int2 next = new int2(cur.x + dx, cur.y + dy);
						if ((dx == 0 && dy == 0) || Mathf.Abs(next.x - origin.x) > MaxRange || Mathf.Abs(next.y - origin.y) > MaxRange || !SWorld.GridRectM2.Contains(next))
							continue;
						if (!CanMove(move, size, cur, next))
							continue;
						CCellLocal nextLocal = Visit(next);
						float g = curLocal.m_pfG + Dist(cur, next);
						if (nextLocal.m_pfClosed || g >= nextLocal.m_pfG)
							continue;
						nextLocal.m_pfG = g;
						nextLocal.m_pfParentCellPos = cur;
						m_open.Enqueue(next, g + Dist(next, objective));
					}
				}
			}

			// Back from the best cell to the start, then reversed.
			for (int2 p = best; p != start; p = SWorld.GetCellLocal(p.x, p.y).m_pfParentCellPos)
				path.Add(new sbyte2((sbyte)(p.x - origin.x), (sbyte)(p.y - origin.y)));
			path.Reverse();
		}

		/// <summary>
		/// The cell's scratch fields, reset on its first visit by this search.
		/// </summary>
		CCellLocal Visit(int2 p)
		{
			CCellLocal local = SWorld.GetCellLocal(p.x, p.y);
			if (local.m_pfCount != m_searchId)
			{
				local.m_pfCount = m_searchId;
				local.m_pfG = float.MaxValue;
				local.m_pfClosed = false;
			}
			return local;
		}

		static float Dist(int2 a, int2 b)
		{
			return ((Vector2)(a - b)).magnitude;
		}

		/// <summary>
		/// The unit, of the given size in cells, fits with its bottom-centre cell at p.
		/// </summary>
		static bool Fits(int2 size, int2 p, Move move)
		{
			for (int i = -(size.x - 1) / 2; i <= size.x / 2; i++)
			{
				for (int j = 0; j < size.y; j++)
				{
					if (!SWorld.GridRectM2.Contains(new Vector2(p.x + i, p.y + j)))
						return false;
					CCell cell = SWorld.Grid[p.x + i, p.y + j];
					if (!cell.IsPassable() || (move == Move.Fly && cell.m_water > 0.5f) || (move == Move.Swim && cell.m_water < 0.3f))
						return false;
				}
			}
			return true;
		}

		static bool CanMove(Move move, int2 size, int2 from, int2 to)
		{
			if (!Fits(size, to, move))
				return false;
			// Diagonals must not cut a corner (walkers check the column they climb or drop instead).
			if (move != Move.Walk && from.x != to.x && from.y != to.y && (!Fits(size, new int2(to.x, from.y), move) || !Fits(size, new int2(from.x, to.y), move)))
				return false;
			CCell[,] grid = SWorld.Grid;
			switch (move)
			{
				case Move.Climb:
					for (int i = -1; i <= 1; i++)
						for (int j = -1; j <= 1; j++)
							if (!grid[to.x + i, to.y + j].IsPassable())
								return true;
					return grid[to.x, to.y].HasBgSurfaceOrBackwall();
				case Move.Walk:
					bool standing = !grid[to.x, to.y - 1].IsPassable() || grid[to.x, to.y].m_water > 0.5f;
					if (!standing)
						return false;
					// The column crossed between the two heights must be free.
					for (int y = Mathf.Min(from.y, to.y) + 1; y <= Mathf.Max(from.y, to.y); y++)
						if (!Fits(size, new int2(to.y > from.y ? from.x : to.x, y), move))
							return false;
					return true;
				default:
					return true;
			}
		}
	}
}
