/*
 * Implements the usable devices. Each frame it fires the selected device when the fire key is
 * pressed and refills the defense shield. During the HUD pass it draws the metal detector's radar
 * pulses, shows water levels under the cursor and force arrows inside the camera view, and ends
 * invisibility once the player makes a sound. A use starts in UseDeviceIFP, which checks cooldown
 * and stack count before calling the base Use. Use_Local applies the effect for the device's
 * group, and ActivateDevice consumes, plays a sound and stamps times on every device of that
 * group. Per-player state lives in CItemVars, reached through GetMyVars or GetVars(player).
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CItem_Device : CItem
{
    public enum Type { None, Passive, Activable, Consumable }
    /// <summary>
    /// World units per second the radar wave travels; distances and the detection radius are
    /// divided by it to get delays and pulse length, so a radius of 40 gives a 0.5 s pulse.
    /// </summary>
    public const float MetalDetectionSpeed = 80;
    public string m_groupId; // Egalement determine si le device est craft pour ou non
    public Type m_type;
    /// <summary>
    /// Meaning depends on the group: a fraction of max HP for the HP potion and the shield, the
    /// detection radius for the metal detector, the drone variant (0, 1 or other) for drones, and
    /// for jetpacks zero marks the one whose energy resets and that backgrounds can block.
    /// </summary>
    public float m_customValue;
    public float m_cooldown; // For activable devices, Cooldown between two uses in seconds
    /// <summary>
    /// Seconds an activated effect lasts after TimeActivation; zero or less makes
    /// IsDurationItemActive always false.
    /// </summary>
    public float m_duration;
    public int m_armorTileId;

    public CItem_Device(CTile tile, CTile tileIcon, string groupId = null, Type type = Type.None, float customValue = 0) : base(tile, tileIcon)
    { 
        m_groupId = groupId;
        m_type = type; 
        m_customValue = customValue;
        m_categoryId = "CITEM_DEVICE";
        m_tileTextureName = "items_devices";
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Only the selected item of the local inventory reacts, and only while no display element
        // holds focus.
        if (this == SItems.GetMyInventory().GetItemSelected() && SInputs.fire.IsKeyDown() && SSingleton<SDisplay>.Inst.GetFocus() == null)
        {
            UseDeviceIFP();
        }

        if (this == GItems.defenseShield)
        {
            CItemVars vars = GetMyVars();
            if (GVars.m_simuTimeD > vars.ShieldLastHitTime + 0.5f) // 0.5s after being hit, regenerate 50% per seconds
            {
                // With m_customValue 0.2 and 100 max HP the cap is 20 and the shield gains 10 per
                // second, so it refills from zero in two seconds; Mathf.Min keeps it at the cap.
                vars.ShieldValue = Mathf.Min(vars.ShieldValue + SMain.SimuDeltaTime * 0.5f * m_customValue * G.m_player.GetHpMax(), m_customValue * G.m_player.GetHpMax());
            }
        }
    }

    public bool IsDurationItemActive(CPlayer player)
    {
        // Active while simulation time is before the player's activation time plus m_duration;
        // writing float.MinValue to TimeActivation, as the invisibility code does, ends it at
        // once.
        return m_duration > 0 && GVars.m_simuTimeD < player.GetItemVars(this).TimeActivation + m_duration;
    }

    public bool IsJetpackWorking(CUnit unit)
    {
        CSurfaceBg surfaceBg = SWorld.Grid[(int)unit.Pos.x, (int)unit.Pos.y].GetBgSurface();
        // Works unless m_customValue is zero and the background at the unit's cell prevents
        // jetpacks; then it fails during the first half of every simulated second, so it cuts in
        // and out.
        return !(m_customValue == 0 && surfaceBg != null && surfaceBg.m_preventJetpack && GVars.m_simuTimeD % 1.0 < 0.5);      
    }

    public override void OnDisplayHud(SScreen screen)
    {
        base.OnDisplayHud(screen); 

        CItemVars vars = GetMyVars();

        // time is the length of one pulse, radius over wave speed; the whole effect is shown for
        // twice that, counted from the last use.
        float time = m_customValue / MetalDetectionSpeed;
        float elapsedTime = GVars.SimuTime - vars.TimeLastUse;
        if (this == GItems.metalDetector)
        {
            List<Vector2> list = vars.ItemsDetectedPos;
            if (list != null && elapsedTime >= 0 && elapsedTime < time * 2)
            {
                CAssetSprite spRadar = SResources.GetSprite("particles/particles_big", "radar");

                for (int i = 0; i < list.Count; ++i)
                {
                    // A point lights up once the wave from list[0], the player's centre at use,
                    // has covered the distance to it; a mineral 40 units away starts its pulse 0.5
                    // s after use.
                    float dt = (list[i] - list[0]).magnitude / MetalDetectionSpeed;
                    if (elapsedTime >= dt && elapsedTime < dt + time)
                    {
                        // The sound plays only on the first frame of a point's pulse, the one
                        // where elapsed time has just passed dt.
                        if (elapsedTime < dt + SMain.SimuDeltaTime)
                        {
                            SAudio.Get("ceilingTurret").Play(list[i]);
                        }

                        Vector2 pos = SMisc.WorldToGuiPoint(list[i]);
                        float sz = SMisc.WorldToGuiDist((elapsedTime - dt) * MetalDetectionSpeed);

                        // Alpha starts at 0.5, is lowered for farther points and fades to zero as
                        // the pulse ends; with dt = time/2, halfway through its pulse, it is 0.5 *
                        // 0.5 * 0.5 = 0.125.
                        CMesh<CMeshSprite>.Get(screen, false).DrawGui(new Rect(pos.x - sz, pos.y - sz, 2 * sz, 2 * sz), spRadar.Sprite, new Color(1, 1, 1, 0.5f * (1 - dt / time) * Mathf.Clamp01((dt + time - elapsedTime) / time)));
                    }
                }
            }
        }
        if(m_groupId == "Invisibility")
        {
            // Stealth ends as soon as the player makes a sound after activation; the -1 check
            // skips a TimeActivation already cancelled to float.MinValue.
            if(vars.TimeActivation > -1 && IsDurationItemActive(SNetwork.GetMyPlayer()))
            {
                if(G.m_player.GetLastTimeMadeSound(true) > vars.TimeActivation)
                {
                    vars.TimeActivation = float.MinValue;
                    SMessageSingleton<SMessageItemUpdateFlags>.Inst.Send(this);
                }
            }
        }
        if (this == GItems.potionInvisibility)
        {
            if (GItems.potionInvisibility.IsDurationItemActive(SNetwork.GetMyPlayer()))
            {
                // The potion passes false to GetLastTimeMadeSound where the device passes true, so
                // the two react to different sound checks.
                if (G.m_player.GetLastTimeMadeSound(false) > vars.TimeActivation)
                {
                    vars.TimeActivation = float.MinValue;
                    SMessageSingleton<SMessageItemUpdateFlags>.Inst.Send(this); 
                }
            }
        }
        CCell cell = SGame.MouseCell;
        if (this == GItems.waterDetector)
        {
            // Text shows only while a device of the water detector's group is active in the local
            // inventory and the mouse is inside the grid.
            if (SItems.GetMyInventory().GetBestActiveOfGroup(GItems.waterDetector.m_groupId, true) != null)
            { 
                if (SWorld.GridRect.Contains(SGame.MouseWorldPos))
                {
                    if (cell.m_water > 0)
                    {
                        // Below 1 water is shown as a percentage, so 0.45 gives 45; from 1 up it
                        // is a pressure level that rises by one for each tenth above full, so 1.25
                        // gives 3.
                        string txt = cell.m_water < 1 ? SLoc.GetText("WATER_PERCENT", false, (int)(cell.m_water * 100)) :
                            SLoc.GetText("WATER_PRESSURE", false, (1 + (int)((cell.m_water - 1) * 10)));

                        CMesh<CMeshText>.Get("World").Draw(txt, SGame.MouseWorldPosInt + new Vector2(0.5f, 0.2f), 0.35f, EAnchor.Center, Color.white, CMeshText.FontFamily.Normal, TextAlignment.Center, false);
                    }
                }
            }
        }

        if (this == GItems.effeilGlasses)
        {
            if (SItems.GetMyInventory().GetBestActiveOfGroup(GItems.effeilGlasses.m_groupId, true) != null)
            {
                CAssetSprite spArrow = SResources.GetSprite("particles/particles", "forces_arrow_head");
                Sprite sp = GResources.m_spUiWhite.Sprite;

                // Only cells in the camera rectangle are scanned; m_forceX is drawn on a cell's
                // left edge as the force between it and cell i-1, and m_forceY on its bottom edge
                // against cell j-1.
                for (int i = (int)G.m_camMin.x; i < G.m_camMax.x; ++i)
                {
                    for (int j = (int)G.m_camMin.y; j < G.m_camMax.y; ++j)
                    {
                        if (SWorld.Grid[i, j].m_forceX != 0)
                        {
                            // If either side of the edge does not add forces, a small green dot is
                            // drawn in place of an arrow.
                            if (!SWorld.Grid[i, j].IsContentAddingForces() || !SWorld.Grid[i - 1, j].IsContentAddingForces())
                            {
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i, j + 0.5f), Vector2.one * 0.15f, sp, Color.black);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i, j + 0.5f), Vector2.one * 0.1f, sp, Color.green);
                            }
                            else
                            {
                                float fx = SWorld.Grid[i, j].m_forceX;
                                // The ratio is the force over a wall's resistance, taking the
                                // larger of the two sides, so the weaker wall decides the colour;
                                // content that adds forces is read as a CItem_Wall.
                                float forceRatio = Mathf.Max(SWorld.Grid[i, j].IsContentAddingForces() ? Mathf.Abs(fx) / (SWorld.Grid[i, j].GetContent() as CItem_Wall).m_forceResist : 0,
                                                             SWorld.Grid[i - 1, j].IsContentAddingForces() ? Mathf.Abs(fx) / (SWorld.Grid[i - 1, j].GetContent() as CItem_Wall).m_forceResist : 0);
                                // Colour runs from green to yellow over ratios 0 to 0.5 and from
                                // yellow to red over 0.5 to 1, so 0.75 is halfway between yellow
                                // and red; Lerp clamps, so ratios above 1 stay red.
                                Color color = forceRatio < 0.5f ? Color.Lerp(Color.green, Color.yellow, forceRatio * 2) : Color.Lerp(Color.yellow, Color.red, forceRatio * 2 - 1);
                                // Arrow length in cells is the signed force divided by 8000, so
                                // 4000 draws a half-cell arrow pointing right.
                                float arrowValue = fx / 8000;

                                // The shaft is centred half its length from the edge; a black bar
                                // under a thinner coloured bar 0.05 shorter forms an outline, and
                                // the head sits at the tip, turned 180 degrees for negative
                                // forces.
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + arrowValue / 2, j + 0.5f), new Vector2(arrowValue, 0.15f), sp, Color.black);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + arrowValue / 2, j + 0.5f), new Vector2(Mathf.Max(0, Mathf.Abs(arrowValue) - 0.05f), 0.1f), sp, color);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + arrowValue, j + 0.5f), 1, spArrow.Sprite, color, arrowValue < 0 ? 180 : 0);
                            }
                        }
                        if (SWorld.Grid[i, j].m_forceY != 0)
                        {
                            if (!SWorld.Grid[i, j].IsContentAddingForces() || !SWorld.Grid[i, j - 1].IsContentAddingForces())
                            {
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + 0.5f, j), Vector2.one * 0.15f, sp, Color.black);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + 0.5f, j), Vector2.one * 0.1f, sp, Color.green);
                            }
                            else
                            {
                                float fy = SWorld.Grid[i, j].m_forceY;
                                float forceRatio = Mathf.Max(SWorld.Grid[i, j].IsContentAddingForces() ? Mathf.Abs(fy) / (SWorld.Grid[i, j].GetContent() as CItem_Wall).m_forceResist : 0,
                                                             SWorld.Grid[i, j - 1].IsContentAddingForces() ? Mathf.Abs(fy) / (SWorld.Grid[i, j - 1].GetContent() as CItem_Wall).m_forceResist : 0);
                                Color color = forceRatio < 0.5f ? Color.Lerp(Color.green, Color.yellow, forceRatio * 2) : Color.Lerp(Color.yellow, Color.red, forceRatio * 2 - 1);
                                // Drawn as for horizontal forces, but vertical, with the head
                                // turned 90 degrees or 270 for negative forces.
                                float arrowValue = fy / 8000;

                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + 0.5f, j + arrowValue / 2), new Vector2(0.15f, arrowValue), sp, Color.black);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + 0.5f, j + arrowValue / 2), new Vector2(0.1f, Mathf.Max(0, Mathf.Abs(arrowValue) - 0.05f)), sp, color);
                                CMesh<CMeshSprite>.Get("World").Draw(new Vector2(i + 0.5f, j + arrowValue), 1, spArrow.Sprite, color, arrowValue < 0 ? 270 : 90);
                            }
                        }
                    }
                }                
            }
        }
    }

    protected override string GetAdditionalDesc()
    {
        // Activable and consumable devices share one description, passive ones are described as
        // toggles, and None gets an empty string.
        if (m_type == Type.Activable || m_type == Type.Consumable)
        {
            return SLoc.GetText("DEVICE_ACTIVABLE_DESC");
        }
        else if (m_type == Type.Passive)
        {
            return SLoc.GetText("DEVICE_TOGGABLE_DESC");
        }
        return string.Empty;
    }

    // Inventory Functions
    internal void UseDeviceIFP()
    {
        CStack ownStack = SItems.GetMyInventory().GetStack(this);
        // Fires only once the cooldown has passed since this device's last use and while the local
        // inventory holds at least one.
        if (GVars.m_simuTimeD > GetMyVars().TimeLastUse + m_cooldown && ownStack != null && ownStack.m_nb > 0)
        {
            Use();
        }
    }

    internal override void Use_Local(CPlayer player, Vector2 mousePos, bool isShift)
    {
        CStack ownStack = player.m_inventory.GetStack(this);
        CItemVars vars = GetVars(player);
        CUnitPlayer unit = player.m_unitPlayer;

        // Passive devices flip their on state on every use, whatever the stack or unit; the group
        // effects below also need a group, at least one item in the stack and a player unit.
        if (m_type == Type.Passive)
        {
            vars.IsPassiveItemOn = !vars.IsPassiveItemOn;
            // Toggling the jetpack that has m_customValue zero resets its energy.
            if (m_groupId == "Jetpack" && m_customValue == 0)
            {
                vars.SetVar("JetpackEnergy", 0);
            }
        }

        if (m_groupId != null && ownStack != null && ownStack.m_nb > 0 && unit != null)
        {
            // The HP potion is used only when the player is hurt; it heals m_customValue of max
            // HP, so 0.25 with 200 max gives 50, cast to ushort.
            if (m_groupId == "PotionHP" && unit.GetHp() != unit.GetHpMax())
            {
                unit.AddHp((ushort)(m_customValue * unit.GetHpMax()));

                ActivateDevice(player, ownStack, SAudio.Get("potions"));
            }
            // These potions do nothing here beyond ActivateDevice, which stamps their activation
            // time and takes one from the stack.
            if (m_groupId == "PotionHPRegen" || m_groupId == "PotionCritics" || m_groupId == "PotionArmor" || m_groupId == "PotionSpeed" ||
                m_groupId == "PotionInvisibility" || m_groupId == "PotionPheromones")
            {
                ActivateDevice(player, ownStack, SAudio.Get("potions"));
            }
            else if (m_groupId == "Drone")
            {  
                // Only a non-client spawns the drone, one cell above the player's centre if that
                // cell is passable, else at the centre; clients still stamp the activation.
                if (!SNetwork.IsClient())
                {
                    Vector2 dronePos = unit.PosCenter + Vector2.up;
                    dronePos = SWorld.Grid[(int)dronePos.x, (int)dronePos.y].IsPassable() ? dronePos : unit.PosCenter;

                    CUnitDrone drone = SUnits.SpawnUnit(m_customValue == 0 ? GUnits.drone : m_customValue == 1 ? GUnits.droneCombat : GUnits.droneWar, dronePos) as CUnitDrone;

                    drone.SetPlayerMaster(player.m_unitPlayer);

                    SMessageSingleton<SMessageRequestMasterDrone>.Inst.Send(player);                   
                }

                ActivateDevice(player, ownStack);
            }
            else if (m_groupId == "Invisibility")
            {
                Debug.Log("- Set stealth" + vars.TimeActivation + " player=" + player.m_steamId % 1000 + " timeActivation=" + GetVars(player).TimeActivation);

                ActivateDevice(player, ownStack);
            }
            else if (m_groupId == "MetalDetector")
            {
                // The list starts with the player's centre, the radar's origin for the HUD timing;
                // each detectable mineral inside the camera grid rectangle and within radius
                // m_customValue is added at a random point in its cell.
                List<Vector2> list = new List<Vector2> { unit.PosCenter };
                float sqrRadius = m_customValue * m_customValue;
                int n = Mathf.CeilToInt(m_customValue);
                Rect rect = SWorld.GridRectCam;

                SMisc.DrawRect(rect, Color.red, 1.0f);

                for (int i = -n; i < n; ++i)
                {
                    for (int j = -n; j < n; ++j)
                    {                       
                        int2 pos = unit.PosCell + new int2(i, j);
                        if (!rect.Contains(pos))
                        {
                            continue;
                        }
                        CItem_Mineral item = SWorld.Grid[pos.x, pos.y].GetContent() as CItem_Mineral;
                        if (item != null && item.m_canBeMetalDetected)
                        { 
                            // Squared distances avoid a square root; with radius 5 the offset
                            // (3,3) is kept since 18 < 25, but (4,3) at exactly 25 is not.
                            if ((pos - unit.PosCell).sqrMagnitude < sqrRadius)
                            {
                                list.Add(new Vector2(pos.x + UnityEngine.Random.value, pos.y + UnityEngine.Random.value));
                            }
                        }
                    }
                }
                // The HUD radar reads this list from the player's vars.
                vars.ItemsDetectedPos = list;
                ActivateDevice(player, ownStack, SAudio.Get("ceilingTurret"));
            }
        }
    }

    void ActivateDevice(CPlayer player, CStack ownStack, CSound sound = null)
    {
        // One is taken from the stack only for consumables; callers have already checked that the
        // stack holds at least one.
        if ((ownStack.m_item as CItem_Device).m_type == Type.Consumable)
        {
            ownStack.m_nb--;
        }

        SMisc.PlaySound(sound, player.m_unitPlayer.PosCenter);

        // Every device of the same group gets the same activation and last-use time, so they share
        // one cooldown and one duration.
        for (int i = 0; i < player.m_inventory.Items.Count; i++)
        {
            CItem_Device item = player.m_inventory.Items[i].m_item as CItem_Device;
            if (null != item && item.m_groupId == m_groupId)
            {
                CItemVars vars = item.GetVars(player);
                vars.TimeActivation = GVars.SimuTime;
                vars.TimeLastUse = GVars.SimuTime;
            }
        }
    }
}
