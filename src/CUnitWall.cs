/*
 * Wall-crawling monster whose descriptor sets a 0.5 pathfinding period and allows diving. Drawing
 * checks the neighbouring cells in order top, bottom, right, left, and the first solid one fixes
 * the sprite's flip, rotation and snapped position. Over a background wall it switches to wall
 * animations and rotates toward its looking direction. Movement adds forces along the pathfinding
 * direction on top of the base forces.
 */
using UnityEngine;

public class CUnitWall : CUnitMonster
{
	public new class CDesc : CUnitMonster.CDesc
	{
		public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc, CTilesList tiles, CStack[] loot)
		: base(tier, speed, size, hpMax, armor, attackDesc, tiles, loot)
		{
			m_pfPeriod = 0.5f;
			m_canDive = true;
		}
	} // end public class CDesc

	
	public CDesc UDesc {  get{ return m_uDesc as CDesc; } }
	
	internal CUnitWall(CDesc uDesc, Vector2 pos) : base(uDesc, pos)
	{
	}


	override protected void DrawMonster(Vector2 pos, CTile defaultAnim, float frame, float alpha)
	{
		CTile anim = defaultAnim;
		float angle = 0f;
		bool inverseX = false;

		if (!m_isWalkingOnWalls)
			inverseX = m_lookingDirection.x < 0;
		else
		{
			// Stick to top wall
			if (Pos.y % 1 < 0.2f && !SWorld.Grid[PosCell.x, PosCell.y - 1].IsPassable())
			{
				inverseX = m_lookingDirection.x < 0;
				// Snaps the drawn position to the cell centre so the sprite sits flush against the
				// wall.
				pos.y = PosCell.y + 0.5f;
			}
			// Stick to bottom wall
			else if (Pos.y % 1 + UDesc.m_size.y > 0.8f && !SWorld.Grid[PosCell.x, PosCell.y + 1].IsPassable())
			{
				inverseX = m_lookingDirection.x > 0;
				angle = Mathf.PI;
				pos.y = PosCell.y + 0.5f;
			}
			// Stick to right wall
			else if (Pos.x % 1 + 0.5f * UDesc.m_size.x > 0.7f && SWorld.Grid[PosCell.x + 1, PosCell.y].IsContentBlock())
			{
				inverseX = m_lookingDirection.y < 0;
				angle = .5f * Mathf.PI;
				pos.x = PosCell.x + 0.5f;
			}
			// Stick to left wall
			else if (Pos.x % 1 - 0.5f * UDesc.m_size.x < 0.3f && SWorld.Grid[PosCell.x - 1, PosCell.y].IsContentBlock())
			{
				inverseX = m_lookingDirection.y > 0;
				angle = 1.5f * Mathf.PI;
				pos.x = PosCell.x + 0.5f;
			}
			else if (!(SWorld.Grid[PosCell.x, PosCell.y]).HasBgSurfaceOrBackwall())
				inverseX = m_lookingDirection.x < 0;
			else
			{
				// No adjacent wall but a background surface: stand, run and fight map to their
				// wall variants.
				if (anim == UDesc.m_anims.m_stand)
					anim = UDesc.m_anims.m_standWall;
				else if (anim == UDesc.m_anims.m_run)
					anim = UDesc.m_anims.m_runWall;
				else if (anim == UDesc.m_anims.m_fight)
					anim = UDesc.m_anims.m_fightWall;
				angle = Mathf.Atan2(GetLookingDirection().y, GetLookingDirection().x);
			}
		}

		CMesh<CMeshSprite>.Get("Units").DrawTile(anim, frame, pos, inverseX, angle, 1, alpha);
	}

	protected override void UpdateMoveForces()
	{
		base.UpdateMoveForces();

		// Force is scaled to 70% when there is no target or no path direction.
		float coef = (m_target == null || m_pfDir == Vector2.zero) ? 0.7f : 1f;
			if (m_speed.magnitude < m_uDesc.GetSpeedMax())
			{
				// Small nonzero x directions are raised to ±0.5, e.g. 0.2 becomes 0.5, while 0.05
				// and 0.8 are kept.
				float forcefactorX = Mathf.Abs(m_pfDir.x) > 0.1f && Mathf.Abs(m_pfDir.x) < 0.4f ? 0.5f * Mathf.Sign(m_pfDir.x) : m_pfDir.x;
				m_forces.x += forcefactorX * 25 * SMain.SimuDeltaTime * coef;
				// Vertical path force applies only when on ground or clinging to a wall.
				if (m_onGround || m_isWalkingOnWalls)
					m_forces.y += m_pfDir.y * 25 * SMain.SimuDeltaTime * coef;
			}

		// Dives in water only while sinking speed is still below the maximum.
		if (m_isInWater && m_pfDir.y < 0f && m_speed.y > -m_uDesc.GetSpeedMax() && UDesc.m_canDive)
			m_forces.y -= 20f * SMain.SimuDeltaTime;
	}
}
