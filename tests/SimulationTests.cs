using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The world and its units as they run in a Solo game made through the screens: weapons, devices
/// and machines, electricity, day and night, events, water and plants, monsters, bosses, turrets,
/// drones, and the player's death. Each test carves a closed, sunlit room around the player
/// (rows above 700 take the sun) and runs the game's frames; the player's acts are input.
/// </summary>
public class SimulationTests : IClassFixture<SimulationTests.SoloGame>
{
	/// <summary>
	/// One Solo game for the class; Pause Quit brings it back Home at the end.
	/// </summary>
	public class SoloGame : IDisposable
	{
		/// <summary>
		/// The intro's five seconds over, the player has the controls.
		/// </summary>
		public SoloGame()
		{
			TestGame.NewSoloGame();
			SOutgame.Params.m_speedSimu = 3f;
			TestGame.Until(() => !SGame.CinematicPlayerNoControl);
		}

		public void Dispose()
		{
			SOutgame.Params.m_speedSimu = 1f;
			SScreenPause pause = SSingletonScreen<SScreenPause>.Inst;
			SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
			TestGame.Input("down Escape", "up Escape");
			TestGame.Until(() => pause.IsActive(true));
			TestGame.Click(pause.m_btQuit);
			TestGame.Until(() => popup.IsActive(true));
			TestGame.Click(popup.m_btPopinYes.IsVisible() ? popup.m_btPopinYes : popup.m_btPopinOk);
			TestGame.Until(() => SSingletonScreen<SScreenHome>.Inst.IsActive(true));
		}
	}

	const int HalfWidth = 20, Height = 12;

	readonly CPlayer m_me;
	readonly CUnitPlayer m_player;
	/// <summary>
	/// Where the player stood when the game began: the rooms are made there.
	/// </summary>
	static int2 s_start = int2.negative;
	/// <summary>
	/// The cell the player stands in, on the room's floor.
	/// </summary>
	int2 m_c;

	public SimulationTests()
	{
		m_me = SNetwork.GetMyPlayer();
		m_player = G.m_player;
		Assert.True(SGame.Playing && m_player != null && m_player.IsAlive());
		SOutgame.Params.m_speedSimu = 1f;
		GVars.m_clock = 0.5f;
		GVars.m_eventIdNum = -1;
		if (s_start == int2.negative)
			s_start = m_player.PosCell;
		Room(s_start);
	}

	/// <summary>
	/// Empties the room around the floor cell (walls of rock all round), puts the player in it and
	/// sends the monsters away.
	/// </summary>
	void Room(int2 c)
	{
		m_c = c;
		SWorld world = SSingleton<SWorld>.Inst;
		for (int i = c.x - HalfWidth - 1; i <= c.x + HalfWidth + 1; i++)
		{
			for (int j = c.y - 1; j <= c.y + Height; j++)
			{
				bool wall = i < c.x - HalfWidth || i > c.x + HalfWidth || j == c.y - 1 || j == c.y + Height;
				world.SetContent(new int2(i, j), null, true);
				world.SetContent(i, j, wall ? GItems.rock : null);
				SWorld.Grid[i, j].SetBgSurface(null);
				SWorld.Grid[i, j].m_water = 0f;
				SWorld.Grid[i, j].m_flags &= ~(CCell.Flag_HasWireRight | CCell.Flag_HasWireTop | CCell.Flag_IsLava | CCell.Flag_IsBurning | CCell.Flag_CustomData0);
			}
		}
		foreach (CUnit unit in SUnits.Units.ToArray())
			if (!(unit is CUnitPlayer))
				SUnits.Inst.RemoveUnit_Local(unit);
		SSingleton<SBullets>.Inst.CleanAll();
		m_player.Pos = new Vector2(c.x + 0.5f, c.y);
		m_player.SetHp(m_player.GetHpMax());
		m_me.m_inventory.CleanAll();
		Run(0.2f);
	}

	/// <summary>
	/// Runs the game's frames for this much simulated time.
	/// </summary>
	static void Run(float seconds)
	{
		double end = GVars.m_simuTimeD + seconds;
		TestGame.Until(() => GVars.m_simuTimeD >= end, 10 + seconds);
	}

	/// <summary>
	/// Runs frames until the condition holds, at most this much simulated time.
	/// </summary>
	static bool RunUntil(Func<bool> condition, float seconds)
	{
		double end = GVars.m_simuTimeD + seconds;
		TestGame.Until(() => condition() || GVars.m_simuTimeD >= end, 10 + seconds);
		return condition();
	}

