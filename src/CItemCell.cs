using UnityEngine;

/// <summary>
/// An item that takes a cell of the world grid: its hit points, colour, anchoring, electricity and
/// light. Subclasses say whether it is a block, carries forces and holds other items.
/// </summary>
public class CItemCell : CItem
{
	/// <summary>
	/// What the item needs around its cell to be placed (the native library reads it as an int).
	/// </summary>
	public enum Anchor { None, Everywhere, Bottom_Small, Special, NotPlacable, LeftRightBack_Big, Everywhere_Small, Everyside_Small }
	/// <summary>
	/// Which of its sides can hold a placed item: none, only its top, or every side.
	/// </summary>
	public enum Anchorable { Nowhere, Top, Everywhere }

	public ushort m_hpMax;
	public Color32 m_mainColor;
	public Anchor m_anchor;
	/// <summary>
	/// Above 0 produced, below 0 consumed; ±255 is a logic level.
	/// </summary>
	public int m_electricValue;
	/// <summary>
	/// Corner nodes the item connects to: 1 (i,j-1), 2 (i,j), 4 (i-1,j), 8 (i-1,j-1).
	/// </summary>
	public int m_electricityOutletFlags;
	public bool m_electricVariablePower;
	public Color24 m_light;
	public bool m_fireProof;
	public bool m_isActivable;
	public bool m_isModeChangeable;
	public bool m_isReversable;
	/// <summary>
	/// Side variants: for LeftRightBack_Big [0] held on the right, [1] on the left, [2] on both;
	/// for Everywhere_Small [0] held by the background.
	/// </summary>
	public CTile[] m_tilesAdditionalAnchors;

	public CItemCell(CTile tile, CTile tileIcon, ushort hpMax, uint mainColor, Anchor anchor) : base(tile, tileIcon)
	{
		m_hpMax = hpMax;
		m_mainColor = new Color32((byte)(mainColor >> 16), (byte)(mainColor >> 8), (byte)mainColor, 255);
		m_anchor = anchor;
	}

	public override void Init()
	{
		base.Init();
		// The variants are the next tiles to the right of the main one, on the same sheet.
		int nb = m_anchor == Anchor.LeftRightBack_Big ? 3 : (m_anchor == Anchor.Everywhere_Small ? 1 : 0);
		if (nb > 0 && m_tile != null)
		{
			m_tilesAdditionalAnchors = new CTile[nb];
			for (int k = 0; k < nb; k++)
			{
				m_tilesAdditionalAnchors[k] = new CTile(m_tile.m_tileIndex.x + 2 + k, m_tile.m_tileIndex.y, 1, m_tile.m_tileSize.x, m_tile.m_tileSize.y);
				m_tilesAdditionalAnchors[k].CreateSprite(m_tile.m_textureName);
			}
		}
	}

	public virtual bool IsBlock() { return false; }
	public virtual bool IsBlockDoor() { return false; }
	public virtual bool IsReceivingForces() { return false; }
	public virtual Anchorable IsAnchorableByBig() { return Anchorable.Nowhere; }
	public virtual Anchorable IsAnchorableBySmall() { return Anchorable.Nowhere; }
	public virtual bool IsDrawnOnForeground() { return false; }

	/// <summary>
	/// Null means the cell drops the item itself; an empty array means it drops nothing.
	/// </summary>
	public virtual CStack[] GetDroppedItems(int2 pos)
	{
		return null;
	}

	/// <summary>
	/// Run on every peer; the cell changed by the activation is marked for the network.
	/// </summary>
	public virtual void Activate_Local(CPlayer player, int2 pos)
	{
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}

	/// <summary>
	/// Turns the item around.
	/// </summary>
	public void ChangeMode_Local(int2 pos)
	{
		SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_IsXReversed, !SWorld.Grid[pos.x, pos.y].HasFlag(CCell.Flag_IsXReversed));
		SWorldNetwork.OnSetContent(pos.x, pos.y);
	}

	public virtual int GetElectricityProducedByItem(int i, int j)
	{
		return m_electricValue;
	}

	/// <summary>
	/// Whether the neighbours, background or backwall of p can hold the item, by its anchor; with
	/// inWorldOnly the cell must also be away from the grid border.
	/// </summary>
	public bool CanItemBeAnchoredAt(int2 p, bool inWorldOnly)
	{
		if (inWorldOnly && !SWorld.GridRectM2.Contains(p))
			return false;
		CCell[,] grid = SWorld.Grid;
		bool bottom = grid[p.x, p.y - 1].IsContentAnchorableBySmall() != Anchorable.Nowhere;
		bool sides = grid[p.x, p.y + 1].IsContentAnchorableBySmall() == Anchorable.Everywhere
			|| grid[p.x - 1, p.y].IsContentAnchorableBySmall() == Anchorable.Everywhere
			|| grid[p.x + 1, p.y].IsContentAnchorableBySmall() == Anchorable.Everywhere;
		switch (m_anchor)
		{
			case Anchor.NotPlacable:
				return false;
			case Anchor.Bottom_Small:
				return bottom;
			case Anchor.Everyside_Small:
				return bottom || sides;
			case Anchor.Everywhere_Small:
				return bottom || sides || grid[p.x, p.y].HasBgSurfaceOrBackwall();
			case Anchor.LeftRightBack_Big:
				return grid[p.x, p.y].HasBgSurfaceOrBackwall() || grid[p.x - 1, p.y].IsContentAnchorableByBig() == Anchorable.Everywhere || grid[p.x + 1, p.y].IsContentAnchorableByBig() == Anchorable.Everywhere;
			case Anchor.Special:
				// Plants need one of their minerals below; wires are checked when laid.
				CItem_Plant plant = this as CItem_Plant;
				return plant == null || System.Array.IndexOf(plant.m_conditions.m_minerals, grid[p.x, p.y - 1].GetContent()) >= 0;
			default:
				return true;
		}
	}
}
