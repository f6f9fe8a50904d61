/// <summary>
/// Generates the solo-mode world and sets up a new game on it. GenerateGround fills SWorld.Grid
/// with stacked layers from several height lines, then carves seas, a canyon, islands, skylands,
/// caves, a volcano and an organic rock blob directly into the grid; each later step overwrites
/// cells set by earlier ones, so call order decides the final terrain. GenerateGround also stores
/// m_surfaceLine and the spawn and ship positions in SOutgame.Params, which
/// OnPresimulationFinished, OnNewGame and the pickup helpers read afterwards. GetMonstersList maps
/// a position to a spawn table using height bands and x ranges.
/// </summary>
public class CModeSolo : CMode {
	/// <summary>
	/// Volcano center in grid cells. Static, so every instance shares it; CreateBaseLayers keeps
	/// sea water out within 40 columns of its x, and CreateVolcano builds around it.
	/// </summary>
	private static int2 m_mtCenter = new int2 (850, 680);

	/// <summary>
	/// Surface height for each column, indexed by x. It is null until GenerateGround runs, and
	/// CreateBaseLayers, CreateVolcano, CreateIslands and GetGroundPosRandom all index it.
	/// </summary>
	protected int[] m_surfaceLine;

	/// <summary>
	/// Heights are grid rows, and larger y is higher: CreateBaseLayers puts lava at the lowest rows
	/// and leaves cells above the surface line empty.
	/// </summary>
	private const int m_islandsYMax = 788;

	/// <summary>
	/// Each Top/Bottom pair is passed to GenerateHeightLine as (bottom, top) to bound one boundary
	/// line; some calls in GenerateGround repeat these values as literals.
	/// </summary>
	private const int m_surfaceTop = 737;

	private const int m_surfaceBottom = 716;

	private const int m_surfaceToDirtTop = 705;

	private const int m_surfaceToDirtBottom = 700;

	private const int m_dirtToRockTop = 585;

	private const int m_dirtToRockBottom = 580;

	private const int m_seaCeilingTop = 437;

	private const int m_seaCeilingBottom = 428;

	private const int m_seaSurface = 420;

	private const int m_seaFloorBoss = 418;

	private const int m_seaFloorTop = 390;

	private const int m_seaFloorBottom = 370;

	private const int m_granitToCrystalTop = 340;

	private const int m_granitToCrystalBottom = 330;

	private const int m_crystalToGranitTop = 280;

	private const int m_crystalToGranitBottom = 270;

	private const int m_skylandSurfaceTop = 980;

	private const int m_skylandSurfaceBottom = 978;

	private const int m_skylandFloorTop = 960;

	private const int m_skylandFloorBottom = 950;

	private const int m_moriaRoofTop = 120;

	private const int m_moriaRoofBottom = 105;

	private const int m_canyonLeft = 194;

	private const int m_canyonRight = 215;

	private const int m_mtRadius = 130;

	private const int m_mtCoreRadius = 30;

	private const int m_islandsLeft = 235;

	private const int m_islandsRight = 409;

	/// <summary>
	/// Spawn tables returned by reference from GetMonstersList, so every caller shares the same
	/// arrays.
	/// </summary>
	private CUnitMonster.CDesc[] volcanoBottomTop = new CUnitMonster.CDesc[] {
			GUnits.lavaAnt
		};

	private CUnitMonster.CDesc[] volcanoBottomBottom = new CUnitMonster.CDesc[] {
			GUnits.lavaBat
		};

	private CUnitMonster.CDesc[] bottomCavern = new CUnitMonster.CDesc[] {
			GUnits.balrogMini,
			GUnits.particleBird2
		};

	private CUnitMonster.CDesc[] particles2 = new CUnitMonster.CDesc[] {
			GUnits.particleBird,
			GUnits.particleGround
		};

	private CUnitMonster.CDesc[] crystalCaverns = new CUnitMonster.CDesc[] {
			GUnits.antClose,
			GUnits.antDist
		};

	private CUnitMonster.CDesc[] bottomOcean = new CUnitMonster.CDesc[] {
			GUnits.shark
		};

	private CUnitMonster.CDesc[] topOcean = new CUnitMonster.CDesc[] {
			GUnits.fishBlack,
			GUnits.batBlack
		};

	private CUnitMonster.CDesc[] chasmBottom = new CUnitMonster.CDesc[] {
			GUnits.batBlack
		};

	private CUnitMonster.CDesc[] rockLayer = new CUnitMonster.CDesc[] {
			GUnits.dwellerBlack,
			GUnits.houndBlack
		};

	private CUnitMonster.CDesc[] chasmTop = new CUnitMonster.CDesc[] {
			GUnits.bat
		};

	private CUnitMonster.CDesc[] volcanoCore = new CUnitMonster.CDesc[] {
			GUnits.dwellerBlack,
			GUnits.houndBlack
		};

	private CUnitMonster.CDesc[] dirtUnderground = new CUnitMonster.CDesc[] {
			GUnits.dweller,
			GUnits.hound
		};

	private CUnitMonster.CDesc[] volcanoSide = new CUnitMonster.CDesc[] {
			GUnits.fireflyRed
		};

	private CUnitMonster.CDesc[] surface = new CUnitMonster.CDesc[] {
			GUnits.firefly,
			GUnits.hound,
			GUnits.fish
		};

	private CUnitMonster.CDesc[] lowIslands = new CUnitMonster.CDesc[] {
			GUnits.fireflyRed
		};

	private CUnitMonster.CDesc[] upperIslands = new CUnitMonster.CDesc[] {
			GUnits.fireflyBlack
		};

	private CUnitMonster.CDesc[] skylands = new CUnitMonster.CDesc[] {
			GUnits.fireflyExplosive,
			GUnits.fireflyBlack
		};

	public override void OnMonsterHit (CUnitMonster m, CUnit attacker)
	{
		// Shows the message only for the first hit on a monster above tier 1 that is not a fish,
		// made by a player, defense or drone. The global flag then blocks the message for as long
		// as it stays set.
		if (m.UDesc.m_tier > 1 && m.UDesc != GUnits.fish && !GVars.m_monsterT2AlreadyHit && (attacker is CUnitPlayer || attacker is CUnitDefense || attacker is CUnitDrone)) {
			GVars.m_monsterT2AlreadyHit = true;
			SSingletonScreen<SScreenMessages>.Inst.AddMessage (SLoc.GetText ("MESSAGE_KILL_TIER2", false, null, null, null, null), SScreenMessages.MessageType.Red, UnityEngine.Vector2.up * 300f, 4f, 0.1f, 0.3f);
		}
	}

