/*
 * Sends a phase number and the current lobby id to one peer. On a client, phase 0 quits the game
 * and shows the host-reload loading screen, and phase 1 joins the given lobby. A host logs the
 * message and ignores it.
 */
using UnityEngine;

public class SMessageJoinMe : SMessageSingleton<SMessageJoinMe>
{
	private int m_phase;

	public int Phase => m_phase;

	public SMessageJoinMe()
	{
	}

	public override bool IsTraced()
	{
		return true;
	}

	public override int GetBodySize()
	{
		// Four bytes for the phase and eight for the lobby id.
		return 12;
	}

	public override bool IsMessageOnlyInLobby()
	{
		return false;
	}

	public void Send(ulong steamId, int phase)
	{
		Send_Start(steamId);
		m_buffer.WriteInt(phase);
		m_buffer.WriteULong(SNetworkLobbies.CurrentLobby.m_lobbyId);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		// The phase is stored before the host check, so Phase holds the last received value even
		// when a host ignores the message.
		m_phase = m_buffer.ReadInt();
		ulong lobbyId = m_buffer.ReadULong();
		if (SNetwork.IsHost())
		{
			Debug.LogError("Received a JoinMe message as host (from " + steamIdRemote + ") , skip it.");
			return;
		}
		if (m_phase == 0)
		{
			SGameStartEnd.QuitGame(true);
			SSingletonScreen<SScreenLoading>.Inst.Refresh(0, "LOADING_HOST_RELOAD");
			SSingletonScreen<SScreenLoading>.Inst.Activate(false);
		}
		else if (m_phase == 1)
		{
			SSingleton<SNetworkLobbies>.Inst.JoinLobby(lobbyId);
		}
	}
}
