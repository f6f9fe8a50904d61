/*
 * The unit of a defense item (a turret) placed in the world, standing on the bottom centre of its
 * cell. Its HP are the cell's content HP. The host turns it toward the closest monster it sees
 * within its detection range and angles (mirrored when the cell is reversed) and fires its attack.
 * Until it knows its item (a client receives it after the spawn), it reads the item from its cell.
 */
using UnityEngine;

public class CUnitDefense : CUnit
{
	public CItem_Defense m_item;

	CUnit m_aimedUnit;

	public CUnitDefense(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
		m_item = SWorld.Grid[PosCell.x, PosCell.y].GetContent() as CItem_Defense;
		m_lookingAngleRad = SWorld.Grid[PosCell.x, PosCell.y].HasFlag(CCell.Flag_IsXReversed) ? Mathf.PI : 0f;
		m_lookingDirection = SMisc.GetVector(m_lookingAngleRad);
	}

	/// <summary>
	/// The aim of the cannon, in world space.
	/// </summary>
	public float GetAngleRad()
	{
		return m_lookingAngleRad;
	}
	/// <summary>
	/// The player activated the turret: it fires at once where it aims.
	/// </summary>
	public void OnActivate()
	{
		if (m_item != null && IsAlive())
			Fire(PosFire + SMisc.GetVector(m_lookingAngleRad, m_item.m_attack.m_range));
	}

	public override Vector2 PosFire { get { return PosCenter + SMisc.GetVector(m_lookingAngleRad, 0.4f); } }

	internal override bool Update()
	{
		CCell cell = SWorld.Grid[PosCell.x, PosCell.y];
		if (m_item == null)
			m_item = cell.GetContent() as CItem_Defense;
		if (m_item == null)
			return IsNetworkControlled();
		if (cell.GetContent() != m_item)
			return false;
		m_hp = cell.m_contentHP;
		if (!IsAlive() || IsNetworkControlled() || (m_item.m_electricValue < 0 && !cell.IsPowered()))
			return true;

		CAttackDesc att = m_item.m_attack;
		if (m_aimedUnit == null || !m_aimedUnit.IsAlive() || !CanAim(m_aimedUnit))
			m_aimedUnit = FindTarget();
		if (m_aimedUnit == null)
			return true;
		Vector2 dir = m_aimedUnit.PosCenter - PosFire;
		float angleDeg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		m_lookingAngleRad = Mathf.MoveTowardsAngle(m_lookingAngleRad * Mathf.Rad2Deg, angleDeg, 360f * SMain.SimuDeltaTime) * Mathf.Deg2Rad;
		m_lookingDirection = SMisc.GetVector(m_lookingAngleRad);
		if (GVars.SimuTime > m_lastFireTime + att.m_cooldown && Mathf.Abs(Mathf.DeltaAngle(m_lookingAngleRad * Mathf.Rad2Deg, angleDeg)) < 5f)
			Fire(m_aimedUnit.PosCenter);
		return true;
	}

	void Fire(Vector2 targetPos)
	{
		m_lastFireTime = GVars.SimuTime;
		SMisc.PlaySound(m_item.m_attack.Sound, PosCenter, 0.5f);
		if (m_item.m_attack.m_bulletDesc != null)
			SSingleton<SBullets>.Inst.FireBullet(m_item.m_attack, this, PosFire, targetPos);
	}

	CUnit FindTarget()
	{
		CUnit best = null;
		float distBest = float.MaxValue;
		foreach (CUnit unit in SUnits.Units)
		{
			float dist = (unit.PosCenter - PosCenter).magnitude;
			if (unit is CUnitMonster && unit.IsAlive() && dist < distBest && CanAim(unit))
			{
				best = unit;
				distBest = dist;
			}
		}
		return best;
	}

	/// <summary>
	/// In range, within the item's angles and in sight.
	/// </summary>
	bool CanAim(CUnit unit)
	{
		Vector2 dir = unit.PosCenter - PosCenter;
		if (dir.magnitude > m_item.m_rangeDetection)
			return false;
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		if (SWorld.Grid[PosCell.x, PosCell.y].HasFlag(CCell.Flag_IsXReversed))
			angle = 180f - angle;
		angle = Mathf.Repeat(angle - m_item.m_angleMinDeg, 360f) + m_item.m_angleMinDeg;
		return angle <= m_item.m_angleMaxDeg && SMiscCols.CheckCol_SegmentGround(PosFire, unit.PosCenter) == Vector2.zero;
	}

	/// <summary>
	/// Hits wear the cell down (on the host, which owns the world).
	/// </summary>
	internal override void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		if (!SNetwork.IsClient() && IsAlive())
			SSingleton<SWorld>.Inst.DoDamageToCell(PosCell, (ushort)Mathf.Max(1f, damage), 2);
		m_hp = SWorld.Grid[PosCell.x, PosCell.y].GetContent() == m_item ? SWorld.Grid[PosCell.x, PosCell.y].m_contentHP : 0f;
		if (showDamage)
			SSingletonScreen<SScreenHud>.Inst.AddPopText(SResources.GetCachedText("{1}", Mathf.Round(damage)), new Vector2(PosCenter.x, RectCol.yMax), SScreenHud.PopTextType.DamageOnPlayer);
	}
}
