/*
 * A multiplayer mode that builds a layered world and picks monsters by position. GenerateGround
 * draws noisy height lines and fills columns 0 to 899 through CreateBaseLayers. Going up, the
 * layers are lava, rock, a dirt band, an open cavern, rock and then sea water. It then carves
 * veins and adds ores, crystal caves, floating islands, granite, a right-side lava and granite
 * region, an organic blob and a bird zone. Some steps run under fixed seeds (17, 10), so they come
 * out the same for every world seed. SetBossesZones writes rectangles into shared boss
 * descriptors, and GetMonstersList maps a position to one of the monster arrays.
 */
using UnityEngine;

public class CModeUnderTheSea : CModeMulti
{
	/// <summary>
	/// Values named by height are y levels in cells, and y grows upward: lava is lowest and sea top
	/// (900) is highest. Each Min/Max pair bounds one GenerateHeightLine, and the m_x values are
	/// columns.
	/// </summary>
	const int m_seaTop = 900;
	const int m_xFall = 900;
	const int m_xDemons = 600;
	const int m_xRedDirt = 430;
	const int m_seaBottomMax = 600;
	const int m_seaBottomMin = 530;
	const int m_rockToGranitMax = 510;
	const int m_rockToGranitMin = 490;
	const int m_cavernCeilingMax = 350;
	const int m_cavernCeilingMin = 345;
	const int m_cavernGroundMax = 315;
	const int m_cavernGroundMin = 310;
	const int m_rockToDirtMax = 285;
	const int m_rockToDirtMin = 280;
	const int m_lavaToRockMax = 170;
	const int m_lavaToRockMin = 150;

	/// <summary>
	/// Covers x 280 to 440 and y 500 to 564, where the lava lair of the gold-ore boss is carved.
	/// </summary>
	readonly RectInt m_rectBossT3 = new RectInt(280, 500, 160, 64);

	/// <summary>
	/// GetMonstersList returns this array and the others below, each for one region of the map.
	/// </summary>
	CUnitMonster.CDesc[] cavern = new CUnitMonster.CDesc[]
	{
		GUnits.firefly,
		GUnits.hound,
		GUnits.fish
	};

	CUnitMonster.CDesc[] underCavern = new CUnitMonster.CDesc[]
	{
		GUnits.fish,
		GUnits.hound,
		GUnits.dweller
	};

	CUnitMonster.CDesc[] underCavernLava = new CUnitMonster.CDesc[]
	{
		GUnits.bat
	};

	CUnitMonster.CDesc[] cavernRight = new CUnitMonster.CDesc[]
	{
		GUnits.fireflyRed
	};

	CUnitMonster.CDesc[] cavernFarRight = new CUnitMonster.CDesc[]
	{
		GUnits.fireflyBlack
	};

	CUnitMonster.CDesc[] aboveCavern = new CUnitMonster.CDesc[]
	{
		GUnits.dwellerBlack,
		GUnits.houndBlack
	};

	CUnitMonster.CDesc[] bottomOcean = new CUnitMonster.CDesc[]
	{
		GUnits.fishBlack,
		GUnits.batBlack
	};

	CUnitMonster.CDesc[] ocean = new CUnitMonster.CDesc[]
	{
		GUnits.shark,
		GUnits.antClose,
		GUnits.antDist,
	};

	CUnitMonster.CDesc[] oceanSurface = new CUnitMonster.CDesc[]
	{
		GUnits.fireflyBlack,
		GUnits.fireflyExplosive,
	};

	CUnitMonster.CDesc[] bigIsland = new CUnitMonster.CDesc[]
	{
		GUnits.particleBird,
		GUnits.particleGround,
	};

	CUnitMonster.CDesc[] outOfWorldTop = new CUnitMonster.CDesc[]
	{
		GUnits.balrogMini,
		GUnits.particleBird2,
	};

	CUnitMonster.CDesc[] outOfWorld = new CUnitMonster.CDesc[]
	{
		GUnits.lavaBat,
		GUnits.lavaAnt,
	};

	public CModeUnderTheSea()
	{
	}

	public override float GetGenerationWater_DtDuration()
	{
		return 3f;
	}

	/// <summary>
	/// Also read by GenerateGround to place the organic blob, so both uses share this 30 by 30 rect
	/// at (850, 100).
	/// </summary>
	public override RectInt GetOrganicRect()
	{
		return new RectInt(850, 100, 30, 30);
	}

	public override void OnNewGame()
	{
		LocalPlayer myPlayer = SNetwork.GetMyPlayer();
		SUnits.SpawnUnit(GUnits.player, SWorld.GetBestValidSpawnPoint(false), myPlayer.m_unitPlayerId);
		SpawnInitialDeadMonsters();
		CreateInitialPlayerItems(myPlayer, false);
		CreateInitialMetalScrapPickups(200f);
	}

