/// <summary>
/// A client asks the host to set a mineral in a cell. The host applies it only after the game has
/// finished or when the game was started cheated, then announces the cell.
/// </summary>
public class SMessageRequestCreative_SetItem : SMessageSingleton<SMessageRequestCreative_SetItem>
{
	public SMessageRequestCreative_SetItem()
	{
		// The message id is set explicitly to 100 here.
		m_messageId = 100;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public override int GetBodySize()
	{
		// Position 4 + item id 2.
		return 6;
	}

	public void Send(int2 pos, CItem_Mineral item)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
			// A null mineral is sent as id 0.
			m_buffer.WriteUShort(item != null ? item.m_id : (ushort)0);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort2 pos = m_buffer.ReadUShort2();
		CItem_Mineral cItem_Mineral = GItems.Items[m_buffer.ReadUShort()] as CItem_Mineral;
		if (GVars.m_postGame || SOutgame.Params.m_startCheated)
		{
			SSingleton<SWorld>.Inst.SetContent((int2)pos, cItem_Mineral, isBackwall: false);
			SWorldNetwork.OnSetContent(pos.x, pos.y);
		}
	}
}
