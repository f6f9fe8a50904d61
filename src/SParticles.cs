/*
 * Exposes static particle groups for each effect, draws them per layer on request and updates them
 * every frame. A pool of simple custom particles flies from an emission point toward a target,
 * growing or shrinking on the way. Emit reuses an inactive pool entry or appends one. OnUpdate
 * draws and moves each active entry, then updates every group in m_particlesGroups.
 */
using System.Collections.Generic;
using UnityEngine;

public class SParticles : SSingleton<SParticles>
{
	public enum Type
	{
		Miniturizor,
		Reparator
	}

	/// <summary>
	/// Pooled particle; m_active false frees the slot for Emit. For Miniturizor, m_paramVector.y ==
	/// 1 means x holds a unit id; for Reparator, m_paramVector is the target position itself.
	/// </summary>
	private class CPartCustom
	{
		public bool m_active;

		public float m_startTime;

		public Vector2 m_startPos;

		public Vector2 m_pos;

		public Color m_color;

		public float m_speed;

		public Type m_type;

		public Vector2 m_paramVector;
	}

	internal static List<CParticleGroup> m_particlesGroups = new List<CParticleGroup>();

	public static CParticleGroup common_Explosion = new CParticleGroup("common_Explosion", CParticleGroup.Layer.InObjects);

	public static CParticleGroup common_Smoke = new CParticleGroup("common_Smoke", CParticleGroup.Layer.InObjects);

	public static CParticleGroup common_Fire = new CParticleGroup("common_Fire", CParticleGroup.Layer.InFrontOfWater);

	public static CParticleGroup common_Fireball = new CParticleGroup("common_Fireball", CParticleGroup.Layer.InObjects);

	public static CParticleGroup item_Jetpack = new CParticleGroup("item_Jetpack", CParticleGroup.Layer.InObjects);

	public static CParticleGroup item_RocketShip = new CParticleGroup("item_RocketShip", CParticleGroup.Layer.InObjects);

	public static CParticleGroup item_RocketShipPrep = new CParticleGroup("item_RocketShipPrep", CParticleGroup.Layer.InObjects);

	public static CParticleGroup monster_ExplosiveFireflies = new CParticleGroup("monster_ExplosiveFireflies", CParticleGroup.Layer.InObjects);

	public static CParticleGroup monster_FireBalrog = new CParticleGroup("monster_FireBalrog", CParticleGroup.Layer.InFrontOfWater);

	public static CParticleGroup terrain_Clouds = new CParticleGroup("terrain_Clouds", CParticleGroup.Layer.Front);

	public static CParticleGroup terrain_CrashedShip = new CParticleGroup("terrain_CrashedShip", CParticleGroup.Layer.InObjects);

	public static CParticleGroup terrain_LavaBurst = new CParticleGroup("terrain_LavaBurst", CParticleGroup.Layer.InBackOfWater);

	public static CParticleGroup terrain_LavaSmoke = new CParticleGroup("terrain_LavaSmoke", CParticleGroup.Layer.InFrontOfWater);

	public static CParticleGroup terrain_LavaWaterBurn = new CParticleGroup("terrain_LavaWaterBurn", CParticleGroup.Layer.InFrontOfWater);

	public static CParticleGroup terrain_WaterSmoke = new CParticleGroup("terrain_WaterSmoke", CParticleGroup.Layer.InFrontOfWater);

	public static CParticleGroup weapons_Impact = new CParticleGroup("weapons_Impact", CParticleGroup.Layer.Front);

	public static CParticleGroup gui_line = new CParticleGroup("gui_line", CParticleGroup.Layer.Front);

	public static CParticleGroup particlesFlamethrower = new CParticleGroup("common_Flamethrower", CParticleGroup.Layer.ManualDisplay);

	public static CParticleGroup particlesRain = new CParticleGroup("terrain_Rain", CParticleGroup.Layer.ManualDisplay);

	public GameObject m_trailPrefab = Resources.Load("Prefabs/_ParticlesTrail") as GameObject;

	private List<CPartCustom> m_partsCustom = new List<CPartCustom>();