	/// <summary>
	/// Writes the same constant zones that GenerateGround writes first, so running both just
	/// rewrites identical values.
	/// </summary>
	public override void OnStartGame_FinalStep()
	{
		SetBossesZones();
	}

	//================================================================   
	public override void GenerateGround()
	{
		SetBossesZones();

		// Scales the vein counts below, which are truncated to int: with a rate of 0.5, 12 diamond
		// veins become 6, and any rate below 1/12 gives none.
		float oreRate = SOutgame.Params.m_generationOreDiv;

		//****************************************
		//demons well
		Random.InitState(17);
		// Generated right after seeding with 17, so the sea floor and its bumps are identical
		// whatever the world seed.
		int[] lineSeaBottom = GenerateHeightLine(m_seaBottomMin, m_seaBottomMax, 0.3f, 0.5f, false);
		// Each bump starts 10 to 19 columns after the previous one, is 5 to 11 columns long and 25
		// to 49 cells high.
		for (int x = 0; x < m_xFall; x += Random.Range(10, 20))
		{
			int length = Random.Range(5, 12);
			int height = Random.Range(25, 50);
			for (int i = 0; i < length; i++)
			{
				// min(s, 0.4 + 0.5s) equals s up to s = 0.8 and then flattens, so the peak is 0.9
				// of the height. For height 40 and length 10, i = 5 adds 36 and i = 1 adds 12.
				lineSeaBottom[x + i] += (int)(height * Mathf.Min(Mathf.Sin(3.1415f * i / length), 0.4f + 0.5f * Mathf.Sin(3.1415f * i / length)));
			}
		}

		//****************************************
		Random.InitState(SOutgame.Params.m_seed);

		int[] lineRockToGranit = GenerateHeightLine(m_rockToGranitMin, m_rockToGranitMax, 0.5f, 0.5f, false);
		int[] lineCavernCeiling = GenerateHeightLine(m_cavernCeilingMin, m_cavernCeilingMax, 0.3f, 0.3f, false);
		// Raises the ceiling by (x - 700) / 8 with integer division: +25 at x = 900 and +37 at x =
		// 999.
		for (int x = 700; x < 1000; x++)
		{
			lineCavernCeiling[x] += (x - 700) / 8;
		}
		// Top of the dirt band in CreateBaseLayers. It gets the same ramp as the ceiling, so the
		// cavern keeps its height as both rise.
		m_surfaceLine = GenerateHeightLine(m_cavernGroundMin, m_cavernGroundMax, 0.3f, 0.2f, false);
		for (int x = 700; x < 1000; x++)
		{
			m_surfaceLine[x] += (x - 700) / 8;
		}

		int[] lineRockToDirt = GenerateHeightLine(m_rockToDirtMin, m_rockToDirtMax, 0.3f, 0.5f, false);
		int[] lineLavaToRock = GenerateHeightLine(m_lavaToRockMin, m_lavaToRockMax, 0.3f, 0.5f, false);


		// The spawn sits at column 226 and the ship at column 233, each one cell above the surface
		// line there.
		int spawnHomeX = 230;
		SOutgame.Params.m_spawnPos = new int2(spawnHomeX - 4, m_surfaceLine[spawnHomeX - 4] + 1);
		SOutgame.Params.m_shipPos = new int2(spawnHomeX + 3, m_surfaceLine[spawnHomeX + 3] + 1);


		// Needs every line above. It replaces whole cells in columns 0 to 899, so all later steps
		// edit this base, and columns from 900 up are not filled here.
		CreateBaseLayers(lineLavaToRock, lineRockToDirt, lineCavernCeiling, lineRockToGranit, lineSeaBottom);

		CreateVeinsDown(null, new RectInt(0, 0, SWorld.Gs.x, m_cavernGroundMax), 100, 1.8f, 1.2f, null, false, 100);
		CreateVeinsDown(null, new RectInt(0, 0, SWorld.Gs.x, 20), 30, 1.8f, 3.2f, null, false, -1);
		CreateVeins(null, 0, 100, 30, 150f, 1.3f, null);
		CreateVeins(null, 0, m_cavernGroundMax, 40, 150f, 1.3f, null);

		CreateVeins(GItems.diamonds, 10, 100, (int)(12 * oreRate), 1f, 0.49f, null);

		CreateVeins(GItems.iron, m_lavaToRockMax, m_cavernGroundMax, (int)(20 * oreRate), 12f, 2f, null);
		CreateVeins(GItems.coal, m_lavaToRockMax, m_cavernGroundMax, (int)(64 * oreRate), 10f, 6f, null);

		//add dirt under dirt under rock
		for (int i = 1; i < SWorld.Gs.x - 1; i++)
		{
			for (int j = m_lavaToRockMin; j < m_cavernGroundMax + 10; j++)
			{

				// An exposed cell (empty above or below) has chance 0.2, otherwise 0.03, divided
				// by 1 + (315 - j) / 10. At j = 305 an exposed cell gets 0.1 and at j = 165 it
				// gets 0.0125. At j = 324 the divisor is 0.1, so every exposed cell converts.
				if ((GetContent(i, j) == GItems.dirt || GetContent(i, j) == GItems.rock) && UnityEngine.Random.value < ((GetContent(i, j + 1) == null || GetContent(i, j - 1) == null) ? 0.2f : 0.03f) / (1 + (m_cavernGroundMax - j) / 10f))
				{
					SWorld.Grid[i, j].m_contentId = GItems.lightonium.m_id;
				}

				// The divisor is (int)(6 + two cosines), between 4 and 8, so randK stays from 0 to
				// 7. For i = 0 and j = 150 the divisor is 6 and randK is 15 % 6 = 3. The randK < 2
				// tests below give a patchy banded pattern.
				int randK =
					(i / 10 + j / 10) %
					((int)(6f + Mathf.Cos(i / 100f) + Mathf.Cos(j / 50f)));

				//dirt under rock
				if (GetContent(i, j) == GItems.rock && j < lineRockToDirt[i] && GetContent(i, j + 1) == null && randK < 2)
				{
					// Below lineRockToDirt, only rock directly under an empty cell converts, and
					// only where randK < 2. Columns left of 430 + randK get dirt and the rest red
					// dirt, so that border wanders by up to 7 columns.
					SWorld.Grid[i, j].m_contentId = (i < m_xRedDirt + randK ? GItems.dirt : GItems.dirtRed).m_id;
				}
				// Above lineRockToDirt, rock up to 3 cells under an empty cell converts, and a 4th
				// cell only where randK < 2. This leaves a dirt crust 3 to 4 cells thick.
				if (GetContent(i, j) == GItems.rock && j >= lineRockToDirt[i]
					&& (GetContent(i, j + 1) == null || GetContent(i, j + 2) == null || GetContent(i, j + 3) == null || (GetContent(i, j + 4) == null && randK < 2)))
				{
					SWorld.Grid[i, j].m_contentId = (i < m_xRedDirt + randK ? GItems.dirt : GItems.dirtRed).m_id;
				}

				//black dirt
				if (GetContent(i, j) == GItems.lavaOld && !SWorld.Grid[i, j + 1].HasBgSurface())
				{
					// Lava under a cell with no background surface (open cavern or water in
					// CreateBaseLayers) gets a black dirt crust.
					SWorld.Grid[i, j].m_contentId = GItems.dirtBlack.m_id;
				}
			}
		}

		CreateVeins(GItems.iron, m_cavernCeilingMin, 495, (int)(26 * oreRate), 12f, 2f, null);
		CreateVeins(GItems.aluminium, m_cavernCeilingMin, 495, (int)(36 * oreRate), 30f, 0.9f, null);
		CreateVeins(GItems.coal, m_cavernCeilingMin, 495, (int)(64 * oreRate), 10f, 6f, null);
		CreateVeins(GItems.copper, m_cavernCeilingMin, 495, (int)(35 * oreRate), 6f, 1f, null);
		CreateVeins(GItems.dirtBlack, m_cavernCeilingMin, 495, 100, 60f, 20f, null);
		CreateVeins(GItems.gold, m_cavernCeilingMin, 495, (int)(90 * oreRate), 2f, 1f, null);
		CreateVeins(null, m_cavernCeilingMax, 495, 40, 150f, 1.3f, null);

		//add sand on top of rock
		ReplaceTopRockByDirt(new RectInt(1, 525, SWorld.Gs.x - 2, 375), GItems.rock, GItems.silt);


		//****************************************
		//		Demon's well
		Random.InitState(10);
		// Run under fixed seed 10, so the well shape does not depend on the world seed.
		CreateVeinsDown(null, new RectInt(0, m_cavernCeilingMin, SWorld.Gs.x, m_seaTop - m_cavernCeilingMin), 250, 1.3f, 1.2f, null, true, -1);

		// Reseeding restarts the world-seed sequence from its start instead of resuming it.
		Random.InitState(SOutgame.Params.m_seed);

		//****************************************
		//		BOSS T3
		CreateBossLair(m_rectBossT3, GItems.gold);

		//****************************************
		//Crystalic caves
		CreateZoneIsland(new RectInt(20 + UnityEngine.Random.Range(0, 50),
									 UnityEngine.Random.Range(650, 680),
									 UnityEngine.Random.Range(130, 150),
									 UnityEngine.Random.Range(70, 90)),
						 GSurfaces.bgCrystal, GItems.crystal, GItems.crystal);

		// Three crystal islands at about x 20, 200 and 650, each shifted by up to 49 columns and
		// with random height and size.
		CreateZoneIsland(new RectInt(200 + UnityEngine.Random.Range(0, 50),
									 UnityEngine.Random.Range(650, 680),
									 UnityEngine.Random.Range(130, 150),
									 UnityEngine.Random.Range(70, 90)),
						 GSurfaces.bgCrystal, GItems.crystal, GItems.crystal);

		CreateZoneIsland(new RectInt(650 + UnityEngine.Random.Range(0, 50),
									 UnityEngine.Random.Range(650, 680),
									 UnityEngine.Random.Range(130, 150),
									 UnityEngine.Random.Range(70, 90)),
						 GSurfaces.bgCrystal, GItems.crystal, GItems.crystal);

		// A fixed island; a uranium lair is later carved into its middle.
		RectInt lairRect = new RectInt(400, 650, 240, 140);
		CreateZoneIsland(lairRect, GSurfaces.bgCrystal, GItems.crystal, GItems.crystal);

		// Covers all the crystal islands: x 10 to 899 and y 650 to 799.
		var rect = new RectInt(10, 650, 890, 150);

		//mark enclosed crystal as dirt
		for (int i = rect.x; i < rect.xMax; i++)
		{
			for (int j = rect.y; j < rect.yMax; j++)
			{
				// Crystal that has filled cells 1 step away in all four directions, 2 steps away
				// sideways and 3 steps away vertically is marked as dirt. Dirt is non-null, so
				// marking a cell does not change the tests of its neighbours.
				if (GetContent(i, j) == GItems.crystal && GetContent(i, j + 3) != null && GetContent(i, j - 3) != null && GetContent(i - 2, j) != null && GetContent(i + 2, j) != null && GetContent(i, j + 1) != null && GetContent(i, j - 1) != null && GetContent(i - 1, j) != null && GetContent(i + 1, j) != null)
				{
					SWorld.Grid[i, j].m_contentId = GItems.dirt.m_id;
				}
			}
		}

		CreateVeins(GItems.crystal, rect, 12, 50f, 0.9f, null);

		//remove dirt
		for (int i = rect.x; i < rect.xMax; i++)
		{
			for (int j = rect.y; j < rect.yMax; j++)
			{
				// This clears every dirt cell in the rect, not only the marked ones, which hollows
				// the islands into crystal shells.
				if (GetContent(i, j) == GItems.dirt)
				{
					SWorld.Grid[i, j].m_contentId = 0;
				}

				// Crystal-background cells are emptied of water, so the caves are dry even below
				// sea top.
				if (SWorld.Grid[i, j].GetBgSurface() == GSurfaces.bgCrystal)
				{
					SWorld.Grid[i, j].m_water = 0f;
				}
			}
		}

		CreateVeins_Guaranteed(50f, GItems.crystalLight, rect, 8, 2f, 0.5f, GItems.crystal);
		CreateVeins_Guaranteed(10f, GItems.crystalBlack, rect, (int)(15 * SOutgame.Params.m_generationOreDiv), 1f, 0.3f, null);
		// Inset rect x 450 to 600 and y 700 to 750, inside the island drawn at (400, 650).
		CreateBossLair(new RectInt(lairRect.x + 50, lairRect.y + 50, lairRect.width - 90, lairRect.height - 90), GItems.uranium);

		//****************************************
		//Crystalic caves: rockooons
		rect = new RectInt(10, 650, 890, 120);
		CreateVeins(GItems.rockFlying, rect, 15, 7f, 4f, CItem.None, GSurfaces.bgRock, true);
		CreateVeins_Guaranteed(200f, GItems.rockGaz, rect, 50, 7f, 4f, CItem.None, GSurfaces.bgRock, true);
		CreateVeins_Guaranteed(100f, GItems.lightonium, rect, 50, 7f, 6f, CItem.None, GSurfaces.bgRock, true);
		// Order matters: lightonium directly under air becomes flying rock first, and the next
		// call turns that same cell into silt. Lightonium 2 to 4 cells down stays flying rock.
		ReplaceTopRockByDirt(rect, GItems.lightonium, GItems.rockFlying);
		ReplaceTopRockByDirt(rect, GItems.rockGaz, GItems.silt, false);
		ReplaceTopRockByDirt(rect, GItems.rockFlying, GItems.silt, false);

		// A second band, x 422 to 601 and y 770 to 899, topped with sky dirt instead of silt.
		rect = new RectInt(422, 770, 180, 130);
		CreateVeins(GItems.rockFlying, rect, 20, 7f, 4f, CItem.None, GSurfaces.bgRock, true);
		CreateVeins(GItems.rockGaz, rect, 60, 7f, 4f, CItem.None, GSurfaces.bgRock, true);
		ReplaceTopRockByDirt(rect, GItems.rockGaz, GItems.dirtSky, false);
		ReplaceTopRockByDirt(rect, GItems.rockFlying, GItems.dirtSky, false);

		//islands
		for (int i = 0; i < 5; i++)
		{
			// Five islands spaced 50 columns apart from x = 400, at y 890 to 894. The height 16 -
			// randInt2 / 2 gives 16, 16, 15, 15 or 14, so they stick out past sea top.
			int randInt2 = UnityEngine.Random.Range(0, 5);
			CreateZoneIsland(new RectInt(400 + i * 50 + UnityEngine.Random.Range(0, 20),
										 890 + randInt2,
										 UnityEngine.Random.Range(20, 40),
										 16 - randInt2 / 2),
							 GSurfaces.bgRock, GItems.rockFlying, GItems.dirtSky);
		}



		//****************************************
		//		granit middle
		var granitRect = new RectInt(20, 820, 300, 150);
		// x 20 to 319 and y 820 to 969; GetMonstersList gives this area the bigIsland monsters.
		CreateZoneIsland(granitRect, GSurfaces.bgGranit, GItems.granit, GItems.dirt);
		CreateVeins(null, granitRect, 30, 150f, 2.3f, null);
		CreateVeins_Guaranteed(160f, GItems.titanium, granitRect, (int)(26 * oreRate), 20f, 2f, null);
		CreateVeins_Guaranteed(60f, GItems.sulfur, granitRect, (int)(40 * oreRate / 1.5f), 12f, 2f, null);
		CreateVeins_Guaranteed(2f, GItems.thorium, granitRect, (int)(70 * oreRate), 2f, 1.5f, null);

		// Small jitter lines: 0 to 5, 0 to 1 and 0 to 3 cells.
		int[] boundT2inCrystal1 = GenerateHeightLine(0, 5, 0.3f, 0.5f, false);
		int[] boundT2inCrystal2 = GenerateHeightLine(0, 1, 0.1f, 0.1f, false);
		int[] boundAboveT2inCrystal = GenerateHeightLine(0, 3, 0.2f, 0.2f, false);

		//"boss t2" island
		for (int i = 0; i < SWorld.Gs.x - 1; i++)
		{
			for (int j = 0; j < SWorld.Gs.y - 1; j++)
			{
				// The right-hand wedge is emptied below y 900. At j = 100 the limits are 952.5 and
				// 925, so x above 925 clears. At j = 800 they are 970 and 1100, so x above 970
				// clears.
				if (i > 950f + (float)j / 40f + boundT2inCrystal2[j] / 3f ||
					i > 900f + (float)j / 4f + boundT2inCrystal2[j])
				{
					if (j < 900)
					{
						SWorld.Grid[i, j].m_contentId = 0;
					}

				}
				else if (i > 800 + j / 10 + boundT2inCrystal1[j])
				{
					// The limit is 900 + min(0, 0..3 - 100), about 800 to 803, so lava fills this
					// strip below that height.
					if (j < 900 + Mathf.Min(0, boundAboveT2inCrystal[i] - 100))
					{
						SWorld.Grid[i, j].m_contentId = GItems.lavaOld.m_id;
						SWorld.Grid[i, j].SetBgSurface(GSurfaces.bgLava);
					}
					else if (j < 900f + Mathf.Min(0f, boundT2inCrystal1[i] - 2 - (i - 900) / 5f))
					{
						// Granite caps the lava up to 900 + min(0, b - 2 - (i - 900) / 5). At i =
						// 950 that is about 888 to 893.
						SWorld.Grid[i, j].m_contentId = GItems.granit.m_id;
						SWorld.Grid[i, j].SetBgSurface(GSurfaces.bgGranit);
					}
				}
			}
		}

		//****************************************
		//		boss t2
		var bossT2Rect = new RectInt(850, 800, 150, 150);
		// Covers x 850 to 999 and y 800 to 949, over the granite cap above.
		CreateVeins(GItems.dirt, bossT2Rect, 30, 150f, 2.3f, null);
		CreateVeins_Guaranteed(160f, GItems.titanium, bossT2Rect, (int)(26 * oreRate / 1.5f), 20f, 2f, GItems.granit);
		CreateVeins_Guaranteed(60f, GItems.sulfur, bossT2Rect, (int)(40 * oreRate) / 2, 12f, 2f, GItems.granit);
		CreateVeins_Guaranteed(2f, GItems.thorium, bossT2Rect, (int)(40 * oreRate) / 2, 2f, 1.5f, GItems.granit);

		// Overlaps the organic rect (850 to 879, 100 to 129); the organic blob is drawn later and
		// overwrites the cells they share.
		CreateBossLair(new RectInt(860, 100, 28, 28), GItems.lavaOld);

		//holes
		int[] boundHoles = GenerateHeightLine(0, 2, 0.1f, 0.5f, false);
		// A chain of circles for x 875 to 959 whose centres fall from y 120 by (x - 875) / 3. The
		// radius grows from 3 to 11 because (x - 875) / 10 is integer division.
		for (int x = 875; x < 960; x++)
		{
			int y = 120 - (x - 875) / 3 - boundHoles[x];
			CreateCircle(null, new Vector2(x, y), 3f + (x - 875) / 10, GItems.lavaOld);
		}

		//****************************************
		//organic rock
		var organicRect = GetOrganicRect();
		// 0 to 1 cell of jitter added to the distances in the ellipse test.
		int[] boundOrganic = GenerateHeightLine(0, 1, 0.2f, 0.2f, false);
		Vector2 centerOrganic = organicRect.center;
		int2 sizeOrganic = organicRect.size;
		for (int x = organicRect.x; x < organicRect.xMax; x++)
		{
			for (int y = organicRect.y; y < organicRect.yMax; y++)
			{
				// With a 30 by 30 rect the vertical factor is 2, so the blob is an ellipse of
				// radius 15 across and 7.5 up and down.
				if (Mathf.Pow((Mathf.Abs(x - centerOrganic.x) + boundOrganic[x]), 2f) + Mathf.Pow((Mathf.Abs(y - centerOrganic.y) + boundOrganic[y]) * (2 * sizeOrganic.x / sizeOrganic.y), 2f) < 0.25f * sizeOrganic.x * sizeOrganic.x)
				{
					// Every 8th column and row that falls inside the blob gets the defense
					// variant.
					SWorld.Grid[x, y].m_contentId = (x % 8 == 0 && y % 8 == 0) ? GItems.organicRockDefenseLead.m_id : GItems.organicRock.m_id;
					SWorld.Grid[x, y].SetBgSurface(GSurfaces.bgOrganic);
					SWorld.Grid[x, y].SetCustomData(UnityEngine.Random.Range(0, 3));
					// The centre is (865, 115), so the heart is that cell and its four direct
					// neighbours; diagonals are 1.41 away and fail the test.
					if ((new Vector2(x, y) - centerOrganic).magnitude < 1.2f)
					{
						SWorld.Grid[x, y].m_contentId = GItems.organicRockHeart.m_id;
					}
				}
			}
		}

		//****************************************
		//bird boss
		RectInt birdZone = new RectInt(970, 160, 20, 12);
		// x 970 to 989 and y 160 to 171.
		CreateZoneIsland(birdZone, GSurfaces.bgRock, GItems.rockFlying, GItems.rockFlying);
		CreateVeins_Guaranteed(20f, GItems.rockGaz, birdZone, (int)(10 * oreRate), 20f, 2f, null);
		// Flying rock under air becomes sapphire in heavy mode, then sapphire directly under air
		// becomes dirt. The result is a dirt skin with sapphire beneath it.
		ReplaceTopRockByDirt(birdZone, GItems.rockFlying, GItems.sapphire);
		ReplaceTopRockByDirt(birdZone, GItems.sapphire, GItems.dirt, false);



	}

