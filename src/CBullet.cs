/*
 * Simulates one fired projectile from its creation to its removal. The constructor applies spread,
 * runs an overlap check at the firing point and may attach a trail. The owner then calls Update on
 * every simulation step until it returns false. Update moves the bullet: speed is interpolated
 * over the distance travelled, grenades add an arc and ZF0 bullets home in. It then enforces range
 * and world bounds, ignites plants, and runs CheckCollisions on the swept segment against units
 * and ground. A hit sets m_deathTime, after which Update only waits briefly. Explosive bullets
 * send hits and range expiry through Explosion for area damage, fire and lava.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// CBullet is the class that handle bullets : move, trace... feel free to manage any projectile in this class
public class CBullet : CDesc
{
	// bullet always target the same monster until it has been out of range for this amount of time
	public static float ZF0_LockTime = 3f;

	public CAttackDesc m_attackDesc;
	public CUnit m_attacker;
	public Vector2 m_pos;					//pos & angle are starting point, the bulet changes them while moving
	public float m_angleRad;
	public float m_distDone;
	public float m_fireTime = -1f;			//time when the bullet has been created; used for gravity arc
	private float m_deathTime = -1f;		//time when bullet has started disappearing (explosion or hit target for bullets non gtt)
	private float m_rand;					//used to randomize range a bit
	private TrailRenderer m_trail;
	private List<CUnit> m_unitsHit;			//list of units hit when projectile can go through (for bonusScore)
	private bool m_isWet;					//explosion gives less damage if bullet is underwater, it's a way to do minimize lava

	public CBulletDesc Desc
	{
		get
		{ //all projectiles in attackdesc should derive from this class
			return m_attackDesc.m_bulletDesc;
		}
	}

	public TrailRenderer GetTrail()
	{ //called from CUnit::OnFirePerformed() because only client received the creation message
		return m_trail;
	}

	public CBullet(CAttackDesc attackDesc, CUnit attacker, Vector2 firePos, float angle, Vector2 aimedPos)
	{
		m_attackDesc = attackDesc;
		m_attacker = attacker;
		m_pos = firePos;
		// Drawn once, so each bullet keeps the same range factor, between 0.9 and 1.1 of the
		// attack range, for its whole life.
		m_rand = UnityEngine.Random.value;
		m_fireTime = GVars.SimuTime;

		//randomness
		m_angleRad = angle + 0.5f * UnityEngine.Random.Range(-Desc.m_dispertionAngleRad, Desc.m_dispertionAngleRad);

		if (Desc == GBullets.flamethrower)
		{
			SAudio.Get("jetpack").PlayLoop(m_pos);
		}

		// Inflaming bullets spawned in a cell with more than 0.3 water skip the initial collision
		// check and the trail. Update's own water test ends them later if they are still in such
		// water.
		if (Desc.m_inflame && SWorld.Grid[new int2(m_pos).x, new int2(m_pos).y].m_water > 0.3f)
		{
			return; //bullet has been created underwater, don't take it into account
		}

		// Catches targets already overlapping the muzzle. Without checkMove, this tests whether a
		// point is contained rather than sweeping a segment.
		CheckCollisions(false);

		//Create trail
		if (Desc.m_hasTrail)
		{
			GameObject o = GameObject.Instantiate(SParticles.Inst.m_trailPrefab);
			m_trail = o.GetComponent<TrailRenderer>();
		}
	}

	/// Update positions or check collisions for grenade throw etc... returns false if should be destroyed
	public bool Update()
	{
		// After a hit or explosion the bullet stops moving. It lasts only until 0.01 s of
		// simulated time has passed since m_deathTime.
		if (m_deathTime > 0)
		{
			return GVars.m_simuTimeD < (m_deathTime + 0.01f); // at least 10ms to finish explosion animation
		}

		//range dispersion
		float range = m_attackDesc.m_range * (0.9f + 0.2f * m_rand);

		// Z-fighter tracks monsters
		if (Desc == GBullets.zf0bullet)
		{
			// Homing applies only while the player's ZF0 target is alive, was hit within
			// ZF0_LockTime seconds, and is closer than the bullet's remaining range.
			CItemVars vars = GItems.gunZF0.GetVars(m_attacker as CUnitPlayer);
			CUnitMonster monster = SUnits.GetUnit(vars.ZF0TargetId) as CUnitMonster;
			if (monster != null && GVars.m_simuTimeD < vars.ZF0TargetLastTimeHit + ZF0_LockTime && monster.IsAlive())
			{
				if ((monster.PosCenter - m_pos).sqrMagnitude < Mathf.Pow(m_attackDesc.m_range - m_distDone, 2.0f))
				{
					Vector2 dir = monster.PosCenter - m_pos;
					// Turns toward the target by lerping in degrees. The rate is 10 per second
					// times delta time, rising to 14 once one tile of distance is done; at 60
					// steps per second the factor starts near 0.17.
					m_angleRad = Mathf.LerpAngle(m_angleRad * Mathf.Rad2Deg, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg, 10f * SMain.SimuDeltaTime * (1 + 0.4f * Mathf.Clamp01(m_distDone))) * Mathf.Deg2Rad;
				}
			}
		}

		// lava trail for plasma bullets
		if (Desc.m_lavaQuantity > 0)
		{
			SParticles.terrain_LavaBurst.EmitNb(m_pos, 1, false, 1f, 0.4f, 0f, 360f);
		}

		Vector2 oldPos = m_pos;
		// Speed moves linearly from m_speedStart to m_speedEnd over the randomized range: with a
		// start of 20 and an end of 10, the halfway speed is 15. Grenades travel up to four times
		// that range, so their speed keeps extrapolating past m_speedEnd.
		float speed = Desc.m_speedStart + (Desc.m_speedEnd - Desc.m_speedStart) * m_distDone / range;
		float moveDist = speed * SMain.SimuDeltaTime;
		m_pos += SMisc.GetVector(m_angleRad, moveDist);

		// Grenade arc
		if (Desc.m_grenadeYSpeed != 0)
		{
			// Vertical speed grows linearly with the time since firing, so a negative
			// m_grenadeYSpeed bends the path into a falling arc.
			m_pos.y += SMain.SimuDeltaTime * Desc.m_grenadeYSpeed * (GVars.SimuTime - m_fireTime);
		}

		m_pos = SMisc.Clamp(m_pos, Vector2.zero, SWorld.GridRectM2.size);
		// Adds the intended move distance, not the distance after clamping.
		m_distDone += moveDist;

		//CHECK- when range it, explode or destroy
		if (m_distDone > range * (Desc.m_grenadeYSpeed != 0 ? 4.0f /* grenade arc */ : 1.0f))
		{
			// Explosive bullets detonate where they expire; all others just vanish.
			if (Desc.m_explosionRadius > 0f)
			{
				Explosion(null);
			}
			return false;
		}

		//CHECK- If outside terrain, return false; bullet will be destroyed
		if (!SWorld.GridRect.Contains(m_pos))
		{
			return false;
		}

		//flamethrower ignites stuff
		if (Desc.m_inflame)
		{
			// Water ends the flame. Otherwise, on each step, a plant in the cell and grass in the
			// cell below each have a 30% chance to start burning, and every such change is
			// reported to the network.
			int2 p = new int2(m_pos);
			if (SWorld.Grid[p.x, p.y].m_water > 0.3f)
			{
				return false; //on met fin au flammes completement moddées
			}

			if (SWorld.Grid[p.x, p.y].GetContent() is CItem_Plant && UnityEngine.Random.value < 0.3f)
			{
				SWorld.Grid[p.x, p.y].SetFlag(CCell.Flag_IsBurning, true);
				SWorldNetwork.OnSetContent(p.x, p.y);
			}

			if (SWorld.Grid[p.x, p.y - 1].HasGrass() && UnityEngine.Random.value < 0.3f)
			{
				SWorld.Grid[p.x, p.y - 1].SetFlag(CCell.Flag_IsBurning, true);
				SWorldNetwork.OnSetContent(p.x, p.y - 1);
			}
		}

		// Sweeps from the previous position to the new one, so a fast bullet cannot skip over thin
		// targets between steps.
		CheckCollisions(true, oldPos);

		//debug
		if (G.m_debug && G.m_debugBullets)
		{
			Debug.DrawLine(oldPos, m_pos, Color.gray);
			float r = Desc.m_radius;
			SMisc.DrawRect(new Rect(m_pos.x - r, m_pos.y - r, 2 * r, 2 * r), Color.gray);
		}

		//smoke if rocket
		if (Desc.m_hasSmoke)
		{
			SParticles.common_Smoke.EmitAtFrequency(m_pos, 50, true, 0f, 0.4f, 0f, 360f);
		}

		//update trail if any
		if (m_trail != null)
		{
			m_trail.transform.position = m_pos;
		}

		//limitation for explosion damage - disappear when in water
		if (SWorld.Grid[(int)m_pos.x, (int)m_pos.y].m_water > 0.3f)
		{
			// Once set, the flag stays set; Explosion uses it to cut the damage of fire-setting
			// explosions.
			m_isWet = true;
		}

		return true; //all good :)
	}

	/// checks collisions with ground AND monsters
	void CheckCollisions(bool checkMove, Vector2 oldPos = new Vector2())
	{
		if (checkMove && G.m_debug && G.m_debugBullets)
		{
			SMisc.DrawArrow(oldPos, m_pos, Color.white);
		}

		// Both tests always run, units first, so a unit struck in the same step is damaged even if
		// ground is also hit. Either hit makes an explosive bullet detonate, and the unit is
		// passed on as the direct target.
		CUnit unitHit = CheckColWithUnits(checkMove, oldPos);
		bool groundHit = CheckColWithGround(checkMove, oldPos);

		if (Desc.m_explosionRadius > 0f)
		{
			//explode if hit something
			if (unitHit != null || groundHit)
			{
				Explosion(unitHit);
			}
		}
	}

	// if hit ground, destroy the bullet
	private bool CheckColWithGround(bool checkMove, Vector2 oldPos)
	{
		int2 pt = new int2(m_pos);
		CCell cell = SWorld.Grid[pt.x, pt.y];
		Vector2 hit = Vector2.zero;
		if (!checkMove)
		{
			// At spawn only the bullet's own cell is tested, and a solid cell reports its centre
			// as the hit point. In both branches Vector2.zero stands for no hit.
			hit = cell.IsPassable() ? Vector2.zero : (Vector2)pt + Vector2.one * 0.5f;
		}
		else
		{
			hit = SMiscCols.CheckCol_SegmentGround(oldPos, m_pos);
		}

		if (hit != Vector2.zero)
		{
			//impact shoudl affect item in station
			if (m_attacker is CUnitMonster)
			{
				// Only monster bullets damage terrain on impact. Cells whose content has more max
				// HP than the miniaturizorMK5 value take a third of the damage.
				CItemCell item = SWorld.Grid[pt.x, pt.y].GetContent();
				ushort dmg = (ushort)m_attackDesc.GetDamage(m_attacker);
				if (item != null && item.m_hpMax > GItems.miniaturizorMK5.m_customValue)
				{
					dmg /= 3; //damages hard to break :(
				}

				SSingleton<SWorld>.Inst.DoDamageToCell(pt, dmg, 1, false);
			}

			if (G.m_debug && G.m_debugBullets)
			{
				if (checkMove)
				{
					SMisc.DrawArrow(oldPos, m_pos, Color.red);
				}
				Debug.DrawLine(m_pos, hit, Color.magenta, 1.0f);
			}

			// Impact particles spray back toward the shooter, in a cone from 120 to 240 degrees
			// around the travel direction.
			float angle = Mathf.Atan2((m_pos - oldPos).y, (m_pos - oldPos).x) * Mathf.Rad2Deg;
			SParticles.weapons_Impact.EmitNb(hit, 4, true, 10f, 0.4f, angle + 120, angle + 240);
			// Marks the bullet as dying, so Update keeps it only for the short finishing window.
			m_deathTime = GVars.SimuTime;
			return true;
		}

		return false;
	}

	// if hit unit, damage it
	private CUnit CheckColWithUnits(bool checkMove, Vector2 oldPos = new Vector2())
	{
		CUnit hit = null;

		//CHECK- does it collide with a unit, that is not owner, and it wasn't in any previous update? Which unit?
		for (int i = 0; i < SUnits.Units.Count; i++)
		{
			CUnit unit = SUnits.Units[i];
			CUnitMonster monster = unit as CUnitMonster;
			CUnitDefense defense = unit as CUnitDefense;
			CUnitPlayer player = unit as CUnitPlayer;
			bool attackerIsMonster = m_attacker is CUnitMonster;
			// Skips dead units and, for piercing bullets, units already hit, so each unit takes
			// damage at most once per bullet. Player-side bullets hit only monsters; monster
			// bullets hit only players and defenses.
			if (unit != null && unit.IsAlive() && (m_unitsHit == null || !m_unitsHit.Contains(unit)))
			{
				//monsters dont hit monsters, players don't hit players
				if (!(!attackerIsMonster && monster == null) && !(attackerIsMonster && (player == null && defense == null)))
				{
					Vector2 hitPos = Vector2.zero;
					if (checkMove)
					{
						// Tests a moving circle of the bullet's radius. The spawn-time branch
						// instead uses the unit's collision rect and reports the unit's centre.
						hitPos = SMiscCols.CheckCol_UnitMovingCircle(unit, oldPos, m_pos, Desc.m_radius);
					}
					else if (unit.RectCol.Contains(m_pos))
					{
						hitPos = unit.PosCenter;
					}

					if (hitPos != Vector2.zero)
					{
						// While the ZF0 lock is active, the bullet passes through every unit
						// except the locked target.
						if (Desc == GBullets.zf0bullet && unit.IsAlive())
						{
							CItemVars vars = GItems.gunZF0.GetVars(m_attacker as CUnitPlayer);
							CUnitMonster target = SUnits.GetUnit(vars.ZF0TargetId) as CUnitMonster;
							if (target != null && target.IsAlive() && target != unit && GVars.SimuTime < (vars.ZF0TargetLastTimeHit + ZF0_LockTime))
							{
								continue;
							}
						}

						CUnitPlayer owner = m_attacker as CUnitPlayer;
						// Critical chance applies only to player shots. It is the base rate plus
						// the critics potion bonus while that potion is active, scaled by the
						// current environment.
						float criticalChance = owner != null ? Desc.m_criticsRate : 0;
						if (owner != null)
						{
							criticalChance += GItems.potionCritics.IsDurationItemActive(owner.GetPlayer()) ? GItems.potionCritics.m_customValue : 0;
							criticalChance *= SEnvironment.GetEnvironmentCurrent().m_criticalMult;
						}

						bool isCritical = UnityEngine.Random.value < criticalChance;

						// A critical triples damage. The armor multiplier applies, then flat armor
						// is subtracted unless the bullet pierces armor, with a floor of 1. For 10
						// damage, multiplier 1 and armor 4, the result is 6, or 26 on a critical.
						ushort damages = (ushort)Mathf.Max(1, (int)(m_attackDesc.GetDamage(m_attacker) * (isCritical ? 3 : 1) * unit.GetArmorMult()) - (Desc.m_pierceArmor ? 0 : unit.GetArmor()));

						// Z-Fighter gives bonus damage if monster has been targeted already
						if (Desc == GBullets.zf0bullet)
						{
							CItemVars vars = GItems.gunZF0.GetVars(m_attacker as CUnitPlayer);
							if (vars.ZF0TargetId == unit.Id)
							{
								// Adds one point per five consecutive hits on the same target,
								// capped at 5: 12 hits give +2.
								damages += (ushort)Mathf.Clamp(vars.ZF0TargetNbHit / 5, 0, 5);
							}
						}

						// displace target
						unit.Push(SMisc.GetVector(m_angleRad, m_attackDesc.m_knockbackTarget));

						// eventually apply damages on the shield instead of on the player
						if (unit is CUnitPlayer)
						{
							// The shield absorbs damage up to its current value first. 30 damage
							// against a shield of 20 leaves 10 for the player, drops the shield to
							// 0, and pops 20 as shield text.
							CItem_Device shield = (unit as CUnitPlayer).GetPlayer().m_inventory.GetBestActiveOfGroup("Shield", true);
							if (shield != null)
							{
								CItemVars vars = shield.GetVars(unit as CUnitPlayer);
								if (vars != null && vars.ShieldValue > 0)
								{
									ushort shieldDamaged = Math.Min(damages, (ushort)vars.ShieldValue);
									damages -= shieldDamaged;
									vars.ShieldValue = Mathf.Max(0, vars.ShieldValue - shieldDamaged);
									vars.ShieldLastHitTime = GVars.SimuTime;
									vars.ShieldLastHitAngle = m_angleRad * Mathf.Rad2Deg + 180;
									SSingletonScreen<SScreenHud>.Inst.AddPopText(SResources.GetCachedText("{1}", shieldDamaged), new Vector2(hitPos.x, unit.RectCol.yMax), SScreenHud.PopTextType.Shield);
								}
							}
						}

						//deal damages
						if (damages > 0)
						{
							unit.Damage(damages, m_attacker, false);

							SScreenHud hud = SSingletonScreen<SScreenHud>.Inst; //damage pop on target hit
							// Criticals show the critical text; other hits show the plain number.
							// Monsters get the damage style, everything else the self-damage
							// style.
							string msg = isCritical ? SLoc.GetText("DAMAGE_CRITICAL", false, damages) : SResources.GetCachedText("{1}", damages);
							Vector2 pos = new Vector2(hitPos.x, unit.RectCol.yMax);
							hud.AddPopText(msg, pos, unit is CUnitMonster ? SScreenHud.PopTextType.DamageOnMonsters : SScreenHud.PopTextType.DamageOnPlayer);

							//ig on fire, yeah
							if (Desc.m_inflame)
							{
								// Burning is applied only when some damage got past the shield.
								unit.SetBurning();
							}
						}

						//allow projectile to go through monsters until it's out of range
						if (Desc.m_goThroughEnnemies)
						{
							// Piercing bullets record every unit they hit, so later steps and
							// later units in this loop skip it. More than two hits reports the
							// count to a stat.
							if (m_unitsHit == null)
							{
								m_unitsHit = new List<CUnit>();
							}

							m_unitsHit.Add(unit);

							if (m_unitsHit.Count > 2)
							{
								SSteamStats.SetStat("ach11_luckyShot", m_unitsHit.Count, true);
							}
						}

						//debug
						if (G.m_debug && G.m_debugBullets && checkMove)
						{
							SMisc.DrawArrow(oldPos, m_pos, Color.red);
							Debug.DrawLine(m_pos, unit.PosCenter, Color.red, 1.0f);
						}

						//explode itself on target
						if (!Desc.m_goThroughEnnemies)
						{
							// Non-piercing bullets snap to the hit point and start dying.
							m_pos = hitPos;
							m_deathTime = GVars.SimuTime;
						}

						//update last target
						if (Desc == GBullets.zf0bullet && unit.IsAlive())
						{
							CItemVars vars = GItems.gunZF0.GetVars(m_attacker as CUnitPlayer);
							vars.ZF0TargetLastTimeHit = GVars.SimuTime;
							// The consecutive-hit count resets to 0 when the target changes, and
							// it feeds the bonus above.
							vars.ZF0TargetNbHit = vars.ZF0TargetId == unit.Id ? vars.ZF0TargetNbHit + 1 : 0;
							vars.ZF0TargetId = unit.Id;
						}

						hit = unit;

						// A non-piercing bullet stops after its first victim in this step.
						// Piercing bullets keep scanning and return the last unit they hit.
						if (m_deathTime == GVars.SimuTime)
						{
							break;
						}
					}
				}
			}
		}

		return hit;
	}

	/// Hit some AOE, apply damages in radius
	void Explosion(CUnit unitHit)
	{
		float radius = Desc.m_explosionRadius;
		// Fire-setting explosions from a bullet that has been in water deal 30% damage, to both
		// units and terrain.
		float damage = m_attackDesc.GetDamage(m_attacker) * (Desc.m_explosionSetFire && m_isWet ? 0.3f : 1.0f);

		//damage around
		SUnits.DoDamageAOE(m_pos, radius, damage, unitHit, m_attackDesc.m_knockbackTarget);
		// Terrain takes the same centre and damage, limited by m_explosionMaxBlockHp; radius and
		// damage are truncated to int.
		SWorld.DoDamageAOE(m_pos, (int)radius, (int)damage, Desc.m_explosionMaxBlockHp);

		//particles
		if (Desc == GBullets.rocket || Desc == GBullets.grenade)
		{
			SParticles.common_Explosion.EmitNb(m_pos, 5, false, 10f, 0.4f, 0f, 360f);
			SAudio.Get("rocketHit").Play(m_pos);
		}
		else if (Desc.m_lavaQuantity > 0)
		{
			SParticles.common_Fireball.EmitNb(m_pos, 5, false, 2f, 0.4f, 0f, 360f);
			// Lava is added to the explosion cell and to the cell above it.
			AddLava(m_pos, Desc.m_lavaQuantity);
			AddLava(m_pos + (Vector2)int2.up, Desc.m_lavaQuantity);
			SAudio.Get("fireImpact").Play(m_pos);
		}
		else
		{
			SParticles.common_Fireball.EmitNb(m_pos, Desc.m_explosionSetFire ? 5 : 2, false, 1f, 0.4f, 0f, 360f);
			SAudio.Get("fireImpact").Play(m_pos, Desc == GBullets.meteor ? 3f : 1f);
		}

		//fire?
		if (Desc.m_explosionSetFire)
		{
			SWorld.SetFireAround(m_pos, radius);
		}
	}

	private void AddLava(Vector2 pos, float lavaQuantity)
	{
		int2 p = new int2((int)pos.x, (int)pos.y);
		if (SWorld.Grid[p.x, p.y].IsPassable())
		{
			// Lava is stored in the cell's water amount with the lava flag set; solid cells
			// receive nothing.
			SWorld.Grid[p.x, p.y].m_water += lavaQuantity;
			SWorld.Grid[p.x, p.y].SetFlag(CCell.Flag_IsLava, true);
		}
	}
}
