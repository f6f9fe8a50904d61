/*
 * A boss lives in its lair: it goes for a player who comes into its detection zone, chases it
 * while the target stays in its pursuit zone, and otherwise goes back home. Bosses that no
 * subclass moves walk on the ground.
 */
using System.Collections.Generic;
using UnityEngine;

public class CUnitBoss : CUnitMonster
{
	public new class CDesc : CUnitMonster.CDesc
	{
		public Rect m_zoneHome;
		public Rect m_zoneDetect;
		public Rect m_zonePursuit;

		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc, CTilesList tiles, CStack[] loot, Rect zoneHome, Rect zoneDetect, Rect zonePursuit)
			: base(tier, speed, size, hpMax, armor, attackDesc, tiles, loot)
		{
			m_zoneHome = zoneHome;
			m_zoneDetect = zoneDetect;
			m_zonePursuit = zonePursuit;
			m_canDive = true;
		}
		/// <summary>
		/// Centres the three zones on the position. Saved in GVars.m_bossAreas as "codeName:x:y"
		/// (entries joined by '|') unless told otherwise.
		/// </summary>
		public void SetZoneCustom(Vector2 pos, bool saveInVars = true)
		{
			m_zoneHome = new Rect(pos - m_zoneHome.size / 2, m_zoneHome.size);
			m_zoneDetect = new Rect(pos - m_zoneDetect.size / 2, m_zoneDetect.size);
			m_zonePursuit = new Rect(pos - m_zonePursuit.size / 2, m_zonePursuit.size);
			if (!saveInVars)
				return;
			List<string> areas = new List<string>(GVars.m_bossAreas.Split('|'));
			areas.RemoveAll(x => x == string.Empty || x.StartsWith(m_codeName + ":"));
			areas.Add(m_codeName + ":" + pos.x + ":" + pos.y);
			GVars.m_bossAreas = string.Join("|", areas);
		}
	}

	public CUnitBoss(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
	}

	public new CDesc UDesc { get { return m_uDesc as CDesc; } }

	/// <summary>
	/// Night (or creative shift) spawned bosses keep their target anywhere.
	/// </summary>
	protected override void UpdateTarget()
	{
		CUnit target = m_target;
		if (target != null && (!target.IsAlive() || !(m_isNightSpawn || UDesc.m_zonePursuit.Contains(target.PosCenter))))
			target = null;
		if (target == null)
		{
			CUnitPlayer player = SUnits.GetClosestPlayer(PosCenter);
			if (player != null && !player.IsInvisible() && UDesc.m_zoneDetect.Contains(player.PosCenter))
				target = player;
		}
		Target = target;
	}

	protected override Vector2 GetObjective()
	{
		if (m_target != null)
			return m_target.PosCenter;
		return UDesc.m_zoneHome.Contains(PosCenter) ? Vector2.zero : UDesc.m_zoneHome.center;
	}

	protected override void UpdateMoveForces()
	{
		base.UpdateMoveForces();
		if (GetType() != typeof(CUnitBoss))
			return;
		// Walks along the path and jumps up the steps.
		if (m_onGround && m_pfDir.y > 0.6f && GVars.SimuTime > m_lastJumpTime + 0.5f)
		{
			m_lastJumpTime = GVars.SimuTime;
			m_forces.y += 12f + Mathf.Min(3f, m_pfDir.y) * 6f;
		}
		if (Mathf.Abs(m_pfDir.x) > 0.05f && Mathf.Abs(m_speed.x) < m_uDesc.GetSpeedMax())
			m_forces.x += Mathf.Sign(m_pfDir.x) * 50f * SMain.SimuDeltaTime;
	}

	protected override void OnDeath(CUnit attacker, string damageCause = "")
	{
		if (m_uDesc == GUnits.bossMadCrab)
			GVars.m_bossKilled_Madcrab = true;
		else if (m_uDesc == GUnits.bossDweller)
			GVars.m_bossKilled_DwellerLord = true;
		base.OnDeath(attacker, damageCause);
	}
}
