/*
 * Concrete item kinds built on CItemCell: mineral blocks, dirt, plants and trees, materials,
 * defense turrets, wires and the auto builder. Each constructor sets the category id, texture
 * sheet and pickup duration, and the Init overrides build the extra sprites after base Init.
 * During Init, plants register with every mineral in their life conditions, which fills each
 * mineral's list of supported plants. GetDroppedItems overrides choose drops from the world grid
 * around the cell.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;

public class CItem_MineralDirt : CItem_Mineral
{
    public CLifeConditions m_grassConditions;

    /// <summary>
    /// Dirt always passes isReplacable as true, so it anchors as Bottom_Small instead of the
    /// Everywhere used by other minerals.
    /// </summary>
    public CItem_MineralDirt(
        CTile tile, CTile tileIcon,
        ushort hpMax, uint mainColor, CSurface surface, CLifeConditions grassConditions = null)
        : base(tile, tileIcon, hpMax, mainColor, surface, true)
    {
        m_grassConditions = grassConditions;
    }
}


public class CItem_Mineral : CItemCell, IItem_MineralMaterial
{
    public CSurface m_surface;
    public List<CItem_Plant> m_plantsSupported;
    public bool m_isCrystalGrowingOnWater;
    public bool m_isDisplayInSameDirection;
    public bool m_canBeMetalDetected;

    public CItem_Mineral(
        CTile tile, CTile tileIcon,
        ushort hpMax, uint mainColor, CSurface surface, bool isReplacable = false)
        : base(tile, tileIcon, hpMax, mainColor, isReplacable ? Anchor.Bottom_Small : Anchor.Everywhere)
    {
        // Naming the minerals sheet keeps CItem.Init from giving this icon the shared items_icons
        // sheet.
        if (tileIcon !=null ) {
            this.m_tileIcon.m_textureName = "items_minerals";
        }
        m_surface = surface;
        m_categoryId = "CITEM_MINERAL";
        m_tileTextureName = "items_minerals";
        m_pickupDuration = 600;
    }

    public override bool IsBlock() { return true; }
    public override bool IsReceivingForces() { return true; }
    public override Anchorable IsAnchorableByBig() { return Anchorable.Everywhere; }
    public override Anchorable IsAnchorableBySmall() { return Anchorable.Everywhere; }
    public override bool IsDrawnOnForeground() { return true; }

    /// <summary>
    /// The list is created on the first call, and adding the same plant twice stores it twice.
    /// </summary>
    internal void AddSupportedPlant(CItem_Plant plant)
    {
        if (m_plantsSupported == null) { m_plantsSupported = new List<CItem_Plant>(); }
        m_plantsSupported.Add(plant);
    }

    /// <summary>
    /// Only organicRockDefenseLead drops something, a single organicRockDefense stack; every other
    /// mineral returns null.
    /// </summary>
    public override CStack[] GetDroppedItems(int2 pos)
    {
        return (this == GItems.organicRockDefenseLead)
            ? CStack.CreateList(GItems.organicRockDefense, 1, 1)
            : null;
    }
}


public class CItem_Tree : CItem_Plant
{
    internal CTile[] m_tilesAlive;
    internal CTile[] m_tilesDead;
    private CStack[] m_droppedItemYoung;
    private CStack[] m_droppedItem;

    internal int m_heightMax = 4;

    public CItem_Tree(CLifeConditions conditions,
        CTile tile, CTile tileIcon,
        ushort hpMax = 0, uint mainColor = 0xFFFF6E,
        CItem droppedWood = null,
        int height = 4,
        int nbNearbyPlantsMax = 0,
        CTile tileTop = null, CTile tile1 = null, CTile tile2 = null, CTile tileBottom = null)
        : base(conditions, tile, tileIcon, hpMax, mainColor, null, nbNearbyPlantsMax)
    {
        // Slots run top, 1, 2, bottom, and null slots are skipped when sprites are built.
        m_tilesAlive = new[] { tileTop, tile1, tile2, tileBottom };
        m_heightMax = height;
        m_droppedItemYoung = new CStack[0];
        // A grown tree drops a stack of the tree itself (with 0.3f as its third value) and one
        // droppedWood stack.
        m_droppedItem = new[]
        {
            new CStack(this, 1, 0.3f),
            new CStack(droppedWood, 1, 1),
        };
    }

    public override void Init()
    {
        base.Init();
        // The dead array matches the alive one by index: each present segment gets the same cell
        // on the trees_dead sheet at 256 by 256.
        m_tilesDead = new CTile[m_tilesAlive.Length];
        for (int i = 0; i < m_tilesAlive.Length; i++)
            if (m_tilesAlive[i] != null)
            {
                m_tilesAlive[i].m_tileSize = int2.one * 256;
                m_tilesAlive[i].CreateSprite("trees");

                m_tilesDead[i] = new CTile(m_tilesAlive[i].m_tileIndex.x, m_tilesAlive[i].m_tileIndex.y, 1, 256, 256);
                m_tilesDead[i].CreateSprite("trees_dead");
            }
    }

    public override CStack[] GetDroppedItems(int2 pos)
    {
        // Looks at the cell at y - 1, so for pos (10,5) it checks (10,4): if that cell is passable
        // the full drops are returned, otherwise the empty young list.
        return SWorld.Grid[pos.x, pos.y - 1].IsPassable() ? m_droppedItem : m_droppedItemYoung;
    }
}


public class CItem_Plant : CItem_Material
{
    internal CTile m_tileDead;
    internal CLifeConditions m_conditions;
    internal int m_nbNearbyPlantsMax;
    internal float m_spontaneousGrowAdditionalChance;

    private CStack[] m_droppedItemDead;

    public CItem_Plant(CLifeConditions conditions, CTile tile, CTile tileIcon, ushort hpMax = 0, uint mainColor = 0xFFFF6E, CTile tileDead = null, int nbNearbyPlantsMax = 1)
        : base(tile, tileIcon, hpMax, mainColor, Anchor.Special)
    {
        m_conditions = conditions;
        m_nbNearbyPlantsMax = nbNearbyPlantsMax;
        m_tileDead = tileDead;
        m_droppedItemDead = new[]
        {
            new CStack(GItems.deadPlant, 1, 1f)
        };

        if (m_tileDead != null)
        {
            m_tileDead.CreateSprite("items_materials");
        }

        m_pickupDuration = 60;
    }

    public override void Init()
    {
        base.Init();
        // m_conditions and its minerals array must be set; running Init again registers this plant
        // a second time.
        for (int i = 0; i < m_conditions.m_minerals.Length; i++)
        {
            m_conditions.m_minerals[i].AddSupportedPlant(this);
        }
    }

    public override CStack[] GetDroppedItems(int2 pos)
    {
        // A dead plant in the cell overrides the normal drops with one deadPlant stack.
        if (SWorld.Grid[pos.x, pos.y].HasDeadPlant())
            return m_droppedItemDead;
        return base.GetDroppedItems(pos);
    }
}


public class CItem_Material : CItemCell, IItem_MineralMaterial
{
    /// <summary>
    /// Materials default to NotPlacable unless a subclass passes another anchor.
    /// </summary>
    internal CItem_Material(CTile tile, CTile tileIcon, ushort hpMax = 0, uint mainColor = 0xFFFFFF, Anchor anchor = Anchor.NotPlacable)
        : base(tile, tileIcon, hpMax, mainColor, anchor)
    {
        m_pickupDuration = 180;
        m_categoryId = "CITEM_MATERIAL";
        m_tileTextureName = "items_materials";
    }
}


public class CItem_Defense : CItemCell
{
    public CAttackDesc m_attack;
    public float m_rangeDetection;
    public float m_angleMinDeg;
    public float m_angleMaxDeg;
    public CTile m_tileUnit;
    public bool m_displayRangeOnCells;
    public bool m_neverUnspawn;

    /// <summary>
    /// Offsets in cell units: x from 0.1 to 0.9 and y from 0 to 0.8, so the center is (0.5, 0.4).
    /// </summary>
    public Rect m_colRect = new Rect(0.1f, 0f, 0.8f, 0.8f);

    public CItem_Defense(CTile tile, CTile tileIcon, ushort hpMax, uint mainColor,
        float rangeDetection, float angleMin, float angleMax, CAttackDesc attack, CTile tileUnit)
        : base(tile, tileIcon, hpMax, mainColor, Anchor.Bottom_Small)
    {
        m_rangeDetection = rangeDetection;
        m_angleMinDeg = angleMin;
        m_angleMaxDeg = angleMax;
        m_attack = attack;
        m_tileUnit = tileUnit;
        if (m_tileUnit != null)
        {
            m_tileUnit.CreateSprite("items_defenses");
        }
        m_categoryId = "CITEM_DEFENSE";
        m_tileTextureName = "items_defenses";
    }

    public override void Activate_Local(CPlayer player, int2 pos)
    {
        // The turret unit in this cell is activated before the base activation runs.
        SUnits.GetUnitDefenseInCell(pos).OnActivate();
        base.Activate_Local(player, pos);
    }

    protected override string GetAdditionalDesc()
    {
        return SLoc.GetText("TURRET_ADD_DESC", false,
            m_hpMax,
            m_attack.m_damage,
            m_attack.m_cooldown > 0f ? SMisc.Round(1f / m_attack.m_cooldown, 1) : 0f);
    }

    internal void DisplayRangeLine(int2 cellPos, bool reversed = false)
    {
        // The range is drawn from the collision center, so for cell (3,7) it starts at (3.5, 7.4)
        // and uses the attack range and this turret's angle limits.
        SMisc.DisplayRangeLine(cellPos, (Vector2)cellPos + m_colRect.center, m_attack.m_range, m_angleMinDeg, m_angleMaxDeg, m_displayRangeOnCells, reversed);
    }
}

public class CItem_MachineWire : CItem_Machine
{
    public CItem_MachineWire(CTile tile, CTile tileIcon)
        : base(tile, tileIcon, 0, 0x999999, Anchor.Special)
    { }

    public override void Init()
    {
        base.Init();

        // The alternative sprite is the next cell to the right on the same sheet, as wide as the
        // main tile and 128 high; m_tile must be set.
        m_tileAlternative = new CTile(m_tile.m_tileIndex.x + 1, m_tile.m_tileIndex.y, 1, m_tile.m_tileSize.x, 128);
        m_tileAlternative.CreateSprite(m_tile.m_textureName);
    }
}

public class CItem_MachineAutoBuilder : CItem_Machine
{
    public bool m_allFree;
    private List<CRecipe> recipes = new List<CRecipe>();

    public CItem_MachineAutoBuilder(CTile tile, CTile tileIcon)
        : base(tile, tileIcon, 50, 0x999999, Anchor.Bottom_Small)
    {
        this.m_isActivable = true;
        // Setting the duration to -1 makes it differ from every other kind's positive value.
        this.m_pickupDuration = -1;
    }

    public List<CRecipe> GetRecipes()
    {
        // The same list is cleared and refilled on every call, so a list returned earlier changes
        // with the next call.
        recipes.Clear();

        // Every recipe group in the Lua data adds the recipes this builder may use.
        List<CRecipesGroup> groups = SDataLua.GetDescList<CRecipesGroup>("list_recipesgroups");
        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].AddRecipesForAutobuilder(this, recipes);
        }

        return recipes;
    }
}