	/// <summary>
	/// Each particle starts at a uniformly random point inside origin and gets a parameter drawn
	/// uniformly inside paramVector; the default Rect yields (0,0).
	/// </summary>
	public void EmitMultiple(int count, Rect origin, float speed, Color color, Type type = Type.Miniturizor, Rect paramVector = default(Rect))
	{
		for (int i = 0; i < count; i++)
		{
			Vector2 position = new Vector2(origin.x + Random.value * origin.width, origin.y + Random.value * origin.height);
			Vector2 param = new Vector2(paramVector.x + Random.value * paramVector.width, paramVector.y + Random.value * paramVector.height);
			Emit(position, speed, color, type, param);
		}
	}

	public void Emit(Vector2 origin, float speed, Color color, Type type = Type.Miniturizor, Vector2 paramVector = default(Vector2))
	{
		CPartCustom part = null;
		// Takes the last inactive entry found. Nothing here removes entries, so the list grows to
		// the peak number of particles alive at once.
		for (int i = 0; i < m_partsCustom.Count; i++)
		{
			if (!m_partsCustom[i].m_active)
			{
				part = m_partsCustom[i];
			}
		}
		if (part == null)
		{
			part = new CPartCustom();
			m_partsCustom.Add(part);
		}
		part.m_active = true;
		part.m_startTime = Time.time;
		part.m_startPos = origin;
		part.m_pos = origin;
		part.m_color = color;
		part.m_speed = speed;
		part.m_type = type;
		part.m_paramVector = paramVector;
	}

	internal void DrawParticles(CParticleGroup.Layer displayLayer)
	{
		for (int i = 0; i < m_particlesGroups.Count; i++)
		{
			// Only groups on the given layer are drawn, so each layer needs its own call.
			if (m_particlesGroups[i].m_displayLayer == displayLayer)
			{
				m_particlesGroups[i].Draw();
			}
		}
	}

	protected override void OnInit()
	{
	}

	protected override void OnUpdate()
	{
		for (int i = 0; i < m_partsCustom.Count; i++)
		{
			CPartCustom part = m_partsCustom[i];
			if (!part.m_active)
			{
				continue;
			}
			Vector2 target = part.m_paramVector;
			if (part.m_type == Type.Miniturizor)
			{
				if (part.m_paramVector.y == 1f)
				{
					// Unit ids travel as floats and are rounded back to ushort. A missing unit
					// makes the target the current position, so MoveTowards arrives at once and
					// the particle is freed.
					CUnit unit = SUnits.GetUnit((ushort)Mathf.RoundToInt(part.m_paramVector.x));
					target = unit == null ? part.m_pos : unit.PosFire;
				}
				else
				{
					// Any other y value targets the player's fire position, which can move, so
					// remaining distance may exceed the initial one; the clamp below caps the
					// ratio at 1.
					target = G.m_player.PosFire;
				}
			}
			// Remaining distance over initial distance: 1 at emission and 0 on arrival. Starting
			// 10 units away and now 4 away gives 0.4. A target equal to the start gives 0 instead
			// of dividing by zero.
			float progress = target != part.m_startPos ? Mathf.Clamp01((target - part.m_pos).magnitude / (target - part.m_startPos).magnitude) : 0f;
			// Reparator grows from 0.2 to 0.4 as it arrives, while Miniturizor shrinks from 0.4 to
			// 0.2; at progress 0.5 both are 0.3.
			Vector2 size = Vector2.one * (part.m_type == Type.Reparator ? 0.4f - 0.2f * progress : 0.2f + 0.2f * progress);
			CMesh<CMeshSprite>.Get("Particles").Draw(part.m_pos, size, GResources.m_spParticle.Sprite, part.m_color, 0f, true, false);
			// Drawing happens before moving, so the arriving frame still shows the previous
			// position. Speed 10 at a 0.02 s frame moves 0.2 units.
			part.m_pos = Vector2.MoveTowards(part.m_pos, target, Time.deltaTime * part.m_speed);
			// MoveTowards lands exactly on the target when within one step, so this equality test
			// ends every particle.
			if (part.m_pos == target)
			{
				part.m_active = false;
			}
		}
		for (int i = 0; i < m_particlesGroups.Count; i++)
		{
			m_particlesGroups[i].OnUpdate();
		}
	}
}
