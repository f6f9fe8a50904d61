/// <summary>
/// A client asks the host to strip the wires from a cell. The host clears both wire flags,
/// announces the cell and gives the sender one electric wire back if a wire was present.
/// </summary>
public class SMessageRequestRemoveWire : SMessageSingleton<SMessageRequestRemoveWire>
{
	public SMessageRequestRemoveWire() { }

	public override bool IsTraced()
	{
		return true;
	}

	public override int GetBodySize()
	{
		return 4;
	}

	public void Send(int2 pos)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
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
		// This is read before clearing, because after the two SetFlag calls there is no wire left
		// to test.
		bool hadWire = SWorld.Grid[pos.x, pos.y].HasFlag(CCell.Flag_HasWireRight | CCell.Flag_HasWireTop);
		SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_HasWireRight, val: false);
		SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_HasWireTop, val: false);
		SWorldNetwork.OnSetContent(pos.x, pos.y);
		if (hadWire)
			player.m_inventory.AddToInventory(GItems.electricWire, 1);
	}
}