	public override RectInt GetOrganicRect ()
	{
		// Fixed rectangle that CreateOrganicRock reads for both its center and its size, so
		// changing it moves and resizes the blob.
		return new RectInt (new int2 (850, 975), 120, 60);
	}

	public override void OnPresimulationFinished ()
	{
		// Clears a 13-cell row starting at the spawn cell (x through x+12) and removes grass from
		// the row beneath it, leaving a flat, open strip.
		int2 spawnPos = SOutgame.Params.m_spawnPos;
		UnityEngine.Debug.Log (SDebug.Tabs + "- World generation: prepare crash site (" + spawnPos + ")");
		for (int i = spawnPos.x; i < spawnPos.x + 13; i++) {
			SSingleton<SWorld>.Inst.DestroyCell (new int2 (i, spawnPos.y), 0, false, null);
			SWorld.Grid [i, spawnPos.y - 1].SetGrass (false);
		}
	}

	public override void OnNewGame ()
	{
		// The player is spawned first because the ground pickups created below are positioned from
		// G.m_player.PosCenter.
		SUnits.SpawnUnit (GUnits.player, SWorld.GetBestValidSpawnPoint (false), SNetwork.GetMyPlayer ().m_unitPlayerId);
		this.SpawnInitialDeadMonsters ();
		this.CreateInitialPlayerItems (SNetwork.GetMyPlayer (), false);
		// 153 is the spread: scrap lands up to 153 columns to each side of the spawn.
		this.CreateInitialMetalScrapPickups (153f);
	}

	protected virtual void SpawnInitialDeadMonsters ()
	{
		// Spawns a hound 8 cells and a firefly 9 cells to the right of the spawn. Each one takes
		// damage equal to its full HP, credited to G.m_player, so it starts out dead.
		CUnit unit = SUnits.SpawnUnit (GUnits.hound, (UnityEngine.Vector2)SOutgame.Params.m_spawnPos + UnityEngine.Vector2.right * 8f, ushort.MaxValue);
		unit.Damage (unit.GetHp (), G.m_player, false, string.Empty);
		unit = SUnits.SpawnUnit (GUnits.firefly, (UnityEngine.Vector2)SOutgame.Params.m_spawnPos + UnityEngine.Vector2.right * 9f, ushort.MaxValue);
		unit.Damage (unit.GetHp (), G.m_player, false, string.Empty);
	}

	public override void CreateInitialPlayerItems (CPlayer player, bool addInInventory = true)
	{
		// Three cases: a post-game or cheated start gets the post-game kit, otherwise the starting
		// kit goes into the inventory or onto the ground. Difficulty 0 or below adds a flashlight
		// in both cases. Only the inventory branch adds metal scrap.
		if (GVars.m_postGame || SOutgame.Params.m_startCheated) {
			this.CreatePostGameItems (player);
		} else if (addInInventory) {
			UnityEngine.Debug.Log (SDebug.Tabs + "- Create initial items for player " + player.m_steamId + " (in inventory)");
			player.m_inventory.AddToInventory (GItems.gunRifle, 1, false, true);
			player.m_inventory.AddToInventory (GItems.miniaturizorMK1, 1, false, true);
			player.m_inventory.AddToInventory (GItems.autoBuilderMK1, 1, false, true);
			player.m_inventory.AddToInventory (GItems.metalScrap, 10, false, true);
			if (SOutgame.Params.m_difficulty <= 0) {
				player.m_inventory.AddToInventory (GItems.flashLight, 1, false, true);
			}
		} else {
			UnityEngine.Debug.Log (SDebug.Tabs + "- Create initial items for player " + player.m_steamId + " (on ground)");
			// Ground pickups are placed relative to G.m_player, not the player argument, at 4 to 6
			// cells to the right.
			SPickups.CreatePickup (GItems.gunRifle, 1f, G.m_player.PosCenter + 4f * UnityEngine.Vector2.right, false, null, null, false);
			SPickups.CreatePickup (GItems.miniaturizorMK1, 1f, G.m_player.PosCenter + 4.5f * UnityEngine.Vector2.right, false, null, null, false);
			SPickups.CreatePickup (GItems.autoBuilderMK1, 1f, G.m_player.PosCenter + 5.5f * UnityEngine.Vector2.right, false, null, null, false);
			if (SOutgame.Params.m_difficulty <= 0) {
				SPickups.CreatePickup (GItems.flashLight, 1f, G.m_player.PosCenter + 6f * UnityEngine.Vector2.right, false, null, null, false);
			}
		}
	}

	protected virtual void CreatePostGameItems (CPlayer player)
	{
		// The log prints only the id modulo 1000, and "x" when the player has no unit.
		UnityEngine.Debug.Log (string.Concat (new object[] {
						"- Create post game items for player ",
						player.m_steamId % 1000ul,
						" id=",
						player.m_unitPlayerId,
						"|",
						(player.m_unitPlayer != null) ? player.m_unitPlayer.Id.ToString () : "x",
						" postGame=",
						GVars.m_postGame,
						" startCheated=",
						SOutgame.Params.m_startCheated
				}));
		// Empties the inventory and the bar first, so the kit replaces any earlier items. The
		// number of bar slots cleared equals the length of SItems.GetMyBarItems().
		player.m_inventory.Items.Clear ();
		for (int i = 0; i < SItems.GetMyBarItems ().Length; i++) {
			player.m_inventory.BarItems [i] = null;
		}
		player.m_inventory.AddToInventory (GItems.gunUltimateParticlesGatling, 1, false, true);
		player.m_inventory.AddToInventory (GItems.gunUltimateGrenadeLauncher, 1, false, true);
		player.m_inventory.AddToInventory (GItems.miniaturizorUltimate, 1, false, true);
		player.m_inventory.AddToInventory (GItems.autoBuilderUltimate, 1, false, true);
		player.m_inventory.AddToInventory (GItems.ultimateJetpack, 1, false, true);
		// Extra items depend on G.m_version thresholds.
		if (G.m_version >= 1f) {
			player.m_inventory.AddToInventory (GItems.ultimateBrush, 1, false, true);
			player.m_inventory.AddToInventory (GItems.ultimateWaterPistol, 1, false, true);
			player.m_inventory.AddToInventory (GItems.ultimateLavaPistol, 1, false, true);
			player.m_inventory.AddToInventory (GItems.ultimateSpongePistol, 1, false, true);
			player.m_inventory.AddToInventory (GItems.ultimateTotoroGun, 1, false, true);
			player.m_inventory.AddToInventory (GItems.ultimateMonstersGun, 1, false, true);
		}
		player.m_inventory.AddToInventory (GItems.armorUltimate, 1, false, true);
		if (G.m_version >= 1.1) {
			player.m_inventory.AddToInventory (GItems.ultimateRebreather, 1, false, true);
		}
		player.m_inventory.AddToInventory (GItems.wallUltimate, 1000, false, true);
	}

