/*
 * Draws a developer debug overlay and handles debug hotkeys for a grid-based game world. Each
 * update, OnUpdate hands DebugOnGui to SMain for the GUI pass and toggles the overlay on the debug
 * key. It refreshes the live text while the overlay is shown. While the global debug flag is set
 * and a game is playing, it also runs the in-game cheat keys, and runs the cell-painting and
 * monster-spawning keys when the mouse is over the world grid. AddDebugMessage accumulates text
 * that DebugOnGui draws in red across the screen. OnInit has to run before OnUpdate, because it
 * hides the text and caches the GUI delegate.
 */
using System;
using UnityEngine;

public class SScreenDebug : SSingletonScreen<SScreenDebug>
{
    /// <summary>
    /// Live text element filled by UpdateDebugText; it is hidden in OnInit and afterwards follows
    /// m_displayDebug every frame.
    /// </summary>
    public CGuiText m_txtLive;

    /// <summary>
    /// Overlay visibility, kept apart from the global G.m_debug so the text can be shown without
    /// enabling the cheat keys.
    /// </summary>
    private bool m_displayDebug;
    /// <summary>
    /// Newline-separated messages appended by AddDebugMessage; DebugOnGui draws the whole string
    /// whenever it is not empty.
    /// </summary>
    private string m_debugMessage = string.Empty;
    /// <summary>
    /// Cached spawn-pool summary appended to the live text; it is rebuilt at most once every half
    /// second.
    /// </summary>
    private string m_debugSpawn = string.Empty;
    /// <summary>
    /// Created the first time a message is drawn, then reused on every later GUI pass.
    /// </summary>
    private GUIStyle m_debugMessageStyle;
    /// <summary>
    /// Holds one delegate instance created in OnInit, so each update passes the same object instead
    /// of converting the method group again.
    /// </summary>
    private SMain.OnGuiCallback m_callbackGui;
    /// <summary>
    /// Time.time of the last spawn-pool rebuild, used to throttle it in UpdateDebugText.
    /// </summary>
    private float m_debugSpawnLastTime;

    //===============================================================================================
    internal void AddDebugMessage(string text)
    {
        // The trailing newline makes each message start its own line in the GUI label;
        // Debug.LogError also writes it to the Unity log.
        m_debugMessage = m_debugMessage + text + "\n";
        Debug.LogError(text);
    }

    //===============================================================================================
    protected override void OnInit()
    {
        // Start hidden; OnUpdate then sets the visibility again on every frame.
        m_txtLive.SetVisible(false, 0);
        m_callbackGui = DebugOnGui;
    }

    //===============================================================================================
    protected override void OnUpdate()
    {
        // Passed again on every update so that DebugOnGui runs in that frame's GUI pass.
        SMain.AddGuiCallbackCurrentFrame(m_callbackGui);

        if (SInputs.debug.IsKeyDown())
        {
            // In the editor or for the two listed Steam IDs, the key flips the global G.m_debug
            // flag and the overlay follows it, which also unlocks the cheat keys below. For
            // example, false becomes true for both. For anyone else, the key only shows or hides
            // the text.
            if (Application.isEditor || SNetwork.MySteamID == 76561198107938316 || SNetwork.MySteamID == 76561197993427465)
                m_displayDebug = G.m_debug = !G.m_debug;
            else
                m_displayDebug = !m_displayDebug;
        }

        // Visibility is reapplied every frame, so a toggle shows up at once.
        m_txtLive.SetVisible(m_displayDebug, 0);
        if (m_displayDebug)
            UpdateDebugText();

        if (G.m_debug && SGame.Playing)
            UpdateDebug_InGame();

        // Cell editing and spawning index SWorld.Grid at the mouse cell, so they run only while
        // the mouse world position lies inside the grid rectangle.
        if (G.m_debug && SGame.Playing)
            if (SWorld.GridRectM2.Contains(SGame.MouseWorldPos))
                UpdateDebug_InGameAndMouseInScreen();
    }

