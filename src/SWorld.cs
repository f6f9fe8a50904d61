using UnityEngine;

/// <summary>
/// The world grid: its cells and size, setting, damaging and destroying cells (with their drops),
/// forces and light queries. Its frame update runs the world simulation through SWorldDll: water,
/// forces (and the walls they break, on the host), electricity, the cells' slow processes and the
/// lighting around the camera; it also follows the sun with the clock.
/// </summary>
public class SWorld : SSingleton<SWorld>
{
	/// <summary>
	/// Cells along each side of the grid that the camera never shows (as SWorldDll.ResetDll tells
	/// the native library).
	/// </summary>
	public const int GridBorderNoCam = 13;
	/// <summary>
	/// Light of a cell that the drawing shows at its own colour (full sunlight is 200).
	/// </summary>
	const float LightNeutral = 200f;
	/// <summary>
	/// Clock length of dawn and dusk, in days.
	/// </summary>
	const float SunTransition = 0.04f;
	const double ElecPeriod = 0.1;
	const int LightMargin = 8;

	public static int2 Gs = new int2(1024, 1024);

	CCell[,] m_grid;
	CCellLocal[,] m_gridLocal;
	CListArray<int> m_cellsWithForce = new CListArray<int>(-1);
	double m_elecLastTime;

	public static CCell[,] Grid { get { return Inst.m_grid; } }
	public static Rect GridRect { get { return new Rect(0, 0, Gs.x, Gs.y); } }
	public static Rect GridRectM2 { get { return new Rect(2, 2, Gs.x - 4, Gs.y - 4); } }
	public static Rect GridRectCam { get { return new Rect(GridBorderNoCam, GridBorderNoCam, Gs.x - 2 * GridBorderNoCam, Gs.y - 2 * GridBorderNoCam); } }
	/// <summary>
	/// The cells (x * Gs.y + y) whose content adds forces, i.e. the walls.
	/// </summary>
	public static CListArray<int> CellsWithForce { get { return Inst.m_cellsWithForce; } }

	public static bool IsInWorld(Vector2 pos, int margin)
	{
		return pos.x >= margin && pos.y >= margin && pos.x < Gs.x - margin && pos.y < Gs.y - margin;
	}

	/// <summary>
	/// Open air: nothing in the cell and nothing behind it.
	/// </summary>
	public static bool IsSky(int2 p)
	{
		return Grid[p.x, p.y].m_contentId == 0 && !Grid[p.x, p.y].HasBgSurfaceOrBackwall();
	}

	/// <summary>
	/// An empty cave cell: nothing in the cell, ground behind it.
	/// </summary>
	public static bool IsTunnel(int2 p)
	{
		return Grid[p.x, p.y].m_contentId == 0 && Grid[p.x, p.y].HasBgSurface();
	}

	/// <summary>
	/// A wire touches a corner of the cell.
	/// </summary>
	public static bool IsWireAroundNode(int x, int y)
	{
		for (int i = x - 1; i <= x + 1; i++)
			for (int j = y - 1; j <= y + 1; j++)
				if (Grid[i, j].HasFlag(CCell.Flag_HasWireRight | CCell.Flag_HasWireTop))
					return true;
		return false;
	}

	public static CCellLocal GetCellLocal(int i, int j)
	{
		return Inst.m_gridLocal[i, j] ?? (Inst.m_gridLocal[i, j] = new CCellLocal());
	}

	/// <summary>
	/// Damages the content of the cells within radius, except content with more than maxBlockHp hit
	/// points (-1: no limit).
	/// </summary>
	public static void DoDamageAOE(Vector2 center, int radius, int damage, int maxBlockHp)
	{
		foreach (int2 p in CellsAround(center, radius))
		{
			CItemCell content = Grid[p.x, p.y].GetContent();
			if (content != null && (maxBlockHp < 0 || content.m_hpMax <= maxBlockHp))
				Inst.DoDamageToCell(p, (ushort)Mathf.Clamp(damage, 0, ushort.MaxValue), 2, false);
		}
	}

	/// <summary>
	/// Sets burning what can burn within radius: plants, grass and content that is not fireproof.
	/// </summary>
	public static void SetFireAround(Vector2 pos, float radius)
	{
		foreach (int2 p in CellsAround(pos, radius))
		{
			CItemCell content = Grid[p.x, p.y].GetContent();
			if (Grid[p.x, p.y].HasGrass() || (content != null && !content.m_fireProof && !(content is CItem_Mineral)))
			{
				Grid[p.x, p.y].SetFlag(CCell.Flag_IsBurning, true);
				SWorldNetwork.OnSetContent(p.x, p.y);
			}
		}
	}

