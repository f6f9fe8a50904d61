/// <summary>
/// The bullets fired by the weapons, turrets, monsters and events. Speeds are in cells per second,
/// angles in radians.
/// </summary>
public class GBullets
{
	public static CBulletDesc bullet = new CBulletDesc { m_speedStart = 40, m_speedEnd = 35, m_dispertionAngleRad = 0.05f, m_hasTrail = true, m_sprite = SResources.GetSprite("particles/particles", "bullet") };
	public static CBulletDesc laser = new CBulletDesc { m_speedStart = 60, m_speedEnd = 60, m_dispertionAngleRad = 0.02f, m_criticsRate = 0.1f, m_sprite = SResources.GetSprite("particles/particles", "laser") };
	public static CBulletDesc particles = new CBulletDesc { m_speedStart = 50, m_speedEnd = 30, m_dispertionAngleRad = 0.15f, m_pierceArmor = true, m_goThroughEnnemies = true, m_sprite = SResources.GetSprite("particles/particles", "particle") };
	public static CBulletDesc zf0bullet = new CBulletDesc { m_speedStart = 25, m_speedEnd = 25, m_dispertionAngleRad = 0.1f, m_hasTrail = true, m_sprite = SResources.GetSprite("particles/particles", "zf0") };
	public static CBulletDesc flamethrower = new CBulletDesc { m_speedStart = 12, m_speedEnd = 4, m_dispertionAngleRad = 0.3f, m_radius = 0.4f, m_inflame = true, m_goThroughEnnemies = true, m_sprite = SResources.GetSprite("particles/particles", "fire") };
	public static CBulletDesc rocket = new CBulletDesc { m_speedStart = 10, m_speedEnd = 30, m_explosionRadius = 3, m_explosionMaxBlockHp = 200, m_hasSmoke = true, m_hasTrail = true, m_sprite = SResources.GetSprite("particles/particles", "rocket") };
	public static CBulletDesc grenade = new CBulletDesc { m_speedStart = 20, m_speedEnd = 15, m_grenadeYSpeed = -30, m_explosionRadius = 3, m_explosionMaxBlockHp = 200, m_sprite = SResources.GetSprite("particles/particles", "grenade") };
	public static CBulletDesc fireball = new CBulletDesc { m_speedStart = 15, m_speedEnd = 10, m_dispertionAngleRad = 0.1f, m_explosionRadius = 1, m_explosionSetFire = true, m_sprite = SResources.GetSprite("particles/particles", "fireball") };
	public static CBulletDesc plasma = new CBulletDesc { m_speedStart = 15, m_speedEnd = 10, m_explosionRadius = 1.5f, m_lavaQuantity = 0.5f, m_sprite = SResources.GetSprite("particles/particles", "plasma") };
	public static CBulletDesc meteor = new CBulletDesc { m_speedStart = 30, m_speedEnd = 40, m_explosionRadius = 4, m_explosionMaxBlockHp = 500, m_explosionSetFire = true, m_hasSmoke = true, m_sprite = SResources.GetSprite("particles/particles", "meteor") };
}
