/// <summary>
/// A client asks the host to throw one item. The host takes it from the sender's inventory and,
/// only if that succeeded, spawns a pickup at the cell's center.
/// </summary>
public class SMessageRequestThrow : SMessageSingleton<SMessageRequestThrow>
{
	public SMessageRequestThrow() { }

	public override int GetBodySize()
	{
		// Item id 2 + position 4 + random flag 1 + recipient unit id 2.
		return 9;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(CItem item, int2 pos, bool random = false, CUnitPlayer unitToSendTo = null)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort(item.m_id);
			m_buffer.WriteUShort2((ushort2)pos);
			m_buffer.WriteBool(random);
			// When there is no recipient, ushort.MaxValue stands in the recipient field.
			m_buffer.WriteUShort(unitToSendTo != null ? unitToSendTo.Id : ushort.MaxValue);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		if (player == null)
		{
			return;
		}
		ushort id = m_buffer.ReadUShort();
		CItem cItem = GItems.Items[id];
		ushort2 pos = m_buffer.ReadUShort2();
		bool random = m_buffer.ReadBool();
		ushort unitId = m_buffer.ReadUShort();
		bool isRemoved = player.m_inventory.RemoveFromInventory(cItem, 1);
		if (isRemoved)
		{
			// The cast yields null for any unit that is not a player.
			CUnitPlayer unit = SUnits.GetUnit(unitId) as CUnitPlayer;
			// The 0.5 offset moves from the cell's corner coordinates to its center.
			SPickups.CreatePickup(cItem, 1f, new UnityEngine.Vector2(pos.x, pos.y) + UnityEngine.Vector2.one * 0.5f, true, player.m_unitPlayer, unit, random);
		}
	}
}