	protected virtual void CreateInitialMetalScrapPickups (float dist = 153)
	{
		// Three fixed scrap pickups go next to the player. Then 33 land on the ground in
		// [spawn.x−dist, spawn.x−5] and 32 in [spawn.x+5, spawn.x+dist], each one cell above the
		// ground position. dist must keep x inside m_surfaceLine.
		SPickups.CreatePickup (GItems.metalScrap, 1f, G.m_player.PosCenter + 5f * UnityEngine.Vector2.right, false, null, null, false);
		SPickups.CreatePickup (GItems.metalScrap, 1f, G.m_player.PosCenter + 6f * UnityEngine.Vector2.right, false, null, null, false);
		SPickups.CreatePickup (GItems.metalScrap, 1f, G.m_player.PosCenter + 6.4f * UnityEngine.Vector2.right, false, null, null, false);
		for (int i = 0; i < 33; i++) {
			SPickups.CreatePickup (GItems.metalScrap, 1f, this.GetGroundPosRandom (SOutgame.Params.m_spawnPos.x - dist, SOutgame.Params.m_spawnPos.x - 5f) + UnityEngine.Vector2.up, false, null, null, false);
		}
		for (int j = 0; j < 32; j++) {
			SPickups.CreatePickup (GItems.metalScrap, 1f, this.GetGroundPosRandom (SOutgame.Params.m_spawnPos.x + 5f, SOutgame.Params.m_spawnPos.x + dist) + UnityEngine.Vector2.up, false, null, null, false);
		}
	}

	public override void GenerateGround ()
	{
		// The surface line is generated first because the spawn, the red dirt strip, the base
		// layers, the volcano and the islands all read it.
		this.m_surfaceLine = this.GenerateHeightLine (m_surfaceBottom, m_surfaceTop, 0.3f, 0.6f, true);
		int[] surfaceToDirtLine = this.GenerateHeightLine (m_surfaceToDirtBottom, m_surfaceToDirtTop, 0.5f, 0.8f, false);
		int[] dirtToRockLine = this.GenerateHeightLine (m_dirtToRockBottom, m_dirtToRockTop, 0.5f, 0.8f, false);
		int[] seaCeilingLine = this.GenerateHeightLine (m_seaCeilingBottom, m_seaCeilingTop, 0.7f, 1.2f, false);
		int[] seaFloorLine = this.GenerateHeightLine (m_seaFloorBottom, m_seaFloorTop, 0.3f, 0.5f, false);
		// Blends the sea floor toward a gentle wave around row 418 on the low columns, with weight
		// Clamp01(1−(i−100)/100). At i=0 the weight clamps to 1, so the floor is the wave; at
		// i=150 it is 0.5, an even mix; from i=200 on it is 0, so the generated line is kept.
		for (int i = 0; i < seaFloorLine.Length; i++) {
			seaFloorLine [i] = (int)UnityEngine.Mathf.Lerp ((float)seaFloorLine [i], 418f + 2f * UnityEngine.Mathf.Cos ((float)i / 10f), UnityEngine.Mathf.Clamp01 (1f - (float)(i - 100) / 100f));
		}
		int[] granitToCrystal = this.GenerateHeightLine (m_granitToCrystalBottom, m_granitToCrystalTop, 0.5f, 0.8f, false);
		int[] crystalToGranitLine = this.GenerateHeightLine (m_crystalToGranitBottom, m_crystalToGranitTop, 0.5f, 0.8f, false);
		// The hell line sits between rows 15 and 16 and bounds the bottom lava layer.
		int[] hellLine = this.GenerateHeightLine (15, 16, 0.1f, 0.1f, false);
		int middleX = SWorld.Gs.x / 2;
		// The spawn is 4 columns left of the middle, one row above the surface. The ship is 3
		// columns right of the middle, two rows above.
		SOutgame.Params.m_spawnPos = new int2 (middleX - 4, this.m_surfaceLine [middleX - 4] + 1);
		SOutgame.Params.m_shipPos = new int2 (middleX + 3, this.m_surfaceLine [middleX + 3] + 2);
		// CreateBaseLayers writes a new cell everywhere, so it must run before any vein or carving
		// step.
		this.CreateBaseLayers (surfaceToDirtLine, dirtToRockLine, seaFloorLine, granitToCrystal, crystalToGranitLine, hellLine);
		this.CreateVeins (GItems.rock, m_dirtToRockBottom, m_surfaceTop, 20, 30f, 8f, null, null, 0, -1, false);
		// Columns 1–191 get red dirt in their top two surface cells.
		for (int j = 1; j < 192; j++) {
			SWorld.Grid [j, this.m_surfaceLine [j]].m_contentId = GItems.dirtRed.m_id;
			SWorld.Grid [j, this.m_surfaceLine [j] - 1].m_contentId = GItems.dirtRed.m_id;
		}
		// Ore vein counts scale with m_generationOreDiv and are truncated to int; the rock, black
		// dirt and null-item passes use fixed counts.
		this.CreateVeins (GItems.iron, 420, 737, (int)(26f * SOutgame.Params.m_generationOreDiv), 12f, 2f, null, null, 0, -1, false);
		this.CreateVeins (GItems.coal, 420, 716, (int)(64f * SOutgame.Params.m_generationOreDiv), 10f, 6f, null, null, 0, -1, false);
		this.CreateVeins (GItems.aluminium, 420, 580, (int)(40f * SOutgame.Params.m_generationOreDiv), 30f, 0.9f, null, null, 0, -1, false);
		this.CreateVeins (GItems.copper, 420, 580, (int)(40f * SOutgame.Params.m_generationOreDiv), 6f, 1f, null, null, 0, -1, false);
		this.CreateVeins (GItems.gold, 420, 580, (int)(64f * SOutgame.Params.m_generationOreDiv), 2f, 1.5f, null, null, 0, -1, false);
		this.CreateVeins (GItems.dirtBlack, 437, 580, 100, 60f, 20f, null, null, 0, -1, false);
		this.CreateVeinsDown (null, new RectInt (0, 420, SWorld.Gs.x, 317), 150, 1.3f, 1.8f, null, false, -1);
		this.CreateVeins (null, 600, 780, 40, 150f, 1.3f, null, null, 0, -1, false);
		this.CreateVeins (null, 420, 600, 50, 150f, 1.3f, null, null, 0, -1, false);
		// Runs after the shallow veins, so ore placed in the sea band or the canyon is cleared
		// again.
		this.CreateSeaCanyon (seaCeilingLine, seaFloorLine);
		this.CreateVeins (GItems.granit, 363, 425, 20, 20f, 11f, CItem.None, GSurfaces.bgGranit, 0, -1, false);
		// Silt pass. A granite cell from 5 rows below the sea floor up to the ceiling turns to
		// silt when the cell 1 or 2 rows above is empty. A gap 3 rows above counts only where
		// cos(1+k/10) > −0.3, and a gap 4 rows above only where it is > 0.3, so silt thickness
		// varies along x.
		for (int k = 1; k < SWorld.Gs.x - 1; k++) {
			for (int l = seaFloorLine [k] - 5; l < seaCeilingLine [k]; l++) {
				if (this.GetContent (k, l) == GItems.granit && (this.GetContent (k, l + 1) == null || this.GetContent (k, l + 2) == null || (this.GetContent (k, l + 3) == null && UnityEngine.Mathf.Cos (1f + (float)k / 10f) > -0.3f) || (this.GetContent (k, l + 4) == null && UnityEngine.Mathf.Cos (1f + (float)k / 10f) > 0.3f))) {
					SWorld.Grid [k, l].m_contentId = GItems.silt.m_id;
				}
			}
		}
		// Clears columns 1 and Gs.x−2 for rows 420–737.
		this.CreateWorldBordersWaterEvacuation (420, 737);
		// Islands span columns 235–409 and rows 717–788, spaced 33 apart.
		this.CreateIslands (m_islandsLeft, m_islandsRight, 717, m_islandsYMax, 33);
		this.CreateSkylands (50, 725, 940, 980, 20);
		this.CreateVeins (GItems.uranium, 340, 428, (int)(64f * SOutgame.Params.m_generationOreDiv), 2f, 1.5f, GItems.granit, null, 0, -1, false);
		this.CreateVeins (GItems.crystal, 265, 360, 20, 15f, 7f, null, GSurfaces.bgCrystal, 0, -1, false);
		this.CreateVeins (GItems.crystal, 270, 355, 20, 15f, 7f, null, GSurfaces.bgCrystal, 0, -1, false);
		this.CreateVeins (null, 270, 340, 20, 150f, 1.3f, GItems.crystal, null, 0, -1, false);
		this.CreateVeins (GItems.crystalLight, 270, 340, 8, 2f, 0.5f, GItems.crystal, null, 0, -1, false);
		this.CreateVeins (GItems.crystalBlack, 280, 330, (int)(15f * SOutgame.Params.m_generationOreDiv), 1f, 0.3f, null, null, 0, -1, false);
		this.CreateVeins (null, 120, 270, 40, 150f, 1.2f, null, null, 0, -1, false);
		this.CreateVeins (null, 120, 270, 70, 200f, 1.8f, null, null, 0, -1, false);
		this.CreateVeins (GItems.titanium, 105, 270, (int)(40f * SOutgame.Params.m_generationOreDiv), 30f, 0.9f, null, null, 0, -1, false);
		this.CreateVeins (GItems.sulfur, 105, 270, (int)(60f * SOutgame.Params.m_generationOreDiv), 6f, 5f, null, null, 0, -1, false);
		this.CreateVeinsLightonium (120, 238, (int)(64f * SOutgame.Params.m_generationOreDiv));
		this.CreateVeins (GItems.thorium, 105, 270, (int)(100f * SOutgame.Params.m_generationOreDiv), 2f, 1.5f, null, null, 0, -1, false);
		this.CreateVeins (GItems.sapphire, 105, 270, (int)(60f * SOutgame.Params.m_generationOreDiv), 1f, 0.49f, null, null, 0, -1, false);
		// Moria, the volcano and the organic rock come last, in this order, so each overrides the
		// layers beneath it.
		this.CreateMoria (hellLine);
		this.CreateVolcano ();
		this.CreateOrganicRock ();
	}