	//================================================================   
	public override CUnitMonster.CDesc[] GetMonstersList(Vector2 pos)
	{
		// Regions are tested in order and the first match wins. For example, (500, 300) skips the
		// lava test, fails y < 295, fails x < 376 and passes x < 601, giving cavernRight.
		if (pos.x < 823 && pos.y < 165)
		{
			return underCavernLava;
		}

		if (pos.x < 843 && pos.y < 360)
		{
			if (pos.y < 295)
			{
				return underCavern;
			}
			if (pos.x < 376)
			{
				return cavern;
			}
			if (pos.x < m_xDemons + 1)
			{
				return cavernRight;
			}
			return cavernFarRight;
		}
		// Example: (200, 700) is at or above 640, not in the x < 323 and y > 826 corner, and below
		// 891, so it returns ocean.
		if (pos.x < m_xFall - 20) 
		{
			
			if (pos.y < 496)
			{
				return aboveCavern;
			}
			if (pos.y < m_seaBottomMax + 40)
			{
				return bottomOcean;
			}

			// Matches the granite island (x 20 to 319, y 820 to 969).
			if (pos.x < 343 - 20 && pos.y > 826)
				return bigIsland;

			if (pos.y < m_seaTop - 9)
			{
				return ocean;
			}
			return oceanSurface;
		}

		if (pos.y > 800)
		{
			return outOfWorldTop;
		}

		return outOfWorld;
	}

