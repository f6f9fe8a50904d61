/// <summary>
/// What an attack fires: speed, spread, range effects, explosion and look of the bullet.
/// </summary>
public class CBulletDesc
{
	public float m_speedStart;
	public float m_speedEnd;
	public float m_dispertionAngleRad;
	public float m_radius;
	public float m_grenadeYSpeed;
	public float m_explosionRadius;
	public int m_explosionMaxBlockHp = -1;
	public bool m_explosionSetFire;
	public float m_lavaQuantity;
	public bool m_inflame;
	public bool m_hasTrail;
	public bool m_hasSmoke;
	public float m_criticsRate;
	public bool m_pierceArmor;
	public bool m_goThroughEnnemies;
	public CAssetSprite m_sprite;
}
