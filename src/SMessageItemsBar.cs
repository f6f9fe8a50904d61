/// <summary>
/// Tells other machines which item sits in one action-bar slot of a given player. The player is
/// identified by their unit id rather than by the sender.
/// </summary>
public class SMessageItemsBar : SMessageSingleton<SMessageItemsBar>
{
	public SMessageItemsBar() { }

	public override int GetBodySize()
	{
		// Unit id 2 + slot byte 1 + item id 2.
		return 5;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(CPlayer playerConcerned, int slot)
	{
		if (!SNetwork.IsMulti())
		{
			return;
		}
		Send_Start();
		m_buffer.WriteUShort(playerConcerned.m_unitPlayerId);
		// The slot is cast to a byte, so only slots 0 to 255 keep their value.
		m_buffer.WriteByte((byte)slot);
		CStack itemInSlot = playerConcerned.m_inventory.GetItemInSlot(slot);
		// An empty slot is sent as item id 0, and the receiver passes whatever GItems.Items holds
		// at that index.
		m_buffer.WriteUShort((itemInSlot != null) ? itemInSlot.m_item.m_id : (ushort)0);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort instanceId = m_buffer.ReadUShort();
		CPlayer playerByInstanceId = SNetwork.GetPlayerByInstanceId(instanceId);
		if (playerByInstanceId == null)
		{
			return;
		}
		CInventory inventory = playerByInstanceId.m_inventory;
		int slot = m_buffer.ReadByte();
		ushort id = m_buffer.ReadUShort();
		inventory.SetBarItem_FromNetwork(GItems.Items[id], slot);
	}
}