	public override CUnitMonster.CDesc[] GetMonstersList (UnityEngine.Vector2 pos)
	{
		// Below row 580: columns 800–900 are the volcano shaft, and elsewhere the table depends on
		// depth. Rows 580–754 check the chasm first, then the volcano core, then depth. Row 755
		// and up depends only on height. For example, (210, 600) gives chasmTop, and (870, 150)
		// gives volcanoBottomBottom.
		if (pos.y < 580f) {
			if (pos.x > 800f && pos.x < 900f) {
				if (pos.y < 190f) {
					return this.volcanoBottomBottom;
				}
				return this.volcanoBottomTop;
			} else {
				if (pos.y < 130f) {
					return this.bottomCavern;
				}
				if (pos.y < 275f) {
					return this.particles2;
				}
				if (pos.y < 350f) {
					return this.crystalCaverns;
				}
				if (pos.y < 400f) {
					return this.bottomOcean;
				}
				if (pos.y < 450f) {
					return this.topOcean;
				}
				if (pos.x > 150f && pos.x < 250f) {
					return this.chasmBottom;
				}
				return this.rockLayer;
			}
		} else if (pos.y < 755f) {
			if (pos.x > 150f && pos.x < 250f) {
				return this.chasmTop;
			}
			if (pos.x > 765f && pos.x < 940f) {
				return this.volcanoCore;
			}
			if (pos.y < 700f) {
				return this.dirtUnderground;
			}
			if (pos.x > 710f) {
				return this.volcanoSide;
			}
			return this.surface;
		} else {
			if (pos.y < 790f) {
				return this.lowIslands;
			}
			if (pos.y < 920f) {
				return this.upperIslands;
			}
			return this.skylands;
		}
	}

	protected UnityEngine.Vector2 GetGroundPosRandom (float xMin, float xMax)
	{
		// Random.Range on floats can return either bound. The cast truncates x to pick the column,
		// and the returned y is one row above the surface.
		float x = UnityEngine.Random.Range (xMin, xMax);
		return new UnityEngine.Vector2 (x, (float)(this.m_surfaceLine [(int)x] + 1));
	}

