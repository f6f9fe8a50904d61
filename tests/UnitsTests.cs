using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Units and players on a small world of rock below row 20, in a solo game on the host: the
/// monsters' chase, attack, death and loot, the player's death and respawn, the spawns around the
/// players and the units' save.
/// </summary>
public class UnitsTests
{
	const int Ground = 20;
	const float Dt = 0.02f;

	/// <summary>
	/// A mode whose places all spawn the same list.
	/// </summary>
	class CModeTest : CModeSolo
	{
		public CUnitMonster.CDesc[] m_list;
		public override CUnitMonster.CDesc[] GetMonstersList(Vector2 pos) { return m_list; }
	}

	CModeTest m_mode = new CModeTest();
	CPlayer m_me;
	CUnitPlayer m_player;

	public UnitsTests()
	{
		SOutgame.Params = new CParams() { m_spawnPos = new int2(40, Ground) };
		m_me = TestGame.SmallWorld(Ground);
		TestGame.SetField(SSingletonMono<SMain>.Inst, "m_simuDeltaTimeD", (double)Dt);
		TestGame.SetField(SOutgame.Inst, "m_mode", m_mode);
		GVars.m_clock = 0.5f;
		m_player = SUnits.SpawnUnit(GUnits.player, new Vector2(30.5f, Ground), m_me.m_unitPlayerId) as CUnitPlayer;
	}

	/// <summary>
	/// Runs the units as SMain does while playing.
	/// </summary>
	static void Run(float seconds, float dt = Dt)
	{
		for (float t = 0; t < seconds; t += dt)
		{
			GVars.m_simuTimeD += dt;
			SSingleton<SUnits>.Inst.UpdateSimuBase();
		}
	}

	static int NbPickups(CItem item)
	{
		int nb = 0;
		for (int i = 0; i < SPickups.Pickups.Count; i++)
			if (SPickups.Pickups[i] != null && SPickups.Pickups[i].m_active && SPickups.Pickups[i].m_item == item)
				nb++;
		return nb;
	}

	/// <summary>
	/// A hound that always drops 2 coal.
	/// </summary>
	static CUnitGround.CDesc HoundWithSureLoot()
	{
		return new CUnitGround.CDesc(1, 5f, new Vector2(0.9f, 0.7f), 40, 0, new CAttackDesc(1.2f, 6, 1, 1f, 6, 5), new CTilesList(), CStack.CreateList(GItems.coal, 2, 1f));
	}

	[Fact]
	public void MonsterNearThePlayer_ChasesIt_AndAttacks()
	{
		CUnitMonster hound = SUnits.SpawnUnit(GUnits.hound, new Vector2(24.5f, Ground)) as CUnitMonster;
		float hpStart = m_player.GetHp();

		Run(1f);
		Assert.Same(m_player, hound.Target);
		Assert.True(hound.Pos.x > 25f, "the hound walks toward the player: " + hound.Pos);

		for (int i = 0; i < 10 && m_player.GetHp() == hpStart; i++)
			Run(1f);
		Assert.True(m_player.GetHp() < hpStart);
		Assert.True(hound.GetLastFireTime() > 100f);
		Assert.True(Mathf.Abs(hound.Pos.x - m_player.Pos.x) < 2f);

		// The player's unit goes (its player left the game): the hound lets it go.
		SSingleton<SUnits>.Inst.RemoveUnit_Local(m_player);
		Run(1f);
		Assert.Null(hound.Target);
	}

	[Fact]
	public void MonsterBullet_IsTakenByTheShieldOfThePlayerItHits()
	{
		CPlayer other = new CPlayer(88) { m_unitPlayerId = 1 };
		SNetwork.Players.Add(other);
		CUnitPlayer remote = SUnits.SpawnUnit(GUnits.player, new Vector2(10.5f, Ground), 1) as CUnitPlayer;
		other.m_inventory.AddToInventory(GItems.defenseShield, 1, false, false);
		CItemVars shield = GItems.defenseShield.GetVars(other);
		shield.IsPassiveItemOn = true;
		shield.ShieldValue = 100;
		CUnit ant = SUnits.SpawnUnit(GUnits.antDist, new Vector2(14.5f, Ground));
		SSingleton<SBullets>.Inst.FireBullet(GUnits.antDist.m_attackDesc, ant, remote.PosCenter, remote.PosCenter);
		Assert.Equal(remote.GetHpMax(), remote.GetHp());
		Assert.True(shield.ShieldValue < 100);
	}

