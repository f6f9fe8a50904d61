using UnityEngine;

/// <summary>
/// A pair of ints, mostly a cell position in the world grid. Blittable (x then y): it is passed to
/// the native world library, and it is a Lua userdata.
/// </summary>
public struct int2
{
	public int x;
	public int y;

	public static readonly int2 zero = new int2(0, 0);
	public static readonly int2 one = new int2(1, 1);
	public static readonly int2 up = new int2(0, 1);
	public static readonly int2 right = new int2(1, 0);
	/// <summary>
	/// (-1, -1), used as "unset".
	/// </summary>
	public static readonly int2 negative = new int2(-1, -1);

	public int2(int x, int y) { this.x = x; this.y = y; }
	/// <summary>
	/// The components are truncated, so a world position gives the cell it lies in.
	/// </summary>
	public int2(Vector2 v) { x = (int)v.x; y = (int)v.y; }

	public int sqrMagnitude => x * x + y * y;

	public Vector2 ToVector2() { return new Vector2(x, y); }

	public static int2 operator +(int2 a, int2 b) { return new int2(a.x + b.x, a.y + b.y); }
	public static int2 operator -(int2 a, int2 b) { return new int2(a.x - b.x, a.y - b.y); }
	public static int2 operator -(int2 a) { return new int2(-a.x, -a.y); }
	public static int2 operator *(int2 a, int k) { return new int2(a.x * k, a.y * k); }
	public static Vector2 operator *(int2 a, float k) { return new Vector2(a.x * k, a.y * k); }
	public static Vector2 operator /(int2 a, float k) { return new Vector2(a.x / k, a.y / k); }
	public static bool operator ==(int2 a, int2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(int2 a, int2 b) { return !(a == b); }
	public static implicit operator Vector2(int2 a) { return new Vector2(a.x, a.y); }
	public static implicit operator Vector3(int2 a) { return new Vector3(a.x, a.y, 0f); }

	public override bool Equals(object o) { return o is int2 && (int2)o == this; }
	public override int GetHashCode() { return x * 65536 + y; }
	/// <summary>
	/// Written as a call to the Lua function int2, so it can be pasted into the params files.
	/// </summary>
	public override string ToString() { return "int2(" + x + "," + y + ")"; }
}
