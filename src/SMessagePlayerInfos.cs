/// <summary>
/// Sends a player's full appearance and inventory so another machine's copy of that player is
/// brought up to date. The body is a fixed header followed by one record per inventory stack, so
/// its length varies and the receiver reads records until bufferEndPos. The player is named by the
/// steam id inside the body, not by the sender. An optional destination id is passed on to
/// Send_Start.
/// </summary>
public class SMessagePlayerInfos : SMessageSingleton<SMessagePlayerInfos>
{
	public SMessagePlayerInfos() { }

	public override bool IsTraced()
	{
		return true;
	}

	public override int GetBodySize()
	{
		// -1 means there is no fixed size. The header is 8+1+4+4+3+3 = 23 bytes, and each stack
		// adds 18 more.
		return -1;
	}

	public void Send(CPlayer playerConcerned, ulong steamIdDest = 0)
	{
		base.Send_Start(steamIdDest);
		m_buffer.WriteULong(playerConcerned.m_steamId);
		m_buffer.WriteBool(playerConcerned.m_skinIsFemale);
		m_buffer.WriteFloat(playerConcerned.m_skinColorSkin);
		m_buffer.WriteInt(playerConcerned.m_skinHairStyle);
		m_buffer.WriteByte(playerConcerned.m_skinColorHair.r);
		m_buffer.WriteByte(playerConcerned.m_skinColorHair.g);
		m_buffer.WriteByte(playerConcerned.m_skinColorHair.b);
		m_buffer.WriteByte(playerConcerned.m_skinColorEyes.r);
		m_buffer.WriteByte(playerConcerned.m_skinColorEyes.g);
		m_buffer.WriteByte(playerConcerned.m_skinColorEyes.b);
		// Each stack record holds the item id, the count, the bar slot, the two item times as ages
		// from SimuTime and the two item flags. This order must match the read loop in OnReceived.
		for (int i = 0; i < playerConcerned.m_inventory.Items.Count; i++)
		{
			CStack cStack = playerConcerned.m_inventory.Items[i];
			m_buffer.WriteUShort(cStack.m_item.m_id);
			m_buffer.WriteUShort((ushort)cStack.m_nb);
			m_buffer.WriteInt(playerConcerned.m_inventory.GetItemBarSlot(cStack));
			CItemVars vars = playerConcerned.GetItemVars(cStack.m_item);
			m_buffer.WriteFloat(GVars.SimuTime - vars.TimeActivation);
			m_buffer.WriteFloat(GVars.SimuTime - vars.TimeLastUse);
			m_buffer.WriteBool(vars.IsPassiveItemOn);
			m_buffer.WriteBool(vars.IsJetpackActive);
		}
		base.Send_End(false);
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(m_buffer.ReadULong());
		if (player == null)
		{
			return;
		}
		player.m_skinIsFemale = m_buffer.ReadBool();
		player.m_skinColorSkin = m_buffer.ReadFloat();
		player.m_skinHairStyle = m_buffer.ReadInt();
		// Only RGB is sent, so alpha is set to full on receipt.
		player.m_skinColorHair = new UnityEngine.Color32(m_buffer.ReadByte(), m_buffer.ReadByte(), m_buffer.ReadByte(), byte.MaxValue);
		player.m_skinColorEyes = new UnityEngine.Color32(m_buffer.ReadByte(), m_buffer.ReadByte(), m_buffer.ReadByte(), byte.MaxValue);
		// Each pass consumes exactly one 18-byte stack record, applying the count, then the bar
		// slot, then the item variables.
		while (m_buffer.m_pos < bufferEndPos)
		{
			ushort id = m_buffer.ReadUShort();
			ushort nb = m_buffer.ReadUShort();
			CItem cItem = GItems.Items[id];
			player.m_inventory.SetInventory_FromNetwork(cItem, nb);
			int slot = m_buffer.ReadInt();
			player.m_inventory.SetBarItem_FromNetwork(cItem, slot);
			CItemVars itemVars = player.GetItemVars(cItem);
			itemVars.TimeActivation = GVars.SimuTime - m_buffer.ReadFloat();
			itemVars.TimeLastUse = GVars.SimuTime - m_buffer.ReadFloat();
			itemVars.IsPassiveItemOn = m_buffer.ReadBool();
			itemVars.IsJetpackActive = m_buffer.ReadBool();
		}
	}
}
