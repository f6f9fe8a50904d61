using UnityEngine;

/// <summary>
/// Collision tests along a segment. Each returns the hit point, or Vector2.zero for no hit.
/// </summary>
public static class SMiscCols
{
	/// <summary>
	/// The first point of the segment that lies in a solid cell (or off the grid), sampled every
	/// tenth of a cell.
	/// </summary>
	public static Vector2 CheckCol_SegmentGround(Vector2 from, Vector2 to)
	{
		int nb = Mathf.CeilToInt((to - from).magnitude * 10f);
		for (int i = 0; i <= nb; i++)
		{
			Vector2 p = nb == 0 ? from : from + (to - from) * ((float)i / nb);
			if (!SWorld.GridRect.Contains(p) || !SWorld.Grid[(int)p.x, (int)p.y].IsPassable())
			{
				return p;
			}
		}
		return Vector2.zero;
	}

	/// <summary>
	/// The point nearest to from where the segment crosses the border of r.
	/// </summary>
	public static Vector2 CheckCol_SegmentRect(Vector2 from, Vector2 to, Rect r)
	{
		Vector2 d = to - from;
		float best = float.MaxValue;
		// Each border is a line x = const or y = const, crossed at t along the segment.
		float[] bounds = { r.x, r.xMax, r.y, r.yMax };
		for (int k = 0; k < 4; k++)
		{
			float dk = k < 2 ? d.x : d.y;
			if (dk == 0f)
			{
				continue;
			}
			float t = (bounds[k] - (k < 2 ? from.x : from.y)) / dk;
			Vector2 p = from + d * t;
			bool onBorder = k < 2 ? (p.y >= r.y && p.y <= r.yMax) : (p.x >= r.x && p.x <= r.xMax);
			if (t >= 0f && t <= 1f && onBorder && t < best)
			{
				best = t;
			}
		}
		return best == float.MaxValue ? Vector2.zero : from + d * best;
	}

	/// <summary>
	/// A circle of the given radius moving from from to to, against the unit's collision rect: the
	/// circle's centre at first contact.
	/// </summary>
	public static Vector2 CheckCol_UnitMovingCircle(CUnit unit, Vector2 from, Vector2 to, float radius)
	{
		Rect r = unit.RectCol;
		int nb = Mathf.CeilToInt((to - from).magnitude * 10f);
		for (int i = 0; i <= nb; i++)
		{
			Vector2 p = nb == 0 ? to : from + (to - from) * ((float)i / nb);
			Vector2 closest = new Vector2(Mathf.Clamp(p.x, r.x, r.xMax), Mathf.Clamp(p.y, r.y, r.yMax));
			if ((p - closest).sqrMagnitude <= radius * radius)
			{
				return p;
			}
		}
		return Vector2.zero;
	}
}
