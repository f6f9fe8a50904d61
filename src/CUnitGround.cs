/*
 * A walking monster that follows its path direction by walking, jumping and diving.
 * UpdateMoveForces adds the base forces first, then does nothing more for a dead unit. It jumps
 * from the ground for a climb or a long step, or from the water surface when the path goes up.
 * Walking force is added only when no jump is wanted, and diving pushes down in water.
 */
using UnityEngine;

public class CUnitGround : CUnitMonster
{
	public class CDesc : CUnitMonster.CDesc
	{
		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc, CTilesList tiles, CStack[] loot)
			: base(tier, speed, size, hpMax, armor, attackDesc, tiles, loot)
		{
			m_canDive = true;
		}
	}

	internal CUnitGround(CUnitGround.CDesc uDesc, Vector2 pos)
		: base(uDesc, pos)
	{
	}

	protected override void UpdateMoveForces()
	{
		base.UpdateMoveForces();
		if (!IsAlive())
		{
			return;
		}
		// Marks the situations where jumping takes over from walking. Horizontal walking
		// force is then skipped, even while the jump cooldown blocks the jump itself.
		bool wantsToJump;
		if (m_onGround && (m_pfDir.y > 0.6f || Mathf.Abs(m_pfDir.x) > 1.5f))
		{
			wantsToJump = true;
		}
		else if (m_isFootInWater && SWorld.Grid[PosCell.x, PosCell.y + 1].m_water < 0.2f)
		{
			wantsToJump = (m_pfDir.y > 0.3f);
		}
		else
		{
			wantsToJump = false;
		}
		// The jump cooldown is 0.4 s from ground and 1.1 s from the water surface, and a jump also
		// needs the unit almost still (speed < 0.1).
		if ((m_onGround && (m_pfDir.y > 0.6f || Mathf.Abs(m_pfDir.x) > 1.5f) && GVars.SimuTime > m_lastJumpTime + 0.4f) || (m_isFootInWater && SWorld.Grid[PosCell.x, PosCell.y + 1].m_water < 0.2f && m_pfDir.y > 0.3f && GVars.SimuTime > m_lastJumpTime + 1.1f))
		{
			if (m_speed.magnitude < 0.1f)
			{
				m_lastJumpTime = GVars.SimuTime;
				// Jump height grows with the climb: a pfDir.y of 1 gives 16, capped at 48 from 5
				// up. The sideways push is 1 for short steps (< 1.5) and 5 for longer ones.
				m_forces.y += 8f + Mathf.Min(5f, m_pfDir.y) * 8f;
				m_forces.x += Mathf.Sign(m_pfDir.x) * ((Mathf.Min(3f, Mathf.Abs(m_pfDir.x)) < 1.5f) ? 1 : 5);
			}
		}
		if (!wantsToJump)
		{
			float walkFactor = (m_target != null && m_pfDir != Vector2.zero) ? 1f : 0.7f;
			// In water, the walking speed cap drops to 67% of the maximum.
			if (m_pfDir.x > 0.05f && m_speed.x < m_uDesc.GetSpeedMax() * ((!m_isInWater) ? 1f : 0.67f))
			{
				m_forces.x += 50f * SMain.SimuDeltaTime * walkFactor;
			}
			else if (m_pfDir.x < -0.05f && m_speed.x > 0f - m_uDesc.GetSpeedMax() * ((!m_isInWater) ? 1f : 0.67f))
			{
				m_forces.x -= 50f * SMain.SimuDeltaTime * walkFactor;
			}
		}
		if (m_isInWater && m_pfDir.y < 0f)
		{
			// Pushes down only while sinking slower than the maximum speed and when the descriptor
			// allows diving.
			if (m_speed.y > 0f - m_uDesc.GetSpeedMax() && UDesc.m_canDive)
			{
				m_forces.y -= 30f * SMain.SimuDeltaTime;
			}
		}
	}
}
