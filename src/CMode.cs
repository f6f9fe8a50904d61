/*
 * A game mode, one per mod, made from the mod's Lua "mod" descriptor. It generates the world, gives
 * the starting items and reacts to the game's events; the subclasses override what differs. The
 * protected helpers below are the generation tools the modes share: noisy height lines, veins of
 * an item (or tunnels when the item is null), downward shafts and circles, all written straight
 * into SWorld.Grid with UnityEngine.Random, so a mode that seeds it gets the same world again.
 */
using UnityEngine;

public class CMode : CDesc
{
	/// <summary>
	/// The mod's folder name.
	/// </summary>
	public string m_name;
	/// <summary>
	/// The mod whose descriptors this one falls back to; null for a root mod.
	/// </summary>
	public string m_modParent;
	public bool m_isMulti;
	public bool m_noPeacefulMode;
	public int m_spriteClockYOffset;

	public CMode()
	{
	}

	//----------------------
	// Events of the game

	/// <summary>
	/// Fills SWorld.Grid and sets the spawn and ship positions. The base world is plain ground: dirt
	/// over rock under a wavy surface, the spawn in the middle and the ship beside it.
	/// </summary>
	public virtual void GenerateGround()
	{
		int[] surface = GenerateHeightLine(SWorld.Gs.y / 2 - 10, SWorld.Gs.y / 2 + 10, 0.3f, 0.5f, true);
		for (int i = 0; i < SWorld.Gs.x; i++)
		{
			for (int j = 0; j < SWorld.Gs.y; j++)
			{
				CCell cell = default(CCell);
				if (j <= surface[i])
				{
					cell.m_contentId = (j > surface[i] - 20 ? GItems.dirt : GItems.rock).m_id;
					cell.SetBgSurface(j > surface[i] - 20 ? GSurfaces.bgDirt : GSurfaces.bgRock);
				}
				SWorld.Grid[i, j] = cell;
			}
		}
		int x = SWorld.Gs.x / 2;
		SOutgame.Params.m_spawnPos = new int2(x - 4, surface[x - 4] + 1);
		SOutgame.Params.m_shipPos = new int2(x + 3, surface[x + 3] + 2);
	}

	public virtual void OnPresimulationFinished() {}

	/// <summary>
	/// The local player spawns and gets the starting items.
	/// </summary>
	public virtual void OnNewGame()
	{
		SUnits.SpawnUnit(GUnits.player, SWorld.GetBestValidSpawnPoint(false), SNetwork.GetMyPlayer().m_unitPlayerId);
		CreateInitialPlayerItems(SNetwork.GetMyPlayer());
	}

	public virtual void OnJoinGame() {}
	public virtual void OnClientJoinGame(CPlayer player, bool alreadyRegistered) {}
	public virtual void OnStartGame_FinalStep() {}
	public virtual void OnLoadData(int build) {}
	/// <summary>
	/// Each frame during play.
	/// </summary>
	public virtual void Update() {}

	/// <summary>
	/// At dawn (run by the host): one more night survived.
	/// </summary>
	public virtual void OnEndOfNight()
	{
		GVars.m_nbNightsSurvived++;
		Debug.Log(SDebug.Tabs + "- End of night: " + GVars.m_nbNightsSurvived + " nights survived");
	}

	public virtual float GetNightSpawnMultiplier() { return 1f; }
	public virtual void OnMonsterHit(CUnitMonster m, CUnit attacker) {}
	/// <summary>
	/// The monsters living around pos; null for none.
	/// </summary>
	public virtual CUnitMonster.CDesc[] GetMonstersList(Vector2 pos) { return null; }
	public virtual void CreateInitialPlayerItems(CPlayer player, bool addInInventory = true) {}

	/// <summary>
	/// The starting items. No item of the game is an oxygen bottle yet, so moreOxygenBottle only
	/// shows in the log.
	/// </summary>
	public void CreateInitialPlayerItems(CPlayer player, bool moreOxygenBottle, bool addInInventory = true)
	{
		CreateInitialPlayerItems(player, addInInventory);
		Debug.Log(SDebug.Tabs + "- Initial items with more oxygen: " + moreOxygenBottle);
	}

	/// <summary>
	/// Where the organic rock mass goes.
	/// </summary>
	public virtual RectInt GetOrganicRect() { return new RectInt(new int2(SWorld.Gs.x / 2, 100), 120, 60); }
	/// <summary>
	/// Scales the share of the 42 generation water steps that rain: 1 rains for the first 15.
	/// </summary>
	public virtual float GetGenerationWater_WaterPartMult() { return 1f; }
	/// <summary>
	/// Seconds of simulation of each generation water step.
	/// </summary>
	public virtual float GetGenerationWater_DtDuration() { return 2f; }