	private void CreateBaseLayers (int[] surfaceToDirtLine, int[] dirtToRockLine, int[] oceanBottomLine, int[] granitToCrystal, int[] crystalToGranitLine, int[] hellLine)
	{
		// Every cell starts from a default CCell, which wipes anything written before. Lines are
		// tested from the bottom up and the first match wins: with crystalToGranit at 275 and
		// granitToCrystal at 335, row 300 becomes crystal. Cells above the surface line keep
		// content 0.
		for (int i = 0; i < SWorld.Gs.x; i++) {
			for (int j = 0; j < SWorld.Gs.y; j++) {
				CCell cell = default(CCell);
				cell.m_contentId = 0;
				if (j <= hellLine [i]) {
					cell.m_contentId = GItems.lavaOld.m_id;
					cell.SetBgSurface (GSurfaces.bgLava);
				} else if (j <= crystalToGranitLine [i]) {
					cell.m_contentId = GItems.granit.m_id;
					cell.SetBgSurface (GSurfaces.bgGranit);
				} else if (j <= granitToCrystal [i]) {
					cell.m_contentId = GItems.crystal.m_id;
					cell.SetBgSurface (GSurfaces.bgCrystal);
				} else if (j <= oceanBottomLine [i]) {
					cell.m_contentId = GItems.granit.m_id;
					cell.SetBgSurface (GSurfaces.bgGranit);
				} else if (j <= dirtToRockLine [i]) {
					cell.m_contentId = GItems.rock.m_id;
					cell.SetBgSurface (GSurfaces.bgRock);
				} else if (j <= this.m_surfaceLine [i]) {
					// Red dirt only between the surface-to-dirt line and the surface, and only in
					// columns up to 197.
					if (j > surfaceToDirtLine [i] && i <= 197) {
						cell.m_contentId = GItems.dirtRed.m_id;
					} else {
						cell.m_contentId = GItems.dirt.m_id;
					}
					cell.SetBgSurface (GSurfaces.bgDirt);
				}
				// Water fills cells above the sea floor up to row 421 that lie more than 40
				// columns from the volcano. The amount is 1+0.1·(421−j): 1 at row 421 and 3 at row
				// 401.
				cell.m_water = ((j > oceanBottomLine [i] && j <= 421 && UnityEngine.Mathf.Abs (i - m_mtCenter.x) > 40) ? (1f + 0.1f * (421f - (float)j)) : 0f);
				cell.Light = 0;
				SWorld.Grid [i, j] = cell;
			}
		}
	}

	private void CreateSeaCanyon (int[] seaCeilingLine, int[] granitLine)
	{
		// Canyon edges are indexed by row j, not by column, so the canyon walls wander as height
		// changes.
		int[] canyonLeftLine = this.GenerateHeightLine (194, 197, 0.5f, 0.3f, false);
		int[] canyonRightLine = this.GenerateHeightLine (212, 215, 0.5f, 0.3f, false);
		for (int i = 0; i < SWorld.Gs.x; i++) {
			for (int j = 0; j < SWorld.Gs.y; j++) {
				// Sea: from one row above the floor line up to just under the ceiling. Canyon:
				// rows 414–738, strictly between the two edges.
				bool inSea = j >= granitLine [i] + 1 && j < seaCeilingLine [i];
				bool inCanyon = j > 413 && j <= 738 && i > canyonLeftLine [j] && i < canyonRightLine [j];
				if (inSea || inCanyon) {
					// Clears both content and background, leaving open space where water can stay.
					SWorld.Grid [i, j].m_contentId = 0;
					SWorld.Grid [i, j].SetBgSurface (null);
				}
			}
		}
	}