	void SetBossesZones()
	{
		ChangeBossZones(GUnits.bossFirefly, new Vector2(512, 940),
																 new Vector2(64, 32),
																 new Vector2(220, 90),
																 new Vector2(270, 130));
		ChangeBossZones(GUnits.bossMadCrab, new Vector2(340, 536),
																 new Vector2(32, 32),
																 new Vector2(90, 90),
																 new Vector2(200, 130));
		ChangeBossZones(GUnits.bossDweller, new Vector2(526, 731),
																new Vector2(32, 32),
																new Vector2(100, 90),
																new Vector2(200, 130));
		// The two Balrog entries are centred 5 columns and 3 rows apart.
		ChangeBossZones(GUnits.bossBalrog, new Vector2(700 + 80, 340),
																new Vector2(32, 32),
																new Vector2(120, 90),
																new Vector2(200, 130));
		ChangeBossZones(GUnits.bossBalrog2, new Vector2(700 + 85, 343),
																new Vector2(32, 32),
																new Vector2(120, 90),
																new Vector2(200, 130));
	}

	void ChangeBossZones(CUnitBoss.CDesc bossDesc, Vector2 center, Vector2 zoneHomeSize, Vector2 zoneDetectSize, Vector2 zonePursuitSize)
	{
		// Draws the pursuit rect in blue, shrunk by 2 cells on each side.
		SMisc.DrawRect(new Rect(center - zonePursuitSize / 2 + 2 * Vector2.one, zonePursuitSize - 4 * Vector2.one), Color.blue, 1000f);

		// Each rect is centred on center. Mad crab's home is 32 by 32 around (340, 536), starting
		// at (324, 520).
		bossDesc.m_zoneHome = new Rect(center - zoneHomeSize / 2, zoneHomeSize);
		bossDesc.m_zoneDetect = new Rect(center - zoneDetectSize / 2, zoneDetectSize);
		bossDesc.m_zonePursuit = new Rect(center - zonePursuitSize / 2, zonePursuitSize);
	}