    //===============================================================================================
    private void UpdateDebugText()
    {
        var mouseCell = SGame.MouseCell;
        var mouseCellInt = SGame.MouseWorldPosInt;
        // Content can be null; the HP part of the text is only built when it is not.
        var mouseContent = mouseCell.GetContent();

        // Converts the clock into hours, whose fraction becomes minutes in the Dev line. For
        // example, a clock of 0.3 gives 7.2 hours, shown as 7h12.
        var nowHours = GVars.m_clock * 24;

        var lobby = SNetworkLobbies.CurrentLobby;

        // The hide-UI option blanks the text even while the overlay is toggled on.
        if (SScreenHud.m_hideUIOption)
        {
            m_txtLive.m_str.Set(string.Empty);
        }
        else if (SGame.Playing && G.m_player != null && SWorld.GridRectM2.Contains(SGame.MouseWorldPos))
        {
            if (SDebug.IsDevMode())
            {
                // In dev mode the spawn pool is reset, refilled and summarised at most twice per
                // second. For example, after a rebuild at 10.0 s, the next one waits until after
                // 10.5 s.
                if (Time.time > m_debugSpawnLastTime + 0.5f)
                {
                    m_debugSpawnLastTime = Time.time;
                    SUnits_SpawnPool.Reset();
                    SUnits_SpawnPool.AddDynamic();
                    string str = SUnits_SpawnPool.GetDebugPoolShort();
                    m_debugSpawn = "\nSpawn: " + str;
                }
            }
            else
            {
                // Cleared outside dev mode so an old summary is not appended.
                m_debugSpawn = string.Empty;
            }

            // Visibility is shown as 0 = public, 1 = friends and anything else = private; Solo
            // mode prints no suffix.
            int visib = SOutgame.Params.m_visibility;

            // Three detail levels. The global debug flag gets everything. A cheated start or the
            // post-game state gets the header and mouse-cell lines. Anyone else gets only the
            // header line.
            if (G.m_debug)
            {
                // The header holds mode, host, cloud X, lava pressure times ten (a star marks a
                // skipped cycle), achievement flags as 1/0, and FPS with two speed ratios as
                // percentages. The cell lines read the right and upper force from the neighbour
                // cells at x+1 and y+1. Lobby id is shown modulo 1000, so an id ending in 123456
                // shows as 456.
                m_txtLive.m_str.Set(
                    "Mode=", SOutgame.Mode != null ? SOutgame.Mode.m_name : "-",
                    SOutgame.Mode.m_name == "Solo" ? string.Empty : visib == 0 ? " (public)" : visib == 1 ? " (friends)" : " (private)",
                    " Host=", lobby != null ? lobby.m_gameParams.m_hostName : "-",
                    " Cloud=", Mathf.Round(SGame.GetCloudPosX()),
                    " LavaPr=", (int)(SGame.LavaPressure * 10), GVars.m_lavaCycleSkipped ? "*" : string.Empty,
                    " Achiev:", GVars.m_achievementsLocked ? 1 : 0, "-", GVars.m_postGame ? 1 : 0, "/", GVars.m_achievNoElectricity ? 1 : 0, "-", GVars.m_achievNoShoot ? 1 : 0, "-", GVars.m_achievNoCraft ? 1 : 0, "-", GVars.m_achievNoMK2 ? 1 : 0, "/", GVars.m_achievWentToSea ? 1 : 0, "-", GVars.m_achievEarlyDive ? 1 : 0, "-", GVars.m_droneComboNb,
                    " Misc:", (int)GVars.m_cinematicRocketStep,
                    " FPS=", (int)SMain.FPS, "(", SMisc.Round(SMain.SpeedRatio_Simu_Time * 100, 0), "% ", SMisc.Round(SMain.SpeedRatio_World_Simu * 100, 0), "%)",
                    "\nCell: Pos=", SGame.MouseWorldPosInt.x, ":", SGame.MouseWorldPosInt.y,
                    " Content=", mouseCell.GetContent() != null ? mouseCell.GetContent().m_codeName.ToString() : "-",
                    " ", mouseContent != null ? " HP=" + mouseCell.m_contentHP + "/" + mouseContent.m_hpMax : string.Empty,
                    "\nCell: Light=", mouseCell.m_light.ToString(),
                    " Water=", SMisc.Round(mouseCell.m_water, 3),
                    " Force: Xl=", mouseCell.m_forceX, " Xr=", SWorld.Grid[mouseCellInt.x + 1, mouseCellInt.y].m_forceX,
                    " Yd=", mouseCell.m_forceY, " Yu=", SWorld.Grid[mouseCellInt.x, mouseCellInt.y + 1].m_forceY,
                    " Max=", SSingleton<SWorld>.Inst.GetForceMaxInCell(SGame.MouseWorldPosInt.x, SGame.MouseWorldPosInt.y),
                    m_debugSpawn,
                    "\n---",
                    "\nDev: TimeSc=", Time.timeScale, " Time=", SMisc.Round(GVars.SimuTime, 1), " Clock=", SMisc.Round(GVars.m_clock, 2), "(", (int)nowHours, "h", (int)((nowHours % 1) * 60), ")",
                        " Focus=", SSingleton<SDisplay>.Inst.GetFocus(),
                    "\nMulti: NbLobbies=", SNetworkLobbies.Lobbies.Count, " LobbyId=", lobby != null ? lobby.m_lobbyId % 1000 : 0, " NbPlayers=", SNetwork.Players.Count, " IsMulti=", SNetwork.IsMulti(false), " IsHost=", SNetwork.IsHost(), " IsClient=", SNetwork.IsClient(),
                    "\nEvent=", GVars.m_eventIdNum, " (", SMisc.Round(GVars.m_eventStartTime, 1), "=>", SMisc.Round(SEnvironment.GetEventEndTime(), 1), ") Current Env.=", SEnvironment.GetEnvironmentCurrent().m_id,
                    "\nElectricity: Produced=", mouseCell.m_elecProd, " Consumed=", mouseCell.m_elecCons, " IsPowered=", mouseCell.HasFlag(CCell.Flag_IsPowered));
            }
            else if (SOutgame.Params.m_startCheated || GVars.m_postGame)
            {
                // Same header and mouse-cell lines as the full view, without the dev, network,
                // event and electricity lines.
                m_txtLive.m_str.Set(
                    "Mode=", SOutgame.Mode != null ? SOutgame.Mode.m_name : "-",
                    SOutgame.Mode.m_name == "Solo" ? string.Empty : visib == 0 ? " (public)" : visib == 1 ? " (friends)" : " (private)",
                    " Host=", lobby != null ? lobby.m_gameParams.m_hostName : "-",
                    " Cloud=", Mathf.Round(SGame.GetCloudPosX()),
                    " LavaPr=", (int)(SGame.LavaPressure * 10), GVars.m_lavaCycleSkipped ? "*" : string.Empty,
                    " Achiev:", GVars.m_achievementsLocked ? 1 : 0, "-", GVars.m_postGame ? 1 : 0, "/", GVars.m_achievNoElectricity ? 1 : 0, "-", GVars.m_achievNoShoot ? 1 : 0, "-", GVars.m_achievNoCraft ? 1 : 0, "-", GVars.m_achievNoMK2 ? 1 : 0, "/", GVars.m_achievWentToSea ? 1 : 0, "-", GVars.m_achievEarlyDive ? 1 : 0, "-", GVars.m_droneComboNb,
                    " Misc:", (int)GVars.m_cinematicRocketStep,
                    " FPS=", (int)SMain.FPS, "(", SMisc.Round(SMain.SpeedRatio_Simu_Time * 100, 0), "% ", SMisc.Round(SMain.SpeedRatio_World_Simu * 100, 0), "%)",
                    "\nCell: Pos=", SGame.MouseWorldPosInt.x, ":", SGame.MouseWorldPosInt.y,
                    " Content=", mouseCell.GetContent() != null ? mouseCell.GetContent().m_codeName.ToString() : "-",
                    " ", mouseContent != null ? " HP=" + mouseCell.m_contentHP + "/" + mouseContent.m_hpMax : string.Empty,
                    "\nCell: Light=", mouseCell.m_light.ToString(),
                    " Water=", SMisc.Round(mouseCell.m_water, 3),
                    " Force: Xl=", mouseCell.m_forceX, " Xr=", SWorld.Grid[mouseCellInt.x + 1, mouseCellInt.y].m_forceX,
                    " Yd=", mouseCell.m_forceY, " Yu=", SWorld.Grid[mouseCellInt.x, mouseCellInt.y + 1].m_forceY,
                    " Max=", SSingleton<SWorld>.Inst.GetForceMaxInCell(SGame.MouseWorldPosInt.x, SGame.MouseWorldPosInt.y),
                    m_debugSpawn);
            }
            else
            {
                // Header line only, with no cell details.
                m_txtLive.m_str.Set(
                    "Mode=", SOutgame.Mode != null ? SOutgame.Mode.m_name : "-",
                    SOutgame.Mode.m_name == "Solo" ? string.Empty : visib == 0 ? " (public)" : visib == 1 ? " (friends)" : " (private)",
                    " Host=", lobby != null ? lobby.m_gameParams.m_hostName : "-",
                    " Cloud=", Mathf.Round(SGame.GetCloudPosX()),
                    " LavaPr=", (int)(SGame.LavaPressure * 10), GVars.m_lavaCycleSkipped ? "*" : string.Empty,
                    " Achiev:", GVars.m_achievementsLocked ? 1 : 0, "-", GVars.m_postGame ? 1 : 0, "/", GVars.m_achievNoElectricity ? 1 : 0, "-", GVars.m_achievNoShoot ? 1 : 0, "-", GVars.m_achievNoCraft ? 1 : 0, "-", GVars.m_achievNoMK2 ? 1 : 0, "/", GVars.m_achievWentToSea ? 1 : 0, "-", GVars.m_achievEarlyDive ? 1 : 0, "-", GVars.m_droneComboNb,
                    " Misc:", (int)GVars.m_cinematicRocketStep,
                    " FPS=", (int)SMain.FPS, "(", SMisc.Round(SMain.SpeedRatio_Simu_Time * 100, 0), "% ", SMisc.Round(SMain.SpeedRatio_World_Simu * 100, 0), "%)");
            }
        }
        else
        {
            // Outside play, or with the mouse off the grid, only mode and lobby host are shown;
            // the global debug flag adds lobby counts, network roles and display focus.
            if (!G.m_debug)
                m_txtLive.m_str.Set("Mode=", SOutgame.Mode != null ? SOutgame.Mode.m_name : "-", " LobbyHost=", lobby != null ? lobby.m_gameParams.m_hostName : "-");
            else
                m_txtLive.m_str.Set("Mode=", SOutgame.Mode != null ? SOutgame.Mode.m_name : "-", " LobbyHost=", lobby != null ? lobby.m_gameParams.m_hostName : "-",
                    "\nMulti: NbLobbies=", SNetworkLobbies.Lobbies.Count, " LobbyId=", lobby != null ? lobby.m_lobbyId % 1000 : 0, " NbPlayers=", SNetwork.Players.Count, " IsMulti=", SNetwork.IsMulti(false), " IsHost=", SNetwork.IsHost(), " IsClient=", SNetwork.IsClient(),
                    "\nDev: Focus=", SSingleton<SDisplay>.Inst.GetFocus());
        }
    }