	private void CreateVolcano ()
	{
		// Some noise lines are indexed by column and others by row; each one is read the same way
		// below.
		int[] topNoise = this.GenerateHeightLine (0, 50, 0.5f, 0.8f, false);
		int[] bottomNoise = this.GenerateHeightLine (0, 50, 0.5f, 0.8f, false);
		int[] coreNoise = this.GenerateHeightLine (0, 10, 0.5f, 0.8f, false);
		int[] noiseSmall = this.GenerateHeightLine (0, 3, 0.3f, 0.3f, false);
		int[] noiseMedium = this.GenerateHeightLine (0, 5, 0.3f, 0.5f, false);
		int[] coreLeftNoise = this.GenerateHeightLine (0, 20, 0.5f, 0.5f, false);
		int[] coreRightNoise = this.GenerateHeightLine (0, 20, 0.5f, 0.5f, false);
		// The loops stop one short of each edge. CCell is a value type (made with default), so
		// edits go to a local copy that is stored back at the end of the iteration, and each later
		// block wins for the same cell.
		for (int i = 0; i < SWorld.Gs.x - 1; i++) {
			for (int j = 0; j < SWorld.Gs.y - 1; j++) {
				CCell cell = SWorld.Grid [i, j];
				int2 mtCenter = CModeSolo.m_mtCenter;
				int2 delta = new int2 (i, j) - mtCenter;
				int2 absXY = new int2 (UnityEngine.Mathf.Abs (i - mtCenter.x), UnityEngine.Mathf.Abs (j - mtCenter.y));
				// Mountain outline. At delta.x = 0, topY = 680 + 130 = 810 (the sine noise term is
				// 0 there) and bottomY = 550 − 0.7·bottomNoise.
				float topY = (float)mtCenter.y + 130f * UnityEngine.Mathf.Cos ((float)delta.x * 1.5707964f / 130f) + 0.7f * (float)topNoise [i] * UnityEngine.Mathf.Sin ((float)absXY.x * 2.5132742f / 130f);
				float bottomY = (float)mtCenter.y - 130f * UnityEngine.Mathf.Cos ((float)delta.x * 1.5707964f / 130f) - 0.7f * (float)bottomNoise [i] * UnityEngine.Mathf.Cos ((float)delta.x * 2.5132742f / 130f);
				// Shell up to 2 rows above topY, rippling with j/3 (integer division). Only cells
				// at or above the surface change content: dirt below row 790, black dirt from 790
				// up. The background changes at any height.
				if (absXY.x < 130 && (float)j > bottomY && (float)j < topY + 2f * (0.5f + 0.5f * UnityEngine.Mathf.Cos ((float)(j / 3)))) {
					if (j >= this.m_surfaceLine [i]) {
						cell.m_contentId = ((j < 790) ? GItems.dirt.m_id : GItems.dirtBlack.m_id);
					}
					cell.SetBgSurface ((j < 790) ? GSurfaces.bgDirt : GSurfaces.bgLava);
				}
				// Strictly inside the outline, the mountain is filled with old lava under the
				// shell.
				if (absXY.x < 130 && (float)j > bottomY && (float)j < topY) {
					cell.m_contentId = GItems.lavaOld.m_id;
					cell.SetBgSurface (GSurfaces.bgLava);
				}
				// Lava core below the center row. Half-width is 30 plus noise, widened below row
				// 700 by (700−j)/8; at j=300 that adds 50, for about 80 plus noise. Water is
				// removed.
				if (i > mtCenter.x - 30 - coreLeftNoise [j] - UnityEngine.Mathf.Max (0f, (float)(700 - j) / 8f) && i < mtCenter.x + 30 + coreRightNoise [j] + UnityEngine.Mathf.Max (0f, (float)(700 - j) / 8f) && j > 2 && j < mtCenter.y) {
					cell.m_contentId = GItems.lavaOld.m_id;
					cell.SetBgSurface (GSurfaces.bgLava);
					cell.m_water = 0f;
				}
				// Central shaft about 7 cells to each side, emptied and dried up to topY+4.
				// Max(50−2j, 0) flares it at the bottom, adding 30 per side at j=10.
				if (i > mtCenter.x - 7 - noiseMedium [j] / 4 + UnityEngine.Mathf.Min (j / 100, 4) - UnityEngine.Mathf.Max (50 - 2 * j, 0) && i < mtCenter.x + 7 + noiseSmall [j] / 2 - UnityEngine.Mathf.Min ((j - 50) / 100, 4) + UnityEngine.Mathf.Max (50 - 2 * j, 0) && j > 2 && (float)j < topY + 4f) {
					cell.m_contentId = 0;
					cell.m_water = 0f;
				}
				// Crater: a circle of radius 30 around the center, shifted by coreNoise. Cells
				// above a wavy line near the center row are emptied, as are cells inside the shaft
				// below it; the rest become lava.
				if (UnityEngine.Mathf.Pow ((float)delta.x, 2f) + UnityEngine.Mathf.Pow ((float)(delta.y - coreNoise [i]), 2f) < 900f) {
					if ((float)j > (float)mtCenter.y + 0.3f + UnityEngine.Mathf.Cos ((float)absXY.x / 17f) * 3f || (i > mtCenter.x - 7 - noiseMedium [j] / 4 + 4 && i < mtCenter.x + 7 + noiseSmall [j] / 2 - 4 && (float)j < (float)mtCenter.y + UnityEngine.Mathf.Cos ((float)absXY.x))) {
						cell.m_contentId = 0;
					} else {
						cell.m_contentId = GItems.lava.m_id;
					}
				}
				// Clears rows 3–9 within 60 columns of the center.
				if (i > mtCenter.x - 60 && i < mtCenter.x + 60 && j > 2 && j < 10) {
					cell.m_contentId = 0;
					cell.m_water = 0f;
				}
				// Two flattened chambers, with y doubled: around row 400 they reach ±30 columns
				// and ±15 rows; around row 180, ±25 and ±12.5.
				if (UnityEngine.Mathf.Pow ((float)(i - mtCenter.x + noiseSmall [i]), 2f) + UnityEngine.Mathf.Pow ((float)((j - 400 + noiseSmall [j]) * 2), 2f) < 900f) {
					cell.m_contentId = 0;
				}
				if (UnityEngine.Mathf.Pow ((float)(i - mtCenter.x + noiseSmall [i]), 2f) + UnityEngine.Mathf.Pow ((float)((j - 180 + noiseSmall [j]) * 2), 2f) < 625f) {
					cell.m_contentId = 0;
				}
				// Tunnel centerline drops from center.y−5 with slope 1/2 plus a sine wobble of
				// ±20. Comparing it with the next column's y keeps steep parts connected.
				// Thickness adds 2 within 35 columns, 1 within 40, and 1+noise beyond 130. absXY
				// mirrors the tunnel on both sides.
				float tunnelY1 = (float)mtCenter.y - 5f - (float)absXY.x / 2f + UnityEngine.Mathf.Sin (-0.9f + (float)absXY.x / 10f) * 20f;
				float tunnelY2 = (float)mtCenter.y - 5f - (float)(absXY.x + 1) / 2f + UnityEngine.Mathf.Sin (-0.9f + (float)(absXY.x + 1) / 10f) * 20f;
				float tunnelThicknessCenter = (absXY.x < 35) ? 2f : ((absXY.x < 40) ? 1f : 0f);
				float tunnelThicknessOuter = (absXY.x > 130) ? (1 + noiseSmall [i]) : 0f;
				if (absXY.x > 18 && absXY.x < 230 && ((float)j >= tunnelY1 && (float)j <= tunnelY2 + 1f + tunnelThicknessOuter + tunnelThicknessCenter || (float)j >= tunnelY2 && (float)j <= tunnelY1 + 1f + tunnelThicknessOuter + tunnelThicknessCenter)) {
					cell.m_contentId = 0;
				}
				// Flank band rising 1.7 rows per column; at absXY.x = 60, slopeY = 775. Near the
				// top of the outline the band is pulled down by 0.7 of its excess over topY−10.
				float slopeY = (float)mtCenter.y - 7f + (float)absXY.x * 1.7f;
				if (absXY.x < 135 && j > mtCenter.y + 5 && (float)j >= slopeY + (float)noiseMedium [i] - 0.7f * (((float)j > topY - 10f) ? (slopeY - (topY - 10f) + (float)noiseMedium [i]) : 0f) && (float)j <= slopeY + 5f + 1.5f * (float)noiseMedium [i] - 0.7f * (((float)j > topY - 10f) ? (slopeY - (topY - 10f) + 1.5f * (float)noiseMedium [i] + 2f) : 0f)) {
					cell.m_contentId = 0;
				}
				SWorld.Grid [i, j] = cell;
			}
		}
		// Diamonds are restricted to rows 10–150 within 40 columns of the center. The four
		// downward veins start at rows 390 and 180, inside the two chambers.
		this.CreateVeins (GItems.diamonds, 10, 150, (int)(12f * SOutgame.Params.m_generationOreDiv), 1f, 0.49f, null, null, CModeSolo.m_mtCenter.x - 40, CModeSolo.m_mtCenter.x + 40, false);
		int x = CModeSolo.m_mtCenter.x;
		this.CreateVeinDown (null, 1, 390, x - 30, x + 10, 0.8f, 1f, null, false, -1);
		this.CreateVeinDown (null, 1, 390, x - 10, x + 30, 0.8f, 1f, null, false, -1);
		this.CreateVeinDown (null, 1, 180, x - 50, x, 0.8f, 1f, null, false, -1);
		this.CreateVeinDown (null, 1, 180, x, x + 50, 0.8f, 1f, null, false, -1);
	}

