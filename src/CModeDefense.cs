/*
 * Builds a game mode around an organic rock core deep underground, linked to the surface by
 * tunnels, and ties monster progression to GVars.m_nbNightsSurvived against the 18-entry spawn
 * list. GenerateGround shapes a surface line, fills lava, rock and dirt under it, then carves
 * tunnels and the core. Boss zones are centred on the core's top edge and set both during
 * generation and at the final start step. Every two nights Update registers the next species as
 * killed. Once the list runs out, every night spawns more and compounds monster damage and HP
 * multipliers.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CModeDefense : CModeMulti
{
    /// <summary>
    /// Applied to the global monster multipliers at each night's end once the spawn list is
    /// exhausted; they compound, so ten such nights give about 1.1^10 ≈ 2.59.
    /// </summary>
    public float m_endWaves_MultDamages = 1.1f;
    public float m_endWaves_MultHP = 1.1f;
    
    public CModeDefense() { }

//#######################################################################################
//#######################################################################################

    private static readonly CUnitMonster.CDesc[] m_spawnList = new CUnitMonster.CDesc[]
    { 
        GUnits.hound,
        GUnits.firefly,
        GUnits.bat,
        GUnits.dweller,
        GUnits.fireflyRed,
        GUnits.houndBlack,
        GUnits.dwellerBlack,
        GUnits.batBlack,
        GUnits.fireflyBlack,
        GUnits.antClose,
        GUnits.antDist,
        GUnits.fireflyExplosive,
        GUnits.particleGround,
        GUnits.particleBird,
        GUnits.lavaAnt,
        GUnits.particleBird2,
        GUnits.lavaBat,
        GUnits.balrogMini
    };

//#######################################################################################
//#######################################################################################

    public override float GetGenerationWater_WaterPartMult() { return 0.5f; }
    /// <summary>
    /// Its centre (525, 325) anchors the tunnels and core ellipse; its top edge y=350 anchors the
    /// boss zones.
    /// </summary>
    public override RectInt GetOrganicRect() { return new RectInt(500, 300, 50, 50); }
    
    public override float GetNightSpawnMultiplier()
    {
        int n = GVars.m_nbNightsSurvived;
        // With 18 entries, m > 0 needs n ≥ 34; before that odd nights get 1.15 and even nights
        // 1.0, e.g. n=3 gives 1.15, n=4 gives 1.0.
        int m = n - (m_spawnList.Length - 1) * 2 + 1;
        if (m > 0) { return 1.15f; }
        return n % 2 == 1 ? 1.15f : 1.0f;
    } 
    
//#######################################################################################
//#######################################################################################
    
    public override void OnNewGame()
    {
        // Same as CModeMulti.OnNewGame minus the metal scrap pickups, with the clock set
        // afterwards.
        SUnits.SpawnUnit(GUnits.player, SWorld.GetBestValidSpawnPoint(false), SNetwork.GetMyPlayer().m_unitPlayerId); 
        SpawnInitialDeadMonsters();
        CreateInitialPlayerItems(SNetwork.GetMyPlayer());
        GVars.m_clock = 0.3f;
    }
    
    public override void CreateInitialPlayerItems(CPlayer player, bool addInInventory = true) 
    {
        if (GVars.m_postGame || SOutgame.Params.m_startCheated) { CreatePostGameItems(player); }
        else
        {
            Debug.Log(SDebug.Tabs + "- Create initial items for player " + player.m_steamId + " (in inventory)");
            player.m_inventory.AddToInventory(GItems.gunRifle, 1, false, true);
            player.m_inventory.AddToInventory(GItems.miniaturizorMK1, 1, false, true);
            player.m_inventory.AddToInventory(GItems.autoBuilderMK1, 1, false, true);
            player.m_inventory.AddToInventory(GItems.turret360, 3, false, true);
            player.m_inventory.AddToInventory(GItems.light, 10, false, true);
            // The flashlight is added only at difficulty 0 or below.
            if (SOutgame.Params.m_difficulty <= 0) { player.m_inventory.AddToInventory(GItems.flashLight, 1, false, true); }
        }
    }

    public override void OnStartGame_FinalStep()
    {
        SetBossesZones();
    }
    
    public override void GenerateGround() 
    {
        SetBossesZones();
        
        int x0 = 512;
        int[] heights = GenerateHeightLine(700, 703, 0.3f, 0.2f);
        for (int x = 0; x < SWorld.Gs.x; x++)
        {
            // E.g. x=100: +8 slope, -20 from the left drop-off; the first ramp adds its full 50
            // from x=459, the second from about x=617, and heights fall past x=950.
            heights[x] += (int)(x / 12f);
            heights[x] += Mathf.Clamp((x - 450) * 6, 0, 50);
            heights[x] += Mathf.Clamp((int)((x - 550) * 0.75f), 0, 50);
            heights[x] -= Mathf.Clamp((int)((x - 950) * 0.3f), 0, 400); 
            heights[x] -= Mathf.Clamp((int)((200 - x) * 0.2f), 0, 400); 
        }
        m_surfaceLine = new int[SWorld.Gs.x];
        // Columns 0-2 and the last four keep 0.
        for (int x = 3; x < SWorld.Gs.x - 4; x++)
        {
            m_surfaceLine[x] = (heights[x + 1] + heights[x] + heights[x-1]) / 3;
        }
        SOutgame.Params.m_spawnPos = new int2(x0 - 4, m_surfaceLine[x0 - 4] + 1);
        SOutgame.Params.m_shipPos = new int2(x0 + 3, m_surfaceLine[x0 + 3] + 1);
            
        CreateBaseLayers();
        for (int x = 0; x < SWorld.Gs.x; x++)
        {
            // Columns 451-469 read the surface at x=460, following the cliff top rather than its
            // slope; x/5 is integer division, so the cosine term steps every five columns.
            int x0p = x > 450 && x < 470 ? 470 : x;
            CreateCircle(null, new Vector2(x, m_surfaceLine[Mathf.Max(0, x0p - 10)] - 10 - Mathf.Cos(x / 5)), x < 200 ? 2.0f : 1.4f);
        }
            
        CreateVeinsDown(null, new RectInt(50, 600, 900, 300), 50, 0.8f, 1.2f);
            
        RectInt organicRect = new RectInt(30, 550, 950, 400);
        for (int x = organicRect.x; x < organicRect.xMax; x++)
        {
            for (int y = organicRect.y; y < organicRect.yMax; y++)
            {
                if (SWorld.Grid[x, y].GetBgSurface() == GSurfaces.bgLava) 
                    SWorld.Grid[x, y].m_contentId = GItems.lavaOld.m_id; 
            }
        }
            
        organicRect = GetOrganicRect();
        // Each f aims a tunnel at f·180° (54° to 135°) from near the core centre, stepping upward
        // per j with a wobble. It stops within 15 cells of surf, i.e. 30 below the surface read 15
        // columns left, and its last two rows before that get lightonium on rock.
        foreach (float f in new float[] { 0.3f, 0.4f, 0.6f, 0.75f })
        {
            for (int j = 0; j < 1000; j++)
            {
                int2 pos = new int2(
                    (int)(organicRect.center.x + (f - 0.5f) * -20f + Mathf.Cos(f * 3.1415926f) * j + Mathf.Sin(j / 15.0f) * 3),
                    (int)(organicRect.center.y                     + Mathf.Sin(f * 3.1415926f) * j + Mathf.Cos(j / 10.0f) * 3));
                int surf = m_surfaceLine[Mathf.Max(0, pos.x - 15)] - 15;
                if (pos.y > surf - 15) { break; }
                bool mantle = pos.y > surf - 17;
                // Radius is 19 at the centre row, about 5.4 at 100 rows up, never below 4.
                float radius = 4 + Mathf.Max(0, 15.0f / (1 + 0.1f * (pos.y - organicRect.center.y)));
                CreateCircle(mantle ? GItems.lightonium : null, pos, radius + 0.5f * Mathf.Cos(j / 20f) + 0.5f * Mathf.Sin(j / 35f), null, mantle ? GSurfaces.bgRock : null);
            }
        }
        
        int[] heightsCenter = GenerateHeightLine(0, 1, 0.2f, 0.2f);
        Vector2 center = organicRect.center;
        int2 orSize = organicRect.size;
        
        for (int x = organicRect.x; x < organicRect.xMax; x++)
        {
            for (int y = organicRect.y; y < organicRect.yMax; y++)
            {
                // The vertical term is scaled by 2*50/50 = 2 in integer arithmetic, so before
                // noise the core spans 25 cells each side horizontally and 12.5 vertically.
                if (Mathf.Pow(Mathf.Abs(x - center.x) + heightsCenter[x], 2) + Mathf.Pow((Mathf.Abs(y - center.y) + heightsCenter[y]) * (2 * orSize.x / orSize.y), 2) < 0.25f * orSize.x * orSize.x)
                {
                    // Cells with both coordinates multiples of 8 get the lead variant, e.g. (520,
                    // 320); Random.Range with ints excludes 3, giving 0-2.
                    SWorld.Grid[x, y].m_contentId = x % 8 == 0 && y % 8 == 0 ? GItems.organicRockDefenseLead.m_id : GItems.organicRock.m_id;
                    SWorld.Grid[x, y].SetBgSurface(GSurfaces.bgOrganic);
                    SWorld.Grid[x, y].SetCustomData(UnityEngine.Random.Range(0, 3));
                    // Only the five cells at distance 0 or 1 from (525, 325) pass, forming the
                    // heart.
                    if ((new Vector2(x, y) - center).magnitude < 1.2f) SWorld.Grid[x, y].m_contentId = GItems.organicRockHeart.m_id;
                }
            }
        }
    }

    public override void OnEndOfNight()
    {
        // From the end of the last horde
        int n = GVars.m_nbNightsSurvived;
        int m = n - (m_spawnList.Length - 1) * 2 + 1;
        // Same night-34 threshold as GetNightSpawnMultiplier, so the compounding precedes the base
        // handling.
        if (m > 0) 
        {
            SOutgame.Params.m_monstersDamagesMult *= m_endWaves_MultDamages;
            SOutgame.Params.m_monstersHpMult      *= m_endWaves_MultHP;
        }
        
        base.OnEndOfNight();
    }

    public override void Update()
    {
        // The day following a horde, unlock new one
        int n = 1 + GVars.m_nbNightsSurvived / 2;
        // Nights 0-1 give firefly, 2-3 bat; from night 34 the index passes the end. Hound at index
        // 0 is never added here. IsSpeciesKilled keeps later frames from adding it twice.
        CUnitMonster.CDesc nextDesc = n < m_spawnList.Length ? m_spawnList[n] : null;
        if (nextDesc != null && !SUnits.IsSpeciesKilled(nextDesc)) 
            SSingleton<SUnits>.Inst.SpeciesKilled.Add(new SUnits.CSpeciesKillsInfo() { m_uDesc = nextDesc, m_nb = 1, m_lastKillTime = GVars.SimuTime });
    }

//#######################################################################################
//#######################################################################################
    
    private void SetBossesZones()
    {
        // Top edge of the organic rect, (525, 350), not its middle.
        Vector2 center = new Vector2(GetOrganicRect().center.x, GetOrganicRect().yMax);
        ChangeBossZones(GUnits.bossFirefly,  center,new Vector2(64, 32), new Vector2(220, 90), new Vector2(270, 130));
        ChangeBossZones(GUnits.bossDweller,  center,new Vector2(32, 32), new Vector2(100, 90), new Vector2(200, 130));
        ChangeBossZones(GUnits.bossBalrog, center,new Vector2(32, 32), new Vector2(120, 90), new Vector2(200, 130));
        ChangeBossZones(GUnits.bossMadCrab,  center,new Vector2(32, 32), new Vector2(90, 90), new Vector2(200, 130));
        ChangeBossZones(GUnits.bossBalrog2, center, new Vector2(32, 32), new Vector2(120, 90), new Vector2(200, 130));
    }
    
    private void ChangeBossZones(CUnitBoss.CDesc bossDesc, Vector2 center, Vector2 zoneHomeSize, Vector2 zoneDetectSize, Vector2 zonePursuitSize)
    {
        SMisc.DrawRect(new Rect(center - (zonePursuitSize / 2) + 2 * Vector2.one, zonePursuitSize - 4 * Vector2.one), Color.blue, 1000);
        
        // E.g. a 64x32 home zone spans (493, 334) to (557, 366).
        bossDesc.m_zoneHome     = new Rect(center - zoneHomeSize     / 2, zoneHomeSize);
        bossDesc.m_zoneDetect   = new Rect(center - zoneDetectSize   / 2, zoneDetectSize);
        bossDesc.m_zonePursuit  = new Rect(center - zonePursuitSize  / 2, zonePursuitSize);
    }
    
    private void CreateBaseLayers()
    {
        // Columns 0-11 and the last ten stay untouched; every other cell is replaced, with lava
        // read against the surface 15 columns left, so columns up to 17 read a 0 surface and get
        // no lava.
        for (int x = 12; x < SWorld.Gs.x - 10; x++)
        {
            for (int y = 0; y < SWorld.Gs.y; y++)
            {
                CCell cell = new CCell();
                cell.m_contentId = 0;
                if (y <= m_surfaceLine[Mathf.Max(0, x - 15)] - 15) { cell.m_contentId = GItems.lavaOld.m_id; cell.SetBgSurface(GSurfaces.bgLava); }
                else if (y < m_surfaceLine[x - 1] - 3 - 0.5f * Mathf.Cos(x / 10f) - 0.5f * Mathf.Sin(x / 4f)) { cell.m_contentId = GItems.rock.m_id; cell.SetBgSurface(GSurfaces.bgRock); }
                else if (y < m_surfaceLine[x]) { cell.m_contentId = GItems.dirt.m_id; cell.SetBgSurface(GSurfaces.bgDirt); }
                cell.Light = 0;
                SWorld.Grid[x, y] = cell;
            }
        }
    }
    
    private void CreateZoneIsland(RectInt r, CSurfaceBg bgSurface, CItemCell bottomMineral, CItemCell topMineral = null) 
    {
        for (int x = r.x; x < r.xMax; x++)
        {
            // factorBulb is 0 at the side edges and 1 mid-rect, tapering the island; for a 20-high
            // rect mid-column, up ≈ 8-10, mi ≈ -3, down ≈ -8 to -10.
            float relx = (x - r.x) / (float)r.width;
            int centerY = (int)r.center.y;

            float factorBulb = Mathf.Sqrt(4 * relx * (1 - relx));
            int up = (int)((r.yMax - centerY) * (0.8f + 0.2f * Mathf.Cos(5 * relx + 7 * r.y)) * factorBulb);
            int mi = (int)(0.3f   * (r.y - centerY) * (1 + 0.2f * Mathf.Cos(5 * relx + 7 * r.y)) * factorBulb);
            int down  = (int)((r.y    - centerY) * (0.8f + 0.2f * Mathf.Cos(10 * relx + 3 * r.y)) * factorBulb);
            for (int y = down; y <= up; y++)
            {
                int2 p = new int2(x, centerY + y);
                if (!SWorld.GridRectM2.Contains(new Vector2(p.x, p.y))) { continue; }
                // Without topMineral every filled cell is bottomMineral.
                SWorld.Grid[p.x, p.y].m_contentId = y <= mi || topMineral == null ? bottomMineral.m_id : topMineral.m_id;
                SWorld.Grid[p.x, p.y].SetBgSurface(bgSurface);
            }
        }
        CreateVeins(bottomMineral, r, 20, 30f, 8f, topMineral);
    }
}
