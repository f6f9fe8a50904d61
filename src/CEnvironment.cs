using UnityEngine;

public class CEnvironment : CDesc
{
    public bool m_isNightEnv = false;
    public bool m_isDayEnv = false;
    public int m_minDay = 0;
    public float m_duration;
    public bool m_preventSave;
    public int m_rainType = 1;
    public float m_rainQuantityModifier = 1;
    public float plantsOnAirTakeFireChance = 0;
    public bool m_fastEvaporationEverywhere = false;
    public bool m_eruption = false;
    public bool m_shakeCam = false;
    public bool m_acidWater = false;
    public bool m_sunEclipse = false;
    public bool m_mist = false;
    public bool m_emp = false;
    public float m_meteorShowerYMax = -1;
    public float m_meteorShowerYMin = -1;
    public float m_buildingsGravityMult = 1;
    public float m_nightSpawnMultiplier = 1;
    public float m_unitsGravityMult = 1;
    public float m_monsterSpeedMult = 1;
    public float m_monsterAggroDistMult = 1;
    public float m_monsterDropMult = 1;
    public float m_criticalMult = 1;
    public float m_rainSharksYMax = -1;
    public float m_rainSharksYMin = -1;

    /// <summary>
    /// Starting at the lowest float means the first Update fires and shakes at once.
    /// </summary>
    internal static float m_lastTimeFired = float.MinValue;
    internal static float m_lastTimeShake = float.MinValue;
    private static CAttackDesc m_meteorShowerBullet = new CAttackDesc(800, 200, 0, 0, 0, 10, GBullets.meteor);

    public float GetBeginEndSmoothingValue(float fadingDuration)
    {
        // This is the distance to the nearer edge of the event, so the value ramps 0 to 1 at the
        // start and 1 to 0 at the end. For example, with a 3-second fade, 1.5 seconds in gives
        // 0.5.
        float timeLeft = Mathf.Min(GVars.SimuTime - GVars.m_eventStartTime, GVars.m_eventStartTime + m_duration - GVars.SimuTime);
        return Mathf.Clamp01(timeLeft / fadingDuration);
    }

    public float GetGravityMult()
    {
        return Mathf.Lerp(1, m_buildingsGravityMult, GetBeginEndSmoothingValue(3));
    }

    public float GetWaterAcidRatio()
    {
        return m_acidWater ? Mathf.Lerp(0, 1, GetBeginEndSmoothingValue(3)) : 0;
    }

    public override void Init()
    {
    }

    public void Reset()
    {
        m_lastTimeFired = float.MinValue;
        m_lastTimeShake = float.MinValue;
    }

    public void Update()
    {
        // Only the host spawns meteors and sharks, and meteors are sent to clients. Camera shake
        // runs on every peer.
        if (!SNetwork.IsClient())
        {
            // Meteors fire every 0.1 seconds and stop 15 seconds before the end of the event.
            if (m_meteorShowerYMin >= 0 && GVars.SimuTime > m_lastTimeFired + 0.1f && GVars.SimuTime < SEnvironment.GetEventEndTime() - 15)
            {
                m_lastTimeFired = GVars.SimuTime;
                Vector2 pos = Vector2.zero, dest = Vector2.zero;
                // Tries up to 100 spots: the start must be passable and the path must hit ground
                // at least 50 units away. If none passes, the last attempt is fired anyway.
                for(int i = 0; i < 100; ++i)
                {
                    pos = new Vector2(Random.Range(13f, SWorld.Gs.x-13), Random.Range(m_meteorShowerYMin, m_meteorShowerYMax));
                    dest = pos + new Vector2(200, -1000);
                    Vector2 posCol = SMiscCols.CheckCol_SegmentGround(pos, dest);
                    if (SWorld.Grid[(int)pos.x, (int)pos.y].IsPassable() && posCol != Vector2.zero && (posCol - pos).magnitude > 50) break;
                }
                FireMeteor_Local(pos, dest);
                SMessageSingleton<SMessageFireMeteor>.Inst.Send(pos, dest);
            }

            // Uses the same timer as meteors, so an event that has both throttles them together.
            if (m_rainSharksYMin >= 0 && GVars.SimuTime > m_lastTimeFired + 0.2f && GVars.SimuTime < SEnvironment.GetEventEndTime() - 10)
            {
                m_lastTimeFired = GVars.SimuTime;
                Vector2 pos = new Vector2(Random.Range(13f, SWorld.Gs.x - 13), Random.Range(m_rainSharksYMin, m_rainSharksYMax));
                CUnitMonster shark = SUnits.SpawnUnit(GUnits.shark, pos, 65535) as CUnitMonster;
                shark.SetNightSpawn(true);
            }
        }


        if (m_shakeCam && GVars.SimuTime > m_lastTimeShake + 0.2f)
        {
            m_lastTimeShake = GVars.SimuTime;
            SGame.ShakeCam(Random.value * 360, Random.value * 20 * Mathf.Lerp(0, 1, GetBeginEndSmoothingValue(3)), true);
        }
    }

    public void OnStart()
    {
        if (m_eruption)
        {
            GVars.m_eruptionStartPressure = SGame.LavaPressure;
            GVars.m_eruptionTime = GVars.SimuTime;
        }
    }

    public static void FireMeteor_Local(Vector2 pos, Vector2 dest)
    {
        SSingleton<SBullets>.Inst.FireBullet(m_meteorShowerBullet, null, pos, dest);
        if(G.m_debug)
        {
            Vector2 posCol = SMiscCols.CheckCol_SegmentGround(pos, dest);
            Debug.DrawLine(pos, posCol == Vector2.zero ? dest : posCol, Color.red, 30);
            Debug.DrawLine(posCol == Vector2.zero ? dest : posCol, dest, Color.grey, 30);
        }
    }
}
