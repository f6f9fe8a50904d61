/*
 * A companion drone that follows a player, regenerates, and shoots monsters. Each tick, Update
 * picks a master player and keeps a pathfinding objective cell near that player through
 * ComputeNewObjectiveCell. It steers toward that cell with UpdateMoveForces and teleports there
 * when it falls far behind or takes damage. The master id is kept in GVars, not on the instance.
 * When a drone is created, it is compared with each other live drone: the one with the higher item
 * custom value survives, and on a tie the new drone wins. Targeting scores monsters in
 * GetUnitTargetPos, turns toward the chosen one and fires in bursts.
 */
using UnityEngine;

public class CUnitDrone : CUnitPF
{
	public class CDesc : CUnitPF.CDesc
	{
		public CItem_Device m_itemDrone;

		public CAttackDesc m_attackDesc;

		public CDesc(CItem_Device itemDrone, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc)
			: base(-1, speed, size, hpMax, armor, null, null, null, null, null, null)
		{
			m_itemDrone = itemDrone;
			m_attackDesc = attackDesc;
			m_skipColsOnPlatforms = true;
		}

		protected override void LoadSprites(string texture)
		{
		}
	}

	/// <summary>
	/// Shots left in the current burst. A value of 0 means the next shot starts a new burst and
	/// must wait the full gap between bursts.
	/// </summary>
	private int m_attacksNbLeft;

	public CUnitDrone.CDesc UDesc
	{
		get
		{
			return m_uDesc as CUnitDrone.CDesc;
		}
	}

	public override Vector2 PosFire
	{
		get
		{
			// Offsets the muzzle from the center by half the unit width, at right angles to the
			// look angle: turned by -1.57 rad when looking right and by +1.57 rad when looking
			// left.
			return PosCenter + SMisc.GetVector(m_lookingAngleRad + ((m_lookingDirection.x > 0f) ? (-1.57f) : 1.57f), m_uDesc.m_size.x * 0.5f);
		}
	}

	internal CUnitDrone(CUnit.CDesc uDesc, Vector2 pos)
		: base(uDesc, pos)
	{
		// If the other drone's item custom value is higher, this new drone gives itself double
		// damage and the other drone relocates. Otherwise, including equal values, the other drone
		// is killed.
		for (int i = 0; i < SUnits.Units.Count; i++)
		{
			CUnitDrone otherDrone = SUnits.Units[i] as CUnitDrone;
			if (otherDrone != null && otherDrone.IsAlive())
			{
				if (otherDrone.UDesc.m_itemDrone.m_customValue > UDesc.m_itemDrone.m_customValue)
				{
					Damage(m_hp * 2f, this);
					GVars.m_droneLastTimeDontEnter = GVars.SimuTime;
					otherDrone.ComputeNewObjectiveCell();
					otherDrone.TeleportToObjective();
				}
				else
				{
					otherDrone.Damage(otherDrone.m_hp * 2f, this);
					GVars.m_droneLastTimeEnters = GVars.SimuTime;
				}
			}
		}
		// After the game has ended, a new drone is damaged by its full hp at once.
		if (GVars.m_postGame)
		{
			Damage(m_hp);
		}
	}

	public override void OnDisplayWorld()
	{
		CMesh<CMeshSprite>.Get("Units").DrawTile(UDesc.m_itemDrone.m_tile, 0f, PosCenter, m_lookingDirection.x < 0f, GetLookingAngleRelative(), 1f, 1f, true);
	}

