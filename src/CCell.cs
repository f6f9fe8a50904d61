using System.IO;
using UnityEngine;

/// <summary>
/// One cell of the world grid. The native world library gets the whole grid (cell (x, y) is
/// element x * Gs.y + y) and reads and writes these fields in the same order, so the struct holds
/// numeric fields only. m_flags also packs the custom data (bits 0-2), the background surface id
/// (bits 13-15) and the backwall item id (bits 16-31), so a network update of the flags carries
/// them all.
/// </summary>
public struct CCell
{
	public const uint Flag_CustomData0 = 1u << 0;
	public const uint Flag_HasWireRight = 1u << 3;
	public const uint Flag_HasWireTop = 1u << 4;
	public const uint Flag_IsBurning = 1u << 5;
	public const uint Flag_IsLava = 1u << 6;
	public const uint Flag_IsMapped = 1u << 7;
	public const uint Flag_IsPowered = 1u << 8;
	public const uint Flag_IsXReversed = 1u << 9;
	public const uint Flag_WaterFall = 1u << 10;
	private const uint Flag_Grass = 1u << 11;
	private const uint Flag_DeadPlant = 1u << 12;
	private const uint CustomDataMask = 7u;
	private const int BgShift = 13;
	private const uint BgMask = 7u << BgShift;
	private const int BackwallShift = 16;

	public ushort m_contentId;
	public ushort m_contentHP;
	public float m_water;
	public uint m_flags;
	/// <summary>
	/// Force across the left edge (against cell i-1) and the bottom edge (against cell j-1),
	/// written by the native forces pass.
	/// </summary>
	public float m_forceX, m_forceY;
	public Color24 m_light;
	public byte m_elecProd;
	public byte m_elecCons;

	/// <summary>
	/// The brightest channel; setting it makes the light grey at that level.
	/// </summary>
	public int Light
	{
		get { return System.Math.Max(m_light.r, System.Math.Max(m_light.g, m_light.b)); }
		set { byte v = (byte)Mathf.Clamp(value, 0, 255); m_light = new Color24(v, v, v); }
	}

	/// <summary>
	/// True if any of the bits of mask is set.
	/// </summary>
	public bool HasFlag(uint mask)
	{
		return (m_flags & mask) != 0;
	}

	public void SetFlag(uint flag, bool val)
	{
		m_flags = val ? m_flags | flag : m_flags & ~flag;
	}

	public int GetCustomData()
	{
		return (int)(m_flags & CustomDataMask);
	}

	public void SetCustomData(int value)
	{
		m_flags = (m_flags & ~CustomDataMask) | ((uint)value & CustomDataMask);
	}

	public CItemCell GetContent()
	{
		return GItems.Items[m_contentId] as CItemCell;
	}

	public CSurface GetContentSurface()
	{
		return (GetContent() as CItem_Mineral)?.m_surface;
	}

	public CSurfaceBg GetBgSurface()
	{
		return GSurfaces.BgSurfacesList[(int)((m_flags & BgMask) >> BgShift)];
	}

	public void SetBgSurface(CSurfaceBg surface)
	{
		m_flags = (m_flags & ~BgMask) | ((uint)(surface == null ? 0 : surface.m_id) << BgShift);
	}

	public bool HasBgSurface()
	{
		return (m_flags & BgMask) != 0;
	}

	public CItem_Wall GetBackwall()
	{
		return GItems.Items[(int)(m_flags >> BackwallShift)] as CItem_Wall;
	}

	public void SetBackwall(CItem_Wall wall)
	{
		m_flags = (m_flags & 0xFFFFu) | ((uint)(wall == null ? 0 : wall.m_id) << BackwallShift);
	}

	public bool HasBgSurfaceOrBackwall()
	{
		return HasBgSurface() || (m_flags >> BackwallShift) != 0;
	}

	public bool HasGrass()
	{
		return HasFlag(Flag_Grass);
	}

	public void SetGrass(bool isGrass)
	{
		SetFlag(Flag_Grass, isGrass);
	}

	public bool HasDeadPlant()
	{
		return HasFlag(Flag_DeadPlant);
	}

	public void SetDeadPlant(bool isDead)
	{
		SetFlag(Flag_DeadPlant, isDead);
	}

	/// <summary>
	/// A door blocks while closed (Flag_CustomData0 clear); other content blocks if it is a block.
	/// </summary>
	public bool IsContentBlock()
	{
		CItemCell content = GetContent();
		return content != null && (content.IsBlockDoor() ? !HasFlag(Flag_CustomData0) : content.IsBlock());
	}

	public bool IsPassable()
	{
		return !IsContentBlock();
	}

	public bool IsContentAddingForces()
	{
		return GetContent() is CItem_Wall;
	}

	public CItemCell.Anchorable IsContentAnchorableByBig()
	{
		CItemCell content = GetContent();
		return content == null ? CItemCell.Anchorable.Nowhere : content.IsAnchorableByBig();
	}

	public CItemCell.Anchorable IsContentAnchorableBySmall()
	{
		CItemCell content = GetContent();
		return content == null ? CItemCell.Anchorable.Nowhere : content.IsAnchorableBySmall();
	}

	public bool IsContentPlatform()
	{
		return GetContent() is CItem_Wall wall && wall.m_type == CItem_Wall.Type.Platform;
	}

	/// <summary>
	/// An organic cell whose rock can turn into a defense; a moving lead may also enter an empty
	/// organic cell.
	/// </summary>
	public bool IsOrganicCanBecomeDefense(bool forLeadMove)
	{
		return GetBgSurface() == GSurfaces.bgOrganic && (GetContent() == GItems.organicRock || (forLeadMove && m_contentId == 0));
	}

	public bool IsPowered()
	{
		return HasFlag(Flag_IsPowered);
	}

	public bool IsLava()
	{
		return HasFlag(Flag_IsLava);
	}

	/// <summary>
	/// Standing water (or lava) in an open cell.
	/// </summary>
	public bool IsWaterS()
	{
		return m_water > 0.01f && !HasFlag(Flag_WaterFall) && IsPassable();
	}

	/// <summary>
	/// Falling water (or lava) in an open cell.
	/// </summary>
	public bool IsWaterF()
	{
		return m_water > 0.01f && HasFlag(Flag_WaterFall) && IsPassable();
	}

	public void Save(BinaryWriter w)
	{
		w.Write(m_contentId);
		w.Write(m_contentHP);
		w.Write(m_water);
		w.Write(m_flags);
	}

	/// <summary>
	/// The content and backwall ids are translated through the ids of the save (SItems.Load runs
	/// first).
	/// </summary>
	public void Load(BinaryReader r, int build)
	{
		var saveIds = SSingleton<SItems>.Inst.SaveItemsId;
		m_contentId = saveIds[r.ReadUInt16()];
		m_contentHP = r.ReadUInt16();
		m_water = r.ReadSingle();
		m_flags = r.ReadUInt32();
		m_flags = (m_flags & 0xFFFFu) | ((uint)saveIds[(int)(m_flags >> BackwallShift)] << BackwallShift);
	}
}
