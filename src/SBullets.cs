/*
 * Keeps the list of live bullets, creates each one aimed at a target point, and advances every
 * bullet once per simulation step, dropping those whose own update reports they are finished.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bullets simulation
/// </summary>
public class SBullets : SSingleton<SBullets>
{
    public static List<CBullet> Bullets { get { return Inst.m_bullets; } }

    /// <summary>
    /// The aiming direction starts at the attacker's center when the attacker is a CUnitPlayer and
    /// at firePos otherwise, but the bullet always spawns at firePos; Atan2 gives the angle in
    /// radians.
    /// </summary>
    public void FireBullet(CAttackDesc attackDesc, CUnit attacker, Vector2 firePos, Vector2 aimedPos)
    {
        Vector2 dir = aimedPos - (attacker != null && attacker is CUnitPlayer ? attacker.PosCenter : firePos);
        float angleRad = Mathf.Atan2(dir.y, dir.x);
        var bullet = new CBullet(attackDesc, attacker, firePos, angleRad, aimedPos);
        m_bullets.Add(bullet);
    }

    public void CleanAll()
    {
        m_bullets.Clear();
    }

    protected override void OnUpdateSimu()
    {
        // A finished bullet is set to null in place rather than removed, so the index loop stays
        // valid; RemoveAll then compacts the list once after the pass.
        for (int i = 0; i < m_bullets.Count; i++)
        {
            if (m_bullets[i] != null)
            {
                bool keepBullet = m_bullets[i].Update();
                if (!keepBullet)
                    m_bullets[i] = null;
            }
        }
        m_bullets.RemoveAll(x => x == null);
    }

    List<CBullet> m_bullets = new List<CBullet>();
}