	internal override void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		base.Damage_Local(damage, attacker, showDamage, damageCause);
		// Any hit makes the drone pick a new spot near its master and teleport there.
		ComputeNewObjectiveCell();
		TeleportToObjective();
	}

	public void SetPlayerMaster(CUnitPlayer player)
	{
		// A null or dead player is ignored and the previous id stays in place.
		if (player != null && player.IsAlive())
		{
			GVars.m_droneTargetId = player.Id;
		}
	}

	protected CUnitPlayer GetPlayerMaster()
	{
		return SUnits.GetUnit(GVars.m_droneTargetId) as CUnitPlayer;
	}

	protected override void OnDeath(CUnit attacker, string damageCause = "")
	{
		base.OnDeath(attacker);
		SAudio.Get("teleport").Play(m_pos);
		// The cell the drone dies in is lit full white, the same flash TeleportToObjective leaves.
		SWorld.Grid[PosCell.x, PosCell.y].m_light = new Color24(byte.MaxValue, byte.MaxValue, byte.MaxValue);
	}

	internal override bool Update()
	{
		if (!IsAlive())
		{
			return false;
		}
		// Regenerates 1 hp per simulated second, capped at the maximum.
		m_hp = Mathf.Min(GetHpMax(), m_hp + SMain.SimuDeltaTime);
		CUnitPlayer master = GetPlayerMaster();
		if (master == null || !master.IsAlive())
		{
			master = SUnits.GetClosestPlayer(PosCenter);
			SetPlayerMaster(master);
		}
		// Replans only when the objective is more than 3 units from where the master last stood on
		// ground or water.
		if (master != null && ((Vector2)m_pfObjective - master.PosLastOnGroundOrWater).magnitude > 3f)
		{
			ComputeNewObjectiveCell();
		}
		if (m_pfObjective != int2.negative)
		{
			ComputePathfinding(m_pfObjective);
			if (m_pfPath.Count == 0)
			{
				// With an empty path, the drone steers straight at the center of the objective
				// cell.
				m_pfDir = (Vector2)m_pfObjective + Vector2.one * 0.5f - PosCenter;
			}
		}
		UpdateMoveForces();
		// 225 is 15 squared: if the drone is more than 15 units away and the last pathfinding
		// failed, it teleports instead of flying.
		if ((m_pos - (Vector2)m_pfObjective).sqrMagnitude > 225f && !m_pfLastIsSuccessful)
		{
			TeleportToObjective();
		}
		Vector2 targetPos = Vector2.zero;
		CAttackDesc attackDesc = UDesc.m_attackDesc;
		if (attackDesc != null)
		{
			targetPos = GetUnitTargetPos();
			if (targetPos != Vector2.zero)
			{
				Vector2 toTarget = targetPos - PosFire;
				float targetAngleDeg = Mathf.Atan2(toTarget.y, toTarget.x) * 57.29578f;
				m_lookingAngleRad = Mathf.MoveTowardsAngle(m_lookingAngleRad * 57.29578f, targetAngleDeg, 600f * SMain.SimuDeltaTime) * Mathf.Deg2Rad;
				// Fires only when the target is in range, nothing solid lies between muzzle and
				// target, the aim is within 5 degrees, and timing allows. Shots in a burst are 0.1
				// s apart, and the wait after a burst is the cooldown minus the burst's length.
				// For example, with cooldown 2 and 3 attacks, shots come at 0, 0.1 and 0.2, and
				// the next burst starts at 0.2 + 1.8 = 2.0.
				if (toTarget.magnitude < attackDesc.m_range && ((m_attacksNbLeft == 0 && GVars.m_simuTimeD > m_lastFireTime + (attackDesc.m_cooldown - (attackDesc.m_nbAttacks - 1) * 0.1f)) || (m_attacksNbLeft > 0 && GVars.m_simuTimeD > m_lastFireTime + 0.1f)) && SMiscCols.CheckCol_SegmentGround(PosFire, targetPos) == Vector2.zero && Mathf.Abs(Mathf.DeltaAngle(m_lookingAngleRad * 57.29578f, targetAngleDeg)) < 5f)
				{
					// A burst of 3 sets the counter to 2, then 1, then 0, giving three shots.
					m_attacksNbLeft = ((m_attacksNbLeft != 0) ? m_attacksNbLeft : attackDesc.m_nbAttacks) - 1;
					m_lastFireTime = GVars.SimuTime;
					SMisc.PlaySound(attackDesc.Sound, PosCenter, 0.5f);
					// Aims along the look angle by passing a point half a unit ahead of the
					// muzzle.
					SSingleton<SBullets>.Inst.FireBullet(attackDesc, this, PosFire, PosFire + SMisc.GetVector(m_lookingAngleRad, 0.5f));
				}
			}
		}
		// Without a target, the drone faces only left or right. It follows the path when that has
		// real sideways motion (|x| > 0.2) or there is no master, and otherwise faces the master.
		if (targetPos == Vector2.zero)
		{
			Vector2 v = (Mathf.Abs(m_pfDir.x) > 0.2f || master == null) ? m_pfDir : (master.PosCenter - PosCenter);
			m_lookingAngleRad = ((!(v.x < 0f)) ? 0f : Mathf.PI);
		}
		m_lookingDirection = SMisc.GetVector(m_lookingAngleRad);
		return base.Update();
	}

	private void ComputeNewObjectiveCell()
	{
		CUnitPlayer playerMaster = GetPlayerMaster();
		// Cleared first, so the objective stays int2.negative when no sample qualifies, which also
		// makes TeleportToObjective do nothing.
		m_pfObjective = int2.negative;
		Vector2 posLastOnGroundOrWater = playerMaster.PosLastOnGroundOrWater;
		float bestDist = float.MaxValue;
		Vector2 bestPos = Vector2.zero;
		// The aim spot is one unit behind the player, opposite to its facing, and 2.5 units above
		// its last ground position.
		Vector2 spot = posLastOnGroundOrWater + new Vector2(playerMaster.IsFacingRight() ? (-1) : 1, 2.5f);
		// Samples 20 random points within radius 3 of the spot. It keeps those the player can see
		// that are not in water (< 0.2) and not lava, and picks the one nearest the spot.
		for (int i = 0; i < 20; i++)
		{
			Vector2 candidate = spot + Random.insideUnitCircle * 3f;
			if (SMiscCols.CheckCol_SegmentGround(playerMaster.PosCenter, candidate) == Vector2.zero && SWorld.Grid[(int)candidate.x, (int)candidate.y].m_water < 0.2f && !SWorld.Grid[(int)candidate.x, (int)candidate.y].IsLava())
			{
				float dist = (candidate - spot).magnitude;
				if (dist < bestDist)
				{
					bestDist = dist;
					bestPos = candidate;
				}
			}
		}
		if (bestDist != float.MaxValue)
		{
			m_pfObjective = new int2(bestPos);
		}
	}

	private void TeleportToObjective()
	{
		if (!(m_pfObjective == int2.negative))
		{
			// Both the cell left and the cell arrived at are lit full white.
			SWorld.Grid[PosCell.x, PosCell.y].m_light = new Color24(byte.MaxValue, byte.MaxValue, byte.MaxValue);
			m_pos = (Vector2)m_pfObjective + Vector2.one * 0.5f;
			SAudio.Get("teleport").Play(m_pos);
			SWorld.Grid[PosCell.x, PosCell.y].m_light = new Color24(byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
	}

	private void UpdateMoveForces()
	{
		Vector2 toObjective = (Vector2)m_pfObjective + Vector2.one * 0.5f - m_pos;
		// Gravity is added every tick, even when the steering force below is held back at maximum
		// speed.
		m_forces.y += Gravity * SMain.SimuDeltaTime;
		Vector2 force = Vector2.zero;
		// The path counts as straight when the step to the next cell and the step after it differ
		// by under 30 degrees. This is only used when both cells exist.
		bool isPathStraight = Vector3.Angle((Vector2)GetNextPfCell() + 0.5f * Vector2.one - PosCenter, GetNextPfCell2() - GetNextPfCell()) < 30f;
		float forceY = (m_pfDir.y > 0f) ? 10 : (-10);
		// When the next two cells share a row and vertical speed is above 2, the vertical push
		// flips and brakes instead.
		if (GetNextPfCell2() != int2.negative && Mathf.Abs(GetNextPfCell2().y - GetNextPfCell().y) < 0.1f && Mathf.Abs(m_speed.y) > 2f)
		{
			forceY = 0f - forceY;
		}
		if (GetNextPfCell() != int2.negative && GetNextPfCell2() != int2.negative && isPathStraight)
		{
			forceY *= 3f;
		}
		// The force eases off near the objective: at 1 unit away it is halved, and it never drops
		// below 10%.
		forceY *= Mathf.Clamp(toObjective.magnitude / 2f, 0.1f, 1f);
		if (toObjective.magnitude < 1f)
		{
			// Inside 1 unit, a small cosine term keeps the drone bobbing.
			forceY += 2f * Mathf.Cos(2f * GVars.SimuTime);
		}
		if (toObjective.magnitude > 3f && m_speed.magnitude < 0.5f)
		{
			// When the drone is far from the objective but nearly stopped, the push switches
			// between +13 and -13 every 0.1 s, with m_rand shifting the phase.
			forceY += ((GVars.m_simuTimeD + 10f * m_rand) % 0.2f < 0.1f) ? 13 : (-13);
		}
		force.y += forceY * SMain.SimuDeltaTime;
		float forceX = (m_pfDir.x > 0f) ? 10 : (-10);
		if (GetNextPfCell2() != int2.negative && Mathf.Abs(GetNextPfCell2().x - GetNextPfCell().x) < 0.1f && Mathf.Abs(m_speed.x) > 2f)
		{
			forceX = 0f - forceX;
		}
		if (GetNextPfCell() != int2.negative && GetNextPfCell2() != int2.negative && isPathStraight)
		{
			forceX *= 3f;
		}
		forceX *= Mathf.Clamp(toObjective.magnitude / 2f, 0.1f, 1f);
		force.x += forceX * SMain.SimuDeltaTime;
		if (m_speed.magnitude < m_uDesc.m_speedMax)
		{
			m_forces += force;
		}
	}

	private Vector2 GetUnitTargetPos()
	{
		CAttackDesc attackDesc = UDesc.m_attackDesc;
		Vector2 result = Vector2.zero;
		float bestScore = float.MaxValue;
		for (int i = 0; i < SUnits.Units.Count; i++)
		{
			CUnitMonster monster = SUnits.Units[i] as CUnitMonster;
			if (monster != null && monster.IsAlive() && (monster.PosCenter - PosCenter).sqrMagnitude < attackDesc.m_range * attackDesc.m_range && !(SMiscCols.CheckCol_SegmentGround(PosCenter, monster.PosCenter) != Vector2.zero))
			{
				Vector2 toMonster = monster.PosCenter - PosCenter;
				// Lower scores are better: distance as a fraction of range, plus 0.7 times the
				// turn needed as a fraction of 180 degrees. A monster straight ahead at half range
				// scores 0.5, and one directly behind at 0.2 of the range scores 0.9, so the first
				// one wins.
				float score = toMonster.magnitude / attackDesc.m_range + 0.7f * (Mathf.Abs(Mathf.DeltaAngle(m_lookingAngleRad * 57.29578f, Mathf.Atan2(toMonster.y, toMonster.x) * 57.29578f)) / 180f);
				// Only species that SUnits.IsSpeciesKilled reports, or bosses, qualify.
				// Vector2.zero is returned when none qualify, and Update reads that as no target.
				if (score < bestScore && (SUnits.IsSpeciesKilled(monster.UDesc) || monster is CUnitBoss))
				{
					bestScore = score;
					result = monster.PosCenter;
				}
			}
		}
		return result;
	}
}
