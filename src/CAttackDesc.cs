/// Attack describe what a weapon/monster can do: melee attack, shoot bullet, shoot grenade, launch a rocket missile, etc...
public class CAttackDesc
{
	public float m_range;					//in tiles
	public int m_damage;					//damage per "atom hit" (bullet), eg. gun; 25bullets/sec -> 25 x m_damage dmg/sec applied
	public int m_nbAttacks;					//number of bullets launched per attack, eg. shotgun shoot 5 bullets in 1 shot
	public float m_cooldown;				//cooldown between 2 attacks, like shotgun can do only one attack every so often
	public float m_knockbackOwn;			//how much backward velocity the attacker gets after attacking
	public float m_knockbackTarget;			//how much velocity the target is knocked back by the atom hit
	public CBulletDesc m_bulletDesc;		//what the thing shoot (trailRenderer, gravity, speed, stopOnCollision...)
	public string m_soundName;				//sound when attacking
	public bool m_isFromMonster;

	public CAttackDesc(float range, int damage, int nbAttacks = 0, float cooldown = 0, float knockbackOwn = 0, float knockbackTarget = 0, CBulletDesc bulletDesc = null, string sound = null)
	{
		m_range = range;
		m_damage = damage;
		m_nbAttacks = nbAttacks;
		m_cooldown = cooldown;
		m_knockbackOwn = knockbackOwn;
		m_knockbackTarget = knockbackTarget;
		m_bulletDesc = bulletDesc;
		m_soundName = sound;
	}

	private CSound m_sound;
	public CSound Sound
	{
		get
		{
			// Looked up on first access and cached; while the lookup yields null, it is tried
			// again on each access.
			if (m_sound == null) m_sound = SAudio.Get(m_soundName);
			return m_sound;
		}
	}

	public float GetDPS()
	{
		// Damage per second over one cooldown cycle: 5 bullets of 10 damage with a 2 s cooldown
		// give 25. The integer product is divided as a float.
		return m_nbAttacks * m_damage / m_cooldown;
	}

	public int GetDamage(CUnit unit)
	{
		// Monster attacks scale by a global multiplier that grows with each extra connected
		// player; other attackers are unscaled. With multiplier 1.5, an add of 0.2 per player and
		// 3 players, 10 damage becomes 10 × 1.5 × 1.4 = 21. The result is truncated to int.
		return (int)(m_damage * (unit is CUnitMonster ? SOutgame.Params.m_monstersDamagesMult * (1.0f + (SNetwork.GetNbPlayersConnected() - 1) * SOutgame.Params.m_monstersDamagesAddPerPlayer) : 1.0f));
	}
}