	/// <summary>
	/// Builds a new cell at every position in columns 0 to 899, dropping whatever the cell held
	/// before; light is reset to 0.
	/// </summary>
	void CreateBaseLayers(int[] lineLavaToRock, int[] lineRockToDirt, int[] lineCavernCeiling, int[] lineRockToGranit, int[] lineSeaBottom)
	{
		for (int x = 0; x < m_xFall; x++)
		{
			for (int y = 0; y < SWorld.Gs.y; y++)
			{
				CCell cell = new CCell();
				cell.m_contentId = 0;
				// Branch order: lava up to lineLavaToRock, then the rock and dirt band up to the
				// surface line, then an open cavern up to the ceiling, then rock, water and empty
				// space.
				if (y <= lineLavaToRock[x])
				{
					cell.m_contentId = GItems.lavaOld.m_id;
					cell.SetBgSurface(GSurfaces.bgLava);
				}
				else if (y <= m_surfaceLine[x])
				{
					if (y <= lineRockToDirt[x])
					{
						cell.m_contentId = GItems.rock.m_id;
						cell.SetBgSurface(GSurfaces.bgRock);
					}
					else if (y <= m_surfaceLine[x])
					{
						// The pit border wobbles between 599.5 and 600.5, so the lava pit starts
						// at column 600 or 601.
						var demonsPit = (x > m_xDemons + Mathf.Cos(y / 3f) / 2f);
						if (demonsPit)
						{
							cell.m_contentId = GItems.lavaOld.m_id;
							cell.SetBgSurface(GSurfaces.bgLava);
						}
						else
						{
							cell.m_contentId = GItems.rock.m_id;
							cell.SetBgSurface(GSurfaces.bgDirt);
						}
					}
				}
				else if (y >= lineCavernCeiling[x])
				{
					// Above the ceiling, rock lies below the sea bottom, water lies up to y 899,
					// and higher cells stay empty.
					if (y < lineSeaBottom[x])
					{
						cell.m_contentId = GItems.rock.m_id;
						cell.SetBgSurface(GSurfaces.bgRock);
					}
					else if (y < m_seaTop)
					{
						// Water grows with depth: 1.1 at y = 899 and 31 at y = 600.
						cell.m_water = 1f + 0.1f * (m_seaTop - y);
					}
				}
				cell.Light = 0;
				SWorld.Grid[x, y] = cell;
			}
		}
	}

