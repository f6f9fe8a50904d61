/// <summary>
/// Values of CParams.m_visibility, in the order of the visibility drop-down (0 public, 1 friends).
/// </summary>
public static class EParamVisibility
{
	public const int Solo = 2;
}