	/// <summary>
	/// A flash: the colour, fading with the distance, over the light of the cells within radius;
	/// the lighting pass then fades it.
	/// </summary>
	public static void SetLightAround(int2 pos, float radius, Color24 color)
	{
		Vector2 center = (Vector2)pos + Vector2.one * 0.5f;
		foreach (int2 p in CellsAround(center, radius))
		{
			float k = 1f - ((Vector2)p + Vector2.one * 0.5f - center).magnitude / (radius + 1f);
			Color24 l = Grid[p.x, p.y].m_light;
			Grid[p.x, p.y].m_light = new Color24((byte)Mathf.Max(l.r, color.r * k), (byte)Mathf.Max(l.g, color.g * k), (byte)Mathf.Max(l.b, color.b * k));
		}
	}

	/// <summary>
	/// The feet position of a player spawning: on the ground of the best spawn cell.
	/// </summary>
	public static Vector2 GetBestValidSpawnPoint(bool onlyShip)
	{
		int2 p = SSingleton<SWorldDll>.Inst.GetBestSpawnPoint(onlyShip);
		return new Vector2(p.x + 0.5f, p.y);
	}

	/// <summary>
	/// The cells of the grid (2 cells away from its border) whose centre is within radius.
	/// </summary>
	static System.Collections.Generic.IEnumerable<int2> CellsAround(Vector2 center, float radius)
	{
		int r = Mathf.CeilToInt(radius);
		int2 c = new int2(center);
		for (int i = c.x - r; i <= c.x + r; i++)
			for (int j = c.y - r; j <= c.y + r; j++)
				if (i >= 2 && j >= 2 && i < Gs.x - 2 && j < Gs.y - 2 && (new Vector2(i + 0.5f, j + 0.5f) - center).sqrMagnitude <= radius * radius + 0.5f)
					yield return new int2(i, j);
	}

	public void GenerateEmptyWorld()
	{
		m_grid = new CCell[Gs.x, Gs.y];
		m_gridLocal = new CCellLocal[Gs.x, Gs.y];
		m_cellsWithForce.Clear();
	}

	public void SetContent(int i, int j, CItemCell item)
	{
		SetContent(new int2(i, j), item);
	}

	/// <summary>
	/// Puts the item in the cell (null empties it) at full hit points, or behind it as its
	/// backwall. A new content clears the previous one's state (custom data, grass, fire...);
	/// setting the same content again keeps it.
	/// </summary>
	public void SetContent(int2 pos, CItemCell item, bool isBackwall = false)
	{
		ref CCell cell = ref m_grid[pos.x, pos.y];
		if (isBackwall)
		{
			cell.SetBackwall(item as CItem_Wall);
		}
		else
		{
			bool wasAddingForces = cell.IsContentAddingForces();
			ushort id = SItems.GetId(item);
			if (cell.m_contentId != id)
			{
				cell.SetCustomData(0);
				cell.SetFlag(CCell.Flag_IsXReversed | CCell.Flag_IsPowered | CCell.Flag_IsBurning, false);
				cell.SetGrass(false);
				cell.SetDeadPlant(false);
			}
			cell.m_contentId = id;
			cell.m_contentHP = item != null ? item.m_hpMax : (ushort)0;
			UpdateForcesOfModifiedCell(pos.x, pos.y, wasAddingForces);
		}
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}

	/// <summary>
	/// Removes the content, or the backwall when there is no content. Drop mode 0 drops nothing;
	/// otherwise the content's drops (itself by default) are created, flying to the player by
	/// whom it was destroyed, if any.
	/// </summary>
	public void DestroyCell(int2 pos, int dropMode, bool isSound = false, CUnitPlayer by = null)
	{
		CItemCell content = m_grid[pos.x, pos.y].GetContent();
		CItem_Wall backwall = m_grid[pos.x, pos.y].GetBackwall();
		if (content == null && backwall == null)
			return;
		CItemCell destroyed = content ?? backwall;
		CStack[] drops = content != null ? content.GetDroppedItems(pos) : null;
		if (content != null)
			SetContent(pos, null);
		else
			SetContent(pos, null, true);

		Vector2 center = (Vector2)pos + Vector2.one * 0.5f;
		if (dropMode != 0)
		{
			if (drops == null)
				SPickups.CreatePickup(destroyed, 1f, center, false, null, by);
			else
				for (int k = 0; k < drops.Length; k++)
					for (int n = 0; n < drops[k].m_nb; n++)
						SPickups.CreatePickup(drops[k].m_item, drops[k].m_probability, center, false, null, by);
		}
		if (isSound)
			SSingleton<SParticles>.Inst.EmitMultiple(10, new Rect(pos.x, pos.y, 1, 1), 5, destroyed.m_mainColor, SParticles.Type.Miniturizor);
	}