	/// <summary>
	/// The mouse over a world point.
	/// </summary>
	static void Aim(Vector2 world)
	{
		Vector2 p = SMisc.WorldToGuiPoint(world) * SOutgame.GuiToScreen;
		UnityEngine.Input.MouseMove(p.x, p.y);
		TestGame.Frames(2);
	}

	/// <summary>
	/// Puts the item in slot 1 of the bar and selects it with key 1.
	/// </summary>
	void Select(CItem item, int nb = 1)
	{
		m_me.m_inventory.AddToInventory(item, nb, false, false);
		m_me.m_inventory.SetItemToBar(m_me.m_inventory.GetStack(item), 0);
		TestGame.Input("down Alpha1", "up Alpha1");
		Assert.Same(item, m_me.m_inventory.GetItemSelected());
	}

	CUnitMonster Spawn(CUnit.CDesc desc, float dx)
	{
		return SUnits.SpawnUnit(desc, new Vector2(m_c.x + dx + 0.5f, m_c.y)) as CUnitMonster;
	}

	[Fact]
	public void Weapon_FiredAtAMonster_BulletsFlyHitAndDamageIt()
	{
		Select(GItems.gunRifle);
		CUnitMonster hound = Spawn(GUnits.hound, 8);
		float hp = hound.GetHp();
		Aim(hound.PosCenter);
		TestGame.Input("mousedown 0");
		bool flying = RunUntil(() => SBullets.Bullets.Count > 0, 1f);
		RunUntil(() => hound.GetHp() < hp, 2f);
		TestGame.Input("mouseup 0");
		Assert.True(flying);
		Assert.True(hound.GetHp() < hp, "the hound is hit");
		Assert.Same(m_player, hound.Target);
	}

	/// <summary>
	/// Clicks with the selected item, the mouse over a world point.
	/// </summary>
	static void ClickAt(Vector2 world)
	{
		Aim(world);
		TestGame.Input("mousedown 0");
		TestGame.Input("mouseup 0");
	}

	/// <summary>
	/// Presses the Use key (E), the mouse over a world point.
	/// </summary>
	static void UseAt(Vector2 world)
	{
		Aim(world);
		TestGame.Input("down E", "up E");
	}

	[Fact]
	public void Devices_APotionHeals_AFlashlightTurnsOnAndOff_ADroneComesOut()
	{
		Vector2 front = m_player.PosCenter + new Vector2(3f, 1f);
		m_player.SetHp(20);
		Select(GItems.potionHp, 2);
		ClickAt(front);
		Assert.Equal(20 + 0.5f * m_player.GetHpMax(), m_player.GetHp());
		Assert.Equal(1, m_me.m_inventory.GetStack(GItems.potionHp).m_nb);

		Select(GItems.flashLight);
		ClickAt(front);
		Assert.True(GItems.flashLight.GetMyVars().IsPassiveItemOn);
		ClickAt(front);
		Assert.False(GItems.flashLight.GetMyVars().IsPassiveItemOn);

		Select(GItems.drone);
		ClickAt(front);
		CUnitDrone drone = SUnits.Units.OfType<CUnitDrone>().Single();
		Assert.True(drone.IsAlive());
		Assert.True((drone.PosCenter - m_player.PosCenter).magnitude < 3f);
		// Its cooldown keeps a second one from coming out.
		ClickAt(front);
		Assert.Single(SUnits.Units.OfType<CUnitDrone>());
	}

	/// <summary>
	/// Wires along the top edges of the floor row's cells, from corner to corner, except over a
	/// cell that joins them itself.
	/// </summary>
	void Wire(int dxFrom, int dxTo, int dxSkip = int.MinValue)
	{
		for (int dx = dxFrom + 1; dx <= dxTo; dx++)
			SWorld.Grid[m_c.x + dx, m_c.y].SetFlag(CCell.Flag_HasWireTop, dx != dxSkip);
	}

	void Put(int dx, CItemCell item)
	{
		SSingleton<SWorld>.Inst.SetContent(m_c.x + dx, m_c.y, item);
	}

	CCell At(int dx)
	{
		return SWorld.Grid[m_c.x + dx, m_c.y];
	}

