/// <summary>
/// Sends the local player's position, velocity, facing angle and hp at most once every 0.1 s of
/// frame time. Receivers feed these into that player's unit and record when the update arrived.
/// </summary>
public class SMessagePlayerPos : SMessageSingleton<SMessagePlayerPos>
{
	public SMessagePlayerPos() { }

	public override int GetBodySize()
	{
		// Position 4 + velocity 4 + angle 2 + hp 2 = 12.
		return 12;
	}

	public void Send()
	{
		// Skipped when not in multiplayer, when no more than 0.1 s has passed since
		// m_lastTimeSent, or when there is no local player.
		if (!SNetwork.IsMulti() || !(SMain.TimeFrame > m_lastTimeSent + 0.1f) || G.m_player == null)
		{
			return;
		}
		Send_Start();
		m_buffer.WriteVector2_asUShort2(G.m_player.Pos, 1024f, false);
		m_buffer.WriteVector2_asShort2(G.m_player.GetSpeed(), 100f);
		// Facing is sent as an Atan2 angle, which lies within ±π and so inside the 3.5 bound.
		m_buffer.WriteFloat_asShort(UnityEngine.Mathf.Atan2(G.m_player.GetLookingDirection().y, G.m_player.GetLookingDirection().x), 3.5f);
		m_buffer.WriteFloat_asUShort(G.m_player.GetHp(), 1000f, false);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		if (player == null || player.m_unitPlayer == null)
		{
			return;
		}
		UnityEngine.Vector2 pos = m_buffer.ReadVector2_FromUshort2(1024f, true);
		UnityEngine.Vector2 speed = m_buffer.ReadVector2_FromShort2(100f);
		float lookingAngle = m_buffer.ReadFloat_fromShort(3.5f);
		player.m_unitPlayer.UpdateNetworkPos(pos, speed, lookingAngle);
		player.m_unitPlayer.SetHp(m_buffer.ReadFloat_fromUShort(1000f, false));
		player.m_lastTimeMessagePosReceived = GVars.SimuTime;
	}
}
