using UnityEngine;

/// <summary>
/// A rectangle of cells (x, y, width, height). Blittable: it is passed by value to the native world
/// library. It is the project's own type, not the engine's.
/// </summary>
public struct RectInt
{
	public int x;
	public int y;
	public int width;
	public int height;

	public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	/// <summary>
	/// Centred on center: (10,10) with size 4x2 gives x 8..11 and y 9..10.
	/// </summary>
	public RectInt(int2 center, int width, int height) : this(center.x - width / 2, center.y - height / 2, width, height) {}

	public int xMax => x + width;
	public int yMax => y + height;
	public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
	public int2 size => new int2(width, height);

	public bool Contains(Vector2 p) { return Contains(p.x, p.y); }
	public bool Contains(float px, float py) { return px >= x && px < xMax && py >= y && py < yMax; }
	public bool Overlaps(RectInt r) { return r.x < xMax && x < r.xMax && r.y < yMax && y < r.yMax; }
	public int GetArea() { return width * height; }

	public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
}