	[Fact]
	public void Monster_IgnoresPlayersOutOfSight_UnlessNightSpawnOrHit()
	{
		// A wall between them hides the player.
		for (int j = Ground; j < Ground + 6; j++)
			SSingleton<SWorld>.Inst.SetContent(27, j, GItems.rock);
		CUnitMonster hound = SUnits.SpawnUnit(GUnits.hound, new Vector2(23.5f, Ground)) as CUnitMonster;
		Run(1f);
		Assert.Null(hound.Target);

		// Hit by the player, it turns on it.
		hound.Damage(1, m_player);
		Assert.Same(m_player, hound.Target);

		// A night spawn goes for the player from afar, and wakes the monsters around it.
		CUnitMonster bat = SUnits.SpawnUnit(GUnits.bat, new Vector2(14.5f, Ground + 5)) as CUnitMonster;
		CUnitMonster bat2 = SUnits.SpawnUnit(GUnits.bat, new Vector2(15.5f, Ground + 5)) as CUnitMonster;
		bat.SetNightSpawn(true);
		Run(0.1f);
		Assert.Same(m_player, bat.Target);
		Assert.Same(m_player, bat2.Target);
	}

	[Fact]
	public void PlayerHitToZero_DiesDropsItsLoot_ThenRespawnsInvincible()
	{
		m_me.m_inventory.AddToInventory(GItems.rock, 3, false, true);
		m_me.m_inventory.AddToInventory(GItems.gunRifle, 1, false, true);
		CUnitMonster hound = SUnits.SpawnUnit(GUnits.hound, new Vector2(20.5f, Ground)) as CUnitMonster;

		m_player.Damage(m_player.GetHp(), hound, true);
		Assert.False(m_player.IsAlive());
		Assert.Equal(3, NbPickups(GItems.rock));
		Assert.False(m_me.m_inventory.IsInInventory(GItems.rock));
		Assert.True(m_me.m_inventory.IsInInventory(GItems.gunRifle));

		Run(SOutgame.Params.m_respawnDelay - 0.5f);
		Assert.False(m_player.IsAlive());
		Run(1f);
		Assert.True(m_player.IsAlive());
		Assert.Equal(m_player.GetHpMax(), m_player.GetHp());
		Assert.Same(m_player, G.m_player);
		Assert.True(m_player.IsRespawnInvincible());
		m_player.Damage(10);
		Assert.Equal(m_player.GetHpMax(), m_player.GetHp());
	}

	[Fact]
	public void PlayerWithoutRespawn_StaysDead()
	{
		SOutgame.Params.m_respawnDelay = -1;
		m_player.Damage(m_player.GetHp());
		Run(10f, 0.1f);
		Assert.False(m_player.IsAlive());
	}

	[Fact]
	public void KilledMonster_DropsItsLootWhenItLands_CountsItsSpecies_AndGoesAway()
	{
		CUnitGround.CDesc desc = HoundWithSureLoot();
		CUnitMonster hound = SUnits.Inst.SpawnUnit_Local(desc, new Vector2(25.5f, Ground + 3), ushort.MaxValue, 0) as CUnitMonster;

		hound.Damage(hound.GetHp(), m_player);
		Assert.False(hound.IsAlive());
		Assert.True(SUnits.IsSpeciesKilled(desc));
		Assert.Equal(0, NbPickups(GItems.coal));

		Run(1f);
		Assert.True(hound.IsDeadAndHitGround());
		Assert.Equal(2, NbPickups(GItems.coal));

		hound = SUnits.Inst.SpawnUnit_Local(desc, new Vector2(25.5f, Ground), ushort.MaxValue, 0) as CUnitMonster;
		hound.Damage(hound.GetHp(), m_player);
		Assert.Equal(2, SUnits.Inst.SpeciesKilled.Find(x => x.m_uDesc == desc).m_nb);
		Run(6f, 0.1f);
		Assert.DoesNotContain(hound, SUnits.Units);
	}

	[Fact]
	public void DeathsNotByThePlayersSide_DoNotCountTheSpecies_ButDropTheLoot()
	{
		CUnitGround.CDesc desc = HoundWithSureLoot();
		CUnitMonster hound = SUnits.Inst.SpawnUnit_Local(desc, new Vector2(25.5f, Ground), ushort.MaxValue, 0) as CUnitMonster;
		CUnitMonster other = SUnits.SpawnUnit(GUnits.hound, new Vector2(20.5f, Ground)) as CUnitMonster;
		hound.Damage(hound.GetHp(), other);
		Assert.False(SUnits.IsSpeciesKilled(desc));
		Run(1f);
		Assert.Equal(2, NbPickups(GItems.coal));
	}

