using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The items lying in the world: dropped by destroyed cells and dead units, or thrown. They fall
/// and rest on blocks, fly to a player who comes near (or to the one they are sent to) and go into
/// that player's inventory. The host owns them and sends their changes (m_lastUpdateTime) to the
/// clients; clients only move the copies they receive.
/// </summary>
public class SPickups : SSingleton<SPickups>
{
	/// <summary>
	/// Pickups by id. A gone pickup stays as an inactive slot, reused later, so that the ids sent
	/// over the network keep their meaning.
	/// </summary>
	public class CPickupsList
	{
		List<CPickup> m_list = new List<CPickup>();

		public int Count { get { return m_list.Count; } }
		public CPickup this[int i] { get { return m_list[i]; } }

		/// <summary>
		/// The pickup with this id, created (inactive, with the ids before it) if needed.
		/// </summary>
		public CPickup Add(ushort id)
		{
			while (m_list.Count <= id)
				m_list.Add(new CPickup { m_id = (ushort)m_list.Count });
			return m_list[id];
		}

		public void Clear()
		{
			m_list.Clear();
		}
	}

	const float Gravity = 20f;
	const float AttractRadius = 2.5f;
	const float PickRadius = 0.5f;
	const float AttractSpeed = 10f;
	/// <summary>
	/// Seconds during which a thrown item is not drawn back to the player who threw it.
	/// </summary>
	const float ThrowerPreventDuration = 2f;

	CPickupsList m_pickups = new CPickupsList();

	public static CPickupsList Pickups { get { return Inst.m_pickups; } }

	/// <summary>
	/// Puts an item in the world with the given probability (1 = always). Only the host (or a solo
	/// game) creates pickups; a thrown one is held back from its thrower for a while, one with a
	/// moveTo player flies to that player, and random gives it a random push.
	/// </summary>
	public static void CreatePickup(CItem item, float probability, Vector2 pos, bool isThrown, CUnitPlayer thrownBy = null, CUnitPlayer moveTo = null, bool random = false)
	{
		if (item == null || SNetwork.IsClient() || (probability < 1f && Random.value >= probability))
			return;
		Vector2 speed = random ? Random.insideUnitCircle * 6f : (isThrown ? Vector2.zero : new Vector2(Random.Range(-1f, 1f), Random.Range(2f, 4f)));
		CPickup pickup = Inst.Create(item, pos, speed);
		pickup.m_thrownByPlayer = thrownBy;
		pickup.m_moveToPlayer = moveTo;
	}

	CPickup Create(CItem item, Vector2 pos, Vector2 speed)
	{
		int id = 0;
		while (id < m_pickups.Count && m_pickups[id].m_active)
			id++;
		CPickup pickup = m_pickups.Add((ushort)id);
		pickup.m_active = true;
		pickup.m_item = item;
		pickup.m_pos = pos;
		pickup.m_speed = speed;
		pickup.m_thrownByPlayer = null;
		pickup.m_moveToPlayer = null;
		pickup.m_creationTime = GVars.SimuTime;
		pickup.m_lastUpdateTime = GVars.SimuTime;
		return pickup;
	}

	public void CleanAll()
	{
		m_pickups.Clear();
	}

	public void Save(BinaryWriter w)
	{
		int nb = 0;
		for (int i = 0; i < m_pickups.Count; i++)
			if (m_pickups[i].m_active)
				nb++;
		w.Write(nb);
		for (int i = 0; i < m_pickups.Count; i++)
		{
			if (m_pickups[i].m_active)
			{
				w.Write(m_pickups[i].m_item.m_id);
				w.Write(m_pickups[i].m_pos.x);
				w.Write(m_pickups[i].m_pos.y);
			}
		}
	}

	/// <summary>
	/// Runs after SItems.Load, whose table maps the saved item ids.
	/// </summary>
	public void Load(BinaryReader r, int build)
	{
		CleanAll();
		int nb = r.ReadInt32();
		for (int i = 0; i < nb; i++)
		{
			CItem item = GItems.Items[SSingleton<SItems>.Inst.SaveItemsId[r.ReadUInt16()]];
			Vector2 pos = new Vector2(r.ReadSingle(), r.ReadSingle());
			if (item != null)
				Create(item, pos, Vector2.zero);
		}
	}

