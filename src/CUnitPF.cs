/*
 * Moves a unit along a grid path made of small signed offsets relative to m_pfStart, the cell
 * of the position the path was computed from. ComputePathfinding asks the world route finder
 * for a new path no more often than a delay allows. It then drops the front waypoint once the unit
 * is close enough, and records the first impassable waypoint. SetPfPath installs a path computed
 * elsewhere. Update draws the route when both debug flags are on. m_pfLastChangeTime is refreshed
 * on each new path or reached waypoint, and IsPathfindingProgressing reads it.
 */
using Pathfinding;
using UnityEngine;
using System.Collections.Generic;

public class CUnitPF : CUnit {
    public class CDesc : CUnit.CDesc {
        public CDesc (int tier, float speed, Vector2 size, int hpMax, int armor, string texture = null, CTile animStand= null, CTile animRun= null, CTile animJump= null, CTile animFight= null, CTile animDead= null)
        : base(tier, speed, size, hpMax, armor, texture, animStand, animRun, animJump, animFight, animDead) { }
        public CDesc (int tier, float speed, Vector2 size, int hpMax, int armor, CTilesList anims)
        : base(tier, speed, size, hpMax, armor, anims) { }
    }
    protected int2 m_pfStart;
    /// <summary>
    /// Starts as int2.negative, so the first request always counts as a new objective when the
    /// delay is chosen.
    /// </summary>
    protected int2 m_pfObjective = int2.negative; 
    protected bool m_pfLastIsSuccessful;
    protected float m_pfLastChangeTime;
    protected Vector2 m_pfDir;
    protected Vector2 m_pfPathBlockedCenter;

    protected List<sbyte2> m_pfPath = new List<sbyte2>(16);
    /// <summary>
    /// Starting at float.MinValue lets the very first ComputePathfinding call request a path at
    /// once.
    /// </summary>
    protected float m_pfLastTime = float.MinValue;
    public CUnitPF(CUnit.CDesc uDesc, Vector2 pos) : base (uDesc, pos) {
        m_pfLastChangeTime = GVars.SimuTime;
    }
    public bool IsLastPathfindSuccessful() {
        return m_pfLastIsSuccessful;
    }
    public bool IsPathfindingProgressing() {
        // Returns false once 3 seconds of simulation time pass with no waypoint reached and no
        // path set.
        return GVars.SimuTime < m_pfLastChangeTime + 3f;
    }
    public int2 GetNextPfCell() {
        // Index 0 is always the next waypoint. An empty path gives int2.negative.
        return m_pfPath.Count > 0 ? m_pfStart + (int2)m_pfPath[0] : int2.negative;
    }
    public int2 GetNextPfCell2() {
        return m_pfPath.Count > 1 ? m_pfStart + (int2)m_pfPath[1] : int2.negative;
    }
    internal void SetPfPath(List<sbyte2> pfPathComputed, Vector2 startPos, int2 objectivePos) {
        m_pfPath.Clear();
        for (int i = 0; i < pfPathComputed.Count; i++) {
            m_pfPath.Add(pfPathComputed[i]);
        }
  
        // Offsets are resolved against the cell of the position the path was computed from.
        m_pfStart = new int2(startPos);
        m_pfObjective = objectivePos;
        m_pfLastTime = GVars.SimuTime;
        m_pfLastIsSuccessful = true;
        m_pfLastChangeTime = GVars.SimuTime;
    }

    internal override bool Update() {
        if (G.m_debug && G.m_debugPF) {
            Vector2 lastPos = GetNextPfCell() + (Vector2.one*0.5f);
            for (int i = 1; i < m_pfPath.Count; i++) {
                Vector2 curPos = m_pfStart + (int2)m_pfPath[i] + (Vector2.one*0.5f);
                SMisc.DrawArrow(lastPos, curPos, Color.blue, 0f,0f, 0.4f);
                lastPos = curPos;
            }
            SMisc.DrawCell(m_pfPathBlockedCenter - (Vector2.one * 0.4f), Color.blue, 0f);
            Debug.DrawLine((Vector3)PosCenter, (Vector3)(PosCenter + m_pfDir), Color.cyan);
        }
        return base.Update();
    }

    protected void ComputePathfinding(int2 objective) {
        // Drones always wait 1 second. Other units wait 1 second for a changed objective or 3
        // seconds for the same one, plus m_rand times 0.5.
        float delayNewPfSeconds = this is CUnitDrone ? 1f : (objective != m_pfObjective ? 1 : 3) + m_rand * 0.5f ;
        if (GVars.SimuTime > m_pfLastTime + delayNewPfSeconds) {
            m_pfStart = new int2(PosCenter);
            m_pfObjective = objective;
            SSingleton<SWorld_PF>.Inst.GetPath(m_uDesc, PosCenter, objective, m_pfPath);
            m_pfLastTime = GVars.SimuTime;
            // The route finder fills m_pfPath in place, so an empty list marks the request as
            // failed.
            m_pfLastIsSuccessful = m_pfPath.Count > 0;
        }
        if (m_pfPath.Count > 0) {
            // The target is the cell center, raised by 0.15 for drones and birds, and it is
            // compared with Pos rather than PosCenter. The listed types use a 0.3 radius, and all
            // others use 0.1.
            if ((GetNextPfCell() + new Vector2(0.5f, this is CUnitDrone || this is CUnitBird ? 0.15f:0f) - Pos).magnitude < (this is CUnitWall || this is CUnitFish || this is CUnitBird || this is CUnitDrone ? 0.3f:0.1f)) {
                m_pfPath.RemoveAt(0);
                m_pfLastChangeTime = GVars.SimuTime;
            }
        }

        // debug
        m_pfPathBlockedCenter = Vector2.zero;
        if (m_pfPath.Count > 0) {
            // Points from the unit center to the next cell's center, and Update draws this in
            // cyan.
            m_pfDir = GetNextPfCell() + Vector2.one * 0.5f - PosCenter;
            for (int i = 0; i < m_pfPath.Count; i++) {
                var tPos = m_pfStart + (int2)m_pfPath[i];
                if (!SWorld.GridRectM2.Contains(tPos.ToVector2())) 
                    Debug.LogError("PF: outside world " + tPos + " posCenter=" + PosCenter);
                // Stops at the first impassable waypoint. If every waypoint can be passed, the
                // blocked center stays at zero.
                if (!SWorld.Grid[tPos.x, tPos.y].IsPassable()) {
                    m_pfPathBlockedCenter = (Vector2)tPos + Vector2.one * 0.5f;
                    break;
                }
            }
        }
    }
}