	[Fact]
	public void Electricity_ASunGeneratorPowersALampByDay_ThroughASwitch()
	{
		Put(-12, GItems.generatorSun);
		Put(-3, GItems.elecSwitch);
		Put(12, GItems.light);
		Wire(-12, 12, -3);
		Run(0.5f);
		Assert.True(At(-12).IsPowered());
		Assert.False(At(12).IsPowered());

		// The player turns the switch on (Use key), then off, then on.
		m_player.Pos = new Vector2(m_c.x - 2.5f, m_c.y);
		UseAt(new Vector2(m_c.x - 2.5f, m_c.y + 0.5f));
		Assert.True(RunUntil(() => At(12).IsPowered(), 1f), "the lamp is powered");
		Run(0.3f);
		Assert.Equal(255, At(12).m_light.r);

		UseAt(new Vector2(m_c.x - 2.5f, m_c.y + 0.5f));
		Assert.True(RunUntil(() => !At(12).IsPowered(), 1f), "switched off");
		UseAt(new Vector2(m_c.x - 2.5f, m_c.y + 0.5f));
		Assert.True(RunUntil(() => At(12).IsPowered(), 1f), "switched on");

		// At night the generator gives nothing.
		GVars.m_clock = 0f;
		Assert.True(RunUntil(() => !At(12).IsPowered(), 3f), "off at night");
		Assert.False(At(-12).IsPowered());
	}

	[Fact]
	public void Machines_PoweredTeleportersTakeThePlayerAcross_AWaterGeneratorFillsItsCell()
	{
		Put(-12, GItems.generatorSun);
		Put(-11, GItems.generatorSun);
		Put(-9, GItems.teleport);
		Put(14, GItems.teleport);
		Wire(-12, 14);
		Put(16, GItems.generatorSun);
		Put(18, GItems.generatorWater);
		Wire(16, 18);
		Assert.True(RunUntil(() => At(-9).IsPowered() && At(14).IsPowered(), 1f), "both teleporters are powered");
		Assert.True(RunUntil(() => At(18).m_water > 0.05f && At(20).m_water > 0.01f, 3f), "the water generator's water spreads");

		m_player.Pos = new Vector2(m_c.x - 7.5f, m_c.y);
		UseAt(new Vector2(m_c.x - 8.5f, m_c.y + 0.5f));
		Assert.Equal(2, CItem_MachineTeleport.TeleportersPos.Count);
		UseAt(CItem_MachineTeleport.GetTeleportersArrowPos(1));
		Assert.Equal(m_c.x + 14.5f, m_player.Pos.x, 2);
	}

	[Fact]
	public void DayAndNight_AndAnEvent_ChangeTheSun()
	{
		int2 air = m_c + new int2(0, 6);
		Assert.True(SWorld.Grid[air.x, air.y].m_light.Min > 150, "the room is sunlit by day");
		GVars.m_clock = 0.95f;
		Assert.True(RunUntil(() => SWorld.Grid[air.x, air.y].m_light.Min < 40, 2f), "dark at night");
		Assert.True(SGame.IsNight());

		// With events on, the host picks one, to come later.
		SOutgame.Params.m_eventsActive = true;
		GVars.m_nbNightsSurvived = 10;
		GVars.m_clock = 0.5f;
		Run(0.2f);
		CEnvironment evt = SEnvironment.GetEvent();
		Assert.Contains(evt, SDataLua.GetDescList<CEnvironment>("list_environments"));
		Assert.True(GVars.m_eventStartTime > GVars.SimuTime);
		Assert.Equal("NORMAL", SEnvironment.GetEnvironmentCurrent().m_id);

		// An eclipse at noon: the sun goes out until its end.
		CEnvironment eclipse = SDataLua.GetDescList<CEnvironment>("list_environments").Find(x => x.m_id == "eclipse");
		GVars.m_eventIdNum = eclipse.m_idNum;
		GVars.m_eventStartTime = GVars.SimuTime + 0.1f;
		Run(0.3f);
		Assert.Same(eclipse, SEnvironment.GetEnvironmentCurrent());
		Assert.Equal(G.m_sunLightNight, G.m_sunLight);
		Assert.True(RunUntil(() => SWorld.Grid[air.x, air.y].m_light.Min < 40, 2f), "dark in the eclipse");
		GVars.m_eventStartTime -= eclipse.m_duration;
		Run(0.2f);
		Assert.NotSame(eclipse, SEnvironment.GetEvent());
		Assert.Equal(G.m_sunLightDay, G.m_sunLight);
		// While every event waits for more nights, the host picks none.
		List<CEnvironment> envs = SDataLua.GetDescList<CEnvironment>("list_environments");
		envs.ForEach(x => x.m_minDay += 100);
		GVars.m_eventIdNum = -1;
		TestGame.Call(SSingleton<SEnvironment>.Inst, "OnUpdateSimu");
		envs.ForEach(x => x.m_minDay -= 100);
		Assert.Null(SEnvironment.GetEvent());
		SOutgame.Params.m_eventsActive = false;
		GVars.m_eventIdNum = -1;
	}

