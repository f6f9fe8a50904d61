/// <summary>
/// Relays a player's interaction with a placed item cell. The receiver resolves the sender to a
/// player and either switches the cell item's mode or activates it at the given cell; items that
/// are not cell items are ignored.
/// </summary>
public class SMessageItemActivate : SMessageSingleton<SMessageItemActivate>
{
	public SMessageItemActivate() { }

	public override int GetBodySize()
	{
		// Item id 2 + cell position 4 + mode flag 1.
		return 7;
	}

	public void Send(CItem item, int2 posCell, bool isMode)
	{
		Send_Start();
		m_buffer.WriteUShort(item.m_id);
		m_buffer.WriteUShort2((ushort2)posCell);
		m_buffer.WriteBool(isMode);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		ushort id = m_buffer.ReadUShort();
		CItemCell cItemCell = GItems.Items[id] as CItemCell;
		if (player == null || cItemCell == null)
		{
			return;
		}
		int2 posCell = (int2)m_buffer.ReadUShort2();
		bool isMode = m_buffer.ReadBool();
		// True means a mode change; false means an activation by the sending player.
		if (isMode)
		{
			cItemCell.ChangeMode_Local(posCell);
		}
		else
		{
			cItemCell.Activate_Local(player, posCell);
		}
	}
}
