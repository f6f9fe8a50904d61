/// <summary>
/// Holds one lobby's listing data. The host is read from the game parameters and compared with the
/// local Steam id, and both timestamps start at float.MinValue, earlier than any real time.
/// </summary>
public class CLobby
{
	public ulong HostId { get { return m_gameParams.m_hostId; } }

	public bool IsHostMe()
	{
		return m_gameParams.m_hostId == SNetwork.MySteamID;
	}

	public const float PingRefreshTime = 3f;
	public const float DataRefreshTime = 10f;
	public const float DataRefreshTimeIfNoPing = 5f;
	public string m_modName;
	public ulong m_lobbyId;
	public CParams m_gameParams;
	public bool m_isFriendIn;
	public string m_customParams = string.Empty;
	public string m_nbDays = string.Empty;
	public string m_nbPlayers = string.Empty;
	public float m_lastTimeUpdatedRequested = float.MinValue;
	public float m_lastTimeUpdated = float.MinValue;
}