	private void CreateOrganicRock ()
	{
		// Noisy ellipse test. Assuming size gives 120 by 60, the integer ratio is 2, so the
		// half-widths are 60 columns and 30 rows. Cells on every 8th column and row become lead
		// defense cells, cells within 1.2 of the center become the heart, and custom data is 0–2.
		int[] noise = this.GenerateHeightLine (0, 5, 0.3f, 0.5f, false);
		UnityEngine.Vector2 center = this.GetOrganicRect ().center;
		int2 size = this.GetOrganicRect ().size;
		for (int i = 0; i < SWorld.Gs.x; i++) {
			for (int j = 0; j < SWorld.Gs.y; j++) {
				if (UnityEngine.Mathf.Pow (UnityEngine.Mathf.Abs ((float)i - center.x) + (float)noise [i], 2f) + UnityEngine.Mathf.Pow ((UnityEngine.Mathf.Abs ((float)j - center.y) + (float)noise [j]) * (float)(size.x / size.y), 2f) < 0.25f * (float)(size.x * size.x)) {
					SWorld.Grid [i, j].m_contentId = ((i % 8 == 0 && j % 8 == 0) ? GItems.organicRockDefenseLead.m_id : GItems.organicRock.m_id);
					SWorld.Grid [i, j].SetBgSurface (GSurfaces.bgOrganic);
					SWorld.Grid [i, j].SetCustomData (UnityEngine.Random.Range (0, 3));
					if ((new UnityEngine.Vector2 ((float)i, (float)j) - center).magnitude < 1.2f) {
						SWorld.Grid [i, j].m_contentId = GItems.organicRockHeart.m_id;
					}
				}
			}
		}
	}

	private void CreateMoria (int[] hellLine)
	{
		// The offset is 0–199. pos.x = (i+offset) % 200 repeats the cave pattern every 200
		// columns.
		int[] noise = this.GenerateHeightLine (0, 10, 0.3f, 0.5f, false);
		int[] noiseLeft = this.GenerateHeightLine (0, 3, 0.3f, 0.5f, false);
		int[] noiseRight = this.GenerateHeightLine (0, 3, 0.3f, 0.5f, false);
		float offset = UnityEngine.Random.Range (0, 200);
		for (int i = 0; i < SWorld.Gs.x; i++) {
			for (int j = 0; j < SWorld.Gs.y; j++) {
				UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;
				pos.Set ((float)((i + (int)offset) % 200), (float)j);
				// Carves above the hell line inside radius 200 around (100, −70), moved by noise,
				// so the cave reaches up to about row 130.
				if (j > hellLine [i] && (pos - UnityEngine.Vector2.up * (float)noise [i] - new UnityEngine.Vector2 (100f, -70f)).sqrMagnitude < 40000f) {
					SWorld.Grid [i, j].m_contentId = 0;
					// Background is removed only inside both radius-299 circles at (300, 50) and
					// (−100, 50). At pos.x = 0, the distance to (300, 50) is 300, so the wall
					// background stays near each period edge.
					if ((pos + UnityEngine.Vector2.left * (float)noiseLeft [j] / 3f - new UnityEngine.Vector2 (300f, 50f)).sqrMagnitude < 89401f && (pos + UnityEngine.Vector2.right * (float)noiseRight [j] / 3f - new UnityEngine.Vector2 (-100f, 50f)).sqrMagnitude < 89401f) {
						SWorld.Grid [i, j].SetBgSurface (null);
					}
				}
			}
		}
	}

	/// <summary>
	/// period sets both the grid spacing and the jitter scale. For example, rows 120–238 with
	/// period 64 give start rows 120 and 184.
	/// </summary>
	protected void CreateVeinsLightonium (int jMin, int jMax, int period)
	{
		for (int i = 10; i < SWorld.Gs.x - 10 - period; i += period) {
			for (int j = jMin; j < jMax; j += period) {
				int2 pos = new int2 (i, j) + new int2 ((float)period * (UnityEngine.Vector2.one * 0.5f + UnityEngine.Random.insideUnitCircle * 0.4f));
				// Range on ints excludes the upper bound, so a vein runs 6–8 steps right, each
				// moving y by −1, 0 or +1. Each step lays a lightonium cell two rows tall.
				float length = (float)UnityEngine.Random.Range (6, 9);
				for (int k = 0; k < (int)length; k++) {
					pos.x++;
					pos.y += UnityEngine.Random.Range (-1, 2);
					SWorld.Grid [pos.x, pos.y].SetBgSurface (GSurfaces.bgGranit);
					SWorld.Grid [pos.x, pos.y].m_contentId = GItems.lightonium.m_id;
					SWorld.Grid [pos.x, pos.y + 1].SetBgSurface (GSurfaces.bgGranit);
					SWorld.Grid [pos.x, pos.y + 1].m_contentId = GItems.lightonium.m_id;
					// Below each step, a triangle (|l| ≤ 2, |l| < m, m+|l| < 10) that skips
					// lightonium becomes a pocket: empty down to depth 4 except the center cell at
					// depth 4, and dirt deeper.
					for (int l = -2; l < 3; l++) {
						for (int m = 1; m < 10; m++) {
							if ((m > UnityEngine.Mathf.Abs (l) && m + UnityEngine.Mathf.Abs (l) < 10 && SWorld.Grid [pos.x + l, pos.y - m].m_contentId != GItems.lightonium.m_id)) {
								SWorld.Grid [pos.x + l, pos.y - m].m_contentId = ((m > 4 || (m == 4 && l == 0)) ? GItems.dirt.m_id : (ushort)0);
								SWorld.Grid [pos.x + l, pos.y - m].SetBgSurface (GSurfaces.bgGranit);
							}
						}
					}
					if (SWorld.Grid [pos.x - 2, pos.y - 4].m_contentId == 0) {
						// An empty cell 2 left of the vein and 4 down gets a bush where x%4 is 0
						// or a tree where it is 2.
						SWorld.Grid [pos.x - 2, pos.y - 4].m_contentId = ((pos.x % 4 == 0) ? GItems.bushGranit.m_id : ((pos.x % 4 == 2) ? GItems.treeGranit.m_id : (ushort)0));
					}
				}
			}
		}
	}

