/// <summary>
/// A client asks the host to craft. The recipe travels as data, and the host rebuilds it and runs
/// Craft on the sender's inventory.
/// </summary>
public class SMessageRequestCraft : SMessageSingleton<SMessageRequestCraft>
{
	public SMessageRequestCraft() { }

	public override int GetBodySize()
	{
		// Four item id and count pairs at 6 bytes each (24), plus the upgrade flag 1, the craft
		// count 4, the auto builder position 4 and the free flag 1 = 34.
		return 34;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(CRecipe recipe, int nbToCraft, int2 autoBuilderPos, bool isAllFree)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			// Items are sent as ids from SItems.GetId and turned back into items through
			// GItems.Items on receipt.
			m_buffer.WriteUShort(SItems.GetId(recipe.m_out.m_item));
			m_buffer.WriteInt(recipe.m_out.m_nb);
			m_buffer.WriteUShort(SItems.GetId(recipe.m_in1.m_item));
			m_buffer.WriteInt(recipe.m_in1.m_nb);
			m_buffer.WriteUShort(SItems.GetId(recipe.m_in2.m_item));
			m_buffer.WriteInt(recipe.m_in2.m_nb);
			m_buffer.WriteUShort(SItems.GetId(recipe.m_in3.m_item));
			m_buffer.WriteInt(recipe.m_in3.m_nb);
			m_buffer.WriteBool(recipe.m_isUpgrade);
			m_buffer.WriteInt(nbToCraft);
			m_buffer.WriteUShort2((ushort2)autoBuilderPos);
			m_buffer.WriteBool(isAllFree);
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
		// C# evaluates constructor arguments left to right, so the reads follow the write order:
		// the output, then the three inputs, then the upgrade flag.
		CRecipe recipe = new CRecipe(GItems.Items[m_buffer.ReadUShort()], m_buffer.ReadInt(), GItems.Items[m_buffer.ReadUShort()], m_buffer.ReadInt(), GItems.Items[m_buffer.ReadUShort()], m_buffer.ReadInt(), GItems.Items[m_buffer.ReadUShort()], m_buffer.ReadInt(), m_buffer.ReadBool());
		int nbToCraft = m_buffer.ReadInt();
		int2 autobuildPos = (int2)m_buffer.ReadUShort2();
		bool isAllFree = m_buffer.ReadBool();
		bool outIsCrafted = false;
		// The crafted result returned through ref is not used here.
		player.m_inventory.Craft(recipe, nbToCraft, autobuildPos, isAllFree, ref outIsCrafted);
	}
}
