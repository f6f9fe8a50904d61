/*
 * Replicates unit creation and removal. SMessageSpawnUnit writes a description id, a position and
 * an instance id. It adds the owning player's steam id for player units, or the cell's content id
 * for defenses. The receiver reads the fields in the same order and spawns the unit locally.
 * SMessageRemoveUnit sends only the instance id, and the receiver removes that unit if it exists.
 */
using UnityEngine;

public class SMessageSpawnUnit : SMessageSingleton<SMessageSpawnUnit>
{
	public SMessageSpawnUnit()
	{
	}

	public override int GetBodySize()
	{
		return -1;
	}

	public void Send(CUnit.CDesc uDesc, Vector2 pos, ushort instanceId = ushort.MaxValue, ulong steamId = 0uL)
	{
		SMisc.Assert(uDesc != GUnits.playerLocal);
		Send_Start(steamId);
		m_buffer.WriteByte(uDesc.m_id);
		m_buffer.WriteVector2(pos);
		m_buffer.WriteUShort(instanceId);
		if (uDesc == GUnits.player)
		{
			m_buffer.WriteULong(SNetwork.GetPlayerByInstanceId(instanceId).m_steamId);
		}
		if (uDesc == GUnits.defense)
		{
			// Takes the content id from the cell at the truncated position with y raised by 0.5.
			// The receiver uses it as the defense's item id.
			m_buffer.WriteUShort(SWorld.Grid[(int)pos.x, (int)(pos.y + 0.5f)].m_contentId);
		}
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CUnit.CDesc uDesc = GUnits.UDescs[m_buffer.ReadByte()];
		Vector2 pos = m_buffer.ReadVector2();
		ushort instanceId = m_buffer.ReadUShort();
		// Only player units carry the extra steam id; other units pass 0.
		ulong steamId = ((uDesc == GUnits.player) ? m_buffer.ReadULong() : 0);
		CUnit cUnit = SSingleton<SUnits>.Inst.SpawnUnit_Local(uDesc, pos, instanceId, steamId);
		if (uDesc == GUnits.defense)
		{
			(cUnit as CUnitDefense).m_item = GItems.Items[m_buffer.ReadUShort()] as CItem_Defense;
		}
	}
}
public class SMessageRemoveUnit : SMessageSingleton<SMessageRemoveUnit>
{
	public SMessageRemoveUnit()
	{
	}

	public override int GetBodySize()
	{
		return 2;
	}

	public void Send(CUnit unit)
	{
		Send_Start(0uL);
		m_buffer.WriteUShort(unit.Id);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort instanceId = m_buffer.ReadUShort();
		CUnit unit = SUnits.GetUnit(instanceId);
		if (unit != null)
		{
			SSingleton<SUnits>.Inst.RemoveUnit_Local(unit);
		}
		else
		{
			UnityEngine.Debug.LogWarning("Unit " + instanceId + " not found (impossible to remove)");
		}
	}
}
