namespace Pathfinding
{
	/// <summary>
	/// A path step, as a cell offset from the path's start cell.
	/// </summary>
	public struct sbyte2
	{
		public sbyte x;
		public sbyte y;

		public sbyte2(sbyte x, sbyte y) { this.x = x; this.y = y; }

		public static explicit operator int2(sbyte2 a) { return new int2(a.x, a.y); }
	}
}
