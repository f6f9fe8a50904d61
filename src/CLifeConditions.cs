/*
 * Stores the ranges of altitude, light, water above and water inside a cell, plus options for
 * grass, fire and minerals, and tests a world grid cell against them. Both checks treat the cell
 * at (i, j) as the ground and the cell at (i, j+1) above it as the space the growth fills, so j+1
 * must be inside SWorld.Grid.
 */
using UnityEngine;

public class CLifeConditions
{
	public int m_altMin;
	public int m_altMax;
	public int m_lightMin;				//0 in the dark of cave. 1 of full daylight. We only put 0 or 1 here.
	public int m_lightMax;
	public float m_waterAboveMin;
	public float m_waterAboveMax;
	public float m_waterInMineralMin;	//0 : no water. 1 : saturation. Can be, for exemple, >0.5 to grow in wet soil.
	public float m_waterInMineralMax;
	public bool m_nograss;
	public bool m_grass;
	public bool m_isFireProof;
	public CItem_Mineral[] m_minerals;

	/// <summary>
	/// The defaults accept altitude 0 to 1024, light 0 to 1, water above 0 to 10, water in the
	/// ground 0 to 1, and both grassy and bare ground; m_minerals is stored but never read by the
	/// checks in this class.
	/// </summary>
	public CLifeConditions(int altMin = 0, int altMax = 1024, int lightMin = 0,	int lightMax = 1,
									 float waterAboveMin = 0, float waterAboveMax = 10,
									 float waterInMineralMin = 0, float waterInMineralMax = 1,
									 bool okIfNoGrass = true, bool okIfGrass = true, bool isFireProof = false, params CItem_Mineral[] minerals)
	{
		m_altMin = altMin;
		m_altMax = altMax;
		m_lightMin = lightMin;
		m_lightMax = lightMax;
		m_waterAboveMin = waterAboveMin;
		m_waterAboveMax = waterAboveMax;
		m_waterInMineralMin = waterInMineralMin;
		m_waterInMineralMax = waterInMineralMax;
		m_nograss = okIfNoGrass;
		m_grass = okIfGrass;
		m_minerals = minerals;
		m_isFireProof = isFireProof;
	}

	/// <summary>
	/// Every bound is inclusive, and the altitude tested is the row index j itself: with the
	/// defaults, j = 1024 passes and j = 1025 fails. The cell above must be passable, and the
	/// ground must not be burning.
	/// </summary>
	public bool CheckConditionsForGrass(int i, int j)
	{
		CCell[,] grid = SWorld.Grid;
		return grid[i, j+1].IsPassable() && j >= m_altMin && j <= m_altMax &&
								grid[i, j+1].m_light.b >= m_lightMin && grid[i, j+1].m_light.b <= m_lightMax &&
								grid[i, j+1].m_water >= m_waterAboveMin && grid[i, j+1].m_water <= m_waterAboveMax &&
								grid[i, j].m_water >= m_waterInMineralMin && grid[i, j].m_water <= m_waterInMineralMax &&
								!grid[i, j].HasFlag(CCell.Flag_IsBurning);
	}

	/// <summary>
	/// Unlike the grass check, the cell above must be empty (content id 0) or already hold this
	/// same plant. The ground's grass state decides whether m_grass or m_nograss applies. When
	/// checkLava is true, lava above must match m_isFireProof, so a fireproof plant then needs lava
	/// and any other plant needs none.
	/// </summary>
	public bool CheckConditionsForPlant(int i, int j, CItem_Plant plant, bool checkLava = false)
	{
		CCell[,] grid = SWorld.Grid;
		return (grid[i, j+1].m_contentId == 0 || grid[i, j+1].m_contentId == plant.m_id) &&
								j >= m_altMin && j <= m_altMax &&
								grid[i, j+1].m_light.b >= m_lightMin && grid[i, j+1].m_light.b <= m_lightMax &&
								grid[i, j+1].m_water >= m_waterAboveMin && (!checkLava || grid[i, j+1].IsLava() == m_isFireProof) &&
								grid[i, j+1].m_water <= m_waterAboveMax &&
								grid[i, j].m_water >= m_waterInMineralMin && grid[i, j].m_water <= m_waterInMineralMax &&
								(grid[i, j].HasGrass() ? m_grass : m_nograss) &&
								!grid[i, j].HasFlag(CCell.Flag_IsBurning);
	}
}
