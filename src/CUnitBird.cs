/*
 * Moves a flying monster each simulation step: lift is rebuilt from path direction, speed and a
 * timed flap. Water sinks divers and lifts the rest. Idle birds switch between flying and resting
 * by the sign of m_flyDuration. The explosive kind blows itself up in OnFire, and OnDeath then
 * backdates its death time.
 */
using MoonSharp.Interpreter;
using UnityEngine.Audio;
using UnityEngine;
using System.Linq;
using System;

public class CUnitBird : CUnitMonster
{
    bool m_justExploded;
    /// <summary>
    /// Positive means flying and counts up; negative means resting and counts further down. The
    /// integer Range overload starts it at 0 to 9.
    /// </summary>
    float m_flyDuration = UnityEngine.Random.Range(0, 10); // Must set to negative to pause the flight

    internal CUnitBird(CUnit.CDesc uDesc, Vector2 pos) : base(uDesc, pos) {
    }

    protected override void DrawMonster(Vector2 pos, CTile defaultAnim, float frame, float alpha) {
        if (m_isInWater && IsAlive()) {
            // In water the frame follows time, offset by ten times GetRand(), instead of the frame
            // that was passed in.
            frame = 5.0f * (Time.time + 10.0f * GetRand());
        }
        CMesh<CMeshSprite>.Get("Units").DrawTile(defaultAnim, frame, pos,
            m_lookingDirection.x < 0.0f, 0.0f, 1.0f, alpha, true);
    }

    protected override void UpdateMoveForces() {
        base.UpdateMoveForces();
        float flyUp = (m_pfDir.y > 0.0f ? 58.0f : 42.0f);
        flyUp += (m_speed.y < 0.0f ? 5.0f : -5.0f);
        flyUp += (m_speed.y < -3.0f ? 20.0f : m_speed.y > 3.0f ? -20.0f : 0.0f);
        // Flips between +13 and -13 every 0.1 s of simulation time, shifted by m_rand, which gives
        // a wing-beat bob.
        flyUp += ((GVars.m_simuTimeD + 10.0f * m_rand) %0.2f < 0.1f ? 13.0f : -13.0f);
        m_forces.y += flyUp * SMain.SimuDeltaTime; 
        if (m_isInWater && m_pfDir.y < 0.0f && m_speed.y > -m_uDesc.GetSpeedMax() && UDesc.m_canDive) {
            // Cancels the lift added above and adds 18 downward, so a diver sinks until it reaches
            // maximum speed.
            m_forces.y += -flyUp * SMain.SimuDeltaTime - 18.0f * SMain.SimuDeltaTime; // Gravity in water
        } else if (m_isInWater && m_pfDir.y > 0.0f && m_speed.y < m_uDesc.GetSpeedMax()) {
            // Cancels the lift again and adds 60 upward only while the bird is partly submerged,
            // to lift it out.
            m_forces.y += -flyUp * SMain.SimuDeltaTime + (m_isUnderWater ? 0.0f : 60.0f) * SMain.SimuDeltaTime; // Up in water
        }
        if (m_isFootInWater && ! UDesc.m_canDive) { // If not Diver, always up
            m_forces.y += 10.0f * SMain.SimuDeltaTime;
        }
        if (m_pfDir.x > 0.05f && m_speed.x < m_uDesc.GetSpeedMax()) {
            m_forces.x += 8.0f * SMain.SimuDeltaTime;
        } else if (m_pfDir.x < -0.05f && m_speed.x > -m_uDesc.GetSpeedMax()) {
            m_forces.x -= 8.0f * SMain.SimuDeltaTime;
        }

        // Keep it flying near ground, but allow to land
        if (m_target == null && m_uDesc.m_anims.m_stand != null) {
            // Sign moves the counter away from zero in both phases. Mathf.Sign(0) is 1, so zero
            // counts as flying.
            m_flyDuration += SMain.SimuDeltaTime * Mathf.Sign(m_flyDuration);
            if (m_flyDuration > 0.0f) {
                float altitude = GetAltitude();
                // Up if low, or in water
                if (altitude < 2.0f || m_isInWater) {
                    m_forces.y += 10.0f * SMain.SimuDeltaTime;
                }
                // If long flight, hover after some time
                if (m_flyDuration > 6.0f && altitude < 6.0f && ! m_isInWater) {
                    if (m_speed.y > -3f) {
                        // Zeroes vertical force, lift included, unless the bird already falls
                        // faster than 3, so it drifts down to land.
                        m_forces.y = 0f;
                    }
                    if (m_onGround) {
                        m_flyDuration = -0.1f; // Pause for a bit
                    }
                }
            } else { // land
                // Resting overrides all forces: horizontal is clamped to ±1 and there is a steady
                // 10 downward. For example, -0.1 reaches -8 after about 7.9 s.
                m_forces = new Vector2( Mathf.Clamp(m_forces.x, -1.0f, 1.0f), -10f);
                if (m_flyDuration < -8f) {
                    m_flyDuration =  0.1f; // Fly again
                }
            }
        }
    }

    protected override void OnFire() {
        if (m_uDesc == GUnits.fireflyExplosive) {
            int range = m_isNightSpawn ? 3 : 5;
            float damage = UDesc.m_attackDesc.GetDamage( this);
            SParticles.monster_ExplosiveFireflies.EmitNb( m_pos, 1, false, 0.0f, 0.4f, 0.0f, 360.0f, false);
            SWorld.DoDamageAOE( m_pos, range, (int)(damage * 2.0f), -1);
            SUnits.DoDamageAOE( PosCenter, range, damage, null, UDesc.m_attackDesc.m_knockbackTarget);
            // Set before Damage, because the death it causes runs OnDeath inside that call.
            m_justExploded = true; // Take care in OnDeath() as it must not forbid damage
            Damage( m_hp, this);// Hurt ourselves - will die and OnDeath() will be called!
        }
        base.OnFire();
    }

    protected override void OnDeath(CUnit attacker, string damageCause = "") {
        base.OnDeath( attacker, damageCause);
        if (m_justExploded) {
            m_deathTime = GVars.SimuTime - 50.0f; // Don't allow loot to drop from boom-deaths
        }
    }    

    new public class CDesc : CUnitMonster.CDesc {
        public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc,
            CTilesList tiles, CStack[] loot) : base(tier, speed, size, hpMax, armor, attackDesc, tiles, loot) {
        }
    }
}
