/*
 * Holds every unit of the game: players, monsters, bosses, drones and defenses. The host spawns
 * and removes them and tells the clients; a player's unit id is the player's index, the others
 * take free ids from 1000 on. Each step it updates the units, and the host spawns monsters out of
 * sight around the players (more at night) and removes those left far behind, keeps a turret unit
 * on every defense item near a player, and brings the bosses back to their lairs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class SUnits : SSingleton<SUnits>
{
	/// <summary>
	/// The kills of a species. In Defense mode, a species listed here takes part in the hordes.
	/// </summary>
	public class CSpeciesKillsInfo
	{
		public CUnit.CDesc m_uDesc;
		public int m_nb;
		public float m_lastKillTime;
	}

	const ushort FirstMonsterId = 1000;
	/// <summary>
	/// A boss killed comes back to its lair after this delay (seconds).
	/// </summary>
	const float BossRespawnDelay = 600f;

	List<CUnit> m_units = new List<CUnit>();
	List<CSpeciesKillsInfo> m_speciesKilled = new List<CSpeciesKillsInfo>();
	Dictionary<CUnit.CDesc, float> m_bossesDeathTime = new Dictionary<CUnit.CDesc, float>();
	ushort m_lastId = FirstMonsterId;
	int m_nbUnitsLoaded;
	float m_lastMonstersTime = float.MinValue;
	float m_lastDefensesTime = float.MinValue;

	public static List<CUnit> Units { get { return Inst.m_units; } }
	public List<CSpeciesKillsInfo> SpeciesKilled { get { return m_speciesKilled; } }
	public int NbUnitsLoaded { get { return m_nbUnitsLoaded; } }

	/// <summary>
	/// Registers every desc of GUnits: the id is its rank, the same on every peer.
	/// </summary>
	protected override void OnInit()
	{
		GUnits.UDescs = new List<CUnit.CDesc>();
		foreach (FieldInfo field in typeof(GUnits).GetFields())
		{
			CUnit.CDesc uDesc = field.GetValue(null) as CUnit.CDesc;
			if (uDesc == null)
				continue;
			uDesc.m_codeName = field.Name;
			uDesc.m_id = (byte)GUnits.UDescs.Count;
			GUnits.UDescs.Add(uDesc);
		}
	}

	protected override void OnUpdateSimu()
	{
		foreach (CUnit unit in m_units.ToArray())
		{
			if (m_units.Contains(unit) && !unit.Update() && !unit.IsNetworkControlled())
				RemoveUnit(unit);
		}
		if (!SNetwork.IsClient())
		{
			if (GVars.SimuTime > m_lastMonstersTime + 1f)
			{
				m_lastMonstersTime = GVars.SimuTime;
				RemovePlayersGone();
				UpdateMonsters();
				UpdateBosses();
			}
			if (GVars.SimuTime > m_lastDefensesTime + 0.5f)
			{
				m_lastDefensesTime = GVars.SimuTime;
				UpdateDefenses();
			}
		}
		SMessageSingleton<SMessageUnitsPos>.Inst.Send();
		SMessageSingleton<SMessagePlayerPos>.Inst.Send();
	}

	/// <summary>
	/// The units of the players who left the lobby go away; they come back at the same place.
	/// </summary>
	void RemovePlayersGone()
	{
		if (SNetworkLobbies.CurrentLobby == null)
			return;
		foreach (CPlayer player in SNetwork.Players)
		{
			if (!player.m_isInLobby && !player.IsMe() && player.m_unitPlayer != null)
			{
				player.m_posSaved = player.m_unitPlayer.Pos;
				RemoveUnit(player.m_unitPlayer);
			}
		}
	}

	/// <summary>
	/// Removes the monsters far from every player, then now and then spawns one out of sight of a
	/// player with few monsters around. At night they come more often, more numerous and angry.
	/// </summary>
	void UpdateMonsters()
	{
		foreach (CUnit unit in m_units.ToArray())
		{
			CUnitMonster monster = unit as CUnitMonster;
			if (monster != null && !(monster is CUnitBoss) && monster.IsAlive() && !monster.IsCreativeSpawn && !IsNearPlayer(monster.PosCenter, G.m_distMonstersUnspawn))
				RemoveUnit(monster);
		}
		int difficulty = SOutgame.Params.m_difficulty;
		float nightRate = SGame.IsNight() && difficulty >= 0 ? G.m_nightSpawnFrequency[Mathf.Min(difficulty, 3)] * SOutgame.Mode.GetNightSpawnMultiplier() * SEnvironment.GetEnvironmentCurrent().m_nightSpawnMultiplier : 0f;
		foreach (CUnit player in m_units.ToArray())
		{
			if (!(player is CUnitPlayer) || !player.IsAlive())
				continue;
			int nbAround = m_units.Count(x => x is CUnitMonster && !(x is CUnitBoss) && x.IsAlive() && IsInBox(x.PosCenter, player.PosCenter, G.m_distMonstersUnspawn));
			if (nbAround < 2 + 4 * nightRate && Random.value < 0.1f + 0.3f * nightRate)
				SpawnMonsterNear(player.PosCenter, nightRate > 0f);
		}
	}

	void SpawnMonsterNear(Vector2 center, bool isNight)
	{
		int2 box = G.m_distMonstersSpawn;
		for (int i = 0; i < 10; i++)
		{
			Vector2 offset = new Vector2(Random.Range(-box.x, box.x), Random.Range(-box.y, box.y));
			if (Mathf.Abs(offset.x) < 0.6f * box.x && Mathf.Abs(offset.y) < 0.6f * box.y)
				continue;
			int2 cell = new int2(center + offset);
			if (cell.x < 2 || cell.y < 2 || cell.x > SWorld.Gs.x - 3 || cell.y > SWorld.Gs.y - 3)
				continue;
			SUnits_SpawnPool.Reset();
			SUnits_SpawnPool.Add(cell.ToVector2());
			CUnitMonster.CDesc uDesc = SUnits_SpawnPool.Pick();
			if (uDesc == null || !CanSpawnAt(uDesc, cell))
				continue;
			(SpawnUnit(uDesc, new Vector2(cell.x + 0.5f, cell.y)) as CUnitMonster).SetNightSpawn(isNight);
			return;
		}
	}

	/// <summary>
	/// Fish spawn in water, the others in the air: birds anywhere, crawlers on a wall, the rest on
	/// the ground.
	/// </summary>
	static bool CanSpawnAt(CUnitMonster.CDesc uDesc, int2 cell)
	{
		CCell c = SWorld.Grid[cell.x, cell.y];
		if (!c.IsPassable() || !SWorld.Grid[cell.x, cell.y + 1].IsPassable() || c.IsLava())
			return false;
		if (uDesc is CUnitFish.CDesc)
			return c.m_water > 0.5f;
		if (c.m_water > 0.1f)
			return false;
		bool isOnGround = !SWorld.Grid[cell.x, cell.y - 1].IsPassable();
		return uDesc is CUnitBird.CDesc || isOnGround || (uDesc is CUnitWall.CDesc && c.HasBgSurfaceOrBackwall());
	}

	/// <summary>
	/// Keeps a turret unit on each defense item near a player.
	/// </summary>
	void UpdateDefenses()
	{
		foreach (CUnit unit in m_units.ToArray())
		{
			CUnitDefense defense = unit as CUnitDefense;
			if (defense != null && !(defense.m_item != null && defense.m_item.m_neverUnspawn) && !IsNearPlayer(defense.PosCenter, new int2(G.m_distDefensesUnspawn, G.m_distDefensesUnspawn)))
				RemoveUnit(defense);
		}
		foreach (CUnit player in m_units.ToArray())
		{
			if (!(player is CUnitPlayer))
				continue;
			int2 c = player.PosCell;
			for (int x = Mathf.Max(0, c.x - G.m_distDefensesSpawn); x <= Mathf.Min(SWorld.Gs.x - 1, c.x + G.m_distDefensesSpawn); x++)
			{
				for (int y = Mathf.Max(0, c.y - G.m_distDefensesSpawn); y <= Mathf.Min(SWorld.Gs.y - 1, c.y + G.m_distDefensesSpawn); y++)
				{
					if (SWorld.Grid[x, y].GetContent() is CItem_Defense && GetUnitDefenseInCell(new int2(x, y)) == null)
						SpawnUnit(GUnits.defense, new Vector2(x + 0.5f, y));
				}
			}
		}
	}

	/// <summary>
	/// A boss that is not there comes back to its lair when a player comes near, unless it was
	/// killed lately.
	/// </summary>
	void UpdateBosses()
	{
		foreach (CUnitBoss.CDesc uDesc in GUnits.UDescs.OfType<CUnitBoss.CDesc>())
		{
			float deathTime;
			if (m_units.Exists(x => x.UDesc == uDesc) || !IsLairInWorld(uDesc) || (m_bossesDeathTime.TryGetValue(uDesc, out deathTime) && GVars.SimuTime < deathTime + BossRespawnDelay))
				continue;
			if (m_units.Exists(x => x is CUnitPlayer && x.IsAlive() && uDesc.m_zoneDetect.Contains(x.PosCenter)))
				SpawnUnit(uDesc, uDesc.m_zoneHome.center);
		}
	}

	static bool IsLairInWorld(CUnitBoss.CDesc uDesc)
	{
		return new Rect(0, 0, SWorld.Gs.x, SWorld.Gs.y).Contains(uDesc.m_zoneHome.center);
	}

	static bool IsInBox(Vector2 pos, Vector2 center, int2 box)
	{
		return Mathf.Abs(pos.x - center.x) <= box.x && Mathf.Abs(pos.y - center.y) <= box.y;
	}

	static bool IsNearPlayer(Vector2 pos, int2 box)
	{
		return Units.Exists(x => x is CUnitPlayer && IsInBox(pos, x.PosCenter, box));
	}

	/// <summary>
	/// Host only: spawns here and on the clients. ushort.MaxValue takes a new id; a player's unit
	/// takes the player's id.
	/// </summary>
	public static CUnit SpawnUnit(CUnit.CDesc uDesc, Vector2 pos, int instanceId = ushort.MaxValue)
	{
		CPlayer player = uDesc == GUnits.player ? SNetwork.GetPlayerByInstanceId((ushort)instanceId) : null;
		CUnit unit = Inst.SpawnUnit_Local(uDesc, pos, (ushort)instanceId, player != null ? player.m_steamId : 0);
		if (SNetwork.IsMulti())
			SMessageSingleton<SMessageSpawnUnit>.Inst.Send(uDesc, pos, unit.Id);
		return unit;
	}
	/// <summary>
	/// Builds the unit of the desc's class. A player's unit is the local one when the player is
	/// this peer's, and it becomes G.m_player.
	/// </summary>
	public CUnit SpawnUnit_Local(CUnit.CDesc uDesc, Vector2 pos, ushort instanceId, ulong steamId)
	{
		if (instanceId == ushort.MaxValue)
		{
			do
				m_lastId = (ushort)(m_lastId >= ushort.MaxValue - 1 ? FirstMonsterId : m_lastId + 1);
			while (GetUnit(m_lastId) != null);
			instanceId = m_lastId;
		}
		CUnit unit;
		if (uDesc == GUnits.player || uDesc == GUnits.playerLocal)
		{
			CPlayer player = steamId == SNetwork.MySteamID ? SNetwork.GetMyPlayer() : steamId != 0 ? SNetwork.GetPlayer(steamId) : SNetwork.GetPlayerByInstanceId(instanceId);
			if (player != null && player.m_unitPlayer != null)
				RemoveUnit_Local(player.m_unitPlayer);
			bool isMe = player != null && player.IsMe();
			unit = isMe ? new CUnitPlayerLocal(GUnits.playerLocal, pos) : new CUnitPlayer(GUnits.player, pos);
			if (player != null)
			{
				player.m_unitPlayer = unit as CUnitPlayer;
				player.m_unitPlayerId = instanceId;
			}
			if (isMe)
				G.m_player = unit as CUnitPlayerLocal;
		}
		else if (uDesc == GUnits.defense)
			unit = new CUnitDefense(uDesc, pos);
		else if (uDesc is CUnitBossBird.CDesc)
			unit = new CUnitBossBird(uDesc as CUnitBossBird.CDesc, pos);
		else if (uDesc is CUnitBoss.CDesc)
			unit = new CUnitBoss(uDesc, pos);
		else if (uDesc is CUnitBird.CDesc)
			unit = new CUnitBird(uDesc, pos);
		else if (uDesc is CUnitFish.CDesc)
			unit = new CUnitFish(uDesc as CUnitFish.CDesc, pos);
		else if (uDesc is CUnitGround.CDesc)
			unit = new CUnitGround(uDesc as CUnitGround.CDesc, pos);
		else if (uDesc is CUnitWall.CDesc)
			unit = new CUnitWall(uDesc as CUnitWall.CDesc, pos);
		else if (uDesc is CUnitDrone.CDesc)
			unit = new CUnitDrone(uDesc, pos);
		else
			unit = new CUnitMonster(uDesc, pos);
		unit.m_id = instanceId;
		m_units.Add(unit);
		return unit;
	}
	/// <summary>
	/// Removes the unit here only; no monster keeps it as its target (each side removes it). A
	/// dead boss leaves the time of its death for its return.
	/// </summary>
	public void RemoveUnit_Local(CUnit unit)
	{
		m_units.Remove(unit);
		foreach (CUnit other in m_units)
			if (other is CUnitMonster monster && monster.Target == unit)
				monster.SetTargetFromNetwork(null);
		if (unit is CUnitBoss && !unit.IsAlive())
			m_bossesDeathTime[unit.UDesc] = unit.GetDeathTime();
		CUnitPlayer unitPlayer = unit as CUnitPlayer;
		if (unitPlayer == null)
			return;
		CPlayer player = SNetwork.GetPlayer(unitPlayer);
		if (player != null)
			player.m_unitPlayer = null;
		if (G.m_player == unit)
			G.m_player = null;
	}
	/// <summary>
	/// Host: removes the unit here and on the clients.
	/// </summary>
	void RemoveUnit(CUnit unit)
	{
		if (SNetwork.IsMulti())
			SMessageSingleton<SMessageRemoveUnit>.Inst.Send(unit);
		RemoveUnit_Local(unit);
	}
	public static CUnit GetUnit(ushort id)
	{
		return Units.Find(x => x.Id == id);
	}
	/// <summary>
	/// The closest living player within the distance, or null.
	/// </summary>
	public static CUnitPlayer GetClosestPlayer(Vector2 pos, float maxDist = float.MaxValue)
	{
		CUnitPlayer closest = null;
		foreach (CUnit unit in Units)
		{
			float dist = (unit.PosCenter - pos).magnitude;
			if (unit is CUnitPlayer && unit.IsAlive() && dist < maxDist)
			{
				closest = unit as CUnitPlayer;
				maxDist = dist;
			}
		}
		return closest;
	}
	public static bool IsSpeciesKilled(CUnit.CDesc uDesc)
	{
		return Inst.m_speciesKilled.Exists(x => x.m_uDesc == uDesc);
	}
	/// <summary>
	/// Damages and pushes away every living unit in the radius but the one hit directly.
	/// </summary>
	public static void DoDamageAOE(Vector2 center, float radius, float damage, CUnit unitHit, float knockback)
	{
		foreach (CUnit unit in Units.ToArray())
		{
			Vector2 dir = unit.PosCenter - center;
			if (unit == unitHit || !unit.IsAlive() || dir.magnitude > radius)
				continue;
			unit.Push(dir.normalized * knockback);
			unit.Damage(damage, null, true);
		}
	}
	public static CUnitDefense GetUnitDefenseInCell(int2 cell)
	{
		return Units.Find(x => x is CUnitDefense && x.PosCell == cell) as CUnitDefense;
	}
	/// <summary>
	/// Is a living unit in the cell: its feet, or with overlap anywhere on its body.
	/// </summary>
	public static bool IsUnitInCell(int2 cell, bool overlap = false)
	{
		Rect rectCell = new Rect(cell.x, cell.y, 1, 1);
		return Units.Exists(x => x.IsAlive() && (overlap ? x.RectCol.Overlaps(rectCell) : x.PosCell == cell));
	}
	public void CleanAll()
	{
		m_units.Clear();
		m_speciesKilled.Clear();
		m_bossesDeathTime.Clear();
		m_lastMonstersTime = m_lastDefensesTime = float.MinValue;
		foreach (CPlayer player in SNetwork.Players)
			player.m_unitPlayer = null;
		G.m_player = null;
	}
	/// <summary>
	/// New game: each boss whose lair is in the world waits there.
	/// </summary>
	public void SpawnBosses()
	{
		foreach (CUnitBoss.CDesc uDesc in GUnits.UDescs.OfType<CUnitBoss.CDesc>())
		{
			if (IsLairInWorld(uDesc))
				SpawnUnit(uDesc, uDesc.m_zoneHome.center);
		}
	}
	/// <summary>
	/// Saves the living monsters and the species killed; descs go by code name.
	/// </summary>
	public void Save(BinaryWriter w)
	{
		List<CUnitMonster> monsters = m_units.OfType<CUnitMonster>().Where(x => x.IsAlive()).ToList();
		w.Write(monsters.Count);
		foreach (CUnitMonster monster in monsters)
		{
			w.Write(monster.UDesc.m_codeName);
			w.Write(monster.Pos.x);
			w.Write(monster.Pos.y);
			w.Write(monster.GetHp());
			w.Write(monster.IsNightSpawn());
			w.Write(monster.IsCreativeSpawn);
		}
		w.Write(m_speciesKilled.Count);
		foreach (CSpeciesKillsInfo info in m_speciesKilled)
		{
			w.Write(info.m_uDesc.m_codeName);
			w.Write(info.m_nb);
			w.Write(info.m_lastKillTime);
		}
	}
	/// <summary>
	/// Loads what Save wrote, then brings back this peer's own unit where it was saved.
	/// </summary>
	public void Load(BinaryReader r, int build)
	{
		m_nbUnitsLoaded = r.ReadInt32();
		for (int i = 0; i < m_nbUnitsLoaded; i++)
		{
			CUnit.CDesc uDesc = GetDesc(r.ReadString());
			Vector2 pos = new Vector2(r.ReadSingle(), r.ReadSingle());
			float hp = r.ReadSingle();
			bool isNightSpawn = r.ReadBoolean();
			bool isCreativeSpawn = r.ReadBoolean();
			CUnitMonster monster = uDesc != null ? SpawnUnit_Local(uDesc, pos, ushort.MaxValue, 0) as CUnitMonster : null;
			if (monster == null)
				continue;
			monster.SetHp(hp);
			monster.SetNightSpawn(isNightSpawn);
			monster.IsCreativeSpawn = isCreativeSpawn;
		}
		int nbSpecies = r.ReadInt32();
		for (int i = 0; i < nbSpecies; i++)
		{
			CSpeciesKillsInfo info = new CSpeciesKillsInfo() { m_uDesc = GetDesc(r.ReadString()), m_nb = r.ReadInt32(), m_lastKillTime = r.ReadSingle() };
			if (info.m_uDesc != null)
				m_speciesKilled.Add(info);
		}
		CPlayer me = SNetwork.GetMyPlayer();
		me.m_unitPlayerId = (ushort)SNetwork.Players.IndexOf(me);
		SpawnUnit(GUnits.player, me.m_posSaved != Vector2.zero ? me.m_posSaved : SWorld.GetBestValidSpawnPoint(false), me.m_unitPlayerId);
	}

	static CUnit.CDesc GetDesc(string codeName)
	{
		return GUnits.UDescs.Find(x => x != null && x.m_codeName == codeName);
	}
}