	[Fact]
	public void Monsters_SpawnOutOfSightAroundThePlayer_FromTheModesList_AndGoAwayFarFromIt()
	{
		m_mode.m_list = new CUnitMonster.CDesc[] { GUnits.hound };
		CUnit monster = null;
		for (int i = 0; i < 3000 && monster == null; i++)
		{
			Run(1f, 1f);
			monster = SUnits.Units.Find(x => x is CUnitMonster);
		}
		Assert.NotNull(monster);
		Assert.Same(GUnits.hound, monster.UDesc);
		Vector2 d = monster.PosCenter - m_player.PosCenter;
		Assert.True(Mathf.Abs(d.x) <= G.m_distMonstersSpawn.x + 1 && Mathf.Abs(d.y) <= G.m_distMonstersSpawn.y + 1);
		Assert.True(Mathf.Abs(d.x) >= 0.6f * G.m_distMonstersSpawn.x - 1 || Mathf.Abs(d.y) >= 0.6f * G.m_distMonstersSpawn.y - 1);

		m_mode.m_list = null;
		m_player.Pos = new Vector2(monster.Pos.x < 32 ? 60.5f : 3.5f, Ground);
		Run(1.1f);
		Assert.DoesNotContain(monster, SUnits.Units);
	}

	[Fact]
	public void TurretUnit_ComesOnADefenseNearThePlayer_AndShootsMonsters()
	{
		int2 cell = new int2(33, Ground);
		SSingleton<SWorld>.Inst.SetContent(cell.x, cell.y, GItems.turret360);
		Run(0.6f);
		CUnitDefense turret = SUnits.GetUnitDefenseInCell(cell);
		Assert.NotNull(turret);
		Assert.Same(GItems.turret360, turret.m_item);

		SUnits.SpawnUnit(GUnits.hound, new Vector2(40.5f, Ground));
		Run(1f);
		Assert.True(turret.GetLastFireTime() > 100f);
		Assert.True(Mathf.Abs(turret.GetAngleRad()) < 0.2f);
	}

	[Fact]
	public void Units_AreSavedAndLoaded_WithTheSpeciesKilled_AndThePlayersUnit()
	{
		CUnitMonster hound = SUnits.SpawnUnit(GUnits.hound, new Vector2(20.5f, Ground)) as CUnitMonster;
		hound.SetHp(7);
		hound.SetNightSpawn(true);
		SUnits.Inst.SpeciesKilled.Add(new SUnits.CSpeciesKillsInfo() { m_uDesc = GUnits.firefly, m_nb = 4, m_lastKillTime = 50 });
		m_me.m_posSaved = m_player.Pos;
		MemoryStream stream = new MemoryStream();
		SUnits.Inst.Save(new BinaryWriter(stream));

		SUnits.Inst.CleanAll();
		Assert.Null(G.m_player);
		stream.Position = 0;
		SUnits.Inst.Load(new BinaryReader(stream), G.m_buildSaveMin);

		CUnitMonster loaded = SUnits.Units.OfType<CUnitMonster>().Single();
		Assert.Same(GUnits.hound, loaded.UDesc);
		Assert.Equal(7, loaded.GetHp());
		Assert.True(loaded.IsNightSpawn());
		Assert.Equal(4, SUnits.Inst.SpeciesKilled.Single().m_nb);
		Assert.NotNull(G.m_player);
		Assert.Same(G.m_player, m_me.m_unitPlayer);
		Assert.Equal(new Vector2(30.5f, Ground), G.m_player.Pos);
	}

	[Fact]
	public void LoadedPlayer_JoinsThePlayerList_WithItsSkinAndItems()
	{
		CPlayer player = new CPlayer(77) { m_skinHairStyle = 3, m_skinIsFemale = true, m_posSaved = new Vector2(12, 34) };
		player.m_inventory.AddToInventory(GItems.coal, 5, false, true);
		MemoryStream stream = new MemoryStream();
		BinaryWriter w = new BinaryWriter(stream);
		TestGame.Call(SSingleton<SItems>.Inst, "Save", w);
		player.Save(w);
		stream.Position = 0;
		BinaryReader r = new BinaryReader(stream);
		TestGame.Call(SSingleton<SItems>.Inst, "Load", r, G.m_buildSaveMin);

		CPlayer loaded = new CPlayer();
		loaded.Load(r, G.m_buildSaveMin);
		Assert.Same(loaded, SNetwork.GetPlayer(77));
		Assert.Equal(3, loaded.m_skinHairStyle);
		Assert.True(loaded.m_skinIsFemale);
		Assert.Equal(new Vector2(12, 34), loaded.m_posSaved);
		Assert.Equal(5, loaded.m_inventory.GetStack(GItems.coal).m_nb);
	}

	[Fact]
	public void LocalOrRemote_DependsOnTheUnitsClass_NotItsDesc()
	{
		CPlayer other = new CPlayer(88) { m_unitPlayerId = 1 };
		SNetwork.Players.Add(other);
		CUnitPlayer remote = SUnits.SpawnUnit(GUnits.player, new Vector2(10.5f, Ground), 1) as CUnitPlayer;
		Assert.IsNotType<CUnitPlayerLocal>(remote);
		Assert.Same(remote, other.m_unitPlayer);
		Assert.True(remote.IsNetworkControlled());

		// The character screen swaps the local unit's desc.
		m_player.UDesc = GUnits.player;
		Assert.False(m_player.IsNetworkControlled());
		Assert.Same(m_player, G.m_player);
	}
}