	/// <summary>
	/// Takes hit points off the content and destroys it when none are left.
	/// </summary>
	public void DoDamageToCell(int2 pos, ushort damage = 1, int dropMode = 2, bool isSound = false, CUnitPlayer attacker = null)
	{
		if (m_grid[pos.x, pos.y].m_contentId == 0)
			return;
		if (m_grid[pos.x, pos.y].m_contentHP > damage)
		{
			m_grid[pos.x, pos.y].m_contentHP -= damage;
			SWorldNetwork.OnSetContent(pos.x, pos.y);
		}
		else
		{
			DestroyCell(pos, dropMode, isSound, attacker);
		}
	}

	public void RepairCell_local(int2 pos, short amount)
	{
		CItemCell content = m_grid[pos.x, pos.y].GetContent();
		if (content != null)
			m_grid[pos.x, pos.y].m_contentHP = (ushort)Mathf.Clamp(m_grid[pos.x, pos.y].m_contentHP + amount, 0, content.m_hpMax);
	}

	/// <summary>
	/// A wall is being replaced by another (SetContent follows): the old one is taken down and
	/// dropped.
	/// </summary>
	public void ReplaceWall(int2 pos, CItem_Wall oldWall, CItem_Wall newWall)
	{
		DestroyCell(pos, 2);
	}

	public CItemCell GetCellContent(int2 p)
	{
		return m_grid[p.x, p.y].GetContent();
	}

	public CItemCell GetCellContent(Vector2 p)
	{
		return m_grid[(int)p.x, (int)p.y].GetContent();
	}

	/// <summary>
	/// The largest force across the four edges of the cell.
	/// </summary>
	public float GetForceMaxInCell(int i, int j)
	{
		return Mathf.Max(Mathf.Max(Mathf.Abs(m_grid[i, j].m_forceX), Mathf.Abs(m_grid[i + 1, j].m_forceX)),
			Mathf.Max(Mathf.Abs(m_grid[i, j].m_forceY), Mathf.Abs(m_grid[i, j + 1].m_forceY)));
	}

	/// <summary>
	/// Keeps CellsWithForce in step after the cell's content changed; wasAddingForces tells
	/// whether the previous content added forces.
	/// </summary>
	public void UpdateForcesOfModifiedCell(int x, int y, bool wasAddingForces)
	{
		bool isAddingForces = m_grid[x, y].IsContentAddingForces();
		if (wasAddingForces && !isAddingForces)
			m_cellsWithForce.RemoveFirst(x * Gs.y + y);
		else if (!wasAddingForces && isAddingForces)
			m_cellsWithForce.Add(x * Gs.y + y);
	}

	/// <summary>
	/// Brightness at pos: 1 in full sunlight.
	/// </summary>
	public float GetLight(Vector2 pos, bool interpolated = false)
	{
		Color c = interpolated ? GetLightColor(pos) : (Color)LightToColor(m_grid[(int)pos.x, (int)pos.y].m_light);
		return 2f * Mathf.Max(c.r, Mathf.Max(c.g, c.b));
	}

	/// <summary>
	/// Light at pos, interpolated between the centres of the four nearest cells; 0.5 shows a sprite
	/// at its own colour.
	/// </summary>
	public Color GetLightColor(Vector2 pos)
	{
		float x = Mathf.Clamp(pos.x - 0.5f, 0, Gs.x - 1.001f);
		float y = Mathf.Clamp(pos.y - 0.5f, 0, Gs.y - 1.001f);
		int i = (int)x, j = (int)y;
		float fx = x - i, fy = y - j;
		Color c00 = LightToColor(m_grid[i, j].m_light), c10 = LightToColor(m_grid[i + 1, j].m_light);
		Color c01 = LightToColor(m_grid[i, j + 1].m_light), c11 = LightToColor(m_grid[i + 1, j + 1].m_light);
		return Color.Lerp(Color.Lerp(c00, c10, fx), Color.Lerp(c01, c11, fx), fy);
	}

	public Color32 GetLightColor32(Vector2 pos)
	{
		return GetLightColor(pos);
	}

