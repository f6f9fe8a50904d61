using System.Text;

/// <summary>
/// A reusable text buffer for texts rebuilt every frame. IsModified lets a caller rebuild the text
/// only when the value it shows has changed.
/// </summary>
public class StringFast
{
	StringBuilder m_sb;
	/// <summary>
	/// The value last given to IsModified; null until the first call, so that call returns true.
	/// </summary>
	object m_key;

	public StringFast(int capacity) { m_sb = new StringBuilder(capacity); }

	public void Clear() { m_sb.Length = 0; }
	public bool IsEmpty() { return m_sb.Length == 0; }

	public void Set(string str) { Clear(); m_sb.Append(str); }
	public void Set<T1, T2>(T1 a, T2 b) { Clear(); m_sb.Append(a).Append(b); }
	public void Set(params object[] args)
	{
		Clear();
		for (int i = 0; i < args.Length; i++)
		{
			m_sb.Append(args[i]);
		}
	}

	public StringFast Append(object o) { m_sb.Append(o); return this; }
	public void Replace(string oldStr, string newStr) { m_sb.Replace(oldStr, newStr); }

	/// <summary>
	/// True when key differs from the previous call's key, which is then remembered.
	/// </summary>
	public bool IsModified(object key)
	{
		if (Equals(key, m_key))
		{
			return false;
		}
		m_key = key;
		return true;
	}

	public override string ToString() { return m_sb.ToString(); }
}
