namespace NeighAlgos
{
	/// <summary>
	/// Lobby visibility read from CParams.m_visibility: visible (public), 1 for friends only, or invisible
	/// (no lobby).
	/// </summary>
	public static class E_Visibility
	{
		public const int eVisible = 0;
		public const int eInvisible = 2;
	}
}