	[Fact]
	public void WaterFlowsDownAndSpreads_PlantsGrowAndDieByTheirConditions()
	{
		// A basin of five cells.
		Put(5, GItems.rock);
		Put(11, GItems.rock);
		SWorld.Grid[m_c.x + 8, m_c.y + 8].m_water = 1f;
		Run(2f);
		Assert.True(SWorld.Grid[m_c.x + 8, m_c.y + 8].m_water < 0.01f);
		float sum = 0f;
		for (int dx = 6; dx <= 10; dx++)
		{
			Assert.True(At(dx).m_water > 0.1f, "water in the basin at " + dx);
			sum += At(dx).m_water;
		}
		Assert.InRange(sum, 0.9f, 1.01f);

		// A tree on grassy dirt, between two stones; the totoro gun makes it grow.
		for (int dx = -8; dx <= -4; dx++)
		{
			SSingleton<SWorld>.Inst.SetContent(m_c.x + dx, m_c.y - 1, GItems.dirt);
			SWorld.Grid[m_c.x + dx, m_c.y - 1].SetGrass(true);
		}
		Put(-7, GItems.rock);
		Put(-5, GItems.rock);
		Put(-6, GItems.tree);
		Select(GItems.ultimateTotoroGun);
		ClickAt(new Vector2(m_c.x - 5.5f, m_c.y + 0.5f));
		Assert.Same(GItems.tree, SWorld.Grid[m_c.x - 6, m_c.y + 1].GetContent());

		// Drowned, it dies in its place.
		SWorld.Grid[m_c.x - 6, m_c.y + 3].m_water = 1.5f;
		Run(1f);
		Assert.True(At(-6).m_water > 0.2f);
		for (int k = 0; k < 80 && !At(-6).HasDeadPlant(); k++)
			TestGame.Call(SSingleton<SWorldDll>.Inst, "ProcessPlant", m_c.x - 6, m_c.y, GItems.tree, false, false);
		Assert.True(At(-6).HasDeadPlant());
		Assert.True(SWorld.Grid[m_c.x - 6, m_c.y + 1].HasDeadPlant());
		Assert.Same(GItems.tree, At(-6).GetContent());
	}

	[Fact]
	public void Monsters_AtNight_SpawnAroundThePlayer_AndGoForIt()
	{
		// The units run three times faster (a user parameter).
		SOutgame.Params.m_speedSimu = 3f;
		GVars.m_clock = 0.95f;
		// What the room held came by day: it is made again at night. A night spawn looks for
		// players within the following distance, so those that come farther are sent away.
		Room(m_c);
		CUnitMonster monster = null;
		Assert.True(RunUntil(() => (monster = SpawnedInReach()) != null, 60f), "a monster spawns");
		Assert.True(monster.IsNightSpawn());
		Assert.True(Mathf.Abs(monster.PosCenter.x - m_player.PosCenter.x) > 10f || Mathf.Abs(monster.PosCenter.y - m_player.PosCenter.y) > 7f);
		Assert.True(RunUntil(() => monster.Target == m_player, 2f), "it goes for the player");
	}

	/// <summary>
	/// A monster within the distance at which night spawns look for players; the others are sent away.
	/// </summary>
	CUnitMonster SpawnedInReach()
	{
		foreach (CUnitMonster monster in SUnits.Units.OfType<CUnitMonster>().ToArray())
		{
			if ((monster.PosCenter - m_player.PosCenter).magnitude < G.m_distStopFollowing - 1f)
				return monster;
			SUnits.Inst.RemoveUnit_Local(monster);
		}
		return null;
	}

