/*
 * Keeps the game's item table and runs the local player's per-step item logic. OnInit builds
 * GItems.Items by reflection over GItems, giving each item an id, a code name and a localisation
 * id, and then fills a plugin data array indexed by that id. Save writes the item code names in id
 * order, and Load turns the saved ones back into current ids, so both rely on OnInit having filled
 * GItems.Items. Each simulation step picks the cell or teleporter under the mouse and handles the
 * use keys. It also drives the miniaturizor's dig and repair charge timer, grants a missing
 * autobuilder or miniaturizor after 30 seconds, and expires lightning strikes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class SItems : SSingleton<SItems>
{
    public const float HeatingMax = 1.6f;

    /// <summary>
    /// Indexed by item id, with one entry per GItems.Items slot. Entry 0 is an empty record for the
    /// null slot.
    /// </summary>
    CItem_PluginData[] m_itemsPluginData;
    /// <summary>
    /// Maps an item's index in the loaded save to its current id. It holds 0 where a saved code
    /// name matches no current item.
    /// </summary>
    List<ushort> m_itemsIdInSave;
    List<LightningStrike> m_lightningStrikes = new List<LightningStrike>();

    CItemCell m_activableItem;
    Vector2 m_activableItemPos = Vector2.zero;
    /// <summary>
    /// Seconds the miniaturizor has charged on its current action. It resets to 0 on any step where
    /// nothing is charging.
    /// </summary>
    float m_miniaturizingDuration = 0;

    /// <summary>
    /// int2.negative means no block was dug. Together with m_lastBlockDugTime it feeds
    /// IsBlockJustDug.
    /// </summary>
    int2 m_lastBlockDugPos = int2.negative;
    float m_lastBlockDugTime;

    /// <summary>
    /// Seconds since an autobuilder was last seen in the world, reset through
    /// OnMachineAutobuilderFound. The two counters below track autobuilders and miniaturizors in
    /// inventories and are reset by CheckForAutobuilder's scan.
    /// </summary>
    float m_durationAutobuilderNotFoundInWorld;
    float m_durationAutobuilderNotFoundInInvents;

    float m_durationMiniaturizorNotFoundInInvents;

    public static CItem_PluginData[] ItemsPluginData => Inst.m_itemsPluginData;

    public static CInventory GetMyInventory() => SNetwork.GetMyPlayer().m_inventory;
    public static List<CStack> GetMyInventoryItems() => SNetwork.GetMyPlayer().m_inventory.Items;
    public static CStack[] GetMyBarItems() => SNetwork.GetMyPlayer().m_inventory.BarItems;

    public static CItemCell ActivableItem => Inst.m_activableItem;
    public static Vector2 ActivableItemPos => Inst.m_activableItemPos;
    public static void AddLightningStrike(Vector2 posStart, Vector2 posEnd, LightningStrikeMode mode) => Inst.m_lightningStrikes.Add(new LightningStrike() { m_startPos = posStart, m_endPos = posEnd, m_simuTime = GVars.SimuTime, m_mode = mode });

    /// <summary>
    /// Returns 0 for null, which matches the null slot reserved at index 0 of GItems.Items.
    /// </summary>
    public static ushort GetId(CItem item) => item != null ? item.m_id : (ushort)0;

    /// <summary>
    /// True for 2 simulation seconds after OnBlockJustDug recorded this cell. For example, a block
    /// dug at 10.0 counts until just before 12.0.
    /// </summary>
    public static bool IsBlockJustDug(int2 cellPos) => cellPos == Inst.m_lastBlockDugPos && GVars.SimuTime < Inst.m_lastBlockDugTime + 2;

    internal List<LightningStrike> LightningStrikes => m_lightningStrikes;
    internal List<ushort> SaveItemsId => m_itemsIdInSave;
    internal int NbPickupsLoaded { get; private set; }

    /// <summary>
    /// Resets per-player inventories and every timer and marker. The item table, plugin data and
    /// save id map are left untouched.
    /// </summary>
    internal void CleanAll()
    {
        for (int i = 0; i < SNetwork.Players.Count; i++)
        {
            var player = SNetwork.Players[i];
            player.m_inventory.CleanAll();
            player.CleanItemVars(false);
        }

        m_lightningStrikes.Clear();
        m_miniaturizingDuration = 0;
        m_lastBlockDugPos = int2.negative;
        m_lastBlockDugTime = 0;
        m_durationAutobuilderNotFoundInWorld = 0;
        m_durationAutobuilderNotFoundInInvents = 0;
        m_durationMiniaturizorNotFoundInInvents = 0;
    }

    /// <summary>
    /// The count includes the null slot, so one fewer name is written than the count. With a null
    /// slot and two items, it writes 3 followed by two code names.
    /// </summary>
    internal void Save(BinaryWriter w)
    {
        w.Write(GItems.Items.Count);
        for (int i = 1; i < GItems.Items.Count; i++)
            w.Write(GItems.Items[i].m_codeName);
    }

    internal void Load(BinaryReader r, int build)
    {
        int itemSaveCount = r.ReadInt32();
        // Pre-filled with zeros, so slot 0 and any saved name with no match map to the null id.
        m_itemsIdInSave = new List<ushort>(Enumerable.Repeat((ushort)0, itemSaveCount));

        for (int i = 1; i < itemSaveCount; i++)
        {
            string codename = r.ReadString();
            // Each saved name is compared with every current item, so ids may change between runs
            // without breaking saves. If several items matched, the last one would win.
            for (ushort j = 1; j < GItems.Items.Count; j++)
            {
                if (GItems.Items[j].m_codeName == codename)
                    m_itemsIdInSave[i] = j;
            }
        }
    }

    /// <summary>
    /// The position is ignored. Only the world counter is reset, which holds back the autobuilder
    /// grant in CheckForAutobuilder.
    /// </summary>
    internal void OnMachineAutobuilderFound(int2 pos)
    {
        m_durationAutobuilderNotFoundInWorld = 0;
    }

    protected override void OnInit()
    {
        GItems.Items = new List<CItem>();
        // Slot 0 stays null, so id 0 means "no item" and real ids start at 1.
        GItems.Items.Add(null);

        // Ids follow the order in which GetFields returns the CItem fields. Save and Load store
        // code names rather than ids.
        FieldInfo[] fields = typeof(GItems).GetFields();
        for (int i = 0; i < fields.Length; ++i)
        {
            var type = fields[i].FieldType;
            if (type.IsSubclassOf(typeof(CItem)))
            {
                var item = fields[i].GetValue(this) as CItem;
                item.m_codeName = fields[i].Name;
                // For example, the field lava gets the code name "lava" and the text id "I_lava".
                item.m_locTextId = "I_" + item.m_codeName;
                item.m_id = (ushort)GItems.Items.Count;
                GItems.Items.Add(item);
            }
        }

        // Init is called only after every item has been registered with its id, in id order.
        for (int i = 1; i < GItems.Items.Count; i++)
            GItems.Items[i].Init();

        // Items that are not CItemCell keep a default-constructed entry, so the array stays
        // aligned with ids.
        m_itemsPluginData = new CItem_PluginData[GItems.Items.Count];
        m_itemsPluginData[0] = new CItem_PluginData();
        
        for (int i = 1; i < GItems.Items.Count; i++)
        {
            m_itemsPluginData[i] = new CItem_PluginData();
            var cellContent = GItems.Items[i] as CItemCell;

            if (cellContent == null)
                continue;

            m_itemsPluginData[i].m_weight = cellContent is CItem_Wall ? (cellContent as CItem_Wall).m_weight : 0f;
            m_itemsPluginData[i].m_electricValue = cellContent.m_electricValue;
            m_itemsPluginData[i].m_electricOutletFlags = cellContent.m_electricityOutletFlags;
            // Switch type codes: 1 for cross, 2 for relay, 3 for switch, 4 for push, and 0 for
            // anything else.
            m_itemsPluginData[i].m_elecSwitchType = cellContent == GItems.elecCross ? 1 : (cellContent == GItems.elecSwitchRelay ? 2 : (cellContent == GItems.elecSwitch ? 3 : (cellContent == GItems.elecSwitchPush ? 4 : 0)));
            m_itemsPluginData[i].m_elecVariablePower = cellContent.m_electricVariablePower ? 1 : 0;
            m_itemsPluginData[i].m_anchor = (int)cellContent.m_anchor;
            m_itemsPluginData[i].m_light = cellContent.m_light;
            m_itemsPluginData[i].m_isBlock = cellContent.IsBlock() ? 1 : 0;
            m_itemsPluginData[i].m_isBlockDoor = cellContent.IsBlockDoor() ? 1 : 0;
            m_itemsPluginData[i].m_isReceivingForces = cellContent.IsReceivingForces() ? 1 : 0;

            m_itemsPluginData[i].m_isMineral = cellContent is CItem_Mineral ? 1 : 0;
            m_itemsPluginData[i].m_isDirt = cellContent is CItem_MineralDirt ? 1 : 0;
            m_itemsPluginData[i].m_isPlant = cellContent is CItem_Plant ? 1 : 0;
            // A cell counts as fireproof through its own flag or, for plants, through their growth
            // conditions.
            m_itemsPluginData[i].m_isFireProof = cellContent.m_fireProof || (cellContent is CItem_Plant && (cellContent as CItem_Plant).m_conditions.m_isFireProof) ? 1 : 0;
            m_itemsPluginData[i].m_isWaterGenerator = cellContent == GItems.generatorWater ? 1 : 0;
            m_itemsPluginData[i].m_isWaterPump = cellContent == GItems.waterPump ? 1 : 0;
            m_itemsPluginData[i].m_isLightGenerator = cellContent == GItems.generatorSun ? 1 : 0;
            m_itemsPluginData[i].m_isBasalt = cellContent == GItems.lava ? 1 : 0;
            m_itemsPluginData[i].m_isLightonium = cellContent == GItems.lightonium ? 1 : 0;
            m_itemsPluginData[i].m_isOrganicHeart = cellContent == GItems.organicRockHeart ? 1 : 0;
            m_itemsPluginData[i].m_isSunLamp = cellContent == GItems.lightSun ? 1 : 0;
            m_itemsPluginData[i].m_isAutobuilder = cellContent is CItem_MachineAutoBuilder ? 1 : 0;
            m_itemsPluginData[i].m_customValue = cellContent is CItem_Machine ? (cellContent as CItem_Machine).m_customValue : 0;
        }

        // Called after every item has its m_locTextId.
        SLoc.ReprocessTexts();
    }

    protected override void OnUpdateSimu()
    {
        // Without a local player the method returns early, so lightning strikes are not expired
        // either.
        if (G.m_player == null)
            return;
                
        // A dead player gets no activation, miniaturizor or autobuilder handling, but lightning
        // strikes still expire.
        if (G.m_player.IsAlive())
        {
            //get nearest activable cell or teleporter
            m_activableItem = null;
            m_activableItemPos = Vector2.zero;
            int selectedTeleporterIndex = 0;
            if (!SGame.CinematicPlayerNoControl)
            {
                float maxDistance = float.MaxValue;

                Vector2 aiPos = SShipAI.GetAiPos();
                // With a drone, the mouse must be within 1 unit of the AI. Without one, any
                // distance qualifies. The item stays null, and a cell wins only if it is closer to
                // the mouse than this distance plus 1.
                if ((SGame.MouseWorldPos - aiPos).sqrMagnitude < (SShipAI.GetDroneItem() == null ? float.MaxValue : 1f) && !GVars.m_postGame && !SGame.IsRocketPrepOrLaunch())
                {
                    m_activableItemPos = aiPos;
                    maxDistance = (SGame.MouseWorldPos - aiPos).magnitude + 1f;
                }

                // Scans a 10 by 10 block of cells, offsets -5 to 4, around the player's cell,
                // using cell centres.
                for (int x = -5; x < 5; x++)
                {
                    for (int y = -5; y < 5; y++)
                    {
                        Vector2 cellPos = (Vector2)G.m_player.PosCell + new Vector2(x + 0.5f, y + 0.5f);
                        if (!SWorld.IsInWorld(cellPos, 2))
                            continue;

                        CItemCell content = SWorld.Inst.GetCellContent(cellPos);

                        // Doors with wiring around them are skipped and cannot be hand-activated.
                        if (content is CItem_Wall && (content as CItem_Wall).m_isDoor && SWorld.IsWireAroundNode((int)cellPos.x, (int)cellPos.y))
                            continue;

                        float distPlayerItem = (cellPos - G.m_player.PosCenter).magnitude;
                        float distMouseItem = (cellPos - SGame.MouseWorldPos).magnitude;

                        if (content != null)
                        {
                            // The cell must be within 3.5 of the player's centre. Among those, the
                            // one nearest the mouse wins, and on ties the earlier cell stays.
                            if ((content.m_isActivable || content.m_isModeChangeable) && distPlayerItem < 3.5f && distMouseItem < maxDistance)
                            {
                                maxDistance = distMouseItem;
                                m_activableItem = content;
                                m_activableItemPos = cellPos;
                            }
                        }                            
                    }
                }
                // An open teleporter list overrides any cell choice. Entry 0 is the teleporter in
                // use and destinations start at index 1.
                if (CItem_MachineTeleport.TeleportersPos.Count > 0)
                {
                    m_activableItem = null;
                    m_activableItemPos = Vector2.zero;
                    maxDistance = float.MaxValue;
                    int2 refTeleporterPos = CItem_MachineTeleport.TeleportersPos[0];
                    for (int y = 1; y < CItem_MachineTeleport.TeleportersPos.Count; y++)
                    {
                        Vector2 posTelep = CItem_MachineTeleport.GetTeleportersArrowPos(y);
                        float distMouseTelep = (posTelep - SGame.MouseWorldPos).magnitude;
                        if (distMouseTelep < maxDistance)
                        {
                            maxDistance = distMouseTelep;
                            // The item stays null, so the use key goes to the teleport branch
                            // below rather than to Activate_Local.
                            m_activableItemPos = posTelep + Vector2.one * 0.25f;
                            m_activableItem = null;
                            selectedTeleporterIndex = y;
                        }
                    }
                    // The list is cleared once the player is more than 3.5 from the reference
                    // teleporter or that cell no longer holds one.
                    if ((G.m_player.Pos - (Vector2)refTeleporterPos).magnitude > 3.5f || !(SWorld.Inst.GetCellContent(refTeleporterPos) is CItem_MachineTeleport))
                        CItem_MachineTeleport.TeleportersPos.Clear();
                }
            }
            
            if (m_activableItem != null && SInputs.use.IsKeyDown())
            {
                // The message is sent first and the activation is then applied locally. The final
                // flag is false here and true for a mode change.
                SMessageSingleton<SMessageItemActivate>.Inst.Send(m_activableItem, new int2(m_activableItemPos), false);
                m_activableItem.Activate_Local(SNetwork.GetMyPlayer(), new int2(m_activableItemPos));
            }
            if (m_activableItem != null && m_activableItem.m_isModeChangeable && SInputs.itemMode.IsKeyDown())
            {
                SMessageSingleton<SMessageItemActivate>.Inst.Send(m_activableItem, new int2(m_activableItemPos), true);
                m_activableItem.ChangeMode_Local(new int2(m_activableItemPos));
            }
            // Index 0 is the reference teleporter, so 0 means no destination is selected.
            if (selectedTeleporterIndex != 0 && SInputs.use.IsKeyDown())
                CItem_MachineTeleport.Teleport(selectedTeleporterIndex);
            
            CInventory inv = GetMyInventory();
            for (int i = 0; i < inv.Items.Count; i++)
                inv.Items[i].m_item.OnUpdate();



            // BEGIN MINIATURIZOR -----
            // ==================

            CItem_Device miniaturizor = inv.GetBestActiveOfGroup("Miniaturizor", false);
            // The target cell is read once per step. Both the dig and repair branches use this
            // pre-damage content.
            int2 mousePos = SGame.MouseWorldPosInt;
            CItemCell currentContent = SGame.MouseCell.GetContent();
            bool isChargingMiniaturizor = false;

            // Case 1: digging
            if (SWorld.GridRect.Contains(SGame.MouseWorldPos) && miniaturizor != null && SInputs.miniaturizor.IsKey())
            {
                G.m_player.SetItemUsed(miniaturizor);

                // A target needs content, a backwall or wire, and its centre must be within 4 of
                // the player's centre.
                if ((currentContent != null || SGame.MouseCell.GetBackwall() != null || SGame.MouseCell.HasFlag(CCell.Flag_HasWireTop | CCell.Flag_HasWireRight)) && ((Vector2)mousePos + 0.5f * Vector2.one - G.m_player.PosCenter).magnitude < 4)
                {
                    float miniaturizorPower = miniaturizor.m_customValue;

                    // Non-wall content with more HP than the tool's power cannot be dug. The
                    // warning appears only when no other message is showing. It uses the basalt
                    // text when the content is beyond even MK5.
                    if (currentContent != null && !(currentContent is CItem_Wall) && currentContent.m_hpMax > miniaturizorPower)
                    {
                        if (SSingletonScreen<SScreenMessages>.Inst.GetNbMessages() == 0)
                            SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText(currentContent.m_hpMax > GItems.miniaturizorMK5.m_customValue ? "MESSAGE_CANNOT_DIG_BASALT" : "MESSAGE_CANNOT_DIG"), SScreenMessages.MessageType.Red, Vector2.up * 200f, 1f, 0.1f, 0.3f);
                    }
                    else
                    {
                        Color particleColor = currentContent != null ? currentContent.m_mainColor : SGame.MouseCell.GetBackwall() != null ? SGame.MouseCell.GetBackwall().m_mainColor : new Color32(255, 127, 0, 255);

                        // Counts how many 1/50 s boundaries this step crossed, giving 50 particles
                        // per second at any step length. For example, a step from 1.00 to 1.03
                        // gives 51 - 50 = 1.
                        int nbParticles = ((int)(GVars.m_simuTimeD * 50) - (int)((GVars.m_simuTimeD - SMain.SimuDeltaTimeD) * 50));
                        SSingleton<SParticles>.Inst.EmitMultiple(nbParticles, new Rect(mousePos.x, mousePos.y, 1, 1), 10, particleColor, SParticles.Type.Miniturizor);

                        G.m_player.MakeSound(false);
                        SAudio.Get("miniaturizor").PlayLoop(G.m_player.Pos, 1f);

                        // Content charges until the timer passes 0.15 s, then takes one hit.
                        // isCharging stays false on that step, so the timer resets and the cycle
                        // repeats.
                        if (currentContent != null && m_miniaturizingDuration > 0.15f)
                        {
                            // At least 1. For example, power 100 gives 15 per hit.
                            ushort amount = (ushort)Mathf.Max(1, miniaturizorPower * 1 * 0.15f); // MAGIC NUMBER
                            // Read before the damage so that the block being destroyed by this hit
                            // can be detected.
                            bool wasBlock = SWorld.Grid[mousePos.x, mousePos.y].IsContentBlock();
                            SSingleton<SWorld>.Inst.DoDamageToCell(mousePos, amount, 2, false, G.m_player);
                            if (wasBlock && !SWorld.Grid[mousePos.x, mousePos.y].IsContentBlock())
                                OnBlockJustDug(mousePos);
                            SMessageSingleton<SMessageRequestDig>.Inst.Send(mousePos, (short)amount);
                            SWorldNetwork.OnSetContent(mousePos.x, mousePos.y, true, currentContent);
                        }
                        else
                        {
                            // Wire is removed only from a cell with no content and no backwall. A
                            // cell with both backwall and wire therefore loses the backwall first.
                            // Both removals need 0.5 s of charge.
                            if (currentContent == null && SGame.MouseCell.GetBackwall() == null && SGame.MouseCell.HasFlag(CCell.Flag_HasWireTop | CCell.Flag_HasWireRight) && m_miniaturizingDuration > 0.5f) // remove wire
                            {
                                SWorld.Grid[mousePos.x, mousePos.y].SetFlag(CCell.Flag_HasWireRight, false);
                                SWorld.Grid[mousePos.x, mousePos.y].SetFlag(CCell.Flag_HasWireTop, false);
                                inv.AddToInventory(GItems.electricWire, 1, false, true);
                                SMessageSingleton<SMessageRequestRemoveWire>.Inst.Send(mousePos);
                                SWorldNetwork.OnSetContent(mousePos.x, mousePos.y, false, null);
                            }
                            else if (currentContent == null && SGame.MouseCell.GetBackwall() != null && m_miniaturizingDuration > 0.5f) // remove backwall
                            {
                                SWorld.Inst.DestroyCell(mousePos, 2, true, null);
                                SMessageSingleton<SMessageRequestRemoveBackwall>.Inst.Send(mousePos);
                            }
                            else
                                isChargingMiniaturizor = true; // keep counting until the action can be done
                        }
                    }
                }
            }

            // Case 2: repairing
            CItem_Device reparator = inv.GetItemSelected() as CItem_Device;
            // Repair uses the selected item rather than the best active one. The variable is
            // reused only if that item belongs to the Miniaturizor group.
            miniaturizor = reparator != null && reparator.m_groupId == "Miniaturizor" ? reparator : null;

            if (SWorld.GridRect.Contains(SGame.MouseWorldPos) && miniaturizor != null && SInputs.fire.IsKey())
            {
                G.m_player.SetItemUsed(miniaturizor);

                // Only damaged content that is not a CItem_Material can be repaired.
                if (currentContent != null && SGame.MouseCell.m_contentHP < currentContent.m_hpMax && !(currentContent is CItem_Material))
                {
                    if ((new Vector2(mousePos.x, mousePos.y) + 0.5f * Vector2.one - G.m_player.PosCenter).magnitude < 4)
                    {
                        int nbParticles = ((int)(GVars.m_simuTimeD * 20) - (int)((GVars.m_simuTimeD - SMain.SimuDeltaTimeD) * 20));
                        SSingleton<SParticles>.Inst.EmitMultiple(nbParticles, new Rect(G.m_player.PosFire.x, G.m_player.PosFire.y, 0, 0), 10, currentContent.m_mainColor, SParticles.Type.Reparator, new Rect(mousePos.x + 0.2f, mousePos.y + 0.2f, 0.6f, 0.6f));

                        // This overwrites any charging state set by digging on the same step,
                        // since both share one timer.
                        isChargingMiniaturizor = m_miniaturizingDuration <= 0.2f;
                        if(!isChargingMiniaturizor)
                        {
                            // Power times 0.12, truncated. For example, power 100 gives about 12
                            // HP.
                            short healAmount = (short)(miniaturizor.m_customValue * 0.6f * 0.2f); // MAGIC NUMBER
                            SSingleton<SWorld>.Inst.RepairCell_local(mousePos, healAmount);
                            // A negative amount in the dig message signals a repair.
                            SMessageSingleton<SMessageRequestDig>.Inst.Send(mousePos, (short)-healAmount);
                        }
                    }
                }
            }

            if (G.m_debugCrashes && m_miniaturizingDuration != 0 && !isChargingMiniaturizor)
                Debug.Log("- SItems: stop miniaturizing");
            if (G.m_debugCrashes && m_miniaturizingDuration == 0 && isChargingMiniaturizor)
                Debug.Log("- SItems: start miniaturizing");

            // Any step without charging resets the timer to 0, so every action needs continuous
            // holding.
            m_miniaturizingDuration = isChargingMiniaturizor ? m_miniaturizingDuration + SMain.SimuDeltaTime : 0;

            CheckForAutobuilder(inv);
        }

        // A strike expires LightningStrike.Duration (0.5 s) after it was created.
        for (int i = 0; i < m_lightningStrikes.Count; i++)
            m_lightningStrikes[i] = GVars.m_simuTimeD > m_lightningStrikes[i].m_simuTime + LightningStrike.Duration ? null : m_lightningStrikes[i];
        // Marking expired strikes null and then removing them keeps indices stable during the loop
        // above.
        m_lightningStrikes.RemoveAll(x => x == null);
    }

    /// <summary>
    /// The counters advance only on non-clients outside cinematics. They are not reset after a
    /// grant, so grants repeat each step until a scan finds the item in an inventory.
    /// </summary>
    void CheckForAutobuilder(CInventory invent)
    {
        // counting time since Vanilla Autobuilder not found
        if (!SNetwork.IsClient() && !SGame.CinematicPlayerNoControl)
        {
            m_durationAutobuilderNotFoundInInvents += SMain.SimuDeltaTime;
            m_durationAutobuilderNotFoundInWorld += SMain.SimuDeltaTime;
            m_durationMiniaturizorNotFoundInInvents += SMain.SimuDeltaTime;

            // seeking for Vanilla Autobuilder in players inventory
            for (int j = 0; j < SNetwork.Players.Count; j++)
            {
                CPlayer player = SNetwork.Players[j];
                // Players without a unit are not scanned, so their items do not reset the
                // counters.
                if (!player.HasUnitPlayer())
                    continue;

                for (int i = 0; i < player.m_inventory.Items.Count; i++)
                {
                    CStack stack = player.m_inventory.Items[i];
                    // Stacks with no items do not count as holding the item.
                    if (stack != null && stack.m_nb >= 1)
                    {
                        if (stack.m_item is CItem_MachineAutoBuilder)
                            m_durationAutobuilderNotFoundInInvents = 0;
                        if (stack.m_item is CItem_Device && (stack.m_item as CItem_Device).m_groupId == "Miniaturizor")
                            m_durationMiniaturizorNotFoundInInvents = 0;
                    }
                }
            }
        }

        //= 30s everywhere -> add Vanilla Autobuilder in inventory
        if (m_durationAutobuilderNotFoundInInvents > 30 && m_durationAutobuilderNotFoundInWorld > 30)
        {
            Debug.LogWarning("- An Autobuilder has been added to the inventory because no one was found in world nor in inventories for the last 30s");
            invent.AddToInventory(GItems.autoBuilderMK1, 1, false, false);
        }

        if (m_durationMiniaturizorNotFoundInInvents > 30)
        {
            Debug.LogWarning("- A Miniaturizor has been added to the inventory because not found in inventories for last 30s");
            invent.AddToInventory(GItems.miniaturizorMK1, 1, false, false);
        }

        // In dev mode on a host or solo game, an ultimate autobuilder is added on any step where
        // it is missing from the local inventory.
        if (SDebug.IsDevMode() && !SNetwork.IsClient() && !invent.IsInInventory(GItems.autoBuilderUltimate))
        {
            Debug.LogWarning("- An Ultimate Autobuilder has been added to the inventory as the game is now in Dev Mode.");
            invent.AddToInventory(GItems.autoBuilderUltimate, 1, false, false);
        }
    }

    /// <summary>
    /// Records the cell and the time that IsBlockJustDug checks.
    /// </summary>
    void OnBlockJustDug(int2 cellPos)
    {
        m_lastBlockDugPos = cellPos;
        m_lastBlockDugTime = GVars.SimuTime;
    }

    /// <summary>
    /// Created by AddLightningStrike with the current simulation time, and exposed through
    /// LightningStrikes until OnUpdateSimu expires it.
    /// </summary>
    internal class LightningStrike
    {
        public const float Duration = 0.5f;
        public float m_simuTime;
        public Vector2 m_startPos;
        public Vector2 m_endPos;
        public LightningStrikeMode m_mode;
    }

    public enum LightningStrikeMode { None, Small, Big }
}
