using UnityEngine;

/// <summary>
/// Measures the ping to a player, or to a lobby's host from the lobby browser, and passes on each
/// side's build. Accepted outside a lobby, since the browser is in none.
/// </summary>
public class SMessagePing2 : SMessageSingleton<SMessagePing2>
{
	public SMessagePing2() { }

	public override int GetBodySize()
	{
		return 1 + 4 + 4; // 1 for the answer flag, 4 for the time sent, 4 for the build
	}

	public override bool IsMessageOnlyInLobby()
	{
		return false;
	}

	public override bool IsTraced()
	{
		return false;
	}

	/// <summary>
	/// timeSent is the sender's Time.realtimeSinceStartup; the answer carries it back.
	/// </summary>
	public void Send(ulong steamIdTarget, float timeSent)
	{
		Send(steamIdTarget, timeSent, false);
	}

	void Send(ulong steamIdTarget, float timeSent, bool isAnswer)
	{
		Send_Start(steamIdTarget);
		m_buffer.WriteBool(isAnswer);
		m_buffer.WriteFloat(timeSent);
		m_buffer.WriteInt(G.m_versionBuild);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		bool isAnswer = m_buffer.ReadBool();
		float timeSent = m_buffer.ReadFloat();
		SNetwork.CPingInfos ping = SNetwork.GetPing(steamIdRemote);
		ping.m_build = m_buffer.ReadInt();
		if (!isAnswer)
		{
			Send(steamIdRemote, timeSent, true);
			return;
		}
		ping.m_ping = (Time.realtimeSinceStartup - timeSent) * 1000f;
		ping.m_pingStr = Mathf.RoundToInt(ping.m_ping) + " ms";
		ping.m_lastTimeReceived = SMain.TimeFrame;
	}
}
