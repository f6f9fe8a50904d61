/// <summary>
/// A pair of bytes.
/// </summary>
public struct byte2
{
	public byte x;
	public byte y;

	public byte2(byte x, byte y) { this.x = x; this.y = y; }
}
