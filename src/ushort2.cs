/// <summary>
/// A cell position packed in two ushorts for network messages.
/// </summary>
public struct ushort2
{
	public ushort x;
	public ushort y;

	public ushort2(ushort x, ushort y) { this.x = x; this.y = y; }

	public static explicit operator ushort2(int2 a) { return new ushort2((ushort)a.x, (ushort)a.y); }
	public static explicit operator int2(ushort2 a) { return new int2(a.x, a.y); }
}
