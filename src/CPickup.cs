using UnityEngine;

/// <summary>
/// An item lying in the world (or flying toward a player) until someone picks it up.
/// </summary>
public class CPickup : CListElement
{
	public CItem m_item;
	public Vector2 m_pos;
	public Vector2 m_speed;
	public CUnitPlayer m_thrownByPlayer;
	public CUnitPlayer m_moveToPlayer;
	public float m_creationTime;
	public float m_lastUpdateTime;
}
