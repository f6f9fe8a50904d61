/*
 * A swimming monster whose descriptor lets it dive and go away when pathfinding fails. In water,
 * its movement thrusts along the path direction, and on dry ground it makes timed hops. When
 * drawn, its body tilt is halved.
 */
using UnityEngine;

public class CUnitFish : CUnitMonster
{
	public class CDesc : CUnitMonster.CDesc
	{
		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc, CTilesList tiles, CStack[] loot)
			: base(tier, speed, size, hpMax, armor, attackDesc, tiles, loot)
		{
			m_goAwayIfNoPf = true;
			m_canDive = true;
		}
	}

	internal CUnitFish(CUnitFish.CDesc uDesc, Vector2 pos)
		: base(uDesc, pos)
	{
	}

	internal override bool Update()
	{
		return base.Update();
	}

	protected override void DrawMonster(Vector2 pos, CTile defaultAnim, float frame, float alpha)
	{
		CMesh<CMeshSprite>.Get("Units").DrawTile(defaultAnim, frame, pos, m_lookingDirection.x < 0f, GetLookingAngleRelative() / 2f, 1f, alpha, true);
	}

	protected override void UpdateMoveForces()
	{
		base.UpdateMoveForces();
		float simuDeltaTime = SMain.SimuDeltaTime;
		// An extra downward pull of 10 per second applies both in and out of water.
		m_forces.y -= 10f * simuDeltaTime;
		if (m_isInWater)
		{
			// Thrust drops to 70% when there is no target or no path direction.
			float thrustFactor = (m_target != null && m_pfDir != Vector2.zero) ? 1f : 0.7f;
			// Each axis has a 0.05 dead zone and pushes only while the speed on that axis is below
			// the maximum in that direction.
			if (m_pfDir.x > 0.05f && m_speed.x < m_uDesc.GetSpeedMax())
			{
				m_forces.x += 50f * simuDeltaTime * thrustFactor;
			}
			else if (m_pfDir.x < -0.05f && m_speed.x > 0f - m_uDesc.GetSpeedMax())
			{
				m_forces.x -= 50f * simuDeltaTime * thrustFactor;
			}
			if (m_pfDir.y > 0.05f && m_speed.y < m_uDesc.GetSpeedMax())
			{
				m_forces.y += 20f * simuDeltaTime * thrustFactor;
			}
			else if (m_pfDir.y < -0.05f && m_speed.y > 0f - m_uDesc.GetSpeedMax())
			{
				m_forces.y -= 20f * simuDeltaTime * thrustFactor;
			}
		}
		else if (m_onGround && GVars.SimuTime > m_lastJumpTime + 0.5f)
		{
			m_lastJumpTime = GVars.SimuTime;
			m_forces.y += 5f + 3f;
			m_forces.x += 2f * ((m_pfDir.x > 0f) ? 1 : (-1));
		}
	}
}