    //===============================================================================================
    private void UpdateDebug_InGame()
    {
        var inv = SItems.GetMyInventory();

        // Keypad keys are shared with the arrow-key combos in UpdateDebug_InGameAndMouseInScreen.
        // Holding any arrow skips this block, so for example Up+Keypad0 clears a cell without also
        // granting items.
        if (!Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && G.m_player != null)
        {
            // Keypad minus halves the time scale and keypad plus doubles it, capped at 64. For
            // example, 32 becomes 64, and 64 stays 64.
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
                Time.timeScale /= 2;
            if (Input.GetKeyDown(KeyCode.KeypadPlus))
                Time.timeScale = Mathf.Min(64, Time.timeScale * 2);

            // Runs every frame in this mode and keeps the player at least 13 units from each grid
            // edge. For example, a grid width of 1024 bounds x to 13..1011.
            G.m_player.Pos = new Vector2(Mathf.Clamp(G.m_player.Pos.x, 13f, SWorld.Gs.x - 13f), Mathf.Clamp(G.m_player.Pos.y, 13f, SWorld.Gs.y - 13f));

            if (Input.GetKeyDown(KeyCode.Keypad0))
            {
                // Adds 100 of every item in GItems.Items from index 1 on, leaving out index 0.
                for (int i = 1; i < GItems.Items.Count; i++)
                    inv.AddToInventory(GItems.Items[i], 100, false, true);

                // Puts twelve chosen items on the bar in slots 0 to 11, in the order listed.
                int slot = 0;
                var items = SItems.GetMyInventoryItems();
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.gunParticlesShotgun), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.gunParticlesSniper), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.gunFlamethrower), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.gunLaserGatling), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.gunStorm), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.lightSticky), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.wallWood), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.wallReinforced), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.wallConcrete), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.potionHp), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.flashLightMK2), slot++);
                inv.SetItemToBar(items.Find(x => x.m_item == GItems.miniaturizorMK5), slot++);
            }
        }

        // Walks the cells in the camera rectangle, starting from the truncated minimum and
        // stopping before the maximum.
        for (int i = (int)G.m_camMin.x; i < G.m_camMax.x; i++)
            for (int j = (int)G.m_camMin.y; j < G.m_camMax.y; j++)
            {
                // Water at or above 0.1 is drawn blue, with its height capped at one cell. Water
                // between 0.001 and 0.1 is drawn cyan, scaled ten times to stay visible. For
                // example, 0.05 draws a cyan bar half a cell high.
                if (G.m_debugWater)
                {
                    float water = Mathf.Min(1f, SWorld.Grid[i, j].m_water);
                    if (water > 0.0f)
                    {
                        if (water > 0.1f)
                            SMisc.DrawRect(new Rect(i, j, 1, water), Color.blue, 0);
                        else if (water > 0.001f)
                            SMisc.DrawRect(new Rect(i, j, 1, water * 10), Color.cyan, 0);
                    }
                }

                // Cells whose light blue channel is at least 95 are tinted by level: green falls
                // from 1 at 95 to 0 at 125. So 95 is yellow, 110 is orange, and 125 or more is
                // red.
                if (G.m_debugLight && SWorld.Grid[i, j].m_light.b >= 95)
                {
                    int lightLevel = SWorld.Grid[i, j].m_light.b;
                    SMisc.DrawRect(new Rect(i, j, 1, 1), new Color(1f, Mathf.Clamp01(1f - (lightLevel - 95) / 30f), 0f), 0);
                }
            }
    }

    //===============================================================================================
    private void DebugSetCell(CSurfaceBg bgSurface, CItemCell content, bool setgrass = false)
    {
        // Edits the cell under the mouse.
        var mouseCell = SGame.MouseWorldPosInt;

        // Plant content keeps the existing background; any other content, including the clearing
        // call, replaces it with the given surface.
        if (!(content is CItem_Plant))
            SWorld.Grid[mouseCell.x, mouseCell.y].SetBgSurface(bgSurface);
        // Removes the cell's flattened index x * Gs.y + y from the force list before the content
        // changes. For example, x=10, y=5 and Gs.y=300 give 3005.
        SWorld.CellsWithForce.RemoveFirst(mouseCell.x * SWorld.Gs.y + mouseCell.y);
        SSingleton<SWorld>.Inst.SetContent(mouseCell, content, false);
        // Called on every edit, so any call without setgrass clears the grass.
        SWorld.Grid[mouseCell.x, mouseCell.y].SetGrass(setgrass);
    }

    //===============================================================================================
    private void UpdateDebug_InGameAndMouseInScreen()
    {
        var mouseCell = SGame.MouseWorldPosInt;

        // Arrow keys are reserved for the painting and spawning combos, so the water keys are
        // ignored while one is held.
        if (!Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow))
        {
            // Each frame held, adds water to the mouse cell: 3 with right Shift, otherwise 0.5.
            // The lava flag is set while keypad multiply is held and cleared when divide is used
            // alone.
            if (Input.GetKey(KeyCode.KeypadMultiply) || Input.GetKey(KeyCode.KeypadDivide))
            {
                SWorld.Grid[mouseCell.x, mouseCell.y].m_water += Input.GetKey(KeyCode.RightShift) ? 3f : 0.5f;
                SWorld.Grid[mouseCell.x, mouseCell.y].SetFlag(CCell.Flag_IsLava, Input.GetKey(KeyCode.KeypadMultiply));
            }
        }

        // Painting uses GetKey, not GetKeyDown, so holding a combo keeps rewriting whatever cell
        // the mouse moves over. Up with keypad digits sets terrain, and Right with 6 to 9 places
        // vegetation with a null background.
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad0)) DebugSetCell(null, null, false);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad1)) DebugSetCell(GSurfaces.bgDirt, GItems.dirt);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad2)) DebugSetCell(GSurfaces.bgDirt, GItems.dirt, true);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad3)) DebugSetCell(GSurfaces.bgDirt, GItems.rock);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad4)) DebugSetCell(GSurfaces.bgRock, GItems.rock);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad4)) DebugSetCell(GSurfaces.bgGranit, GItems.granit);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad5)) DebugSetCell(GSurfaces.bgLava, GItems.lava);
        if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.Keypad6)) DebugSetCell(GSurfaces.bgLava, GItems.lavaOld);
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.Keypad6)) DebugSetCell(null, GItems.flowerBlue);
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.Keypad7)) DebugSetCell(null, GItems.bush);
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.Keypad8)) DebugSetCell(null, GItems.tree);
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.Keypad9)) DebugSetCell(null, GItems.treePine);

        // Spawns use GetKeyDown, so each press spawns at most one unit; if several combos match in
        // one frame, the last match wins.
        CUnit.CDesc unitDesc = null;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad0)) unitDesc = GUnits.hound;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad1)) unitDesc = GUnits.firefly;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad2)) unitDesc = GUnits.fireflyRed;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad3)) unitDesc = GUnits.dweller;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad4)) unitDesc = GUnits.fish;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad5)) unitDesc = GUnits.bat;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad6)) unitDesc = GUnits.houndBlack;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad7)) unitDesc = GUnits.fireflyBlack;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad8)) unitDesc = GUnits.dwellerBlack;
        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKeyDown(KeyCode.Keypad9)) unitDesc = GUnits.fishBlack;

        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad0)) unitDesc = GUnits.batBlack;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad1)) unitDesc = GUnits.bossMadCrab;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad2)) unitDesc = GUnits.shark;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad3)) unitDesc = GUnits.fireflyExplosive;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad4)) unitDesc = GUnits.antClose;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad5)) unitDesc = GUnits.bossFirefly;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad6)) unitDesc = GUnits.bossDweller;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad7)) unitDesc = GUnits.lavaAnt;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad8)) unitDesc = GUnits.lavaBat;
        if (Input.GetKey(KeyCode.DownArrow) && Input.GetKeyDown(KeyCode.Keypad9)) unitDesc = GUnits.particleGround;

        // Right with keypad 0 to 4 spawns units, while Right with 6 to 9 paints vegetation above.
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKeyDown(KeyCode.Keypad0)) unitDesc = GUnits.particleBird;
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKeyDown(KeyCode.Keypad1)) unitDesc = GUnits.particleBird2;
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKeyDown(KeyCode.Keypad2)) unitDesc = GUnits.balrogMini;
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKeyDown(KeyCode.Keypad3)) unitDesc = GUnits.bossBalrog;
        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKeyDown(KeyCode.Keypad4)) unitDesc = GUnits.bossBalrog2;

        // The selected unit spawns at the mouse cell, targets the closest player within 10000, and
        // is marked as a night spawn.
        if (unitDesc != null)
        {
            CUnitMonster unit = SUnits.SpawnUnit(unitDesc, (Vector2)SGame.MouseWorldPosInt) as CUnitMonster;
            unit.Target = SUnits.GetClosestPlayer(unit.Pos, 10000);
            unit.SetNightSpawn(true);
        }
    }

    //===============================================================================================
    private void DebugOnGui()
    {
        // Nothing is drawn until AddDebugMessage has stored at least one message.
        if (m_debugMessage != string.Empty)
        {
            // 15-point centred red text in the game's normal font, built once and reused.
            if (m_debugMessageStyle == null)
                m_debugMessageStyle = new GUIStyle { fontSize = 15, alignment = TextAnchor.MiddleCenter, font = SResources.GetFont(CMeshText.FontFamily.Normal), normal = new GUIStyleState { textColor = new Color(1, 0, 0) } };
            // The label fills the screen minus a 10-pixel margin, so the centred messages appear
            // in the middle.
            GUI.Label(new Rect(10, 10, Screen.width - 20, Screen.height - 20), m_debugMessage, m_debugMessageStyle);
        }
    }
}
