/// <summary>
/// Sends the local player's timing and toggle state for one item to the other machines, which store
/// it in the sender's item variables.
/// </summary>
public class SMessageItemUpdateFlags : SMessageSingleton<SMessageItemUpdateFlags>
{
	public SMessageItemUpdateFlags() { }

	public override int GetBodySize()
	{
		// Item id 2 + two times of 4 each + two flags of 1 each = 12.
		return 12;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(CItem item)
	{
		Send_Start();
		m_buffer.WriteUShort(item.m_id);
		CItemVars vars = item.GetVars(SNetwork.GetMyPlayer());
		// Times are sent as ages relative to SimuTime so each receiver can rebuild them against
		// its own clock. For example, a sender at SimuTime 100 with an activation at 95 sends 5.
		m_buffer.WriteFloat(GVars.SimuTime - vars.TimeActivation);
		m_buffer.WriteFloat(GVars.SimuTime - vars.TimeLastUse);
		m_buffer.WriteBool(vars.IsPassiveItemOn);
		m_buffer.WriteBool(vars.IsJetpackActive);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		ushort id = m_buffer.ReadUShort();
		CItem cItem = GItems.Items[id];
		if (player == null || cItem == null)
		{
			return;
		}
		CItemVars itemVars = player.GetItemVars(cItem);
		// A receiver at SimuTime 103 turns that 5 back into an activation time of 98.
		float timeActivation = GVars.SimuTime - m_buffer.ReadFloat();
		itemVars.TimeActivation = timeActivation;
		itemVars.TimeLastUse = GVars.SimuTime - m_buffer.ReadFloat();
		itemVars.IsPassiveItemOn = m_buffer.ReadBool();
		itemVars.IsJetpackActive = m_buffer.ReadBool();
	}
}
