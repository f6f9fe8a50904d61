using UnityEngine;

/// <summary>
/// A colour in three bytes, as the world grid stores light. Its layout is shared with the native
/// world library (inside CCell and CItem_PluginData), so it holds the three bytes only.
/// </summary>
public struct Color24
{
	public static readonly Color24 WhiteBright = new Color24(255, 255, 255);

	public byte r, g, b;

	public Color24(byte r, byte g, byte b)
	{
		this.r = r;
		this.g = g;
		this.b = b;
	}

	/// <summary>
	/// The smallest of the three channels.
	/// </summary>
	public byte Min => System.Math.Min(r, System.Math.Min(g, b));

	public bool IsZero()
	{
		return r == 0 && g == 0 && b == 0;
	}

	public Color ToColor()
	{
		return new Color(r / 255f, g / 255f, b / 255f);
	}

	public override string ToString()
	{
		return "(" + r + "," + g + "," + b + ")";
	}
}
