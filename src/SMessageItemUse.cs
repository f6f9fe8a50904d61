/// <summary>
/// Broadcasts the use of an item toward a target position, with a shift modifier packed into the id
/// field.
/// </summary>
public class SMessageItemUse : SMessageSingleton<SMessageItemUse>
{
	public SMessageItemUse() { }

	public override int GetBodySize()
	{
		return 6;
	}

	public void Send(CItem item, UnityEngine.Vector2 pos, bool isShift)
	{
		Send_Start();
		// Shift adds 32767 to the id, so id 40 becomes 32807. The receiver recovers 40 with %
		// 32767 and the flag with >= 32767, so item ids must stay below 32767.
		m_buffer.WriteUShort((ushort)(item.m_id + (isShift ? 32767 : 0)));
		m_buffer.WriteVector2_asUShort2(pos, 1024f, false);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		ushort id = m_buffer.ReadUShort();
		CItem cItem = GItems.Items[id % 32767];
		if (player == null || cItem == null)
		{
			return;
		}
		UnityEngine.Vector2 targetPos = m_buffer.ReadVector2_FromUshort2(1024f, false);
		cItem.Use_Local(player, targetPos, id >= 32767);
	}
}
