/*
 * Lets the host send one player's item and count, keyed by that player's unit player id. The
 * receiver looks the player up by that id and overwrites the matching inventory entry.
 */
using UnityEngine;

public class SMessageInventory : SMessageSingleton<SMessageInventory>
{
	public SMessageInventory()
	{
	}

	public override int GetBodySize()
	{
		// Three ushorts: player id, item id and count.
		return 6;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(CPlayer playerConcerned, CStack stack)
	{
		if (SNetwork.IsHost())
		{
			Send_Start(0uL);
			m_buffer.WriteUShort(playerConcerned.m_unitPlayerId);
			m_buffer.WriteUShort(stack.m_item.m_id);
			// The count is cast to ushort, so a value above 65535 wraps.
			m_buffer.WriteUShort((ushort)stack.m_nb);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort instanceId = m_buffer.ReadUShort();
		CPlayer playerByInstanceId = SNetwork.GetPlayerByInstanceId(instanceId);
		if (playerByInstanceId == null)
		{
			Debug.Log("- Network SMessageInventory.OnReceived: cannot find player " + instanceId);
			return;
		}
		ushort itemId = m_buffer.ReadUShort();
		ushort nb = m_buffer.ReadUShort();
		playerByInstanceId.m_inventory.SetInventory_FromNetwork(GItems.Items[itemId], nb);
	}
}
