/// <summary>
/// A client asks the host to toggle a wire in one direction of a cell. The host flips the flag,
/// adjusts the sender's wire count and announces the cell change.
/// </summary>
public class SMessageRequestBuildWire : SMessageSingleton<SMessageRequestBuildWire>
{
	public SMessageRequestBuildWire() { }

	public override bool IsTraced()
	{
		return false;
	}

	public override int GetBodySize()
	{
		// Position 4 + item id 2 + direction byte 1.
		return 7;
	}

	public void Send(int2 pos, CItem_MachineWire item, int wireDir)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
			m_buffer.WriteUShort(item.m_id);
			m_buffer.WriteByte((byte)wireDir);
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
		ushort2 pos = m_buffer.ReadUShort2();
		int id = m_buffer.ReadUShort();
		int wireDir = m_buffer.ReadByte();
		CItem_MachineWire cItem_MachineWire = GItems.Items[id] as CItem_MachineWire;
		// The direction picks the bit: wireDir 0 is Flag_HasWireRight itself, and wireDir 1 is the
		// next bit up.
		bool val = SWorld.Grid[pos.x, pos.y].HasFlag(CCell.Flag_HasWireRight << wireDir);
		CStack stack = player.m_inventory.GetStack(cItem_MachineWire);
		// Removing an existing wire puts one back on the stack; adding a wire takes one off.
		stack.m_nb += ((!val) ? (-1) : 1);
		SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_HasWireRight << wireDir, !val);
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}
}
