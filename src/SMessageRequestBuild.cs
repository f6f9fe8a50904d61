/// <summary>
/// A client asks the host to place an item in a grid cell. The host checks the cell and the
/// sender's inventory, then performs the placement.
/// </summary>
public class SMessageRequestBuild : SMessageSingleton<SMessageRequestBuild>
{
	public SMessageRequestBuild() { }

	public override int GetBodySize()
	{
		return 6;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(int2 pos, CItem item)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
			m_buffer.WriteUShort(item.m_id);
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
		ushort id = m_buffer.ReadUShort();
		CItemCell cItemCell = GItems.Items[id] as CItemCell;
		CItem_Wall cItem_Wall = cItemCell as CItem_Wall;
		CItem content = SWorld.Grid[pos.x, pos.y].GetContent();
		CItem_Wall contentWall = content as CItem_Wall;
		bool isBackwall = cItem_Wall != null && cItem_Wall.m_type == CItem_Wall.Type.Backwall;
		// Reversable items are flipped when the player stands right of the cell's center. For
		// example, with cell x 10 and the player at 10.7, 10.7 > 10.5, so the item is reversed.
		bool isReversed = cItemCell.m_isReversable && player.m_unitPlayer.Pos.x > (float)pos.x + 0.5f;
		// Placement needs a different item in the cell, either an empty cell or a wall going over
		// a wall, and one item successfully taken from the inventory. The removal is checked last,
		// so nothing is consumed when the cell test fails.
		if (content != cItemCell && (content == null || (contentWall != null && cItem_Wall != null)) && player.m_inventory.RemoveFromInventory(cItemCell, 1, isNetworkMessage: false))
		{
			// Wall-over-wall goes through ReplaceWall first, but only when both walls receive
			// forces.
			if (cItem_Wall != null && contentWall != null && contentWall.IsReceivingForces() && cItem_Wall.IsReceivingForces())
			{
				SSingleton<SWorld>.Inst.ReplaceWall((int2)pos, contentWall, cItem_Wall);
			}
			SSingleton<SWorld>.Inst.SetContent((int2)pos, cItemCell, isBackwall);
			if (isReversed)
			{
				SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_IsXReversed, val: true);
			}
		}
	}
}
