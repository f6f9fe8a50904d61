/// <summary>
/// A client asks the host to destroy the cell at a position. The host calls DestroyCell and then
/// announces the changed cell, without checking the sender.
/// </summary>
public class SMessageRequestRemoveBackwall : SMessageSingleton<SMessageRequestRemoveBackwall>
{
	public SMessageRequestRemoveBackwall() { }

	public override bool IsTraced()
	{
		return true;
	}

	public override int GetBodySize()
	{
		// One position packed into two ushorts.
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
		ushort2 pos = m_buffer.ReadUShort2();
		SSingleton<SWorld>.Inst.DestroyCell((int2)pos, 2);
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}
}
