/*
 * Streams pickup state to one player. Send writes an entry for each pickup near that player's
 * screen that changed since it was last sent to them. OnReceived reads entries until the body
 * ends, and each entry either deactivates a pickup or creates or refreshes one. The per-player
 * times in m_pickupsSendTime keep unchanged pickups out of later messages.
 */
using UnityEngine;

public class SMessagePickups : SMessageSingleton<SMessagePickups>
{
	/// <summary>
	/// Added to an id to mark a removal, so any id at or above it on the wire is a removal; for
	/// example, id 5 goes out as 32772.
	/// </summary>
	private const int RemoveOffset = 0x7FFF;

	private const int PickupSpeedMax = 128;

	public SMessagePickups()
	{
	}

	public override int GetBodySize()
	{
		return -1;
	}

	public void Send(CPlayer player)
	{
		Send_Start(player.m_steamId);
		RectInt rectAroundScreen = player.GetRectAroundScreen(3);
		for (int i = 0; i < SPickups.Pickups.Count; i++)
		{
			CPickup cPickup = SPickups.Pickups[i];
			// Pads the per-player list with zeros so this pickup's id can index it. A zero time
			// makes any updated pickup count as unsent.
			while (player.m_pickupsSendTime.Count <= cPickup.m_id)
			{
				player.m_pickupsSendTime.Add(0f);
			}
			if (rectAroundScreen.Contains(cPickup.m_pos.x, cPickup.m_pos.y) && cPickup.m_lastUpdateTime > player.m_pickupsSendTime[cPickup.m_id])
			{
				m_buffer.WriteUShort((ushort)(cPickup.m_id + (cPickup.m_active ? 0 : RemoveOffset)));
				if (cPickup.m_active)
				{
					m_buffer.WriteUShort(cPickup.m_item.m_id);
					m_buffer.WriteVector2_asUShort2(cPickup.m_pos, 1024f);
					m_buffer.WriteVector2_asShort2(cPickup.m_speed, PickupSpeedMax);
					// Owner field: the thrower's id, or the move-to player's id plus 10000 (player
					// 3 becomes 10003), or -1 for neither. The receiver splits the value on the
					// same 10000 boundary.
					m_buffer.WriteShort((cPickup.m_thrownByPlayer == null) ? ((cPickup.m_moveToPlayer == null) ? ((short)(-1)) : ((short)(cPickup.m_moveToPlayer.Id + 10000))) : ((short)cPickup.m_thrownByPlayer.Id));
				}
				player.m_pickupsSendTime[cPickup.m_id] = GVars.SimuTime;
			}
		}
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		while (m_buffer.m_pos < bufferEndPos)
		{
			ushort id = m_buffer.ReadUShort();
			if (id >= RemoveOffset)
			{
				id -= RemoveOffset;
				if (id >= 0 && id < SPickups.Pickups.Count)
				{
					SPickups.Pickups[id].m_active = false;
				}
				continue;
			}
			CPickup cPickup = SPickups.Pickups.Add(id);
			cPickup.m_active = true;
			cPickup.m_item = GItems.Items[m_buffer.ReadUShort()];
			cPickup.m_pos = m_buffer.ReadVector2_FromUshort2(1024f);
			cPickup.m_speed = m_buffer.ReadVector2_FromShort2(PickupSpeedMax);
			short playerUnitId = m_buffer.ReadShort();
			cPickup.m_thrownByPlayer = ((playerUnitId < 0 || playerUnitId >= 10000) ? null : (SUnits.GetUnit((ushort)playerUnitId) as CUnitPlayer));
			cPickup.m_moveToPlayer = ((playerUnitId < 10000) ? null : (SUnits.GetUnit((ushort)(playerUnitId - 10000)) as CUnitPlayer));
			cPickup.m_creationTime = GVars.SimuTime;
		}
	}
}
