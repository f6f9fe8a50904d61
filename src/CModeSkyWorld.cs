/*
 * Builds a sky world out of rectangular zones on a coarse grid whose blocks are BlockSize (32)
 * world cells wide, then fills each zone with terrain, ore and monsters chosen by its layout and
 * tier. GenerateZones places a fixed chain of forced zones (the start zone T1, a rain band, the
 * column above T1, then T2, T3, T3b and the first boss zone going downward) and grows up to 200
 * random zones into the free space around them. SetZonesContent then chooses layouts, tiers, boss
 * areas, mineral groups and monster lists. GenerateGround runs GenerateZones and then FillZones to
 * write cells into SWorld.Grid, and finally moves the spawn and ship positions onto solid ground.
 * Each stage reseeds UnityEngine.Random from the game seed at fixed points, and
 * OnStartGame_FinalStep calls GenerateZones again without FillZones, so only the zone list used by
 * GetMonstersList is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CModeSkyWorld : CModeMulti
{
	/// <summary>
	/// A rectangle of the coarse zone grid, plus everything chosen for it: layout, tier, mineral
	/// group and monster list.
	/// </summary>
	public class Zone
	{
		/// <summary>
		/// Measured in zone blocks, not world cells; GetCellsCoords multiplies by BlockSize.
		/// </summary>
		public RectInt m_r;

		/// <summary>
		/// -1 means no tier yet; SetZonesContent gives tiers only to zones still below 0, so forced
		/// zones keep theirs.
		/// </summary>
		public int m_tier = -1;

		/// <summary>
		/// Random zones start as Unassigned (0); CreateZoneForced sets Empty, which SetZonesContent
		/// leaves alone.
		/// </summary>
		public Layout m_layout;

		public CMineralGroup m_minerals;

		public CUnitMonster.CDesc[] m_monsters;

		/// <summary>
		/// Label used only in log output: "T1", "rain" and the like for forced zones, the loop
		/// index for random ones.
		/// </summary>
		public string m_tmpId;

		/// <summary>
		/// Converts block units to world cells, e.g. m_r (3,5,2,1) gives cells (96,160,64,32).
		/// </summary>
		public RectInt GetCellsCoords()
		{
			return new RectInt(m_r.x * BlockSize, m_r.y * BlockSize, m_r.width * BlockSize, m_r.height * BlockSize);
		}

		/// <summary>
		/// Area in blocks weighted by layout: 0 for Unassigned and Empty, 0.5 for the sparse island
		/// layouts (10 to 13), 1 for all others. A 3×2 IslandsMedium zone gives 6, an IslandsTiny
		/// one 3. Used both to scale ore counts in FillZones and as the distance weight that sets
		/// tiers.
		/// </summary>
		public float GetNbBlocks_OreBalanced()
		{
			return m_r.width * m_r.height * ((m_layout < Layout.IslandsTiny) ? 0f : ((m_layout < Layout.IslandsMedium) ? 0.5f : 1f));
		}
	}

	/// <summary>
	/// One set of surface background and cell contents for a tier: dirt is the top layer, rock the
	/// body, and three ore slots.
	/// </summary>
	public class CMineralGroup
	{
		public int m_tier;

		public CSurfaceBg m_surfaceBg;

		public CItemCell m_dirt;

		public CItemCell m_rock;

		public CItemCell m_ore1;

		public CItemCell m_ore2;

		public CItemCell m_oreRare;

		public CMineralGroup(int tier, CSurfaceBg surfacebg, CItemCell dirt, CItemCell rock, CItemCell ore1, CItemCell ore2, CItemCell oreRare)
		{
			m_tier = tier;
			m_surfaceBg = surfacebg;
			m_dirt = dirt;
			m_rock = rock;
			m_ore1 = ore1;
			m_ore2 = ore2;
			m_oreRare = oreRare;
		}
	}

	/// <summary>
	/// The numeric values matter: code compares ranges (below IslandsTiny, below IslandsMedium,
	/// below IslandCheese, at or above BossFlat), so a new value must go in the right band.
	/// </summary>
	public enum Layout
	{
		Unassigned = 0,
		Empty = 1,
		IslandsTiny = 10,
		IslandsMediumSpaced = 11,
		IslandTinyInNowhere = 12,
		IslandTinyTinyInNowhere = 13,
		IslandsMedium = 20,
		IslandCheese = 30,
		IslandGiant = 31,
		WaterBassin = 32,
		BossFlat = 50,
		BossHole = 51,
		LivingRock = 52
	}

	private const int BlockSize = 32;

	/// <summary>
	/// Zone-grid size, i.e. the world size divided by BlockSize with the remainder dropped; set at
	/// the start of GenerateZones.
	/// </summary>
	private int2 m_zonesGS;

	/// <summary>
	/// Candidate groups for random zones. SetZonesContent keeps drawing from this table until a
	/// group's m_tier equals the zone tier, so each tier from 0 to 5 must have at least one entry.
	/// </summary>
	private readonly CMineralGroup[] m_mineralGroups = new CMineralGroup[19]
	{
		new CMineralGroup(0, GSurfaces.bgDirt, GItems.dirt, GItems.rock, GItems.iron, GItems.iron, GItems.coal),
		new CMineralGroup(1, GSurfaces.bgDirt, GItems.dirt, GItems.rock, GItems.iron, GItems.coal, GItems.copper),
		new CMineralGroup(1, GSurfaces.bgDirt, GItems.dirtRed, GItems.rock, GItems.iron, GItems.coal, GItems.copper),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirt, GItems.rock, GItems.iron, GItems.coal, GItems.gold),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirt, GItems.rock, GItems.iron, GItems.copper, GItems.gold),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirt, GItems.rock, GItems.aluminium, GItems.coal, GItems.gold),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirt, GItems.rock, GItems.aluminium, GItems.copper, GItems.gold),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirtBlack, GItems.dirtBlack, GItems.aluminium, GItems.copper, GItems.gold),
		new CMineralGroup(2, GSurfaces.bgRock, GItems.dirtSky, GItems.rockFlying, GItems.rockGaz, GItems.rockGaz, GItems.rockGaz),
		new CMineralGroup(3, GSurfaces.bgGranit, GItems.silt, GItems.granit, GItems.titanium, GItems.sulfur, GItems.uranium),
		new CMineralGroup(3, GSurfaces.bgCrystal, GItems.crystal, GItems.crystal, GItems.crystalLight, GItems.crystalLight, GItems.crystalBlack),
		new CMineralGroup(3, GSurfaces.bgRock, GItems.dirtSky, GItems.rockFlying, GItems.rockGaz, GItems.rockGaz, GItems.rockGaz),
		new CMineralGroup(4, GSurfaces.bgGranit, GItems.dirt, GItems.granit, GItems.titanium, GItems.sulfur, GItems.uranium),
		new CMineralGroup(4, GSurfaces.bgGranit, GItems.dirt, GItems.granit, GItems.titanium, GItems.lightonium, GItems.thorium),
		new CMineralGroup(4, GSurfaces.bgLava, GItems.lavaOld, GItems.lavaOld, GItems.lava, GItems.lava, GItems.lava),
		new CMineralGroup(5, GSurfaces.bgGranit, GItems.granit, GItems.granit, GItems.titanium, GItems.sulfur, GItems.thorium),
		new CMineralGroup(5, GSurfaces.bgGranit, GItems.granit, GItems.granit, GItems.titanium, GItems.lightonium, GItems.thorium),
		new CMineralGroup(5, GSurfaces.bgGranit, GItems.granit, GItems.granit, GItems.titanium, GItems.sulfur, GItems.sapphire),
		new CMineralGroup(5, GSurfaces.bgLava, GItems.lavaOld, GItems.lavaOld, GItems.lava, GItems.lava, GItems.diamonds)
	};

	/// <summary>
	/// Monster lists indexed directly by zone tier, so there must be one entry for every tier
	/// SetZonesContent can produce (0 to 5).
	/// </summary>
	private readonly CUnitMonster.CDesc[][] m_listMonsters = new CUnitMonster.CDesc[6][]
	{
		new CUnitMonster.CDesc[3] { GUnits.firefly, GUnits.hound, GUnits.fish },
		new CUnitMonster.CDesc[4] { GUnits.fireflyRed, GUnits.dweller, GUnits.fish, GUnits.bat },
		new CUnitMonster.CDesc[5] { GUnits.fireflyBlack, GUnits.houndBlack, GUnits.dwellerBlack, GUnits.batBlack, GUnits.fishBlack },
		new CUnitMonster.CDesc[5] { GUnits.antClose, GUnits.antDist, GUnits.shark, GUnits.fireflyExplosive, GUnits.fireflyBlack },
		new CUnitMonster.CDesc[3] { GUnits.particleGround, GUnits.particleBird, GUnits.lavaAnt },
		new CUnitMonster.CDesc[3] { GUnits.particleBird2, GUnits.lavaBat, GUnits.balrogMini }
	};

	/// <summary>
	/// Forced zones come first in this list, then random zones in creation order; GetMonstersList
	/// and SetBossZoneRandom both take the first match in this order.
	/// </summary>
	private List<Zone> m_zones = new List<Zone>();

	/// <summary>
	/// Returned by GetMonstersList for positions that fall outside every zone.
	/// </summary>
	private CUnitMonster.CDesc[] m_monstersBase = new CUnitMonster.CDesc[2] { GUnits.hound, GUnits.firefly };

	public override void OnNewGame()
	{
		// The player spawns at a point chosen by SWorld, not directly at m_spawnPos.
		SUnits.SpawnUnit(GUnits.player, SWorld.GetBestValidSpawnPoint(false), SNetwork.GetMyPlayer().m_unitPlayerId);
		SpawnInitialDeadMonsters();
		CreateInitialPlayerItems(SNetwork.GetMyPlayer(), moreOxygenBottle: true);
	}

	public override void OnStartGame_FinalStep()
	{
		Debug.Log(SDebug.Tabs + "- SkyWorld: generate zones...");
		GenerateZones(initSpawnPos: false);
	}

	public override void OnLoadData(int build)
	{
		// Saves whose build is below 688 get AddDiamonds run once on load.
		if (build < 688)
		{
			Debug.LogWarning(SDebug.Tabs + "- Old SkyWorld save: add diamonds");
			AddDiamonds();
		}
	}

	public override void GenerateGround()
	{
		Debug.Log(SDebug.Tabs + "- Generate SkyWorld world from seed=" + SOutgame.Params.m_seed);
		Debug.Log(SDebug.Tabs + "- SkyWorld: generate zones...");
		// Order matters: zones must exist before FillZones writes cells, and the spawn and ship
		// positions can only be moved onto ground after the cells are filled.
		GenerateZones(initSpawnPos: true);
		Debug.Log(SDebug.Tabs + "- SkyWorld: create blocks...");
		FillZones();
		Debug.Log(SDebug.Tabs + "- SkyWorld: SpawnPos=" + SOutgame.Params.m_spawnPos + " / " + SOutgame.Params.m_shipPos);
		// GenerateZones put the spawn at the bottom of the column above T1; this moves it to the
		// first standing spot found below.
		SOutgame.Params.m_spawnPos = GetFirstFreeSpotBelow(SOutgame.Params.m_spawnPos, isCheckForShip: false);
		// The ship search starts 7 cells right and 3 up from the adjusted spawn, and the result is
		// raised one cell so the ship sits on top of the ground it found.
		SOutgame.Params.m_shipPos = GetFirstFreeSpotBelow(SOutgame.Params.m_spawnPos + new int2(7, 3), isCheckForShip: true) + int2.up;
		Debug.Log(SDebug.Tabs + "- SkyWorld: SpawnPos=" + SOutgame.Params.m_spawnPos + " / " + SOutgame.Params.m_shipPos);
	}

	public override float GetGenerationWater_DtDuration()
	{
		return 4f;
	}

	public override CUnitMonster.CDesc[] GetMonstersList(Vector2 pos)
	{
		// The first zone in list order whose cell rectangle contains pos decides the monsters;
		// zones are built not to overlap, so at most one should match.
		for (int i = 0; i < m_zones.Count; i++)
		{
			if (m_zones[i].GetCellsCoords().Contains(pos))
			{
				return m_zones[i].m_monsters;
			}
		}
		return m_monstersBase;
	}

	/// <summary>
	/// Writes the cells of every zone according to its layout. Each branch first shapes solid
	/// terrain with islands or veins, then carves empty veins (null content), then adds ore with
	/// CreateVeins_Guaranteed. Layouts with no branch (Unassigned, Empty) leave their area
	/// unchanged. LivingRock is handled after the chain of ifs; every other layout skips it through
	/// the continue.
	/// </summary>
	private void FillZones()
	{
		// Reseeding here makes the fill depend only on the seed and the zone list, not on how many
		// draws zone generation used.
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		float generationOreDiv = SOutgame.Params.m_generationOreDiv;
		for (int i = 0; i < m_zones.Count; i++)
		{
			Zone zone = m_zones[i];
			// Ore budget for this zone: weighted block count times the world's ore setting. For a
			// 3×2 IslandsMedium zone with an ore setting of 1, f is 6, so the three vein calls get
			// 48, 18 and 1.8.
			float f = zone.GetNbBlocks_OreBalanced() * generationOreDiv;
			RectInt cellsCoords = zone.GetCellsCoords();
			if (zone.m_layout == Layout.IslandsTiny)
			{
				CreateZoneIslands(cellsCoords, new int2(16, 12), new RectInt(5, 4, 5, 3), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.IslandTinyInNowhere)
			{
				// A single island placed at random at least 10 cells inside the zone, 7 to 8 times
				// the ore setting wide (float range, truncated) and 4 or 5 cells tall, made of one
				// ore type picked with even odds.
				CreateZoneIsland(new RectInt(UnityEngine.Random.Range(cellsCoords.x + 10, cellsCoords.xMax - 7 - 10), UnityEngine.Random.Range(cellsCoords.y + 10, cellsCoords.yMax - 5 - 10), (int)UnityEngine.Random.Range(7f * generationOreDiv, 9f * generationOreDiv), UnityEngine.Random.Range(4, 6)), zone.m_minerals.m_surfaceBg, (UnityEngine.Random.value < 0.5) ? zone.m_minerals.m_ore1 : zone.m_minerals.m_ore2);
			}
			if (zone.m_layout == Layout.IslandTinyTinyInNowhere)
			{
				// Same as above but smaller (5 to 6 times the ore setting wide, always 3 cells
				// tall) and made only of the rare ore.
				CreateZoneIsland(new RectInt(UnityEngine.Random.Range(cellsCoords.x + 10, cellsCoords.xMax - 7 - 10), UnityEngine.Random.Range(cellsCoords.y + 10, cellsCoords.yMax - 5 - 10), (int)UnityEngine.Random.Range(5f * generationOreDiv, 6f * generationOreDiv), UnityEngine.Random.Range(3, 4)), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_oreRare);
			}
			if (zone.m_layout == Layout.IslandsMediumSpaced)
			{
				CreateZoneIslands(cellsCoords, new int2(64, 48), new RectInt(25, 20, 20, 15), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				CreateVeins(null, cellsCoords, 20, 100f, 1.3f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.IslandsMedium)
			{
				CreateZoneIslands(cellsCoords, new int2(32, 24), new RectInt(15, 10, 10, 8), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.IslandCheese)
			{
				// The cheese body is made of rock veins over a rectangle 8 cells narrower on each
				// side and 10 cells taller above and below than the zone, so the mass can spill
				// past its top and bottom edges.
				CreateVeins(zone.m_minerals.m_rock, new RectInt(cellsCoords.x + 8, cellsCoords.y - 10, cellsCoords.width - 16, cellsCoords.height + 20), 20, 25f, 18f, CItem.None, zone.m_minerals.m_surfaceBg);
				// Turns the rock just under open air into dirt, so the top surface of the solid
				// mass reads as a soil layer.
				ReplaceUpperLine(cellsCoords, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				CreateVeins(null, cellsCoords, 30, 100f, 1.3f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.IslandGiant)
			{
				// With the period equal to the zone size only one island is placed, sized from 10
				// down to 4 cells short of the zone on each axis.
				CreateZoneIslands(cellsCoords, cellsCoords.size, new RectInt(cellsCoords.width - 10, cellsCoords.height - 10, 7, 7), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				CreateVeins(null, cellsCoords, 30, 100f, 1.3f);
				CreateVeinsDown(null, cellsCoords, 70, 1.3f, 1.8f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.WaterBassin)
			{
				CreateZoneIslands(cellsCoords, cellsCoords.size, new RectInt(cellsCoords.width - 10, cellsCoords.height - 10, 7, 7), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_dirt);
				// Replaces rock with dirt veins inside the basin before the empty veins are cut.
				CreateVeins(zone.m_minerals.m_dirt, cellsCoords, 40, 100f, 5.3f, zone.m_minerals.m_rock);
				CreateVeins(null, cellsCoords, 30, 100f, 1.3f);
				CreateVeins(null, cellsCoords, 30, 50f, 5.3f);
				CreateVeinsDown(null, cellsCoords, 70, 1.3f, 1.8f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.BossFlat)
			{
				// A solid rock slab filling the lower half of the zone; the veins below are cut
				// only in its lowest 30%.
				CreateZoneIsland(new RectInt(cellsCoords.x, cellsCoords.y, cellsCoords.width, cellsCoords.height / 2), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_rock);
				CreateVeins(null, new RectInt(cellsCoords.x, cellsCoords.y, cellsCoords.width, (int)(cellsCoords.height * 0.3f)), 30, 100f, 1.3f);
				CreateVeinsDown(null, new RectInt(cellsCoords.x, cellsCoords.y, cellsCoords.width, (int)(cellsCoords.height * 0.3f)), 70, 1.3f, 1.8f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
			}
			if (zone.m_layout == Layout.BossHole)
			{
				// The whole zone becomes rock first; CreateHalfCircleEmpty then clears the space
				// above a wavy floor around the centre and refills it with rock below that floor.
				CreateZoneIsland(new RectInt(cellsCoords.x, cellsCoords.y, cellsCoords.width, cellsCoords.height), zone.m_minerals.m_surfaceBg, zone.m_minerals.m_rock, zone.m_minerals.m_rock);
				CreateVeins(null, cellsCoords, 30, 100f, 1.3f);
				CreateVeinsDown(null, cellsCoords, 70, 1.3f, 1.8f);
				CreateVeins_Guaranteed(8f * f, zone.m_minerals.m_ore1, cellsCoords, (int)(26f * generationOreDiv), 20f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(3f * f, zone.m_minerals.m_ore2, cellsCoords, (int)(40f * generationOreDiv), 12f, 2f, zone.m_minerals.m_rock);
				CreateVeins_Guaranteed(0.3f * f, zone.m_minerals.m_oreRare, cellsCoords, (int)(40f * generationOreDiv), 2f, 1.5f, zone.m_minerals.m_rock);
				CreateHalfCircleEmpty(new RectInt(new int2(cellsCoords.center), 50, 50), zone.m_minerals.m_rock);
			}
			if (zone.m_layout != Layout.LivingRock)
			{
				continue;
			}
			// Noise is indexed with absolute cell coordinates (noise[j], noise[k]) to wobble the
			// ellipse edge.
			int[] noise = GenerateHeightLine(0, 5, 0.3f, 0.5f, y_specified: false);
			Vector2 center = cellsCoords.center;
			int2 size = cellsCoords.size;
			for (int j = cellsCoords.x; j < cellsCoords.xMax; j++)
			{
				for (int k = cellsCoords.y; k < cellsCoords.yMax; k++)
				{
					// Ellipse test whose vertical axis is squeezed by the integer 2*width/height.
					// For a 64×32 zone the factor is 4, so the rock reaches about 32 cells left
					// and right of the centre but only about 8 up and down, before noise.
					if (Mathf.Pow(Mathf.Abs(j - center.x) + noise[j], 2f) + Mathf.Pow((Mathf.Abs(k - center.y) + noise[k]) * (2 * size.x / size.y), 2f) < 0.25f * size.x * size.x)
					{
						// Every cell whose x and y are both multiples of 8 gets the defence
						// variant; the rest get plain organic rock.
						SWorld.Grid[j, k].m_contentId = ((j % 8 == 0 && k % 8 == 0) ? GItems.organicRockDefenseLead.m_id : GItems.organicRock.m_id);
						SWorld.Grid[j, k].SetBgSurface(GSurfaces.bgOrganic);
						SWorld.Grid[j, k].SetCustomData(UnityEngine.Random.Range(0, 3));
						// Only cells within 1.2 cells of the exact centre become the heart,
						// usually just a few cells.
						if ((new Vector2(j, k) - center).magnitude < 1.2f)
						{
							SWorld.Grid[j, k].m_contentId = GItems.organicRockHeart.m_id;
						}
					}
				}
			}
		}
		// A second pass after every zone is filled, so these edits see the final grid. Dirt along
		// the basin bottom turns to rock first, then empty cells near the bottom that still have a
		// background get rock, closing the basin floor.
		for (int l = 0; l < m_zones.Count; l++)
		{
			Zone zone = m_zones[l];
			RectInt cellsCoords = zone.GetCellsCoords();
			if (zone.m_layout == Layout.WaterBassin)
			{
				ReplaceBottomLine(cellsCoords, zone.m_minerals.m_dirt, zone.m_minerals.m_rock);
				ReplaceBottomLine(cellsCoords, null, zone.m_minerals.m_rock);
			}
		}
		AddDiamonds();
	}

	/// <summary>
	/// Places diamonds in old lava that borders open space. x is drawn from 10 up to 21 cells
	/// before the right edge; the upper bound for y starts at 100 and rises by one row every 30
	/// tries, up to 21 rows below the top. After a million tries any non-empty cell is accepted. A
	/// cell counts as next to open space if any cell two steps away along an axis is empty. The
	/// post-increment check stops on the 22nd placement, and the same cell can be picked more than
	/// once.
	/// </summary>
	private void AddDiamonds()
	{
		int nbPlaced = 0;
		int nbTries = 0;
		while (true)
		{
			int x = UnityEngine.Random.Range(10, SWorld.Gs.x - 20);
			int y = UnityEngine.Random.Range(10, Mathf.Min(100 + nbTries / 30, SWorld.Gs.y - 20));
			if ((GetContent(x, y) == GItems.lavaOld || (nbTries > 1000000 && GetContent(x, y) != null)) && (GetContent(x + 2, y) == null || GetContent(x - 2, y) == null || GetContent(x, y + 2) == null || GetContent(x, y - 2) == null))
			{
				SWorld.Grid[x, y].m_contentId = GItems.diamonds.m_id;
				if (nbPlaced++ > 20)
				{
					break;
				}
			}
			nbTries++;
		}
	}

	/// <summary>
	/// Searches a V-shaped fan below p0 for the first valid spot. Row i goes from 0 down to -199;
	/// each j from -300 to 299 gives an x offset of j/3 (truncated) and a y of i+|j|, and only
	/// points no higher than p0 count. At i=-10, j from -10 to 10 covers y from p0.y-10 to p0.y
	/// with x within ±3. A player spot needs a non-passable cell below and two passable cells at
	/// and above it. A ship spot needs background under it and under both neighbours, and none at
	/// or above it. Returns p0 unchanged if nothing fits.
	/// </summary>
	private int2 GetFirstFreeSpotBelow(int2 p0, bool isCheckForShip)
	{
		for (int i = 0; i > -200; i--)
		{
			for (int j = -300; j < 300; j++)
			{
				int2 p = p0 + new int2((int)(j / 3f), i + Mathf.Abs(j));
				if (p.y <= p0.y && ((!isCheckForShip && !SWorld.Grid[p.x, p.y - 1].IsPassable() && SWorld.Grid[p.x, p.y].IsPassable() && SWorld.Grid[p.x, p.y + 1].IsPassable()) || (isCheckForShip && SWorld.Grid[p.x, p.y - 1].HasBgSurface() && !SWorld.Grid[p.x, p.y].HasBgSurface() && !SWorld.Grid[p.x, p.y + 1].HasBgSurface() && SWorld.Grid[p.x - 1, p.y - 1].HasBgSurface() && SWorld.Grid[p.x + 1, p.y - 1].HasBgSurface())))
				{
					return p;
				}
			}
		}
		return p0;
	}

	/// <summary>
	/// Tiles the zone into period-sized slots and puts one island in each slot whose centre lies
	/// inside a rounded diamond (|dx|³+|dy|³ ≤ 1 in half-zone units), which leaves the corners
	/// empty. Island size is drawn from the min/max rect with exclusive upper bounds: IslandsTiny's
	/// (5,4,5,3) gives 5 to 9 wide and 4 to 6 tall. The position jitters by up to spacingVariation
	/// cells on each side, so neighbouring islands can overlap or touch.
	/// </summary>
	private void CreateZoneIslands(RectInt rZone, int2 periodIsland, RectInt sizeIslandMinMax, CSurfaceBg bgSurface, CItemCell bottomMineral, CItemCell topMineral = null, int spacingVariation = 5)
	{
		for (int i = rZone.y; i < rZone.yMax; i += periodIsland.y)
		{
			for (int j = rZone.x; j < rZone.xMax; j += periodIsland.x)
			{
				if (!(Mathf.Abs(Mathf.Pow((j + periodIsland.x / 2f - rZone.center.x + 1f) / (rZone.width / 2f), 3f)) + Mathf.Abs(Mathf.Pow((i + periodIsland.y / 2f - rZone.center.y + 1f) / (rZone.height / 2f), 3f)) > 1f))
				{
					int2 size = new int2(UnityEngine.Random.Range(sizeIslandMinMax.x, sizeIslandMinMax.xMax), UnityEngine.Random.Range(sizeIslandMinMax.y, sizeIslandMinMax.yMax));
					CreateZoneIsland(new RectInt(j + UnityEngine.Random.Range(-spacingVariation, periodIsland.x - size.x + spacingVariation), i + UnityEngine.Random.Range(-spacingVariation, periodIsland.y - size.y + spacingVariation), size.x, size.y), bgSurface, bottomMineral, topMineral);
				}
			}
		}
	}

	/// <summary>
	/// Draws one floating island column by column. A base line is drawn between heights on the left
	/// and right edges, each 70 to 95% of the way up the rect. factorBulb, sqrt(4x(1-x)), is 0 at
	/// both ends and 1 in the middle, so the island thins to nothing at its edges. up reaches
	/// toward r.yMax and down goes below the base (r.y-baseY is at most 0), each wobbled by cosines
	/// whose phase depends on r.y. Cells at or below split, about 0.3 of the depth below the base,
	/// get the bottom mineral, and the upper part gets the top mineral when one is given.
	/// </summary>
	private void CreateZoneIsland(RectInt r, CSurfaceBg bgSurface, CItemCell bottomMineral, CItemCell topMineral = null)
	{
		int yLeft = r.y + (int)(UnityEngine.Random.Range(0.7f, 0.95f) * r.height - 1f);
		int yRight = r.y + (int)(UnityEngine.Random.Range(0.7f, 0.95f) * r.height - 1f);
		for (int i = r.x; i < r.xMax; i++)
		{
			float relx = (i - r.x) / (float)r.width;
			int baseY = yLeft + (int)((yRight - yLeft) * relx);
			float factorBulb = Mathf.Sqrt(4f * relx * (1f - relx));
			int up = (int)((r.yMax - baseY) * (0.8f + 0.2f * Mathf.Cos(5f * relx + 7 * r.y)) * factorBulb);
			int split = (int)((r.y - baseY) * 0.3f * (1f + 0.2f * Mathf.Cos(5f * relx + 7 * r.y)) * factorBulb);
			int down = (int)((r.y - baseY) * (0.8f + 0.2f * Mathf.Cos(10f * relx + 3 * r.y)) * factorBulb);
			for (int j = down; j <= up; j++)
			{
				int2 p = new int2(i, baseY + j);
				// Cells outside GridRectM2 are skipped, so islands near the world edge are clipped
				// instead of written out of range.
				if (SWorld.GridRectM2.Contains(new Vector2(p.x, p.y)))
				{
					SWorld.Grid[p.x, p.y].m_contentId = ((j <= split || topMineral == null) ? bottomMineral.m_id : topMineral.m_id);
					SWorld.Grid[p.x, p.y].SetBgSurface(bgSurface);
				}
			}
		}
		// Veins over the whole rect add texture using the same minerals.
		CreateVeins(bottomMineral, r, 20, 30f, 8f, topMineral);
	}

	/// <summary>
	/// Replaces itemToReplace with itemNew where open air (null content) lies 1 or 2 cells above.
	/// The depth grows to 3 where cos(1+x/10) &gt; -0.3 and to 4 where it is &gt; 0.3, so the layer
	/// thickens and thins in a wave roughly 63 cells long along x.
	/// </summary>
	private void ReplaceUpperLine(RectInt r, CItem itemToReplace, CItem itemNew)
	{
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				if (GetContent(i, j) == itemToReplace && (GetContent(i, j + 1) == null || GetContent(i, j + 2) == null || (GetContent(i, j + 3) == null && Mathf.Cos(1f + i / 10f) > -0.3f) || (GetContent(i, j + 4) == null && Mathf.Cos(1f + i / 10f) > 0.3f)))
				{
					SWorld.Grid[i, j].m_contentId = itemNew.m_id;
				}
			}
		}
	}

	/// <summary>
	/// Bottom-edge counterpart of ReplaceUpperLine that checks background instead of content. It
	/// affects only cells with a background, replacing them when a cell without background lies 1
	/// to 3 below, or 4 or 5 below where the same cosine wave allows. Passing null as itemToReplace
	/// targets empty cells that still have background.
	/// </summary>
	private void ReplaceBottomLine(RectInt r, CItem itemToReplace, CItem itemNew)
	{
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				if (GetContent(i, j) == itemToReplace && SWorld.Grid[i, j].HasBgSurface() && (!SWorld.Grid[i, j - 1].HasBgSurface() || !SWorld.Grid[i, j - 2].HasBgSurface() || !SWorld.Grid[i, j - 3].HasBgSurface() || (!SWorld.Grid[i, j - 4].HasBgSurface() && Mathf.Cos(1f + i / 10f) > -0.3f) || (!SWorld.Grid[i, j - 5].HasBgSurface() && Mathf.Cos(1f + i / 10f) > 0.3f)))
				{
					SWorld.Grid[i, j].m_contentId = itemNew.m_id;
				}
			}
		}
	}

	/// <summary>
	/// Inside the ellipse fitted to r, only cells with a background are touched. Those above a
	/// slightly wavy line through the centre row become empty (content 0) and those below become
	/// rock, leaving a bowl-shaped cavity.
	/// </summary>
	private void CreateHalfCircleEmpty(RectInt r, CItem rock)
	{
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				if (SWorld.Grid[i, j].HasBgSurface() && Mathf.Pow((i - r.center.x) / (r.width / 2f), 2f) + Mathf.Pow((j - r.center.y) / (r.height / 2f), 2f) < 1f)
				{
					if (j > r.center.y - Mathf.Cos(i / 2f) / 3f + Mathf.Cos(i / 5f) / 3f)
					{
						SWorld.Grid[i, j].m_contentId = 0;
					}
					else
					{
						SWorld.Grid[i, j].m_contentId = rock.m_id;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds m_zones in zone-block units. First comes a fixed chain of forced zones: T1 (tier 0)
	/// around 60 to 70% up the world, a one-block rain band higher up, a 2-block-wide column
	/// joining them, then T2, T3, T3b and Boss3 stacked downward, each placed near the previous
	/// one's x and clamped one block from the sides. Then up to 200 random zones are grown into the
	/// gaps, and SetZonesContent fills in what is still unset.
	/// </summary>
	private void GenerateZones(bool initSpawnPos)
	{
		m_zonesGS = new int2(SWorld.Gs.x / BlockSize, SWorld.Gs.y / BlockSize);
		m_zones.Clear();
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		RectInt rectT1 = new RectInt
		{
			width = UnityEngine.Random.Range(3, 6),
			height = UnityEngine.Random.Range(2, 4)
		};
		// Int Random.Range excludes its max, so T1 is 3 to 5 blocks wide and 2 to 3 tall, and its
		// right edge stays left of 80% of the grid width.
		rectT1.x = UnityEngine.Random.Range((int)(0.2f * m_zonesGS.x), (int)(0.8f * m_zonesGS.x) - rectT1.width);
		rectT1.y = UnityEngine.Random.Range((int)(0.6f * m_zonesGS.y), (int)(0.7f * m_zonesGS.y) - rectT1.height);
		Zone zoneT1 = CreateZoneForced(rectT1, 0, "T1");
		Layout[] layoutsStart = new Layout[3]
		{
			Layout.IslandsMedium,
			Layout.IslandCheese,
			Layout.IslandGiant
		};
		zoneT1.m_layout = SMisc.GetRandomInList(layoutsStart);
		// A random block row from just above T1 up to the top row, converted to the cell in the
		// middle of that block (+0.5 then ×32).
		SOutgame.Params.m_rainY = (int)((UnityEngine.Random.Range(zoneT1.m_r.yMax + 1, m_zonesGS.y) + 0.5f) * BlockSize);
		Debug.Log(SDebug.Tabs + "- Set Rain altitude at " + SOutgame.Params.m_rainY);
		Zone zoneRain = CreateZoneForced(new RectInt(0, SOutgame.Params.m_rainY / BlockSize, m_zonesGS.x, 1), 3, "rain");
		zoneRain.m_layout = Layout.Empty;
		Vector2 center = rectT1.center;
		// The column runs from the top of T1 up to the rain band, so random zones cannot fill the
		// space directly above the start.
		Zone zoneAboveT1 = CreateZoneForced(new RectInt((int)center.x, rectT1.yMax, 2, zoneRain.m_r.y - rectT1.yMax), 0, "aboveT1");
		if (initSpawnPos)
		{
			// The spawn is the bottom-centre cell of that column, i.e. just above T1;
			// GenerateGround later moves it down onto ground.
			SOutgame.Params.m_spawnPos = new int2((int)zoneAboveT1.GetCellsCoords().center.x, zoneAboveT1.GetCellsCoords().y);
			SOutgame.Params.m_shipPos = int2.negative;
		}
		RectInt rectT2 = new RectInt
		{
			width = UnityEngine.Random.Range(3, 6),
			height = UnityEngine.Random.Range(1, 3)
		};
		rectT2.x = Mathf.Clamp(UnityEngine.Random.Range(rectT1.x - rectT2.width, rectT1.xMax + 1), 1, m_zonesGS.x - 1 - rectT2.width);
		// Each forced zone below is placed directly under the previous one. The gap is 0 or 1
		// block for T3 and Boss3 and always 0 for T3b, since Range(0,1) only returns 0.
		rectT2.y = rectT1.y - rectT2.height;
		Zone zoneT2 = CreateZoneForced(rectT2, 1, "T2");
		zoneT2.m_layout = SMisc.GetRandomInList(layoutsStart);
		zoneT2.m_minerals = new CMineralGroup(1, GSurfaces.bgDirt, GItems.dirtRed, GItems.rock, GItems.iron, GItems.coal, GItems.copper);
		RectInt rectT3 = new RectInt
		{
			width = UnityEngine.Random.Range(2, 4),
			height = UnityEngine.Random.Range(1, 3)
		};
		rectT3.x = Mathf.Clamp(UnityEngine.Random.Range(rectT2.x - rectT3.width, rectT2.xMax + 1), 1, m_zonesGS.x - 1 - rectT3.width);
		rectT3.y = rectT2.y - rectT3.height - UnityEngine.Random.Range(0, 2);
		Zone zoneT3 = CreateZoneForced(rectT3, 2, "T3");
		zoneT3.m_layout = Layout.WaterBassin;
		zoneT3.m_minerals = new CMineralGroup(2, GSurfaces.bgRock, GItems.dirtSky, GItems.rockFlying, GItems.rockGaz, GItems.rockGaz, GItems.rockGaz);
		RectInt rectT3b = new RectInt
		{
			width = UnityEngine.Random.Range(3, 5),
			height = UnityEngine.Random.Range(2, 3)
		};
		rectT3b.x = Mathf.Clamp(UnityEngine.Random.Range(rectT3.x - rectT3b.width, rectT3.xMax + 1), 1, m_zonesGS.x - 1 - rectT3b.width);
		rectT3b.y = rectT3.y - rectT3b.height - UnityEngine.Random.Range(0, 1);
		Zone zoneT3b = CreateZoneForced(rectT3b, 2, "T3b");
		zoneT3b.m_layout = Layout.IslandGiant;
		zoneT3b.m_minerals = new CMineralGroup(2, GSurfaces.bgRock, GItems.dirtBlack, GItems.dirtBlack, GItems.aluminium, GItems.copper, GItems.gold);
		RectInt rectBoss3 = new RectInt
		{
			width = UnityEngine.Random.Range(4, 6),
			height = UnityEngine.Random.Range(3, 4)
		};
		rectBoss3.x = Mathf.Clamp(UnityEngine.Random.Range(rectT3b.x - rectT3b.width, rectT3b.xMax + 1), 1, m_zonesGS.x - 1 - rectBoss3.width);
		rectBoss3.y = rectT3b.y - rectBoss3.height - UnityEngine.Random.Range(0, 2);
		Zone zoneBoss3 = CreateZoneForced(rectBoss3, 3, "Boss3");
		Layout[] layoutsBoss3 = new Layout[2]
		{
			Layout.IslandsMediumSpaced,
			Layout.IslandsTiny
		};
		zoneBoss3.m_layout = SMisc.GetRandomInList(layoutsBoss3);
		// Boss zone rects are given in block units around the zone centre; ChangeBossZones scales
		// them to cells.
		ChangeBossZones(GUnits.bossFirefly, rectBoss3.center, new Vector2(0.5f, 0.3f), new Vector2(1.5f, 1f), (Vector2)rectBoss3.size);
		// Reseeding makes the random-zone draws start from the same state whatever the forced
		// zones consumed.
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		for (int i = 0; i < 200; i++)
		{
			Zone zone = CreateZone();
			if (zone != null)
			{
				zone.m_tmpId = i.ToString();
				// Early zones get more growth steps (15 for the first, down to 5 from the tenth
				// on), so the first zones created tend to be the biggest. Growth stops at the
				// first failed ExpandZone.
				int nbExpands = Mathf.Max(15 - i, 5);
				for (int j = 0; j < nbExpands && ExpandZone(zone); j++)
				{
				}
			}
		}
		SetZonesContent(new int2((int)zoneAboveT1.GetCellsCoords().center.x, zoneAboveT1.GetCellsCoords().y));
	}

	/// <summary>
	/// Assigns layout, tier, boss, minerals and monsters in that order; tiers must exist before
	/// bosses, minerals and monsters can be chosen, since all three are picked by tier.
	/// </summary>
	private void SetZonesContent(int2 startPos)
	{
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		for (int i = 0; i < m_zones.Count; i++)
		{
			if (m_zones[i].m_layout != Layout.Unassigned)
			{
				continue;
			}
			// Redraws from all enum values except index 0 until the layout fits: never a boss or
			// LivingRock value, and area limits on the rest. Zones over 25 blocks can only be
			// IslandCheese, IslandGiant or WaterBassin, and zones over 30 only the last two. Small
			// zones may still draw Empty.
			while (m_zones[i].m_layout == Layout.Unassigned || m_zones[i].m_layout >= Layout.BossFlat || (m_zones[i].m_layout < Layout.IslandsMedium && m_zones[i].m_r.GetArea() > 25) || (m_zones[i].m_layout < Layout.IslandCheese && m_zones[i].m_r.GetArea() > 25) || (m_zones[i].m_layout == Layout.IslandCheese && m_zones[i].m_r.GetArea() > 30))
			{
				Array values = Enum.GetValues(typeof(Layout));
				m_zones[i].m_layout = (Layout)(int)values.GetValue(UnityEngine.Random.Range(1, values.Length));
			}
		}
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		List<KeyValuePair<float, Zone>> zonesByDist = new List<KeyValuePair<float, Zone>>();
		float weightTotal = 0f;
		for (int j = 0; j < m_zones.Count; j++)
		{
			// Distance is from the start position to each zone's centre in cells. Zone blocks are
			// used only as weights.
			zonesByDist.Add(new KeyValuePair<float, Zone>((m_zones[j].GetCellsCoords().center - (Vector2)startPos).magnitude, m_zones[j]));
			weightTotal += m_zones[j].GetNbBlocks_OreBalanced();
		}
		zonesByDist.Sort((KeyValuePair<float, Zone> x, KeyValuePair<float, Zone> y) => x.Key.CompareTo(y.Key));
		float weightBefore = 0f;
		for (int k = 0; k < zonesByDist.Count; k++)
		{
			Zone zone = zonesByDist[k].Value;
			if (zone.m_tier < 0)
			{
				// Tier is the share of ore weight in zones already passed, in tenths, plus 1,
				// halved with integer division: shares 0, 0.1, 0.3, 0.5, 0.7 and 0.9 give tiers 0
				// to 5. Zones with zero weight (Empty) do not move the share, and forced zones add
				// to the total but not to weightBefore.
				zone.m_tier = (int)(10f * weightBefore / weightTotal + 1f) / 2;
				weightBefore += zone.GetNbBlocks_OreBalanced();
			}
		}
		// Boss zones are taken from the first matching zones in list order, and each one excludes
		// zones already given a boss layout.
		SetBossZoneRandom(GUnits.bossMadCrab, 2);
		SetBossZoneRandom(GUnits.bossDweller, 2);
		SetBossZoneRandom(GUnits.bossBalrog, 4, 5);
		SetBossZoneRandom(GUnits.bossBalrog2, 4, 5);
		SetBossZoneRandom(null, 4, 5, isLivingRock: true);
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		for (int l = 0; l < m_zones.Count; l++)
		{
			if (m_zones[l].m_minerals != null)
			{
				continue;
			}
			int nbDraws = 0;
			// Draws random groups until one matches the zone tier. After 10000 failed draws the
			// loop gives up and keeps the last group drawn, whatever its tier.
			while (m_zones[l].m_minerals == null || m_zones[l].m_minerals.m_tier != m_zones[l].m_tier)
			{
				if (nbDraws++ > 10000)
				{
					break;
				}
				m_zones[l].m_minerals = m_mineralGroups[UnityEngine.Random.Range(0, m_mineralGroups.Length)];
			}
		}
		UnityEngine.Random.InitState((int)SOutgame.Params.m_seed);
		for (int m = 0; m < m_zones.Count; m++)
		{
			if (m_zones[m].m_monsters != null)
			{
				continue;
			}
			// Zones share the same array from m_listMonsters, not a copy.
			m_zones[m].m_monsters = m_listMonsters[m_zones[m].m_tier];
		}
		SSingleton<SDataSave>.Inst.LoadCustomBossesAreas();
	}

	/// <summary>
	/// Searches three times with looser area limits: first 8 blocks up to an upper bound (15, or 8
	/// for living rock), then 4 or more, then 2 or more. It only considers zones of the given tiers
	/// whose layout is still below BossFlat. Zones under 4 blocks always get BossFlat. Living rock
	/// changes the layout only and leaves boss areas alone, which is why it can pass a null boss.
	/// </summary>
	private void SetBossZoneRandom(CUnitBoss.CDesc boss, int tier, int tierBis = -1, bool isLivingRock = false)
	{
		Zone zone = m_zones.Find((Zone x) => (x.m_tier == tier || (tierBis != -1 && x.m_tier == tierBis)) && x.m_r.GetArea() >= 8 && x.m_r.GetArea() < ((!isLivingRock) ? 15 : 8) && x.m_layout < Layout.BossFlat);
		if (zone == null)
		{
			zone = m_zones.Find((Zone x) => (x.m_tier == tier || (tierBis != -1 && x.m_tier == tierBis)) && x.m_r.GetArea() >= 4 && x.m_layout < Layout.BossFlat);
		}
		if (zone == null)
		{
			zone = m_zones.Find((Zone x) => (x.m_tier == tier || (tierBis != -1 && x.m_tier == tierBis)) && x.m_r.GetArea() >= 2 && x.m_layout < Layout.BossFlat);
		}
		if (zone != null)
		{
			if (isLivingRock)
			{
				zone.m_layout = Layout.LivingRock;
			}
			else
			{
				if (zone.m_r.GetArea() < 4)
				{
					zone.m_layout = Layout.BossFlat;
				}
				else
				{
					zone.m_layout = SMisc.GetRandomInList(Layout.BossFlat, Layout.BossHole);
				}
				// Home is half a block square at the centre, detection is 2×2 blocks, and pursuit
				// covers the zone minus 0.1 block.
				ChangeBossZones(boss, zone.m_r.center, new Vector2(0.5f, 0.5f), new Vector2(2f, 2f), (Vector2)zone.m_r.size - Vector2.one * 0.1f);
			}
			Debug.Log(SDebug.Tabs + "- Set zone " + zone.GetCellsCoords() + " " + zone.m_layout + " for boss " + ((boss != null) ? boss.m_codeName : string.Empty));
		}
		else
		{
			Debug.LogError("- Boss '" + ((boss != null) ? boss.m_codeName : string.Empty) + "' zone could not be created");
		}
	}

	/// <summary>
	/// Converts block-unit centre and sizes to cell rects: center (10.5,20) with a home size of
	/// (0.5,0.5) gives a rect at (328,632) of 16×16 cells.
	/// </summary>
	private void ChangeBossZones(CUnitBoss.CDesc bossDesc, Vector2 center, Vector2 zoneHomeSize, Vector2 zoneDetectSize, Vector2 zonePursuitSize)
	{
		bossDesc.m_zoneHome = new Rect((center - zoneHomeSize / 2f) * BlockSize, zoneHomeSize * BlockSize);
		bossDesc.m_zoneDetect = new Rect((center - zoneDetectSize / 2f) * BlockSize, zoneDetectSize * BlockSize);
		bossDesc.m_zonePursuit = new Rect((center - zonePursuitSize / 2f) * BlockSize, zonePursuitSize * BlockSize);
	}

	/// <summary>
	/// Adds the zone without checking overlap or bounds, unlike CreateZone; forced zones are
	/// created first so random zones avoid them.
	/// </summary>
	private Zone CreateZoneForced(RectInt rect, int tier, string tmpId)
	{
		Zone zone = new Zone
		{
			m_r = rect,
			m_tier = tier,
			m_layout = Layout.Empty
		};
		m_zones.Add(zone);
		zone.m_tmpId = tmpId;
		Debug.Log(SDebug.Tabs + "- Zone " + zone.m_tmpId + " created forcefully: " + zone.GetCellsCoords() + " (" + zone.m_r + ")");
		return zone;
	}

	/// <summary>
	/// Scans every block except the border ring, starting at a random index and wrapping around,
	/// and adds the first free 1×1 zone. With a 20×10 grid there are 18×8=144 blocks, and index 40
	/// maps to block (5,3). Returns null when nothing is free.
	/// </summary>
	private Zone CreateZone()
	{
		int nbCells = (m_zonesGS.x - 2) * (m_zonesGS.y - 2);
		int start = UnityEngine.Random.Range(0, nbCells);
		for (int i = 0; i < nbCells; i++)
		{
			int index = (start + i) % nbCells;
			int2 pos = new int2(1 + index % (m_zonesGS.x - 2), 1 + index / (m_zonesGS.x - 2));
			Zone zone = new Zone
			{
				m_r = new RectInt(pos.x, pos.y, 1, 1)
			};
			if (IsZoneFree(zone))
			{
				m_zones.Add(zone);
				return zone;
			}
		}
		return null;
	}

	/// <summary>
	/// Tries to grow by one block. Direction 0 grows right, 1 up, 2 left and 3 down; the start is
	/// drawn from 0 to 2, so down is never tried first. Shapes taller than wide or wider than 3:1
	/// are rejected, so a 1×1 zone can only grow sideways. If no direction fits, the original rect
	/// is restored.
	/// </summary>
	private bool ExpandZone(Zone z)
	{
		int dirStart = UnityEngine.Random.Range(0, 3);
		RectInt r = z.m_r;
		for (int i = 0; i < 4; i++)
		{
			int dir = (dirStart + i) % 4;
			z.m_r = new RectInt(r.x - ((dir == 2) ? 1 : 0), r.y - ((dir == 3) ? 1 : 0), r.width + ((dir % 2 == 0) ? 1 : 0), r.height + ((dir % 2 == 1) ? 1 : 0));
			if (z.m_r.width > z.m_r.height * 3 || z.m_r.height > z.m_r.width)
			{
				continue;
			}
			if (IsZoneFree(z))
			{
				return true;
			}
		}
		z.m_r = r;
		return false;
	}

	/// <summary>
	/// Free means no overlap with any other zone and at least one block of margin on every side of
	/// the grid.
	/// </summary>
	private bool IsZoneFree(Zone z)
	{
		for (int i = 0; i < m_zones.Count; i++)
		{
			if (z != m_zones[i] && z.m_r.Overlaps(m_zones[i].m_r))
			{
				return false;
			}
		}
		if (z.m_r.x > 0 && z.m_r.y > 0 && z.m_r.xMax < m_zonesGS.x)
		{
			return z.m_r.yMax < m_zonesGS.y;
		}
		return false;
	}

	/// <summary>
	/// Draws the border of rCells, boldness cells thick, setting a rock background and the item (or
	/// empty when item is null). Unless full is set, only cells where (x+y)%16 is 12 or more are
	/// drawn, giving a dashed outline. Cells outside GridRectM2 are skipped.
	/// </summary>
	private void DrawSquare(RectInt rCells, CItem item, int boldness = 1, bool full = false)
	{
		for (int i = rCells.x; i < rCells.xMax; i++)
		{
			for (int j = rCells.y; j < rCells.yMax; j++)
			{
				if (!SWorld.GridRectM2.Contains(new Vector2(i, j)))
				{
					continue;
				}
				for (int k = 0; k < boldness; k++)
				{
					if (i == rCells.x + k || j == rCells.y + k || i == rCells.xMax - 1 - k || j == rCells.yMax - 1 - k)
					{
						if (!full && (i + j) % 16 < 12)
						{
							continue;
						}
						SWorld.Grid[i, j].SetBgSurface(GSurfaces.bgRock);
						SWorld.Grid[i, j].m_contentId = ((item != null) ? item.m_id : ((ushort)0));
					}
				}
			}
		}
	}
}