	//heavy means a bit destructive on the rock sides
	void ReplaceTopRockByDirt(RectInt r, CItem oldRock, CItem newDirt, bool heavy = true)
	{
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				if (GetContent(i, j) == oldRock)
				{
					// A cell is a top cell when the one above is empty. Heavy mode also accepts
					// air 2 cells up, 3 where cos(1 + i / 10) > -0.3 and 4 where it is > 0.3. The
					// crust depth varies from 1 to 4 over about 63 columns.
					if (GetContent(i, j + 1) == null || (heavy && (GetContent(i, j + 2) == null || (GetContent(i, j + 3) == null && Mathf.Cos(1f + i / 10f) > -0.3f) || (GetContent(i, j + 4) == null && Mathf.Cos(1f + i / 10f) > 0.3f))))
					{
						SWorld.Grid[i, j].m_contentId = newDirt.m_id;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only cells that already have a background surface are touched, so open areas in the rect
	/// stay as they are.
	/// </summary>
	void CreateBossLair(RectInt r, CItem rareOre)
	{
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				if (SWorld.Grid[i, j].HasBgSurface())
				{
					// Mathf.Sign returns 1 for any non-negative i, so the vertical term is a fixed
					// 2-cell shift. The cosine term adds up to 2 cells of horizontal wobble to the
					// ellipse edge.
					if (Mathf.Pow((i - r.center.x + 2 * Mathf.Cos(i / 2f)) / (r.width / 2f), 2f) + Mathf.Pow((j - r.center.y + 2 * Mathf.Sign(i / 2f)) / (r.height / 2f), 2f) < 1f)
					{
						// Stays within 0.4 of the centre row. Cells above it are emptied and the
						// lower half becomes the lair floor.
						float firstDownLine = r.center.y - Mathf.Cos(i / 2f) / 5f + Mathf.Cos(i / 5f) / 5f;
						if (j > firstDownLine)
						{
							SWorld.Grid[i, j].m_contentId = 0;
						}
						else if (j > firstDownLine - 2f - 20 * Mathf.Cos(Mathf.PI * (i - r.center.x) / r.width))
						{
							// The lava floor is 2 + 20 cos(π dx / width) deep: 22 cells at the
							// centre column and 2 cells at the edges.
							SWorld.Grid[i, j].m_contentId = GItems.lavaOld.m_id;
						}
						if (GetContent(i, j) != null)
						{
							// Any remaining filled cell within 8 columns and 4 rows of the centre
							// becomes the rare ore; the lava floor keeps it to the lower half.
							if (new Vector2((i - r.center.x) / 2f, j - r.center.y).magnitude < 4)
							{
								SWorld.Grid[i, j].m_contentId = rareOre.m_id;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws one island per column along a centre line. Cells from centreHeight + minIterK up to
	/// centreHeight + maxIterK are filled, and veins of bottomMineral are added afterwards.
	/// </summary>
	void CreateZoneIsland(RectInt r, CSurfaceBg bgSurface, CItemCell bottomMineral, CItemCell topMineral = null)
	{
		// Despite the names, these are the centre-line heights at the left and right ends, each 70
		// to 95% of the way up the rect.
		int topHeight = r.y + (int)(Random.Range(0.7f, 0.95f) * r.height - 1);
		int bottomHeight = r.y + (int)(Random.Range(0.7f, 0.95f) * r.height - 1);

		for (int i = r.x; i < r.xMax; i++)
		{
			float coeff = (float)(i - r.x) / (float)r.width;
			int centerHeight = topHeight + (int)((bottomHeight - topHeight) * coeff);
			// Equals 0 at both edges and 1 in the middle, so the island tapers to nothing at its
			// sides.
			float parabol = Mathf.Sqrt(4 * coeff * (1f - coeff));
			int maxIterK = (int)((r.yMax - centerHeight) * (0.8f + 0.2f * Mathf.Cos(5f * coeff + 7 * r.y)) * parabol);
			int maxIterTopK = (int)(0.1f * (r.y - centerHeight) * (1f + 0.2f * Mathf.Cos(5f * coeff + 7 * r.y)) * parabol);
			int minIterK = (int)((r.y - centerHeight) * (0.8f + 0.2f * Mathf.Cos(10f * coeff + 3 * r.y)) * parabol);
			// minIterK is negative and large, so most of the island hangs below the centre line.
			// With r.y 0, height 100 and centre 80 at mid-width, the range is about -80 to +20.
			for (int j = minIterK; j <= maxIterK; j++)
			{
				int2 pos = new int2(i, centerHeight + j);
				if (!SWorld.GridRectM2.Contains(new Vector2(pos.x, pos.y)))
				{
					continue;
				}
				else
				{
					// maxIterTopK is about -0.1 times the depth, -6 to -10 in that example. Cells
					// above it get topMineral and deeper ones bottomMineral, and bottomMineral is
					// used everywhere when topMineral is null.
					SWorld.Grid[pos.x, pos.y].m_contentId = j <= maxIterTopK || topMineral == null ? bottomMineral.m_id : topMineral.m_id;
					SWorld.Grid[pos.x, pos.y].SetBgSurface(bgSurface);
				}
			}
		}
		CreateVeins(bottomMineral, r, 20, 30f, 8f, topMineral);
	}
}
