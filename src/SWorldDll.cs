/*
 * Bridges the game's cell grid to a native simulation library and runs the managed per-cell rules
 * that sit on top of it. OnInit registers two managed callbacks and starts the library, and
 * ResetDll must run for each new grid size before the Process methods, because it allocates the
 * per-row and per-block arrays they use. Each Process method passes the native side a reference to
 * the first cell of SWorld.Grid and to the first item record, so the library works on the managed
 * arrays in place. ProcessWater then applies the cell changes the library reports, and ProcessSimu
 * visits a shuffled slice of cells per call for grass, plants, crystals and organic rock. Organic
 * rock state is kept per 8x8 block and handled in ProcessOrganicRock, which is throttled to run at
 * most once every 0.3 units of simulation time.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class SWorldDll : SSingleton<SWorldDll>
{
    /// <summary>
    /// Thread count handed to the native library once, in OnInit.
    /// </summary>
    public const int m_nbThreads = 4;
    /// <summary>
    /// Period passed to SMisc.GetIterators to size the slice of m_gridOrder that each ProcessSimu
    /// call visits.
    /// </summary>
    public const int m_plantUpdatePeriod = 20;
    /// <summary>
    /// A grassy dirt cell whose conditions fail loses 1 HP per update while above hpMax minus this
    /// value, and loses its grass once it reaches it.
    /// </summary>
    public const int m_grassDamageBeforeDie = 10;
    /// <summary>
    /// New grass sets the dirt HP to hpMax minus this value, so with hpMax 100 grass starts at 92
    /// and dies after three failing updates (92, 91, 90).
    /// </summary>
    public const int m_grassDamageAtCreation = 8;
    /// <summary>
    /// Per-update chance for dirt with no grassy neighbour to grow grass, multiplied by 100 during
    /// the initial simulation.
    /// </summary>
    public const float m_grassSpontaneousGrowChance = 0.005f;
    /// <summary>
    /// Per-update chance to spawn a plant with no same plant nearby, multiplied by 500 during the
    /// initial simulation, which makes it 1.0 there.
    /// </summary>
    public const float m_plantSpontaneousGrowChance = 0.002f;
    /// <summary>
    /// HP at or below which a plant or tree segment is marked dead.
    /// </summary>
    public const float m_plantDeadHp = 3f;
    /// <summary>
    /// Filled by DllProcessWaterMT with encoded cell changes, one per slot; -1 marks an unused
    /// slot. Each value is type * 10000000 + x * Gs.y + y.
    /// </summary>
    public int[] m_changeCellsPos = new int[1001];

    /// <summary>
    /// One entry per grid row, passed to the native water step as its infiltration times.
    /// </summary>
    public double[] m_rainUpdateTimes;

    /// <summary>
    /// One entry per grid row, written by the native water step; ProcessWater reads it to find the
    /// highest row where lava moved recently.
    /// </summary>
    public double[] m_lavaMovingTimes;

    /// <summary>
    /// Highest row whose lava moved within the last 2 world-time units, or -1 while some row has
    /// never been processed.
    /// </summary>
    public int m_lavaMovingYMax;

    /// <summary>
    /// One entry per grid row, passed to the native water step as its count of updated cells.
    /// </summary>
    public short[] m_nbCellsMapped;

    /// <summary>
    /// One score per 8x8 block of cells, from -64 to 64: set to 64 when a visited cell has the
    /// organic background, otherwise lowered by one per visit.
    /// </summary>
    public int[,] m_organicRocksGrid;
    public float m_organicRockLastUpdateTime;

    /// <summary>
    /// Every interior cell position, four cells in from each edge, in shuffled order so that
    /// ProcessSimu visits cells in no spatial pattern.
    /// </summary>
    private int2[] m_gridOrder;

    /// <summary>
    /// Set once OnInit has started the library, so that QuitDll only closes a library that was
    /// initialised.
    /// </summary>
    private bool m_dllInitialized;

    /// <summary>
    /// Held in static fields so that the delegates stay referenced for as long as the native side
    /// keeps their function pointers.
    /// </summary>
    private static DelegateCallbackDebug s_callbackDebug;
    private static DelegateCallbackGetElecProd s_callbackGetElecProd;

    [DllImport("DigOrDie", EntryPoint = "DllInit")]
    private static extern void DllInit(int nbThreads);

    [DllImport("DigOrDie", EntryPoint = "DllResetSimu")]
    private static extern void DllResetSimu(int2 gs, float gridBorderNoCam);

    [DllImport("DigOrDie", EntryPoint = "DllClose")]
    private static extern void DllClose();

    [DllImport("DigOrDie", EntryPoint = "DllSetCallbacks")]
    public static extern void DllSetCallbacks(System.IntPtr fp1, System.IntPtr fp2);

    [DllImport("DigOrDie", EntryPoint = "DllGetSaveOffset")]
    private static extern int DllGetSaveOffset(int build, int x);

    [DllImport("DigOrDie", EntryPoint = "GetBestSpawnPoint")]
    private static extern int GetBestSpawnPoint(ref CCell grid, ref CItem_PluginData itemsData, ref int2 pos);

    [DllImport("DigOrDie", EntryPoint = "DllProcessLightingSquare")]
    private static extern int DllProcessLightingSquare(ref CCell grid, ref CItem_PluginData itemsData, int2 posMin, int2 posMax, float sunlight, RectInt skipYMax, int sunLightYMin, int sunLightYMax);

    [DllImport("DigOrDie", EntryPoint = "DllProcessWaterMT")]
    private static extern int DllProcessWaterMT(ref CCell grid, ref CItem_PluginData itemsData, double simuTime, double simuDeltaTime, int isRaining, int yRain, int fastEvaporationYMax, float cloudCenter, int cloudRadius, float lavaPressure, float waterSpeed, ref int changeCellPos, ref double infiltrationTimes, ref double lavaMovingTimes, ref short nbCellsUpdated);

    [DllImport("DigOrDie", EntryPoint = "DllProcessForces")]
    private static extern int DllProcessForces(ref CCell grid, ref CItem_PluginData itemsData, ref int cellsWithForces, int nbCells, float weightMult);

    [DllImport("DigOrDie", EntryPoint = "DllProcessElectricity")]
    private static extern int DllProcessElectricity(ref CCell grid, ref CItem_PluginData itemsData, double simuTime, double simuDeltaTime);

    /// <summary>
    /// Native debug messages are logged with the current SDebug indentation.
    /// </summary>
    private static void CallbackDebug(string str)
    {
        Debug.Log(SDebug.Tabs + str + "\n");
    }

    /// <summary>
    /// Called from native code for each cell to get the electricity it produces.
    /// </summary>
    public static int CallbackGetElecProd(int i, int j)
    {
        CItemCell contentCell = SWorld.Grid[i, j].GetContent();
        // Returns 0 for an empty cell and, while the current environment has m_emp set, for 80% of
        // calls; otherwise it asks the cell's item.
        return contentCell == null || (SEnvironment.GetEnvironmentCurrent().m_emp && Random.value < 0.8f) ? 0 : contentCell.GetElectricityProducedByItem(i, j) ;
    }

    /// <summary>
    /// Must run before ProcessSimu, ProcessWater and ProcessOrganicRock, which index the arrays it
    /// allocates.
    /// </summary>
    internal void ResetDll(int2 gs)
    {
        Debug.Log("- DLL Reset");
        DllResetSimu(gs, SWorld.GridBorderNoCam);
        // The order covers (Gs.x - 8) * (Gs.y - 8) cells; with Gs.x 100, index 0 maps to cell (4,
        // 4) and index 92 to (4, 5).
        m_gridOrder = new int2[(SWorld.Gs.x - 8) * (SWorld.Gs.y - 8)];
        for (int i = 0; i < SWorld.Gs.x - 8; i++)
        {
            for (int j = 0; j < SWorld.Gs.y - 8; j++)
            {
                m_gridOrder[i + j * (SWorld.Gs.x - 8)] = new int2(i + 4, j + 4);
            }
        }
        // Each slot is swapped with a random slot anywhere in the array, so the order changes with
        // every reset.
        for (int i = 0; i < m_gridOrder.Length; i++)
        {
            int rand = Random.Range(0, m_gridOrder.Length);
            int2 tmp = m_gridOrder[i];
            m_gridOrder[i] = m_gridOrder[rand];
            m_gridOrder[rand] = tmp;
        }
        m_rainUpdateTimes = new double[SWorld.Gs.y];
        m_lavaMovingTimes = new double[SWorld.Gs.y];
        m_nbCellsMapped = new short[SWorld.Gs.y];
        // Integer division drops any trailing cells that do not fill a whole 8x8 block.
        m_organicRocksGrid = new int[SWorld.Gs.x / 8, SWorld.Gs.y / 8];
        m_organicRockLastUpdateTime = 0f;
    }

    /// <summary>
    /// Closes the library only if OnInit got as far as starting it.
    /// </summary>
    internal void QuitDll()
    {
        if (m_dllInitialized)
            DllClose();
    }

    internal int GetSaveOffset(int build, int x)
    {
        return DllGetSaveOffset(build, x);
    }

    /// <summary>
    /// Starts from the configured spawn position; unless onlyShip is set, the native search may
    /// overwrite it through the ref argument, and its int return value is not used.
    /// </summary>
    internal int2 GetBestSpawnPoint(bool onlyShip)
    {
        int2 res = SOutgame.Params.m_spawnPos;
        if(!onlyShip)
        {
            GetBestSpawnPoint(ref SWorld.Grid[0, 0], ref SItems.ItemsPluginData[0], ref res);
        }
        return res;
    }

    /// <summary>
    /// The sunlight value is 200 * G.m_sunLight, reduced by up to 30% with rain: a sun light of 1
    /// at rain rate 1 gives 140.
    /// </summary>
    internal void ProcessLightingSquare(int2 posMin, int2 posMax, RectInt skipRect = default)
    {
        float sunlight = 200f * G.m_sunLight * (1f - 0.3f * SGame.RainRate);
        int returnValue = DllProcessLightingSquare(ref SWorld.Grid[0, 0], ref SItems.ItemsPluginData[0], posMin, posMax, sunlight, skipRect, SOutgame.Params.m_sunLightYMin, SOutgame.Params.m_sunLightYMax);
        // A negative result from the native lighting pass is only logged, not retried.
        if (returnValue < 0)
        {
            Debug.LogError("ERROR in DllProcessLightingSquare : " + returnValue);
        }
    }

    /// <summary>
    /// isRaining left at its default of 1 means "use the current environment's rain type"; any
    /// other value is passed through as given.
    /// </summary>
    internal void ProcessWater(double simuTime, double simuDeltaTime, int isRaining = 1, int cloudRadius = 100, float cloudCenter = -1f)
    {
        // Every slot is reset first, so that slots the library does not write are still read as
        // empty.
        for (int i=0; i<m_changeCellsPos.Length; i++)
        {
            m_changeCellsPos[i] = -1;
        }
        // When the environment evaporates quickly everywhere, the fast-evaporation limit becomes
        // the whole grid height. The rain quantity times the environment modifier is passed as the
        // waterSpeed argument.
        DllProcessWaterMT(ref SWorld.Grid[0, 0], ref SItems.ItemsPluginData[0], simuTime, simuDeltaTime, isRaining != 1 ? isRaining : SEnvironment.GetEnvironmentCurrent().m_rainType, SOutgame.Params.m_rainY, SEnvironment.GetEnvironmentCurrent().m_fastEvaporationEverywhere ? SWorld.Gs.y : SOutgame.Params.m_fastEvaporationYMax, cloudCenter, cloudRadius, SGame.LavaPressure, SOutgame.Params.m_rainQuantity * SEnvironment.GetEnvironmentCurrent().m_rainQuantityModifier, ref m_changeCellsPos[0], ref m_rainUpdateTimes[0], ref m_lavaMovingTimes[0], ref m_nbCellsMapped[0]);
        m_lavaMovingYMax = 1;
        bool allLavaProcessed = true;
        // Rows 1 to Length - 3 are scanned; any row whose lava time is still below 1.0 marks the
        // pass as incomplete.
        for (int j = 1; j < m_lavaMovingTimes.Length - 2; j++)
        {
            if (GVars.m_worldTimeD < m_lavaMovingTimes[j] + 2.0 && j > m_lavaMovingYMax)
            {
                m_lavaMovingYMax = j;
            }
            if (m_lavaMovingTimes[j] < 1.0)
            {
                allLavaProcessed = false;
            }
        }
        if (!allLavaProcessed)
        {
            Debug.Log("- Lava Moving Times not all processed, skip");
            m_lavaMovingYMax = -1;
        }
        // Clients do not apply cell changes here; the host applies them and broadcasts each one
        // through SWorldNetwork.
        if (!SNetwork.IsClient())
        {
            for (int k = 0; k < m_changeCellsPos.Length; k++)
            {
                if (m_changeCellsPos[k] != -1)
                {
                    // Example with Gs.y 1024: 20005130 gives position code 5130, which is cell (5,
                    // 10), and change type 2.
                    int changePosAndType = m_changeCellsPos[k] % 10000000;
                    int2 pos = new int2(changePosAndType / SWorld.Gs.y, changePosAndType % SWorld.Gs.y);
                    // Changes outside SWorld.GridRectM2 are skipped before any neighbour is read.
                    if (!SWorld.GridRectM2.Contains(new Vector2(pos.x, pos.y)))
                    {
                        continue;
                    }
                    int changeType = m_changeCellsPos[k] / 10000000;
                    // Type 0 turns the cell to lava only if it has a background surface, or if all
                    // three cells below it have one.
                    if (changeType == 0)
                    {
                        if (SWorld.Grid[pos.x, pos.y].GetBgSurface() != null || (SWorld.Grid[pos.x - 1, pos.y - 1].GetBgSurface() != null && SWorld.Grid[pos.x, pos.y - 1].GetBgSurface() != null && SWorld.Grid[pos.x + 1, pos.y - 1].GetBgSurface() != null))
                        {
                            SWorld.Grid[pos.x, pos.y].SetBgSurface(GSurfaces.bgLava);
                            // For type 0 the encoded value equals the position code, and that
                            // value is what is removed from the cells-with-force list.
                            SWorld.CellsWithForce.RemoveFirst(m_changeCellsPos[k]);
                            SSingleton<SWorld>.Inst.SetContent(pos, GItems.lava);
                            SWorld.Grid[pos.x, pos.y].m_water = 0f;
                        }
                    }

                    // Type 1 clears the cell and fills it with liquid flagged as lava.
                    if (changeType == 1)
                    {
                        SSingleton<SWorld>.Inst.DestroyCell(pos, 0);
                        SWorld.Grid[pos.x, pos.y].m_water = 1f;
                        SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_IsLava, true);
                    }

                    else if (changeType == 2)
                    {
                        CItemCell content = SWorld.Grid[pos.x, pos.y].GetContent();
                        if (content is CItem_Plant)
                        {
                            SSingleton<SWorld>.Inst.DoDamageToCell(pos, 1);
                            // A plant that drops to the dead threshold stops burning and is marked
                            // dead rather than removed.
                            if (SWorld.Grid[pos.x, pos.y].m_contentHP <= m_plantDeadHp)
                            {
                                SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_IsBurning, false);
                                SWorld.Grid[pos.x, pos.y].SetDeadPlant(true);
                            }
                        } 
                        else if (content is CItem_Wall && content.m_hpMax <= GItems.miniaturizorMK5.m_customValue)
                        {
                            SSingleton<SWorld>.Inst.DoDamageToCell(pos, 20, 2, true);
                        }
                        else if (content is CItem_Mineral)
                        {
                            SSingleton<SWorld>.Inst.DoDamageToCell(pos, 1);
                            // A mineral below half its max HP loses its grass and stops burning.
                            if (SWorld.Grid[pos.x, pos.y].m_contentHP < content.m_hpMax / 2f)
                            {
                                SWorld.Grid[pos.x, pos.y].SetGrass(false);
                                SWorld.Grid[pos.x, pos.y].SetFlag(CCell.Flag_IsBurning, false);
                            }
                        }                       
                        else
                        {
                            SSingleton<SWorld>.Inst.DoDamageToCell(pos, 20);
                        }
                    }
                    // Every in-bounds change is broadcast, including a type 0 change that did not
                    // convert the cell.
                    SWorldNetwork.OnSetContent(pos.x, pos.y);
                }
            }
        }
    }

    internal void ProcessForces()
    {
        // The native side receives the list's backing array and its Count, so only the first Count
        // entries are read.
        DllProcessForces(ref SWorld.Grid[0, 0], ref SItems.ItemsPluginData[0], ref SWorld.CellsWithForce.GetArray()[0], SWorld.CellsWithForce.Count, SOutgame.Params.m_weightMult * SEnvironment.GetEnvironmentCurrent().GetGravityMult());
    }

    /// <summary>
    /// The host advances grass, plants, crystals and organic-rock scores; clients only report
    /// automatic builders.
    /// </summary>
    internal void ProcessSimu(double simuTime, double simuDeltaTime, bool initialSimu = false)
    {
        int startIndex;
        int count;
        int nbCells = m_gridOrder.Length;
        CCell[,] grid = SWorld.Grid;
        // GetIterators picks a start index and a count within m_gridOrder from the time values and
        // the plant update period.
        SMisc.GetIterators(m_gridOrder.Length, simuTime, simuDeltaTime, m_plantUpdatePeriod, out startIndex, out count);
        for (int i = 0; i < count; i++)
        {
            // The index wraps modulo the cell count, so a slice can run past the end of the array
            // back to its start.
            int2 cellPos = m_gridOrder[(startIndex + i) % nbCells];
            int iPos = cellPos.x;
            int jPos = cellPos.y;

            //Grid processing
            if (grid[iPos, jPos].GetContent() is CItem_MachineAutoBuilder)
            {
                SSingleton<SItems>.Inst.OnMachineAutobuilderFound(new int2(iPos, jPos));
            }
            //grass
            if (grid[iPos, jPos].GetContent() is CItem_Mineral mineral && !SNetwork.IsClient())
            {
                if (mineral is CItem_MineralDirt mineralDirt)
                {
                    ProcessMineralForGrass(iPos, jPos, mineralDirt, initialSimu);
                }
                // A plant is only tried on a mineral with an empty cell above it, and only for 15%
                // of visits.
                if (mineral.m_plantsSupported != null && grid[iPos, jPos + 1].GetContent() == null && Random.value < 0.15f)
                {
                    ProcessMineralForCreatingPlants(iPos, jPos, mineral, initialSimu);
                }
                if (mineral.m_isCrystalGrowingOnWater)
                {
                    ProcessCrystalGrowingOnWater(iPos, jPos, mineral);
                }
            }

            //plants
            if (grid[iPos, jPos].GetContent() is CItem_Plant plant && !SNetwork.IsClient())
            {
                ProcessPlant(iPos, jPos, plant, initialSimu);
            }

            //organic rocks
            if (!SNetwork.IsClient())
            {
                // The visited cell's 8x8 block is raised to 64 when the cell is organic; otherwise
                // the block drifts down by one per visit, to no lower than -64.
                if (grid[iPos, jPos].GetBgSurface() == GSurfaces.bgOrganic)
                {
                    m_organicRocksGrid[iPos / 8, jPos / 8] = 64;
                }
                else
                {
                    m_organicRocksGrid[iPos / 8, jPos / 8] = Mathf.Max(-64, m_organicRocksGrid[iPos / 8, jPos / 8] - 1);
                }
            }
        }

        // The organic-rock pass runs at most once per 0.3 units of simulation time.
        if (simuTime > m_organicRockLastUpdateTime + 0.3f && !SNetwork.IsClient())
        {
            ProcessOrganicRock(simuTime);
        }
    }

    internal void ProcessElectricity(double simuTime, double simuDeltaTime)
    {
        DllProcessElectricity(ref SWorld.Grid[0, 0], ref SItems.ItemsPluginData[0], simuTime, simuDeltaTime);
    }

    /// <summary>
    /// Both callbacks are registered before DllInit, and the flag is set only after DllInit
    /// returns.
    /// </summary>
    protected override void OnInit()
    {
        s_callbackDebug = new DelegateCallbackDebug(CallbackDebug);
        var functionPointerDebug = Marshal.GetFunctionPointerForDelegate(s_callbackDebug);
        
        s_callbackGetElecProd = new DelegateCallbackGetElecProd(CallbackGetElecProd);
        var functionPointerGetElecProd = Marshal.GetFunctionPointerForDelegate(s_callbackGetElecProd);
        
        DllSetCallbacks(functionPointerDebug, functionPointerGetElecProd);
        DllInit(m_nbThreads);
        m_dllInitialized = true;
    }

    /// <summary>
    /// Returns null when the item id does not map to a CItemCell.
    /// </summary>
    private CItemCell GetContent(int i, int j)
    {
        return GItems.Items[SWorld.Grid[i, j].m_contentId] as CItemCell;
    }

    /// <summary>
    /// Healthy grassy dirt regains HP and spreads grass; dirt whose conditions fail slowly loses HP
    /// and then its grass.
    /// </summary>
    internal void ProcessMineralForGrass(int i, int j, CItem_MineralDirt mineralDirt, bool initialSimu)
    {
        if (mineralDirt == null || mineralDirt.m_grassConditions == null)
        {
            return;
        }
        CCell[,] grid = SWorld.Grid;
        bool grassConditionsOk = mineralDirt.m_grassConditions.CheckConditionsForGrass(i, j);
        if (grassConditionsOk)
        {
            // The HP gain of 5 is capped at the mineral's max HP.
            grid[i, j].m_contentHP = (ushort)Mathf.Min(grid[i, j].m_contentHP + 5, mineralDirt.m_hpMax);
            if (!grid[i, j].HasGrass())
            {
                // Grass spreads from any of twelve nearby cells: two cells left and right on the
                // same row, and the columns either side at one and two rows above and below.
                // Without a grassy neighbour it may still appear by chance.
                if (grid[i - 2, j].HasGrass() || grid[i - 1, j].HasGrass() || grid[i + 1, j].HasGrass() || grid[i + 2, j].HasGrass() || grid[i - 1, j + 2].HasGrass() || grid[i - 1, j + 1].HasGrass() || grid[i - 1, j - 1].HasGrass() || grid[i - 1, j - 2].HasGrass() || grid[i + 1, j + 2].HasGrass() || grid[i + 1, j + 1].HasGrass() || grid[i + 1, j - 1].HasGrass() || grid[i + 1, j - 2].HasGrass() || Random.value < m_grassSpontaneousGrowChance * (initialSimu ? 100 : 1))
                {
                    grid[i, j].SetGrass(isGrass: true);
                    grid[i, j].m_contentHP = (ushort)(mineralDirt.m_hpMax - m_grassDamageAtCreation);
                    SWorldNetwork.OnSetContent(i, j);
                }
            }
        }
        else if (grid[i, j].HasGrass())
        {
            if (grid[i, j].m_contentHP > mineralDirt.m_hpMax - m_grassDamageBeforeDie)
            {
                grid[i, j].m_contentHP--;
            }
            else
            {
                grid[i, j].SetGrass(isGrass: false);
                SWorldNetwork.OnSetContent(i, j);
            }
        }
        // Grass under a dry cell with no background or backwall may set that cell on fire, with
        // the environment's chance.
        if (grid[i, j].HasGrass() && grid[i, j + 1].m_water < 0.001f && !grid[i, j + 1].HasBgSurfaceOrBackwall() && Random.value < SEnvironment.GetEnvironmentCurrent().plantsOnAirTakeFireChance)
        {
            grid[i, j + 1].SetFlag(CCell.Flag_IsBurning, true);
        }
    }

    /// <summary>
    /// Tries every plant type the mineral supports, starting from a random one, for the empty cell
    /// above (i, j).
    /// </summary>
    internal void ProcessMineralForCreatingPlants(int i, int j, CItem_Mineral mineral, bool initialSimu)
    {
        if (mineral == null || mineral.m_plantsSupported == null || SWorld.Grid[i, j + 1].GetContent() != null)
        {
            return;
        }
        CCell[,] grid = SWorld.Grid;
        int nbPlantMaxTypesSupported = mineral.m_plantsSupported.Count;
        int randPlantType = Random.Range(0, nbPlantMaxTypesSupported);
        for (int offset = 0; offset < nbPlantMaxTypesSupported; offset++)
        {
            int plantType = (randPlantType + offset) % nbPlantMaxTypesSupported;
            CItem_Plant plant = mineral.m_plantsSupported[plantType];
            bool isTree = plant is CItem_Tree;
            // A tree also needs the second cell above to be empty.
            if (!plant.m_conditions.CheckConditionsForPlant(i, j, plant, true) || (isTree && grid[i, j + 2].GetContent() != null))
            {
                continue;
            }
            int nbNearbyPlants = 0;
            // Counts matching plants in columns i-2, i-1, i+1 and i+2 over rows j to j+2; for
            // trees, any tree counts.
            for (int k = 0; k < 12; k++)
            {
                int2 checkedPos = new int2(i + ((k < 6) ? (-2) : (-1)) + (k / 3), j + (k % 3));
                nbNearbyPlants += ((grid[checkedPos.x, checkedPos.y].GetContent() == plant || (isTree && grid[checkedPos.x, checkedPos.y].GetContent() is CItem_Tree)) ? 1 : 0);
            }
            if (nbNearbyPlants > plant.m_nbNearbyPlantsMax)
            {
                continue;
            }
            bool foundNearbyPlant = false;
            // Looks for the same plant in columns i-4 to i-2 and i+2 to i+4 over rows j-1 to j+3;
            // a match makes spawning certain.
            for (int k = 0; k < 30; k++)
            {
                int2 checkedPos = new int2(i + ((k < 15) ? (-4) : (-1)) + (k / 5), j + (k % 5) - 1);
                if (grid[checkedPos.x, checkedPos.y].GetContent() == plant)
                {
                    foundNearbyPlant = true;
                }
            }
            float rand = Random.value;
            // The extra per-plant chance is added to the spontaneous chance, so during the initial
            // simulation the roll passes every time.
            if (foundNearbyPlant || rand < m_plantSpontaneousGrowChance * (initialSimu ? 500 : 1) + plant.m_spontaneousGrowAdditionalChance)
            {
                SSingleton<SWorld>.Inst.SetContent(i, j + 1, plant);
                // During the initial simulation a tree gets a second segment if there is room;
                // otherwise its first segment starts at a third of max HP.
                if (isTree)
                {
                    if (initialSimu && grid[i, j + 2].GetContent() == null)
                    {
                        SSingleton<SWorld>.Inst.SetContent(i, j + 2, plant);
                    }
                    else
                    {
                        grid[i, j + 1].m_contentHP = (ushort)(plant.m_hpMax / 3f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// totoroGun raises damage to 100 or 200 and skips random decay, water drain and the 50%
    /// tree-growth roll.
    /// </summary>
    internal void ProcessPlant(int i, int j, CItem_Plant plant, bool initialSimu, bool totoroGun = false)
    {
        if (plant == null || ! (plant is CItem_Plant))
        {
            return;
        }
        CCell[,] grid = SWorld.Grid;
        bool isTree = plant is CItem_Tree;
        // A tree is processed only from its bottom segment; upper segments return here.
        if (isTree && grid[i, j - 1].GetContent() == plant)
        {
            return;
        }

        // A dead plant only decays: 1 damage per update, and for trees only on half the updates
        // unless totoroGun is set.
        if (SWorld.Grid[i,j].HasDeadPlant())
        {
            if(!isTree || Random.value < 0.5f || totoroGun)
                SSingleton<SWorld>.Inst.DoDamageToCell(new int2(i, j), (ushort)(totoroGun ? 100 : 1));
            return;
        }

        // The HP before this update is kept so that the death check below fires only when HP
        // crosses the threshold during this call.
        int cellHpSave = SWorld.Grid[i, j].m_contentHP;
        // Conditions are checked against the mineral cell below the plant.
        bool condition = plant.m_conditions.CheckConditionsForPlant(i, j - 1, plant, checkLava: false);
        if (!condition)
        {
            SSingleton<SWorld>.Inst.DoDamageToCell(new int2(i, j), (ushort)(totoroGun ? 200 : 2));
        }
        else
        {
            if (isTree)
            {
                if (Random.value < 0.5f || totoroGun)
                {
                    int plantHeight = 1;
                    // plantHeight counts the segments of the same plant stacked from the base
                    // upward.
                    while (j + plantHeight < SWorld.Gs.y && grid[i, j + plantHeight].GetContent() == plant)
                    {
                        plantHeight++;
                    }
                    int halfRandomHeight = SMisc.GetRandomBool(i, j) ? 1 : 0;
                    // With m_heightMax 5 and the random half-step at 1, a segment is added while
                    // the height is at most 4, so the tree reaches 5 segments. From the 2 +
                    // half-step height onward, the cells two columns away must also be empty.
                    if (plantHeight <= (plant as CItem_Tree).m_heightMax - halfRandomHeight && grid[i, j + plantHeight].GetContent() == null && grid[i - 1, j + plantHeight].GetContent() == null && grid[i + 1, j + plantHeight].GetContent() == null && (plantHeight < 2 + halfRandomHeight || (grid[i - 2, j + plantHeight].GetContent() == null && grid[i + 2, j + plantHeight].GetContent() == null)))
                    {
                        SSingleton<SWorld>.Inst.SetContent(i, j + plantHeight, plant);
                        if (plantHeight == 1)
                        {
                            // Adding the first upper segment restores the base to full HP.
                            grid[i, j].m_contentHP = plant.m_hpMax;
                        }
                    }
                }
            }
            // Living plants take random wear: trees on 30% of updates, other plants on 50%.
            if (Random.value < ((isTree) ? 0.3f : 0.5f) && !totoroGun)
            {
                SSingleton<SWorld>.Inst.DoDamageToCell(new int2(i, j));
            }
            if (plant.m_conditions.m_waterInMineralMin > 0f && !totoroGun)
            {
                // Plants that need water in their mineral drain the cell below by
                // 0.005 per update.
                grid[i, j - 1].m_water = Mathf.Max(0f, grid[i, j - 1].m_water - 0.005f);
            }
            // Plant cells with no background or backwall under a dry cell above may catch fire.
            if (!grid[i, j].HasBgSurfaceOrBackwall() && grid[i, j + 1].m_water < 0.001f && Random.value < SEnvironment.GetEnvironmentCurrent().plantsOnAirTakeFireChance)
            {
                grid[i, j].SetFlag(CCell.Flag_IsBurning, true);
            }
        }

        if (isTree)
        {
            //propagate damages
            for (int k = 1; grid[i, j + k].GetContent() == plant; k++)
            {
                grid[i, j + k].m_contentHP = System.Math.Min(grid[i, j + k].m_contentHP, grid[i, j].m_contentHP);
            }           
        }
        // On the update where the base first reaches the dead threshold, the base and every
        // same-plant segment above it are marked dead and broadcast.
        if(cellHpSave > m_plantDeadHp && grid[i, j].m_contentHP <= m_plantDeadHp)
        {
            for (int k = 0; grid[i, j + k].GetContent() == plant; k++)
            {
                grid[i, j + k].SetDeadPlant(true);
                SWorldNetwork.OnSetContent(i, j + k);
            }
        }
    }

    /// <summary>
    /// Grows the mineral into the first of its four neighbours that holds more than 0.1 water, is
    /// passable, has the crystal background and has no unit in it; at most one cell per call.
    /// </summary>
    private void ProcessCrystalGrowingOnWater(int i, int j, CItem_Mineral mineral)
    {
        for (int c = 0; c < 4; c++)
        {
            int2 cPos = new int2(i, j) + SMisc.Dirs0to3[c];
            if (SWorld.Grid[cPos.x, cPos.y].m_water > 0.1f && SWorld.Grid[cPos.x, cPos.y].IsPassable() && SWorld.Grid[cPos.x, cPos.y].GetBgSurface() == GSurfaces.bgCrystal)
            {
                if (!SUnits.IsUnitInCell(cPos))
                {
                    SWorld.Grid[cPos.x, cPos.y].m_water = 0f;
                    SSingleton<SWorld>.Inst.DestroyCell(cPos, 2);
                    SSingleton<SWorld>.Inst.SetContent(cPos, mineral);
                    if(mineral == GItems.crystalBlack)
                        SSteamStats.SetStat("ach06_crystal_mult");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Scans the interior blocks, tracks the heart, then regenerates organic cells, or takes them
    /// apart while the heart is broken.
    /// </summary>
    private void ProcessOrganicRock(double simuTime)
    {
        CCell[,] grid = SWorld.Grid;
        m_organicRockLastUpdateTime = (float)simuTime;
        int nbOrganicHearts = 0;
        int2 posHeart = int2.negative;
        int nbRegenBlocks = 0;
        int nbBlocks = 0;
        int nbBlocks_nonOrganic = 0;
        int nbBlocks_organic = 0;
        // The outer ring of blocks is left out of the scan, so those blocks never delay the pass
        // or supply a heart position.
        for (int i = 1; i < m_organicRocksGrid.GetLength(0) - 1; i++)
        {
            for (int j = 1; j < m_organicRocksGrid.GetLength(1) - 1; j++)
            {
                nbBlocks++;
                // Blocks scoring 0 or more count as organic and are searched cell by cell for
                // hearts; posHeart keeps the last heart found.
                if (m_organicRocksGrid[i, j] >= 0)
                {
                    nbBlocks_organic++;
                    for (int ki = i * 8; ki < i * 8 + 8; ki++)
                    {
                        for (int kj = j * 8; kj < j * 8 + 8; kj++)
                        {
                            if (grid[ki, kj].GetBgSurface() == GSurfaces.bgOrganic)
                            {
                                if (grid[ki, kj].GetContent() == GItems.organicRockHeart)
                                {
                                    posHeart = new int2(ki, kj);
                                    nbOrganicHearts++;
                                }
                            }
                        }
                    }
                }
                else if (m_organicRocksGrid[i, j] <= 0)
                {
                    // Scores from -63 to -1 mean organic cells were lost recently; scores at -64
                    // mean the block has no organic cells.
                    if (m_organicRocksGrid[i, j] > -64)
                    {
                        nbRegenBlocks++;
                    }
                    else
                    {
                        nbBlocks_nonOrganic++;
                    }
                }
            }
        }
        // While any block is still falling toward -64, the heart check and the updates are
        // deferred to a later pass.
        if (nbRegenBlocks > 0)
        {
            return;
        }
        if (posHeart != int2.negative)
        {
            GVars.m_heartPos = posHeart;
            if (GVars.m_brokenHeart)
            {
                GVars.m_brokenHeart = false;
                Debug.Log("- Heart healed!");
            }
        }
        else if (!GVars.m_brokenHeart)
        {
            GVars.m_brokenHeart = true;
            SSteamStats.SetStat("ach12_xenocide");
            Debug.Log("- Broken heart ! nbOrganicHearts=" + nbOrganicHearts + "| nbBlocks=" + nbBlocks + " nbBlocks_nonOrganic=" + nbBlocks_nonOrganic + " nbBlocks_organic=" + nbBlocks_organic);
        }
        for (int i = 0; i < m_organicRocksGrid.GetLength(0); i++)
        {
            for (int j = 0; j < m_organicRocksGrid.GetLength(1); j++)
            {
                // Only blocks with a positive score are updated, and only their organic-background
                // cells.
                if (m_organicRocksGrid[i, j] <= 0)
                {
                    continue;
                }
                for (int ki = i * 8; ki < i * 8 + 8; ki++)
                {
                    for (int kj = j * 8; kj < j * 8 + 8; kj++)
                    {
                        if (grid[ki, kj].GetBgSurface() != GSurfaces.bgOrganic)
                        {
                            continue;
                        }
                        if (!GVars.m_brokenHeart)
                        {
                            CItem_Mineral mineral = grid[ki, kj].GetContent() as CItem_Mineral;
                            ManageOrganicRegen(ki, kj, mineral, ref nbOrganicHearts);
                            if (mineral == GItems.organicRockDefenseLead)
                            {
                                ManageOrganicDefenseLeads(new int2(ki, kj));
                            }
                        }
                        else if (ManageBrokenHeart(ki, kj))
                        {
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A cell with no mineral fills in from an adjacent heart or organic rock, and an organic
    /// mineral heals by 50 HP up to its max.
    /// </summary>
    private void ManageOrganicRegen(int i, int j, CItem_Mineral mineral, ref int nbOrganicHearts)
    {
        if (mineral == null)
        {
            CItemCell left = SWorld.Grid[i - 1, j].GetContent();
            CItemCell right = SWorld.Grid[i + 1, j].GetContent();
            CItemCell top = SWorld.Grid[i, j + 1].GetContent();
            CItemCell bottom = SWorld.Grid[i, j - 1].GetContent();
            // Heart neighbours only count while fewer than 5 hearts have been counted, which caps
            // heart spawning in a pass.
            bool hasHeart = (nbOrganicHearts < 5 && (left == GItems.organicRockHeart || right == GItems.organicRockHeart || top == GItems.organicRockHeart || bottom == GItems.organicRockHeart));
            bool hasRock = left == GItems.organicRock || right == GItems.organicRock || top == GItems.organicRock || bottom == GItems.organicRock;
            if (!hasHeart && !hasRock)
            {
                return;
            }
            // Progress is stored in the cell's custom data, from 0 to 7. A heart neighbour adds 4,
            // so 0 goes to 4 and then to 7. A rock neighbour adds 1 on a quarter of calls, since
            // Random.Range(-2, 2) gives -2 to 1.
            int value = Mathf.Clamp(SWorld.Grid[i, j].GetCustomData(), 0, 7);
            value = Mathf.Min(7, value + (hasHeart ? 4 : Mathf.Max(0, Random.Range(-2, 2))));
            // At 7 an empty cell becomes a heart or rock; an occupied cell is damaged instead.
            if (value == 7)
            {
                if (SWorld.Grid[i, j].m_contentId == 0)
                {
                    SSingleton<SWorld>.Inst.SetContent(new int2(i, j), hasHeart ? GItems.organicRockHeart : GItems.organicRock);
                    if (hasHeart)
                        nbOrganicHearts++;
                }
                else
                {
                    SSingleton<SWorld>.Inst.DoDamageToCell(new int2(i, j), (ushort)(hasHeart ? 200 : 100), 1, true);
                }
            }
            else
            {
                SWorld.Grid[i, j].SetCustomData(value);
            }
        }
        else if (SWorld.Grid[i, j].m_contentHP != mineral.m_hpMax)
        {
            SWorld.Grid[i, j].m_contentHP = (ushort)Mathf.Min(SWorld.Grid[i, j].m_contentHP + 50, mineral.m_hpMax);
        }
    }

    /// <summary>
    /// Returns true only when it destroys a cell, which stops the current organic pass.
    /// </summary>
    private bool ManageBrokenHeart(int i, int j)
    {
        int2 heartPos = GVars.m_heartPos;
        if(heartPos == int2.negative)
        {
            return false;
        }
        // In the heart's column below it, a filled cell whose upper neighbour is empty is
        // destroyed, working down from the open top.
        if(i == heartPos.x && j < heartPos.y && SWorld.Grid[i, j+1].GetContent() == null && SWorld.Grid[i, j].GetContent() != null)
        {
            SSingleton<SWorld>.Inst.DestroyCell(new int2(i, j), 2);
        }
        else if ((SWorld.Grid[i, j - 1].GetBgSurface() == null && ((SWorld.Grid[i - 1, j].GetBgSurface() == null && i > heartPos.x && Random.value < 0.3f) || (SWorld.Grid[i + 1, j].GetBgSurface() == null && i < heartPos.x && Random.value < 0.3f) || i == heartPos.x)))
        {
            SSingleton<SWorld>.Inst.DestroyCell(new int2(i, j), 2);
            SWorld.Grid[i, j].SetBgSurface(null);
        }
        else return false;
        return true;
    }

    /// <summary>
    /// Grows a ring of defence blocks around a lead cell, trims defences left at its previous spot,
    /// and may move the lead one step forward.
    /// </summary>
    private void ManageOrganicDefenseLeads(int2 p)
    {
        // The defence limit is 3 or 4, set by the parity of x + y.
        int nbDefensesMax = 3 + (p.x + p.y) % 2;

        CCell[,] grid = SWorld.Grid;
        int2[] dirs = SMisc.Dirs0to7;

        // The custom data holds a direction from 0 to 3; pGuard is the cell behind the lead in
        // that direction.
        int direction = grid[p.x, p.y].GetCustomData();
        int2 pGuard = p - SMisc.Dirs0to3[direction];

        // The scan starts at a random direction; spawnPos ends as the last eligible cell in that
        // order, and at most one defence is added per call.
        int randDir = Random.Range(0, 8);
        int nbDefensesFound = 0;
        int2 spawnPos = int2.negative;
        for (int k = 0; k < 8; k++)
        {
            int2 currentPos = p + dirs[(k + randDir) % 8];
            if (grid[currentPos.x, currentPos.y].GetContent() == GItems.organicRockDefense)
            {
                nbDefensesFound++;
            }
            else if (grid[currentPos.x, currentPos.y].IsOrganicCanBecomeDefense(false))
            {
                spawnPos = currentPos;
            }
        }
        if (nbDefensesFound < nbDefensesMax && spawnPos != int2.negative)
        {
            SSingleton<SWorld>.Inst.SetContent(spawnPos, GItems.organicRockDefense);
        }

        //Keep external big walls only
        int nbAllDefensesFound = 0;
        // Around pGuard, defences that are not next to this lead and not next to any other lead
        // are counted, and only the first one found goes back to organic rock.
        for (int k = 0; k < 8; k++)
        {
            int2 currentPos = pGuard + dirs[(k + randDir) % 8];
            if (grid[currentPos.x, currentPos.y].GetContent() == GItems.organicRockDefense)
            {
                if (Mathf.Abs(currentPos.x - p.x) > 1 || Mathf.Abs(currentPos.y - p.y) > 1)
                {
                    bool leadFound = false;
                    for (int ki = 0; ki < 8; ki++)
                    {
                        int2 currentPos2 = currentPos + dirs[ki];
                        if (currentPos2 != p && grid[currentPos2.x, currentPos2.y].GetContent() == GItems.organicRockDefenseLead)
                        {
                            leadFound = true;
                        }
                    }
                    if (!leadFound)
                    {
                        if (nbAllDefensesFound == 0)
                        {
                            SSingleton<SWorld>.Inst.SetContent(currentPos, GItems.organicRock);
                        }
                        nbAllDefensesFound++;
                    }
                }
            }
        }

        //Allow direction change
        if (nbAllDefensesFound == 0)
        {
            int currentDir = SMisc.Modulo(direction + ((Random.value < 0.05f) ? (Random.value > 0.5f ? (-1) : 1) : 0), 4);
            int2 newPGuard = p + SMisc.Dirs0to3[currentDir];
            if (grid[newPGuard.x, newPGuard.y].IsOrganicCanBecomeDefense(true))
            {
                // The old lead cell becomes a defence and the new lead stores its direction, so
                // its pGuard is the cell it left.
                SSingleton<SWorld>.Inst.SetContent(new int2(p.x, p.y), GItems.organicRockDefense);
                SSingleton<SWorld>.Inst.SetContent(new int2(newPGuard.x, newPGuard.y), GItems.organicRockDefenseLead);
                grid[newPGuard.x, newPGuard.y].SetCustomData(currentDir);
            }
            else
            {
                // A blocked lead picks a random new direction for a later call.
                grid[p.x, p.y].SetCustomData(Random.Range(0, 4));
            }
        }
    }

    /// <summary>
    /// Both delegates use the Cdecl calling convention so that they match the function pointers
    /// given to the native library.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DelegateCallbackDebug(string str);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DelegateCallbackGetElecProd(int i, int j) ;

}
