/// <summary>
/// Phases sent by SMessageJoinMe: None tells the clients the host is reloading (they quit), Starting
/// tells them to join the lobby again.
/// </summary>
public static class EPhase
{
	public const int None = 0;
	public const int Starting = 1;
}