	protected override void OnUpdateSimu()
	{
		float dt = SMain.SimuDeltaTime;
		bool isClient = SNetwork.IsClient();
		for (int i = 0; i < m_pickups.Count; i++)
		{
			CPickup pickup = m_pickups[i];
			if (!pickup.m_active)
				continue;
			if (!isClient && pickup.m_item.m_pickupDuration > 0 && GVars.SimuTime > pickup.m_creationTime + pickup.m_item.m_pickupDuration)
			{
				Remove(pickup);
				continue;
			}

			CUnitPlayer target = pickup.m_moveToPlayer != null && pickup.m_moveToPlayer.IsAlive() ? pickup.m_moveToPlayer : (isClient ? null : GetClosestPlayer(pickup));
			if (target == null)
			{
				Fall(pickup, dt);
				continue;
			}
			Vector2 dir = target.PosCenter - pickup.m_pos;
			if (!isClient && dir.magnitude < PickRadius)
			{
				CPlayer player = SNetwork.GetPlayer(target);
				if (player != null)
					player.m_inventory.AddToInventory(pickup.m_item, 1, true, true);
				Remove(pickup);
				continue;
			}
			if (pickup.m_moveToPlayer != target)
			{
				pickup.m_moveToPlayer = target;
				pickup.m_lastUpdateTime = GVars.SimuTime;
			}
			pickup.m_speed = dir.normalized * AttractSpeed;
			pickup.m_pos += Vector2.ClampMagnitude(pickup.m_speed * dt, dir.magnitude);
		}
	}

	/// <summary>
	/// The closest living player within reach that may take the pickup, or null.
	/// </summary>
	CUnitPlayer GetClosestPlayer(CPickup pickup)
	{
		float preventDuration = pickup.m_item.m_pickupPreventPick1sec ? 1f : 0f;
		if (GVars.SimuTime < pickup.m_creationTime + preventDuration)
			return null;
		CUnitPlayer best = null;
		float bestDist = AttractRadius;
		for (int i = 0; i < SNetwork.Players.Count; i++)
		{
			CUnitPlayer unit = SNetwork.Players[i].m_unitPlayer;
			if (unit == null || !unit.IsAlive() || (unit == pickup.m_thrownByPlayer && GVars.SimuTime < pickup.m_creationTime + ThrowerPreventDuration))
				continue;
			float dist = (unit.PosCenter - pickup.m_pos).magnitude;
			if (dist < bestDist)
			{
				bestDist = dist;
				best = unit;
			}
		}
		return best;
	}

	/// <summary>
	/// Gravity and friction; the pickup stops against blocks and rests on them.
	/// </summary>
	void Fall(CPickup pickup, float dt)
	{
		pickup.m_speed.y -= Gravity * dt;
		int2 cell = new int2(pickup.m_pos);
		if (SWorld.Grid[cell.x, cell.y].m_water > 0.3f)
			pickup.m_speed *= 0.9f;
		Vector2 pos = pickup.m_pos + pickup.m_speed * dt;
		pos = SMisc.Clamp(pos, Vector2.one * 2, SWorld.Gs - int2.one * 3);
		if (!SWorld.Grid[(int)pos.x, (int)pickup.m_pos.y].IsPassable())
		{
			pos.x = pickup.m_pos.x;
			pickup.m_speed.x = 0;
		}
		if (!SWorld.Grid[(int)pos.x, (int)pos.y].IsPassable())
		{
			// Lands on the block below (or stops under the one above).
			pos.y = pickup.m_speed.y < 0 ? Mathf.Floor(pickup.m_pos.y) + 0.01f : pickup.m_pos.y;
			pickup.m_speed = Vector2.zero;
		}
		pickup.m_pos = pos;
	}

	void Remove(CPickup pickup)
	{
		pickup.m_active = false;
		pickup.m_lastUpdateTime = GVars.SimuTime;
	}
}
