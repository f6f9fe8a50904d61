using UnityEngine;

/// <summary>
/// Sent to all: the half-extents of the sender's camera view, which the others need for the rect
/// around that player's screen.
/// </summary>
public class SMessageCamFormat : SMessageSingleton<SMessageCamFormat>
{
	public SMessageCamFormat() { }

	public override int GetBodySize()
	{
		return 8;
	}

	public void Send()
	{
		Send_Start();
		m_buffer.WriteVector2(new Vector2(G.m_cameraWorld.orthographicSize * G.m_cameraWorld.aspect, G.m_cameraWorld.orthographicSize));
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		if (player != null)
		{
			player.m_camFormat = m_buffer.ReadVector2();
		}
	}
}
