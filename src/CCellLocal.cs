/// <summary>
/// Holds plain mutable per-cell values with no behaviour of its own; callers read and write every
/// field directly.
/// </summary>
public class CCellLocal
{
	public int m_pfCount;
	public float m_pfG;
	public int2 m_pfParentCellPos;
	public bool m_pfClosed;
	public float m_waterSlowed;
}