	//----------------------
	// Generation helpers

	/// <summary>
	/// A smooth random line of values in [min, max], long enough to be indexed by x or by y.
	/// frequency sets how fast it waves (0.1 slow, 1 fast), roughness how much small waves add to
	/// the large one. With y_specified the line is a ground to walk on: next values differ by 1 at
	/// most.
	/// </summary>
	protected int[] GenerateHeightLine(int min, int max, float frequency, float roughness, bool y_specified = false)
	{
		int[] line = new int[Mathf.Max(SWorld.Gs.x, SWorld.Gs.y)];
		// Three octaves of sines with random phases; octave k waves 2.3^k faster and weighs
		// roughness^k.
		float[] phases = { Random.Range(0f, 100f), Random.Range(0f, 100f), Random.Range(0f, 100f) };
		float weightSum = 1f + roughness + roughness * roughness;
		for (int i = 0; i < line.Length; i++)
		{
			float v = 0f;
			for (int k = 0; k < 3; k++)
			{
				v += Mathf.Pow(roughness, k) * Mathf.Sin(phases[k] + i * 0.04f * frequency * Mathf.Pow(2.3f, k));
			}
			line[i] = min + Mathf.RoundToInt((0.5f + 0.5f * v / weightSum) * (max - min));
			if (y_specified && i > 0)
			{
				line[i] = Mathf.Clamp(line[i], line[i - 1] - 1, line[i - 1] + 1);
			}
		}
		return line;
	}

	/// <summary>
	/// Veins in the rows [yMin, yMax) and columns [xMin, xMax) (xMax -1: the whole width), one
	/// started at random in each period x period square.
	/// </summary>
	protected void CreateVeins(CItem item, int yMin, int yMax, int period, float length, float width, CItem replaceOnly = null, CSurfaceBg bg = null, int xMin = 0, int xMax = -1, bool clearWater = false)
	{
		CreateVeins(item, new RectInt(xMin, yMin, (xMax < 0 ? SWorld.Gs.x : xMax) - xMin, yMax - yMin), period, length, width, replaceOnly, bg, clearWater);
	}

	/// <summary>
	/// Veins started in each period x period square of rect and kept inside it: random walks of
	/// length cells, width cells thick. A null item digs tunnels. replaceOnly: null replaces any filled cell, CItem.None only
	/// empty cells, an item only cells of that item. bg, if given, becomes the cells' background;
	/// clearWater removes the water of the cells written.
	/// </summary>
	protected void CreateVeins(CItem item, RectInt rect, int period, float length, float width, CItem replaceOnly = null, CSurfaceBg bg = null, bool clearWater = false)
	{
		period = Mathf.Max(1, period);
		for (int i = rect.x; i < rect.xMax; i += period)
		{
			for (int j = rect.y; j < rect.yMax; j += period)
			{
				CreateVein(item, new Vector2(i + Random.value * period, j + Random.value * period), length, width, replaceOnly, bg, clearWater, rect);
			}
		}
	}

	/// <summary>
	/// Veins as CreateVeins, then more at random points of rect until at least nbGuaranteed of them
	/// have written a cell (the fraction of nbGuaranteed is a chance of one more).
	/// </summary>
	protected void CreateVeins_Guaranteed(float nbGuaranteed, CItem item, RectInt rect, int period, float length, float width, CItem replaceOnly = null, CSurfaceBg bg = null, bool clearWater = false)
	{
		int nbWanted = (int)nbGuaranteed + (Random.value < nbGuaranteed % 1f ? 1 : 0);
		int nb = 0;
		period = Mathf.Max(1, period);
		for (int i = rect.x; i < rect.xMax; i += period)
		{
			for (int j = rect.y; j < rect.yMax; j += period)
			{
				nb += CreateVein(item, new Vector2(i + Random.value * period, j + Random.value * period), length, width, replaceOnly, bg, clearWater, rect) ? 1 : 0;
			}
		}
		for (int k = 0; nb < nbWanted && k < 1000 + 100 * nbWanted; k++)
		{
			nb += CreateVein(item, new Vector2(rect.x + Random.value * rect.width, rect.y + Random.value * rect.height), length, width, replaceOnly, bg, clearWater, rect) ? 1 : 0;
		}
	}

	/// <summary>
	/// Shafts going down from the top of rect to its bottom, one started in each period of columns;
	/// lengthMax (-1 for none) caps their length.
	/// </summary>
	protected void CreateVeinsDown(CItem item, RectInt rect, int period, float widthMin, float widthMax, CItem replaceOnly = null, bool clearWater = false, int lengthMax = -1)
	{
		for (int i = rect.x; i < rect.xMax; i += Mathf.Max(1, period))
		{
			CreateShaft(item, i + Random.value * period, rect, widthMin, widthMax, replaceOnly, clearWater, lengthMax);
		}
	}

