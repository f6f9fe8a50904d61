/*
 * Runs the boss bird: it uses the ordinary birds' lift and steering without water or landing,
 * draws at double scale raised 2.7 units, and fires bursts. AttackIFP picks a target, then fires
 * twenty shots 0.05 s apart across an arc. m_bigFireNbLeft and m_lastBigFireTime carry the burst
 * from call to call.
 */
using MoonSharp.Interpreter;
using UnityEngine;

public class CUnitBossBird : CUnitBoss
{
    public const int m_bigFireNb = 20;
    public const float m_bigFireCooldown = 10.0f;
    /// <summary>
    /// Shots left in the current burst; zero means no burst is running.
    /// </summary>
    public int m_bigFireNbLeft = 0;
    /// <summary>
    /// MinValue lets the first burst skip the cooldown.
    /// </summary>
    public float m_lastBigFireTime = float.MinValue;

    internal CUnitBossBird(CDesc uDesc, Vector2 pos) : base(uDesc, pos) {
    }

    public override Vector2 PosFire { get { 
        // One unit ahead on the facing side and 0.2 up.
        return new Vector2( m_pos.x + (m_lookingDirection.x > 0.0f ? 1.0f : -1.0f), m_pos.y + 0.2f); } }

    protected override void OnDeath(CUnit attacker, string damageCause = "") {
        GVars.m_bossKilled_FireflyQueen = true;
        base.OnDeath(attacker, "");
    }

    protected override void DrawMonster(Vector2 pos, CTile defaultAnim, float frame, float alpha) {
        CMesh<CMeshSprite>.Get("Units").DrawTile(defaultAnim, frame, pos + Vector2.up * 2.7f,
            m_lookingDirection.x < 0.0f, 0.0f, 2.0f, alpha, true);
    }

    protected override void UpdateMoveForces() {
        base.UpdateMoveForces();
        float flyUp = (m_pfDir.y > 0.0f ? 58.0f : 42.0f);
        flyUp += (m_speed.y < 0.0f ? 5.0f : -5.0f);
        flyUp += (m_speed.y < -3.0f ? 20.0f : m_speed.y > 3.0f ? -20.0f : 0.0f);
        flyUp += ((GVars.m_simuTimeD + 10.0f * m_rand) %0.2f < 0.1f ? 13.0f : -13.0f);
        m_forces.y += flyUp * SMain.SimuDeltaTime; 
        if (m_pfDir.x > 0.05f && m_speed.x < m_uDesc.GetSpeedMax()) {
            m_forces.x += 8.0f * SMain.SimuDeltaTime;
        } else if (m_pfDir.x < -0.05f && m_speed.x > -m_uDesc.GetSpeedMax()) {
            m_forces.x -= 8.0f * SMain.SimuDeltaTime;
        }
    }

    protected override void AttackIFP( bool isNearPlayer) {
        base.AttackIFP(isNearPlayer);
        CAttackDesc att = UDesc.m_attackDesc;
        CUnit target = G.m_player;
        // A defense that hit the boss replaces the player only while it is alive and within attack
        // range.
        if (m_lastDefenseAttacker != null && m_lastDefenseAttacker.IsAlive()) {
            if ((m_lastDefenseAttacker.Pos - Pos).magnitude < att.m_range) {
                target = m_lastDefenseAttacker;
            }
        }
        // A new burst needs a target, the chosen unit in range, one second since the last shot and
        // the cooldown passed (10 s, or 2 s against a defense). A running burst fires again 0.05 s
        // after its previous shot.
        if (m_target != null &&
               ((PosCenter - target.PosCenter).magnitude < att.m_range &&
                    GVars.m_simuTimeD > m_lastFireTime + 1.0f && m_bigFireNbLeft == 0 &&
                    GVars.m_simuTimeD > m_lastBigFireTime + m_bigFireCooldown * (target is CUnitDefense ? 0.2f : 1.0f)) ||
                  (m_bigFireNbLeft > 0 && GVars.m_simuTimeD > m_lastBigFireTime + 0.05f)) {
            if (m_bigFireNbLeft == 0) {
                SAudio.Get("bossBird").Play(PosCenter);
            } else {
                SMisc.PlaySound( att.Sound, (Vector3)PosCenter);
            }
            // Starting a burst sets 20 and fires at once, so the count runs 19 down to 0.
            m_bigFireNbLeft = (m_bigFireNbLeft == 0 ? m_bigFireNb : m_bigFireNbLeft) - 1;
            this.m_lastBigFireTime = GVars.SimuTime;
            m_lastFireTime = GVars.SimuTime;
            Vector2 dir = target.PosCenter - PosFire;
            // Sweeps the aim from (19-10)*0.1 = +0.9 rad to -1.0 rad; the 0.01 factor keeps shots
            // at a defense within about 0.1 rad.
            float angle = Mathf.Atan2( dir.y, dir.x) + (m_bigFireNbLeft - 10.0f) * (target is CUnitDefense ? 0.01f : 0.1f);
            if (att.m_bulletDesc != null && att.m_nbAttacks > 0) {
                SSingleton<SBullets>.Inst.FireBullet( att, this, PosFire, PosFire + SMisc.GetVector( angle, 10.0f));
            }
        }
    }

    new public class CDesc : CUnitBoss.CDesc {
        public CDesc(int tier, float speed, Vector2 size, int hpMax, int armor, CAttackDesc attackDesc,
            CTilesList tiles, CStack[] loot, Rect zoneHome, Rect zoneDetect, Rect zonePursuit) : base(tier, 
                speed, size, hpMax, armor, attackDesc, tiles, loot, zoneHome, zoneDetect, zonePursuit) {
        }
    }
}
