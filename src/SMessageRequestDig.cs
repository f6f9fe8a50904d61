/// <summary>
/// Broadcasts a dig or repair hit on a cell. Every receiver shows particles and the sender's tool
/// in use, but only the host changes the cell and then announces it.
/// </summary>
public class SMessageRequestDig : SMessageSingleton<SMessageRequestDig>
{
	public SMessageRequestDig() { }

	public override int GetBodySize()
	{
		// Position 4 + signed damage 2.
		return 6;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(int2 pos, short damage)
	{
		Send_Start();
		m_buffer.WriteUShort2((ushort2)pos);
		m_buffer.WriteShort(damage);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		if (player == null)
		{
			return;
		}
		ushort2 pos = m_buffer.ReadUShort2();
		short damage = m_buffer.ReadShort();
		CItemCell content = SWorld.Grid[pos.x, pos.y].GetContent();
		// The particle color comes from the cell content, otherwise from the backwall, otherwise a
		// fixed orange.
		UnityEngine.Color color = (UnityEngine.Color)((content != null) ? content.m_mainColor : ((SWorld.Grid[pos.x, pos.y].GetBackwall() != null) ? SWorld.Grid[pos.x, pos.y].GetBackwall().m_mainColor : new UnityEngine.Color32(byte.MaxValue, 127, 0, byte.MaxValue)));
		SSingleton<SParticles>.Inst.EmitMultiple(3, new UnityEngine.Rect(pos.x, pos.y, 1f, 1f), 10f, color, SParticles.Type.Miniturizor, new UnityEngine.Rect(player.m_unitPlayerId, 1f, 0f, 0f));
		CUnitPlayer cUnitPlayer = SUnits.GetUnit(player.m_unitPlayerId) as CUnitPlayer;
		if (cUnitPlayer != null)
		{
			cUnitPlayer.SetItemUsed(player.m_inventory.GetBestActiveOfGroup("Miniaturizor"));
		}
		int contentHp = SWorld.Grid[pos.x, pos.y].m_contentHP;
		// Cells with no hp left, and every machine that is not the host, stop here after the
		// visual part.
		if (contentHp <= 0 || !SNetwork.IsHost())
		{
			return;
		}
		// Positive damage digs. Zero or negative damage repairs by its negation, so -5 repairs 5.
		if (damage > 0)
		{
			SSingleton<SWorld>.Inst.DoDamageToCell((int2)pos, (ushort)damage, 2, isSound: false, cUnitPlayer);
		}
		else
		{
			SSingleton<SWorld>.Inst.RepairCell_local((int2)pos, (short)(-damage));
		}
		// The changed cell is announced after either branch.
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}
}