	private void CreateIslands (int iMin, int iMax, int jMin, int jMax, int period)
	{
		bool firstRow = true;
		// The outer loop steps rows (jMin..jMax) and the inner loop steps columns. With 717–788
		// and period 33, rows 717, 750 and 783 get progress 0, about 0.46 and about 0.93, and
		// stepX 33, 48 and 63. Only row 717 is below 738 and uses dirt.
		for (int i = jMin; i < jMax; i += period) {
			float progress = (float)(i - jMin) / (float)(jMax - jMin);
			int stepX = (int)((float)period * (1f + 1f * progress));
			for (int j = iMin; j <= iMax; j += stepX) {
				// Radius is 7–12, scaled by up to 2× with progress.
				int radius = (int)((float)UnityEngine.Random.Range (7, 13) * (1f + 1f * progress));
				int2 center = new int2 (j + radius * 2 + UnityEngine.Random.Range (0, stepX / 2), i + radius * 2 + UnityEngine.Random.Range (0, (int)((float)period / 1.5f)));
				if (firstRow) {
					// The first row is anchored 13–19 rows plus the radius above the local
					// surface, so it floats just over the ground.
					center.y = this.m_surfaceLine [center.x] + radius + UnityEngine.Random.Range (13, 20);
				}
				if (i < 738) {
					this.CreateIsland (center, radius, GItems.dirt, GSurfaces.bgDirt, false, 0.005f);
				} else {
					this.CreateIsland (center, radius, GItems.dirtBlack, GSurfaces.bgDirt, false, 0.005f);
				}
			}
			firstRow = false;
		}
	}

	private void CreateSkylands (int iMin, int iMax, int jMin, int jMax, int period)
	{
		for (int i = jMin; i < jMax; i += period) {
			for (int j = iMin; j <= iMax; j += period) {
				// Skylands sit on a plain grid with jitter inside each cell. Rows 940 and 960 are
				// used for jMax 980.
				int radius = UnityEngine.Random.Range (7, 13);
				int2 center = new int2 (j + UnityEngine.Random.Range (0, period), i + UnityEngine.Random.Range (0, period));
				this.CreateIsland (center, radius, GItems.dirtSky, GSurfaces.bgRock, true, 0.05f);
			}
		}
	}

	private void CreateIsland (int2 center, int radius, CItem dirtItem, CSurfaceBg bgDirtSurface, bool flat = false, float nbGazPerCell = 0.01f)
	{
		// Random start and end heights tilt the island across its width.
		int yStart = center.y + (int)UnityEngine.Random.Range (-3f + 0.3f * (float)radius, 3f + 0.3f * (float)radius);
		int yEnd = center.y + (int)UnityEngine.Random.Range (-3f + 0.3f * (float)radius, 3f + 0.3f * (float)radius);
		for (int i = 0; i < radius * 2; i++) {
			float t = (float)i / (float)(radius * 2);
			// The sin(tπ) factor tapers every profile to 0 at both ends. The top bump is up to
			// about 0.3r (halved when flat); the bottom is about −0.9r to −0.5r, minus 1.
			int topHeight = (int)(((0.2f * (float)radius + 0.1f * (float)radius * UnityEngine.Mathf.Cos ((float)(10 + center.x % 5) * t + 2f * (float)center.x)) * UnityEngine.Mathf.Sin (t * UnityEngine.Mathf.PI)) * ((!flat) ? 1f : 0.5f));
			int rockLimit = (int)((-0.2f * (float)radius + 0.05f * (float)radius * UnityEngine.Mathf.Cos ((float)(10 + center.x % 4) * t + 13f * (float)center.x)) * UnityEngine.Mathf.Sin (t * UnityEngine.Mathf.PI));
			int bottomHeight = (int)((-0.7f * (float)radius + 0.2f * (float)radius * UnityEngine.Mathf.Cos ((float)(10 + center.y % 3) * t + 7f * (float)center.y)) * UnityEngine.Mathf.Sin (t * UnityEngine.Mathf.PI)) - 1;
			for (int j = bottomHeight; j <= topHeight; j++) {
				int2 cell = new int2 (center.x - radius + i, yStart + (int)((float)(yEnd - yStart) * t) + j);
				if (!SWorld.GridRectM2.Contains (new UnityEngine.Vector2 ((float)cell.x, (float)cell.y))) {
					continue;
				}
				// At or above rockLimit, cells get the given dirt item and background; below it,
				// flying rock.
				SWorld.Grid [cell.x, cell.y].SetBgSurface ((j >= rockLimit) ? bgDirtSurface : GSurfaces.bgRock);
				SWorld.Grid [cell.x, cell.y].m_contentId = ((j >= rockLimit) ? dirtItem.m_id : GItems.rockFlying.m_id);
			}
		}
		// Gas count is ceil(r²·rate): r=10 gives 1 at 0.005 and 5 at 0.05.
		int gazCount = UnityEngine.Mathf.CeilToInt ((float)(radius * radius) * nbGazPerCell);
		int2 gazPos = center + new int2 (UnityEngine.Random.insideUnitCircle * (float)(radius + 1));
		// Random walk through flying rock, turning it into gas. On any other cell it restarts from
		// a random point near the center. It stops after gazCount conversions or 100000
		// iterations.
		for (int k = 0; k < 100000; k++) {
			if (!SWorld.GridRectM2.Contains (new UnityEngine.Vector2 ((float)gazPos.x, (float)gazPos.y))) {
				continue;
			}
			if (SWorld.Grid [gazPos.x, gazPos.y].m_contentId == GItems.rockFlying.m_id) {
				SWorld.Grid [gazPos.x, gazPos.y].m_contentId = GItems.rockGaz.m_id;
				gazPos += SMisc.Dirs0to7 [UnityEngine.Random.Range (0, 8)];
				gazCount--;
				if (gazCount <= 0) {
					return;
				}
			} else if (SWorld.Grid [gazPos.x, gazPos.y].m_contentId == GItems.rockGaz.m_id) {
				gazPos += SMisc.Dirs0to7 [UnityEngine.Random.Range (0, 8)];
			} else {
				gazPos = center + new int2 (UnityEngine.Random.insideUnitCircle * (float)(radius + 1));
			}
		}
	}

	private void CreateWorldBordersWaterEvacuation (int jMin, int jMax)
	{
		// Content is cleared in column 1 and column Gs.x−2 over the inclusive row range.
		for (int i = jMin; i <= jMax; i++) {
			SWorld.Grid [1, i].m_contentId = 0;
			SWorld.Grid [SWorld.Gs.x - 2, i].m_contentId = 0;
		}
	}
}
