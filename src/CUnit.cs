/*
 * A living thing of the world: players, monsters, bosses, drones and defenses. Pos is the bottom
 * centre (the feet) and the collision rect of the desc's size stands on it. Update turns the
 * forces that subclasses add during the frame, the pushes and gravity into speed, then moves the
 * unit cell by cell against the grid and reads the water around it. Units owned by another peer
 * are not simulated: they glide toward the positions the network sends.
 */
using UnityEngine;

public class CUnit
{
	/// <summary>
	/// What a kind of unit is. SUnits registers every desc of GUnits: m_codeName is the field name
	/// and m_id its rank, which is the id sent over the network.
	/// </summary>
	public class CDesc
	{
		public byte m_id;
		public string m_codeName;
		public int m_tier;
		public float m_speedMax;
		public Vector2 m_size;
		public int m_hpMax;
		public int m_armor;
		public CTilesList m_anims;
		public bool m_skipColsOnPlatforms;

		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, string texture = null, CTile animStand = null, CTile animRun = null, CTile animJump = null, CTile animFight = null, CTile animDead = null)
			: this(tier, speed, size, hpMax, armor, new CTilesList(0, 0, 1024, 128, texture, 0, 0, 0, 0, 0, 0) { m_stand = animStand, m_run = animRun, m_jump = animJump, m_fight = animFight, m_dead = animDead })
		{
		}
		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CTilesList anims)
		{
			m_tier = tier;
			m_speedMax = speed;
			m_size = size;
			m_hpMax = hpMax;
			m_armor = armor;
			m_anims = anims;
			LoadSprites(anims.m_texture);
		}
		/// <summary>
		/// Called by the constructor: cuts the sprites of every animation from the texture.
		/// </summary>
		protected virtual void LoadSprites(string texture)
		{
			if (string.IsNullOrEmpty(texture))
				return;
			CTile[] tiles = { m_anims.m_stand, m_anims.m_run, m_anims.m_jump, m_anims.m_fight, m_anims.m_hurt, m_anims.m_dead, m_anims.m_standWall, m_anims.m_runWall, m_anims.m_fightWall, m_anims.m_hurtWall };
			foreach (CTile tile in tiles)
			{
				if (tile != null)
					tile.CreateSprite(texture);
			}
		}
		public string GetName()
		{
			return SLoc.GetText("U_" + m_codeName);
		}
		/// <summary>
		/// The monsters' top speed, scaled by the current environment.
		/// </summary>
		public float GetSpeedMax()
		{
			return m_speedMax * SEnvironment.GetEnvironmentCurrent().m_monsterSpeedMult;
		}
		/// <summary>
		/// Monsters get more HP with the difficulty, the game params and each extra player; players
		/// get less HP with the difficulty. Peaceful (-1) counts as the easiest difficulty.
		/// </summary>
		public float GetHpMax(int nbPlayers)
		{
			int difficulty = Mathf.Clamp(SOutgame.Params.m_difficulty, 0, 3);
			if (this is CUnitMonster.CDesc)
				return m_hpMax * G.m_monstersHpMult[difficulty] * SOutgame.Params.m_monstersHpMult * (1f + Mathf.Max(0, nbPlayers - 1) * SOutgame.Params.m_monstersDamagesAddPerPlayer);
			if (this is CUnitPlayer.CDesc)
				return m_hpMax * G.m_playerHpMult[difficulty];
			return m_hpMax;
		}
	}

	/// <summary>
	/// Impacts faster than this (cells per second) hurt the players.
	/// </summary>
	const float SpeedImpactHurt = 25f;
	protected const float Gravity = 50f;

	protected CDesc m_uDesc;
	protected Vector2 m_pos;
	protected Vector2 m_speed;
	protected Vector2 m_forces;
	protected Vector2 m_forcesPush;
	protected float m_hp;
	protected float m_deathTime;
	protected float m_lastFireTime = float.MinValue;
	protected Vector2 m_lookingDirection = Vector2.right;
	protected float m_lookingAngleRad;
	/// <summary>
	/// A random value in [0,1) drawn once per unit.
	/// </summary>
	protected float m_rand = Random.value;
	protected bool m_onGround;
	protected bool m_isInWater;
	protected bool m_isUnderWater;
	protected bool m_isFootInWater;

	internal ushort m_id = ushort.MaxValue;
	float m_lastHurtTime = float.MinValue;
	bool m_hitGroundAfterDeath;
	float m_burningEndTime = float.MinValue;
	float m_lastBurnDamageTime = float.MinValue;
	Vector2 m_networkPos;
	Vector2 m_networkSpeed;
	float m_networkPosT = float.MinValue;

	public CUnit(CDesc uDesc, Vector2 pos)
	{
		m_uDesc = uDesc;
		m_pos = pos;
		m_networkPos = pos;
		m_hp = GetHpMax();
	}

	public CDesc UDesc { get { return m_uDesc; } }
	public ushort Id { get { return m_id; } }
	public Vector2 Pos { get { return m_pos; } set { m_pos = value; m_networkPos = value; } }
	public Vector2 PosCenter { get { return m_pos + new Vector2(0f, m_uDesc.m_size.y * 0.5f); } }
	public int2 PosCell { get { return new int2(m_pos); } }
	public virtual Vector2 PosFire { get { return PosCenter; } }
	public Rect RectCol { get { return new Rect(m_pos.x - m_uDesc.m_size.x * 0.5f, m_pos.y, m_uDesc.m_size.x, m_uDesc.m_size.y); } }

	/// <summary>
	/// Moves the unit for one simulation step. Returns false once the unit must be removed.
	/// </summary>
	internal virtual bool Update()
	{
		float dt = SMain.SimuDeltaTime;
		if (IsNetworkControlled())
		{
			// Glides toward where the owner's last position and speed put it now; far jumps snap.
			Vector2 target = m_networkPos + m_networkSpeed * Mathf.Min(GVars.SimuTime - m_networkPosT, 0.5f);
			m_pos = (target - m_pos).sqrMagnitude > 9f ? target : m_pos + (target - m_pos) * Mathf.Clamp01(10f * dt);
			m_speed = m_networkSpeed;
			m_forces = m_forcesPush = Vector2.zero;
			UpdateWater();
			return true;
		}

		float gravity = Gravity * SEnvironment.GetEnvironmentCurrent().m_unitsGravityMult;
		// Caught inside a block (placed or fallen on it): it climbs out, one cell a step.
		bool isStuck = IsColliding(false);
		if (isStuck)
			m_pos.y = Mathf.Floor(m_pos.y) + 1f;
		m_speed += m_forces + m_forcesPush;
		m_forces = m_forcesPush = Vector2.zero;
		if (m_isInWater)
		{
			// Bodies float up slowly, and water slows everything down.
			m_speed.y += 0.2f * gravity * dt;
			m_speed *= Mathf.Max(0f, 1f - 2f * dt);
		}
		else
		{
			m_speed.y -= gravity * dt;
			m_speed.x *= Mathf.Max(0f, 1f - (m_onGround ? 10f : 1f) * dt);
		}
		m_speed.y = Mathf.Max(m_speed.y, -40f);

		// Moves in steps of less than half a cell, so nothing goes through a block.
		Vector2 move = m_speed * dt;
		int nbSteps = 1 + (int)(Mathf.Max(Mathf.Abs(move.x), Mathf.Abs(move.y)) / 0.4f);
		Vector2 speedBefore = m_speed;
		m_onGround = false;
		for (int i = 0; i < nbSteps; i++)
		{
			if (move.x != 0f)
			{
				m_pos.x += move.x / nbSteps;
				if (IsColliding(false))
				{
					m_pos.x = move.x > 0 ? Mathf.Floor(m_pos.x + m_uDesc.m_size.x * 0.5f) - m_uDesc.m_size.x * 0.5f - 0.001f : Mathf.CeilToInt(m_pos.x - m_uDesc.m_size.x * 0.5f) + m_uDesc.m_size.x * 0.5f + 0.001f;
					move.x = m_speed.x = 0f;
				}
			}
			if (move.y != 0f)
			{
				float yBefore = m_pos.y;
				m_pos.y += move.y / nbSteps;
				if (IsColliding(move.y < 0 && !m_uDesc.m_skipColsOnPlatforms, yBefore))
				{
					m_pos.y = move.y > 0 ? Mathf.Floor(m_pos.y + m_uDesc.m_size.y) - m_uDesc.m_size.y - 0.001f : Mathf.CeilToInt(m_pos.y);
					m_onGround = move.y < 0;
					move.y = m_speed.y = 0f;
				}
			}
		}
		m_pos = new Vector2(Mathf.Clamp(m_pos.x, 1f, SWorld.Gs.x - 1f), Mathf.Clamp(m_pos.y, 1f, SWorld.Gs.y - 2f));
		UpdateWater();

		if (!IsAlive())
		{
			m_hitGroundAfterDeath |= m_onGround || m_isInWater;
			return true;
		}
		if (this is CUnitPlayer)
		{
			// Hard impacts hurt the players: a landing, a ceiling or a wall hit at high speed.
			Vector2 impact = speedBefore - m_speed;
			if (Mathf.Abs(impact.y) > SpeedImpactHurt)
				Damage(2f * (Mathf.Abs(impact.y) - SpeedImpactHurt), null, true, impact.y < 0 ? "hit_down" : "hit_up");
			else if (Mathf.Abs(impact.x) > SpeedImpactHurt)
				Damage(2f * (Mathf.Abs(impact.x) - SpeedImpactHurt), null, true, "hit_side");
			if (isStuck && GVars.SimuTime > m_lastHurtTime + 0.5f)
				Damage(0.1f * GetHpMax(), null, true, "crushed");
		}
		// Fire: lava sets it, water puts it out, and it hurts twice a second while it lasts.
		if (m_isFootInWater && SWorld.Grid[(int)m_pos.x, (int)(m_pos.y + 0.1f)].IsLava())
			SetBurning();
		else if (m_isInWater)
			m_burningEndTime = float.MinValue;
		if (GVars.SimuTime < m_burningEndTime && GVars.SimuTime > m_lastBurnDamageTime + 0.5f)
		{
			m_lastBurnDamageTime = GVars.SimuTime;
			Damage(Mathf.Max(1f, 0.05f * GetHpMax()), null, true, "burnt");
		}
		return true;
	}

	/// <summary>
	/// True when the collision rect overlaps a block. Falling units also stand on the platforms
	/// that were under their feet before the move.
	/// </summary>
	bool IsColliding(bool checkPlatforms, float yBefore = 0f)
	{
		Rect r = RectCol;
		int xMax = Mathf.Min(SWorld.Gs.x - 1, (int)(r.xMax - 0.001f)), yMax = Mathf.Min(SWorld.Gs.y - 1, (int)(r.yMax - 0.001f));
		for (int x = Mathf.Max(0, (int)r.x); x <= xMax; x++)
		{
			for (int y = Mathf.Max(0, (int)r.y); y <= yMax; y++)
			{
				if (!SWorld.Grid[x, y].IsPassable())
					return true;
			}
			if (checkPlatforms && (int)r.y < (int)yBefore && SWorld.Grid[x, (int)r.y].IsContentPlatform())
				return true;
		}
		return false;
	}

	void UpdateWater()
	{
		m_isFootInWater = SWorld.Grid[(int)m_pos.x, (int)(m_pos.y + 0.1f)].m_water > 0.3f;
		m_isInWater = SWorld.Grid[(int)PosCenter.x, (int)PosCenter.y].m_water > 0.3f;
		m_isUnderWater = SWorld.Grid[(int)m_pos.x, (int)(m_pos.y + m_uDesc.m_size.y * 0.9f)].m_water > 0.5f;
	}

	/// <summary>
	/// Lowers the HP on this peer only. The death runs once, inside this call, when HP reach 0.
	/// </summary>
	internal virtual void Damage_Local(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		if (!IsAlive())
			return;
		m_hp = Mathf.Max(0f, m_hp - damage);
		m_lastHurtTime = GVars.SimuTime;
		if (showDamage)
			SSingletonScreen<SScreenHud>.Inst.AddPopText(SResources.GetCachedText("{1}", Mathf.Round(damage)), new Vector2(PosCenter.x, RectCol.yMax), this is CUnitMonster ? SScreenHud.PopTextType.DamageOnMonsters : SScreenHud.PopTextType.DamageOnPlayer);
		if (m_hp <= 0f)
		{
			m_deathTime = GVars.SimuTime;
			OnDeath(attacker, damageCause);
		}
	}
	protected virtual void OnDeath(CUnit attacker, string damageCause = "")
	{
		m_burningEndTime = float.MinValue;
	}
	public virtual void OnDisplayWorld()
	{
	}
	public virtual void OnDisplayHud(SScreen screen)
	{
	}
	public virtual void Push(Vector2 force)
	{
		m_forcesPush += force;
	}
	/// <summary>
	/// Damages the unit here and on the other peers.
	/// </summary>
	public void Damage(float damage, CUnit attacker = null, bool showDamage = false, string damageCause = "")
	{
		Damage_Local(damage, attacker, showDamage, damageCause);
		SMessageSingleton<SMessageDoDamage>.Inst.Send(this, damage, attacker, showDamage);
	}
	public Vector2 GetSpeed()
	{
		return m_speed;
	}
	public float GetHp()
	{
		return m_hp;
	}
	public float GetHpMax()
	{
		return m_uDesc.GetHpMax(SNetwork.GetNbPlayersConnected());
	}
	public void SetHp(float hp)
	{
		m_hp = hp;
	}
	public bool IsAlive()
	{
		return m_hp > 0f;
	}
	public virtual int GetArmor()
	{
		return m_uDesc.m_armor;
	}
	public virtual float GetArmorMult()
	{
		return 1f;
	}
	/// <summary>
	/// Sets the unit on fire for 3 seconds.
	/// </summary>
	public void SetBurning()
	{
		m_burningEndTime = GVars.SimuTime + 3f;
	}
	public float GetDeathTime()
	{
		return m_deathTime;
	}
	public bool IsDeadAndHitGround()
	{
		return !IsAlive() && m_hitGroundAfterDeath;
	}
	public float GetLastFireTime()
	{
		return m_lastFireTime;
	}
	public float GetLastHurtTime()
	{
		return m_lastHurtTime;
	}
	public Vector2 GetLookingDirection()
	{
		return m_lookingDirection;
	}
	/// <summary>
	/// The looking angle as drawn: when the sprite is flipped to face left, it is measured from
	/// the left.
	/// </summary>
	public float GetLookingAngleRelative()
	{
		float angle = Mathf.Atan2(m_lookingDirection.y, m_lookingDirection.x);
		return m_lookingDirection.x >= 0f ? angle : Mathf.DeltaAngle(180f, angle * Mathf.Rad2Deg) * Mathf.Deg2Rad;
	}
	public float GetRand()
	{
		return m_rand;
	}
	public bool IsInWater()
	{
		return m_isInWater;
	}
	public bool IsOnGround()
	{
		return m_onGround;
	}
	/// <summary>
	/// True when another peer simulates this unit: the remote players' units, and every other unit
	/// on a client.
	/// </summary>
	public bool IsNetworkControlled()
	{
		return this is CUnitPlayer ? !(this is CUnitPlayerLocal) : SNetwork.IsClient();
	}
	public void UpdateNetworkPos(Vector2 pos, Vector2 speed, float lookingAngleRad)
	{
		m_networkPos = pos;
		m_networkSpeed = speed;
		m_networkPosT = GVars.SimuTime;
		m_lookingAngleRad = lookingAngleRad;
		m_lookingDirection = SMisc.GetVector(lookingAngleRad);
	}
	public float GetNetworkPosLastT()
	{
		return m_networkPosT;
	}
	/// <summary>
	/// True while the unit is moving.
	/// </summary>
	public bool CanMove()
	{
		return m_speed.sqrMagnitude > 0.0001f;
	}
}