	[Fact]
	public void Boss_ComesBackToItsLair_GoesForThePlayer_AndOnceKilledStaysAway()
	{
		Rect home = GUnits.bossDweller.m_zoneHome;
		Room(new int2((int)home.center.x + 5, (int)home.center.y - 4));
		Assert.True(RunUntil(() => SUnits.Units.Exists(x => x.UDesc == GUnits.bossDweller), 2f), "the boss is back");
		CUnitBoss boss = SUnits.Units.Find(x => x.UDesc == GUnits.bossDweller) as CUnitBoss;
		Assert.True(home.Contains(boss.PosCenter));
		Run(0.5f);
		Assert.Same(m_player, boss.Target);
		float hp = m_player.GetHp();
		Assert.True(RunUntil(() => m_player.GetHp() < hp, 10f), "the boss hits the player");

		boss.Damage(boss.GetHp(), m_player);
		Assert.True(GVars.m_bossKilled_DwellerLord);
		SOutgame.Params.m_speedSimu = 3f;
		Assert.True(RunUntil(() => !SUnits.Units.Contains(boss), 10f));
		Assert.True(m_me.m_inventory.IsInInventory(GItems.gold) || Enumerable.Range(0, SPickups.Pickups.Count).Any(k => SPickups.Pickups[k].m_active && SPickups.Pickups[k].m_item == GItems.gold), "its loot");
		Run(1.5f);
		Assert.DoesNotContain(SUnits.Units, x => x.UDesc == GUnits.bossDweller);
	}

	[Fact]
	public void Turret_ShootsAMonster_ACombatDroneFollowsThePlayerAndShootsToo()
	{
		Put(3, GItems.turret360);
		CUnitMonster hound = Spawn(GUnits.hound, 8);
		float hp = hound.GetHp();
		Assert.True(RunUntil(() => hound.GetHp() < hp, 3f), "the turret hits the hound");
		Assert.IsType<CUnitDefense>(SBullets.Bullets.Count > 0 ? SBullets.Bullets[0].m_attacker : SUnits.GetUnitDefenseInCell(m_c + new int2(3, 0)));
		SSingleton<SWorld>.Inst.DestroyCell(m_c + new int2(3, 0), 0);
		hound.Damage(hound.GetHp(), m_player);

		Select(GItems.droneCombat);
		ClickAt(m_player.PosCenter + new Vector2(-3f, 1f));
		CUnitDrone drone = SUnits.Units.OfType<CUnitDrone>().Single();
		// The player walks right; the drone keeps up.
		TestGame.Input("down D");
		Assert.True(RunUntil(() => m_player.Pos.x > m_c.x + 5f, 4f), "the player walks: " + m_player.Pos);
		TestGame.Input("up D");
		Assert.True(RunUntil(() => (drone.PosCenter - m_player.PosCenter).magnitude < 4f, 3f), "the drone follows");

		// Hounds are a species killed: it shoots the next one.
		hound = Spawn(GUnits.hound, 12);
		hp = hound.GetHp();
		Assert.True(RunUntil(() => hound.GetHp() < hp, 5f), "the drone hits the hound");
	}

	[Fact]
	public void PlayerKilled_DropsItsItems_ThenRespawnsAtTheSpawnPoint()
	{
		SOutgame.Params.m_respawnDelay = 2f;
		int2 spawnPos = SOutgame.Params.m_spawnPos;
		SOutgame.Params.m_spawnPos = m_c + new int2(-6, 3);
		// A rain's puddle on the floor keeps no one from spawning there.
		for (int dx = -HalfWidth; dx <= HalfWidth; dx++)
			SWorld.Grid[m_c.x + dx, m_c.y].m_water = 0.3f;
		m_me.m_inventory.AddToInventory(GItems.coal, 3);
		m_player.SetHp(1);
		CUnitMonster hound = Spawn(GUnits.hound, 3);
		Assert.True(RunUntil(() => !m_player.IsAlive(), 5f), "the hound kills the player");
		Assert.False(m_me.m_inventory.IsInInventory(GItems.coal));
		Assert.True(RunUntil(() => m_player.IsAlive(), 4f), "the player respawns");
		Assert.Same(m_player, G.m_player);
		Assert.Equal(m_player.GetHpMax(), m_player.GetHp());
		// On the floor under the spawn point, the free ground nearest to it.
		Assert.Equal(new Vector2(SOutgame.Params.m_spawnPos.x + 0.5f, m_c.y), m_player.Pos);
		SOutgame.Params.m_respawnDelay = 5f;
		SOutgame.Params.m_spawnPos = spawnPos;
	}
}