	/// <summary>
	/// nb shafts going down from row yStart to the bottom of the world in the columns [xMin, xMax],
	/// each started at a random column.
	/// </summary>
	protected void CreateVeinDown(CItem item, int nb, int yStart, int xMin, int xMax, float widthMin, float widthMax, CItem replaceOnly = null, bool clearWater = false, int lengthMax = -1)
	{
		for (int k = 0; k < nb; k++)
		{
			CreateShaft(item, Random.Range((float)xMin, xMax), new RectInt(xMin, 0, xMax - xMin + 1, yStart + 1), widthMin, widthMax, replaceOnly, clearWater, lengthMax);
		}
	}

	protected void CreateCircle(CItem item, Vector2 center, float radius, CItem replaceOnly = null, CSurfaceBg bg = null)
	{
		Paint(item, center, radius, replaceOnly, bg, false, new RectInt(0, 0, SWorld.Gs.x, SWorld.Gs.y));
	}

	/// <summary>
	/// The content of a cell; null for an empty cell and off the grid.
	/// </summary>
	protected CItemCell GetContent(int x, int y)
	{
		return x >= 0 && y >= 0 && x < SWorld.Gs.x && y < SWorld.Gs.y ? SWorld.Grid[x, y].GetContent() : null;
	}

	/// <summary>
	/// One vein from start, inside clip: a walk that turns a little at each cell. True if it wrote
	/// a cell.
	/// </summary>
	bool CreateVein(CItem item, Vector2 start, float length, float width, CItem replaceOnly, CSurfaceBg bg, bool clearWater, RectInt clip)
	{
		bool written = false;
		Vector2 pos = start;
		float angle = Random.value * 2f * Mathf.PI;
		for (int k = 0; k < length; k++)
		{
			written |= Paint(item, pos, width / 2f, replaceOnly, bg, clearWater, clip);
			angle += Random.Range(-0.5f, 0.5f);
			pos += SMisc.GetVector(angle);
		}
		return written;
	}

	/// <summary>
	/// One shaft from the top of clip down to its bottom, drifting sideways.
	/// </summary>
	void CreateShaft(CItem item, float x, RectInt clip, float widthMin, float widthMax, CItem replaceOnly, bool clearWater, int lengthMax)
	{
		for (int y = clip.yMax - 1; y >= clip.y && (lengthMax < 0 || clip.yMax - 1 - y < lengthMax); y--)
		{
			x += Random.Range(-0.7f, 0.7f);
			Paint(item, new Vector2(x, y), Random.Range(widthMin, widthMax) / 2f, replaceOnly, null, clearWater, clip);
		}
	}

	/// <summary>
	/// Writes item in the cells of the disc (at least the cell under center) that lie in clip and
	/// inside the grid's 1-cell border. True if a cell was written.
	/// </summary>
	bool Paint(CItem item, Vector2 center, float radius, CItem replaceOnly, CSurfaceBg bg, bool clearWater, RectInt clip)
	{
		bool written = false;
		int iMax = Mathf.Min(Mathf.Min(SWorld.Gs.x - 2, clip.xMax - 1), Mathf.FloorToInt(center.x + radius));
		int jMax = Mathf.Min(Mathf.Min(SWorld.Gs.y - 2, clip.yMax - 1), Mathf.FloorToInt(center.y + radius));
		for (int i = Mathf.Max(Mathf.Max(1, clip.x), Mathf.FloorToInt(center.x - radius)); i <= iMax; i++)
		{
			for (int j = Mathf.Max(Mathf.Max(1, clip.y), Mathf.FloorToInt(center.y - radius)); j <= jMax; j++)
			{
				bool inDisc = (new Vector2(i + 0.5f, j + 0.5f) - center).sqrMagnitude <= radius * radius || (i == (int)center.x && j == (int)center.y);
				ushort id = SWorld.Grid[i, j].m_contentId;
				if (!inDisc || (replaceOnly == CItem.None ? id != 0 : replaceOnly != null ? id != replaceOnly.m_id : id == 0))
				{
					continue;
				}
				SWorld.Grid[i, j].m_contentId = item != null ? item.m_id : (ushort)0;
				if (bg != null)
				{
					SWorld.Grid[i, j].SetBgSurface(bg);
				}
				if (clearWater)
				{
					SWorld.Grid[i, j].m_water = 0f;
				}
				written = true;
			}
		}
		return written;
	}
}