	static Color LightToColor(Color24 l)
	{
		return new Color(l.r * 0.5f / LightNeutral, l.g * 0.5f / LightNeutral, l.b * 0.5f / LightNeutral, 1f);
	}

	public bool IsItemAround(Vector2 pos, int radius, params CItemCell[] items)
	{
		foreach (int2 p in CellsAround(pos, radius))
			if (System.Array.IndexOf(items, m_grid[p.x, p.y].GetContent()) >= 0)
				return true;
		return false;
	}

	public bool IsLavaOldAround(Vector2 pos)
	{
		return IsItemAround(pos, 10, GItems.lavaOld);
	}

	/// <summary>
	/// Sunlight from the clock: full by day, low by night (the night is centred on clock 0), with
	/// a short dawn and dusk; an eclipse keeps it at night level.
	/// </summary>
	public void UpdateLightSunValue()
	{
		float halfNight = 0.5f * SOutgame.Params.m_nightDuration / SOutgame.Params.m_dayDurationTotal;
		float clock = Mathf.Repeat(GVars.m_clock, 1f);
		float fromMidnight = Mathf.Min(clock, 1f - clock);
		float day = Mathf.Clamp01((fromMidnight - halfNight) / SunTransition + 0.5f);
		if (SEnvironment.GetEnvironmentCurrent().m_sunEclipse)
			day = 0f;
		G.m_sunLight = Mathf.Lerp(G.m_sunLightNight, G.m_sunLightDay, day);
	}

	/// <summary>
	/// Last world setup of a new, joined or loaded game: the walls' list and the light.
	/// </summary>
	public void OnStartGame_FinalStep()
	{
		m_cellsWithForce.Clear();
		for (int i = 0; i < Gs.x; i++)
			for (int j = 0; j < Gs.y; j++)
				if (m_grid[i, j].IsContentAddingForces())
					m_cellsWithForce.Add(i * Gs.y + j);
		m_elecLastTime = GVars.m_simuTimeD;
		UpdateLightSunValue();
		for (int k = 0; k < 4; k++)
			SSingleton<SWorldDll>.Inst.ProcessLightingSquare(new int2(1, 1), Gs - int2.one);
	}

	protected override void OnUpdateSimu()
	{
		if (m_grid == null)
			return;
		SWorldDll dll = SSingleton<SWorldDll>.Inst;
		double time = GVars.m_simuTimeD;
		UpdateLightSunValue();

		dll.ProcessWater(GVars.m_worldTimeD, SMain.WorldDeltaTimeD, 1, SGame.RainRate > 0f ? SOutgame.Params.m_cloudRadius : 0, SGame.GetCloudPosX());

		dll.ProcessForces();
		if (!SNetwork.IsClient())
			BreakOverloadedWalls();

		if (time >= m_elecLastTime + ElecPeriod || time < m_elecLastTime)
		{
			dll.ProcessElectricity(time, time - m_elecLastTime);
			m_elecLastTime = time;
		}

		dll.ProcessSimu(time, SMain.SimuDeltaTimeD);

		int2 min = new int2(Mathf.Max(1, (int)G.m_camMin.x - LightMargin), Mathf.Max(1, (int)G.m_camMin.y - LightMargin));
		int2 max = new int2(Mathf.Min(Gs.x - 1, (int)G.m_camMax.x + LightMargin), Mathf.Min(Gs.y - 1, (int)G.m_camMax.y + LightMargin));
		dll.ProcessLightingSquare(min, max);

		// The water drawn follows the simulated water smoothly.
		float k = Mathf.Clamp01(5f * SMain.SimuDeltaTime);
		for (int i = min.x; i < max.x; i++)
			for (int j = min.y; j < max.y; j++)
				GetCellLocal(i, j).m_waterSlowed += (m_grid[i, j].m_water - GetCellLocal(i, j).m_waterSlowed) * k;
	}

	/// <summary>
	/// Host side: walls whose force has passed their resistance break (with their drop).
	/// </summary>
	void BreakOverloadedWalls()
	{
		int[] cells = m_cellsWithForce.GetArray();
		for (int k = m_cellsWithForce.Count - 1; k >= 0; k--)
		{
			int x = cells[k] / Gs.y, y = cells[k] % Gs.y;
			CItem_Wall wall = m_grid[x, y].GetContent() as CItem_Wall;
			if (wall != null && GetForceMaxInCell(x, y) > wall.m_forceResist)
				DestroyCell(new int2(x, y), 2, true);
		}
	}
}
