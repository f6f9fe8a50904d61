/// <summary>
/// Names a player, by unit id, as master of the ship AI. Each receiver that finds the player calls
/// SetMaster_Local.
/// </summary>
public class SMessageRequestMasterDrone : SMessageSingleton<SMessageRequestMasterDrone>
{
	public SMessageRequestMasterDrone() { }

	public override bool IsTraced()
	{
		return true;
	}

	public override int GetBodySize()
	{
		// A single ushort unit id.
		return 2;
	}

	public void Send(CPlayer playerConcerned)
	{
		Send_Start();
		m_buffer.WriteUShort(playerConcerned.m_unitPlayerId);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort instanceId = m_buffer.ReadUShort();
		CPlayer playerByInstanceId = SNetwork.GetPlayerByInstanceId(instanceId);
		if (playerByInstanceId != null)
		{
			SSingleton<SShipAI>.Inst.SetMaster_Local(playerByInstanceId);
		}
	}
}
