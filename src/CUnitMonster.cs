/*
 * A monster. On the host it picks a target among the players (seen, heard or very close, and
 * always for night spawns), follows the path toward it and attacks it in range; the clients
 * mirror the target and the attacks through messages. A killed monster counts its species, drops
 * its loot once the body lands (unless it died long before, as boom-deaths do) and its body goes
 * away a few seconds later.
 */
using UnityEngine;

public class CUnitMonster : CUnitPF
{
	public new class CDesc : CUnitPF.CDesc
	{
		public CAttackDesc m_attackDesc;
		public CStack[] m_loot;
		public bool m_canDive;
		public bool m_goAwayIfNoPf;
		/// <summary>
		/// Seconds between two path updates; 0 updates every step.
		/// </summary>
		public float m_pfPeriod;

		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc, CTilesList tiles, CStack[] loot)
			: base(tier, speed, size, hpMax, armor, tiles)
		{
			m_attackDesc = attackDesc;
			m_loot = loot;
			if (attackDesc != null)
				attackDesc.m_isFromMonster = true;
		}
	}

	const float CorpseDuration = 5f;

	protected CUnit m_target;
	protected bool m_isNightSpawn;
	protected float m_lastJumpTime = float.MinValue;
	protected bool m_isWalkingOnWalls;
	protected CUnit m_lastDefenseAttacker;

	int m_nbAttackLeft;
	bool m_lootDropped;
	float m_lastPfTime = float.MinValue;
	float m_lastTargetSearchTime = float.MinValue;
	float m_wanderEndTime = float.MinValue;

	public CUnitMonster(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
	}

	public new CDesc UDesc { get { return m_uDesc as CDesc; } }
	/// <summary>
	/// Changing the target on the host tells the clients, and wakes the idle monsters around.
	/// </summary>
	public CUnit Target
	{
		get { return m_target; }
		set
		{
			if (value == m_target)
				return;
			m_target = value;
			if (SNetwork.IsMulti() && !SNetwork.IsClient())
				SMessageSingleton<SMessageMonsterChangeTarget>.Inst.Send(this, value);
			if (value == null)
				return;
			float distPropagate = G.m_distAggressivePropagate * SEnvironment.GetEnvironmentCurrent().m_monsterAggroDistMult;
			foreach (CUnit unit in SUnits.Units)
			{
				CUnitMonster monster = unit as CUnitMonster;
				if (monster != null && monster.m_target == null && monster.IsAlive() && !(monster is CUnitBoss) && (monster.PosCenter - PosCenter).magnitude < distPropagate)
					monster.Target = value;
			}
		}
	}
	public bool IsCreativeSpawn { get; set; }

	public void SetTargetFromNetwork(CUnit target)
	{
		m_target = target;
	}
	public bool IsNightSpawn()
	{
		return m_isNightSpawn;
	}
	public void SetNightSpawn(bool b)
	{
		m_isNightSpawn = b;
	}

	internal override bool Update()
	{
		float dt = SMain.SimuDeltaTime;
		CCell cell = SWorld.Grid[(int)PosCenter.x, (int)PosCenter.y];
		m_isWalkingOnWalls = this is CUnitWall && IsAlive() && (cell.HasBgSurfaceOrBackwall() || !SWorld.Grid[PosCell.x, PosCell.y - 1].IsPassable() || !SWorld.Grid[PosCell.x, PosCell.y + 1].IsPassable() || !SWorld.Grid[PosCell.x + 1, PosCell.y].IsPassable() || !SWorld.Grid[PosCell.x - 1, PosCell.y].IsPassable());
		if (IsAlive() && !IsNetworkControlled())
		{
			UpdateTarget();
			Vector2 objective = GetObjective();
			if (objective != Vector2.zero)
			{
				if (UDesc.m_pfPeriod <= 0f || GVars.SimuTime > m_lastPfTime + UDesc.m_pfPeriod)
				{
					m_lastPfTime = GVars.SimuTime;
					ComputePathfinding(new int2(objective));
				}
				// Without a path, it heads straight at the objective, or flees when it may not reach it.
				if (m_pfPath.Count == 0)
					m_pfDir = (UDesc.m_goAwayIfNoPf && !m_pfLastIsSuccessful ? PosCenter - objective : objective - PosCenter).normalized;
			}
			else if (GVars.SimuTime > m_wanderEndTime)
			{
				// Idle: wanders a few seconds in a random direction, or stays still.
				m_wanderEndTime = GVars.SimuTime + 3f + 3f * Random.value;
				m_pfDir = Random.value < 0.5f ? Vector2.zero : 0.5f * Random.insideUnitCircle.normalized;
			}
			if (m_target != null)
				m_lookingDirection = (m_target.PosCenter - PosCenter).normalized;
			else if (Mathf.Abs(m_speed.x) > 0.1f)
				m_lookingDirection = new Vector2(Mathf.Sign(m_speed.x), 0f);
			m_lookingAngleRad = Mathf.Atan2(m_lookingDirection.y, m_lookingDirection.x);
			UpdateMoveForces();
			AttackIFP(m_target is CUnitPlayer && UDesc.m_attackDesc != null && (m_target.PosCenter - PosCenter).magnitude < UDesc.m_attackDesc.m_range);
			if (m_isWalkingOnWalls)
			{
				// Clinging: gravity is cancelled and the crawl is slowed down.
				m_forces.y += Gravity * SEnvironment.GetEnvironmentCurrent().m_unitsGravityMult * dt;
				m_speed *= Mathf.Max(0f, 1f - 5f * dt);
			}
		}
		bool res = base.Update();
		if (IsAlive())
			return res;
		if (!m_lootDropped && (IsDeadAndHitGround() || GVars.SimuTime > m_deathTime + 3f))
		{
			m_lootDropped = true;
			if (GVars.SimuTime < m_deathTime + 10f && !SNetwork.IsClient() && !IsCreativeSpawn)
				DropLoot();
		}
		return GVars.SimuTime < m_deathTime + CorpseDuration;
	}

	/// <summary>
	/// Where the monster goes: its target, or Vector2.zero to idle.
	/// </summary>
	protected virtual Vector2 GetObjective()
	{
		return m_target != null ? m_target.PosCenter : Vector2.zero;
	}

	/// <summary>
	/// Keeps the target while it lives and stays within the following distance, else looks for a
	/// player nearby: close enough, seen, or heard. Night spawns always go for the closest player.
	/// </summary>
	protected virtual void UpdateTarget()
	{
		float mult = SEnvironment.GetEnvironmentCurrent().m_monsterAggroDistMult;
		CUnit target = m_target;
		if (target != null && (!target.IsAlive() || (target.PosCenter - PosCenter).magnitude > G.m_distStopFollowing * mult * (m_isNightSpawn ? 2f : 1f) || (target is CUnitPlayer && (target as CUnitPlayer).IsInvisible())))
			target = null;
		if (target == null && GVars.SimuTime > m_lastTargetSearchTime + 0.5f && (SOutgame.Params.m_difficulty >= 0 || m_isNightSpawn))
		{
			m_lastTargetSearchTime = GVars.SimuTime;
			float distBest = float.MaxValue;
			foreach (CUnit unit in SUnits.Units)
			{
				CUnitPlayer player = unit as CUnitPlayer;
				if (player == null || !player.IsAlive() || player.IsInvisible() || player.GetPlayer().m_inventory.GetBestActiveOfGroup("PotionPheromones") != null)
					continue;
				float dist = (player.PosCenter - PosCenter).magnitude;
				bool isAggro = m_isNightSpawn ? dist < G.m_distStopFollowing * mult : dist < G.m_distAggressiveSilence * mult ||
					(!player.IsStealth() && ((dist < G.m_distAggressiveVision * mult && SMiscCols.CheckCol_SegmentGround(PosCenter, player.PosCenter) == Vector2.zero) ||
						(dist < G.m_distAggressiveSound * mult && GVars.SimuTime < player.GetLastTimeMadeSound(false) + 1f)));
				if (isAggro && dist < distBest)
				{
					distBest = dist;
					target = player;
				}
			}
		}
		Target = target;
	}

	/// <summary>
	/// Hits from the players' side make the monster turn on its attacker.
	/// </summary>
	internal override void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		if (IsAlive() && attacker != null && attacker != this && !(attacker is CUnitMonster))
		{
			if (attacker is CUnitDefense)
				m_lastDefenseAttacker = attacker;
			SOutgame.Mode.OnMonsterHit(this, attacker);
			if (m_target == null && !SNetwork.IsClient() && attacker.IsAlive() && (attacker is CUnitPlayer || attacker is CUnitDefense))
				Target = attacker;
		}
		base.Damage_Local(damage, attacker, showDamage, damageCause);
	}

	/// <summary>
	/// Kills by the players' side count for the species.
	/// </summary>
	protected override void OnDeath(CUnit attacker, string damageCause = "")
	{
		base.OnDeath(attacker, damageCause);
		m_nbAttackLeft = 0;
		if (!(attacker is CUnitPlayer || attacker is CUnitDefense || attacker is CUnitDrone))
			return;
		SUnits.CSpeciesKillsInfo info = SSingleton<SUnits>.Inst.SpeciesKilled.Find(x => x.m_uDesc == m_uDesc);
		if (info == null)
			SSingleton<SUnits>.Inst.SpeciesKilled.Add(info = new SUnits.CSpeciesKillsInfo() { m_uDesc = m_uDesc });
		info.m_nb++;
		info.m_lastKillTime = GVars.SimuTime;
		if (attacker is CUnitDrone)
			SSingleton<SShipAI>.Inst.OnMonsterKilledByDrone();
	}

	/// <summary>
	/// Each item of the loot drops with its probability, scaled by the environment.
	/// </summary>
	void DropLoot()
	{
		if (UDesc.m_loot == null)
			return;
		foreach (CStack stack in UDesc.m_loot)
		{
			for (int i = 0; i < stack.m_nb; i++)
			{
				for (float p = stack.m_probability * SEnvironment.GetEnvironmentCurrent().m_monsterDropMult; p > 0f; p -= 1f)
					SPickups.CreatePickup(stack.m_item, Mathf.Min(1f, p), PosCenter, false);
			}
		}
	}

	/// <summary>
	/// Starts an attack on the target when in range and cooled down, or goes on with a burst.
	/// </summary>
	protected virtual void AttackIFP(bool isNearPlayer)
	{
		CAttackDesc att = UDesc.m_attackDesc;
		if (att == null || m_target == null || !m_target.IsAlive())
			return;
		Vector2 targetPos = m_target.PosCenter;
		bool isReady = m_nbAttackLeft > 0 ? GVars.SimuTime > m_lastFireTime + 0.1f :
			GVars.SimuTime > m_lastFireTime + att.m_cooldown && (targetPos - PosCenter).magnitude < att.m_range && SMiscCols.CheckCol_SegmentGround(PosFire, targetPos) == Vector2.zero;
		if (!isReady)
			return;
		Attack_Local(targetPos);
		if (SNetwork.IsMulti())
			SMessageSingleton<SMessageMonstersAttack>.Inst.Send(this, targetPos);
	}

	/// <summary>
	/// One attack toward the position: a bullet when the attack shoots, else a melee hit (applied
	/// by the host) with a jump at the target.
	/// </summary>
	public void Attack_Local(Vector2 targetPos)
	{
		CAttackDesc att = UDesc.m_attackDesc;
		m_nbAttackLeft = (m_nbAttackLeft > 0 ? m_nbAttackLeft : Mathf.Max(1, att.m_nbAttacks)) - 1;
		m_lastFireTime = GVars.SimuTime;
		Vector2 dir = (targetPos - PosCenter).normalized;
		m_lookingDirection = dir;
		SMisc.PlaySound(att.Sound, PosCenter);
		if (att.m_bulletDesc != null)
		{
			SSingleton<SBullets>.Inst.FireBullet(att, this, PosFire, targetPos);
			m_forces -= dir * att.m_knockbackOwn;
		}
		else
		{
			m_forces += dir * att.m_knockbackOwn;
			if (!SNetwork.IsClient() && m_target != null && m_target.IsAlive() && (m_target.PosCenter - PosCenter).magnitude < att.m_range + 0.5f)
			{
				m_target.Push(dir * att.m_knockbackTarget);
				m_target.Damage(Mathf.Max(1, (int)(att.GetDamage(this) * m_target.GetArmorMult()) - m_target.GetArmor()), this, true);
			}
		}
		OnFire();
	}
	public int GetNbAttackLeft()
	{
		return m_nbAttackLeft;
	}

	/// <summary>
	/// The body fades out during the last 2 seconds before it goes away.
	/// </summary>
	public void Draw(Vector2 pos, CTile anim, float frame)
	{
		float alpha = IsAlive() ? 1f : Mathf.Clamp01((m_deathTime + CorpseDuration - GVars.SimuTime) / 2f);
		DrawMonster(pos, anim, frame, alpha);
	}
	protected virtual void DrawMonster(Vector2 pos, CTile defaultAnim, float frame, float alpha)
	{
		CMesh<CMeshSprite>.Get("Units").DrawTile(defaultAnim, frame, pos, m_lookingDirection.x < 0f, 0f, 1f, alpha, true);
	}
	/// <summary>
	/// The forces all monsters share: those that can't dive float up out of the water.
	/// </summary>
	protected virtual void UpdateMoveForces()
	{
		if (m_isUnderWater && !UDesc.m_canDive)
			m_forces.y += 20f * SMain.SimuDeltaTime;
	}
	/// <summary>
	/// Called on each attack.
	/// </summary>
	protected virtual void OnFire()
	{
	}
	/// <summary>
	/// The free height under the unit, in cells (at most 10).
	/// </summary>
	protected float GetAltitude()
	{
		int2 cell = PosCell;
		int y = cell.y;
		while (y > 0 && cell.y - y < 10 && SWorld.Grid[cell.x, y - 1].IsPassable())
			y--;
		return m_pos.y - y;
	}
}
