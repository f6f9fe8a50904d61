/// <summary>
/// Walls, platforms, doors and backwalls: built cells that carry weight and break once the force
/// in them passes their resistance. A backwall goes behind the cell's content instead of in it.
/// </summary>
public class CItem_Wall : CItemCell
{
	public enum Type { Wall, Platform, Backwall }

	public Type m_type;
	public float m_weight;
	public float m_forceResist;
	public bool m_isDoor;
	/// <summary>
	/// Drawn over the wall while the door is closed (Flag_CustomData0 clear).
	/// </summary>
	public CTile m_tileDoorClosed;

	public CItem_Wall(CTile tile, CTile tileIcon, ushort hpMax, uint mainColor, float weight, float forceResist, Type type = Type.Wall)
		: base(tile, tileIcon, hpMax, mainColor, Anchor.Everywhere)
	{
		m_weight = weight;
		m_forceResist = forceResist;
		m_type = type;
		m_categoryId = "CITEM_WALL";
		m_tileTextureName = "items_walls";
	}

	public override void Init()
	{
		base.Init();
		if (m_tileDoorClosed != null)
			m_tileDoorClosed.CreateSprite(m_tileTextureName);
	}

	public override bool IsBlock() { return m_type != Type.Backwall; }
	public override bool IsBlockDoor() { return m_isDoor; }
	public override bool IsReceivingForces() { return m_type != Type.Backwall; }
	public override Anchorable IsAnchorableByBig() { return m_type == Type.Wall && !m_isDoor ? Anchorable.Everywhere : Anchorable.Nowhere; }
	public override Anchorable IsAnchorableBySmall() { return m_type == Type.Wall ? Anchorable.Everywhere : Anchorable.Top; }
	public override bool IsDrawnOnForeground() { return true; }

	/// <summary>
	/// A door opens or closes.
	/// </summary>
	public override void Activate_Local(CPlayer player, int2 pos)
	{
		if (m_isDoor)
			SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_CustomData0, !SWorld.Grid[pos.x, pos.y].HasFlag(CCell.Flag_CustomData0));
		base.Activate_Local(player, pos);
	}
}
