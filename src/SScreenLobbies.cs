/*
 * Lists network lobbies in a scrolling table, lets the player select one, and runs the join
 * sequence for it. Every frame, OnUpdate handles the buttons and then UpdateGameList rebuilds the
 * rows from SNetworkLobbies.Lobbies, reusing pooled CGuiLobby rows. Joining is a chain of steps:
 * host ping freshness, then the password, then the build match, then JoinLobby. A stale ping or a
 * wrong password shows a message and stops the chain. A password prompt or a build mismatch waits
 * on a popup, whose confirm callback continues the chain. The column x constants are shared by the
 * data rows, the header row and the tooltip widths.
 */
using System.Collections.Generic;
using UnityEngine;

// Lobbies screen.
public class SScreenLobbies : SSingletonScreen<SScreenLobbies>
{
    public CGuiBitmap m_bmpBack;
    public CGuiPanel m_guiPanel;
    public CGuiBasic m_guiTitlesRoot;
    public CGuiButton m_btNew;
    public CGuiButton m_btLoad;
    public CGuiButton m_btJoin;
    public CGuiButton m_btRefresh;
    public CGuiButton m_btJoinChat;
    public CGuiButton m_btJoinChat2;
    public CGuiButton m_btBack;
    public CGuiScroll m_guiScroll;
    public Sprite[] m_spBts;
    /// <summary>
    /// The header row is built from the same CGuiLobby layout, so the titles line up with the data
    /// columns.
    /// </summary>
    private CGuiLobby m_guiTitles;
    /// <summary>
    /// This row pool grows on demand in UpdateGameList and never shrinks. Surplus rows are only
    /// hidden.
    /// </summary>
    private List<CGuiLobby> m_guiLobbies = new List<CGuiLobby>();
    /// <summary>
    /// This holds an entry of SNetworkLobbies.Lobbies. Each frame the selected row is found by
    /// reference comparison against it.
    /// </summary>
    private CLobby m_lobbySelected;

    // Sizes
    public const int m_xHostName = 30;
    public const int m_xGameName = 210;
    public const int m_xMode = 400;
    public const int m_xParams = 550;
    public const int m_xDifficulty = 775;
    public const int m_xNbDays = 900;
    public const int m_xNbPlayers = 1000;
    public const int m_xPing = 1100;

    // CGuiLobby
    private class CGuiLobby
    {
        public CGuiBasic m_gui;
        public CGuiBitmap m_bmpBack;
        public CGuiButton m_bt;
        public CGuiText m_isLock;
        public CGuiText m_hostName;
        public CGuiText m_gameName;
        public CGuiText m_mode;
        public CGuiText m_gameCustomParams;
        public CGuiText m_gameDifficulty;
        public CGuiText m_nbDays;
        public CGuiText m_nbPlayers;
        public CGuiText m_ping;

        // Ctor
        public CGuiLobby(SScreen screen, CGui parent)
        {
            m_gui = new CGuiBasic(screen, parent, EAnchor.UpperLeft);
            // The row reads the scroll size through the singleton instance, so the scroll control
            // must be assigned before any row is built. Rows span the scroll width minus 20
            // pixels.
            Vector2 size = SSingletonScreen<SScreenLobbies>.Inst.m_guiScroll.m_size;
            m_bmpBack = new CGuiBitmap(screen, m_gui, EAnchor.MiddleLeft, 0, 0, EAnchor.MiddleLeft)
            {
                m_sprite = GResources.m_spUiWhite.Sprite,
            };
            // This scales the white sprite into a bar that is (scroll width - 20) wide and 30
            // high. For a 1200-wide scroll and a 4x4 sprite, the scale is (295, 7.5).
            m_bmpBack.m_scale = new Vector2((size.x - 20) / m_bmpBack.m_sprite.rect.width, 30 / m_bmpBack.m_sprite.rect.height);
            m_bmpBack.SetColor(new Color(1, 1, 1, 0.1f));
            // The bar starts hidden; UpdateGameList decides each frame whether it shows.
            m_bmpBack.SetVisible(false, 0);
            m_isLock = new CGuiText(screen, m_gui, EAnchor.Center, 10, 0, EAnchor.MiddleLeft, string.Empty, 20, false);
            m_isLock.SetText("*");
            // The four left columns wrap at fixed widths with m_wordWrapCut set. DrawTooltipIFN
            // shows the full text when the displayed string differs from the source string.
            m_hostName = new CGuiText(screen, m_gui, EAnchor.Center, m_xHostName, 10, EAnchor.UpperLeft, string.Empty, 20, false) { m_wordWrapWidth = 160, m_textAlign = TextAlignment.Left, m_wordWrapCut = true };
            m_gameName = new CGuiText(screen, m_gui, EAnchor.Center, m_xGameName, 10, EAnchor.UpperLeft, string.Empty, 20, false) { m_wordWrapWidth = 320, m_textAlign = TextAlignment.Left, m_wordWrapCut = true };
            m_mode = new CGuiText(screen, m_gui, EAnchor.Center, m_xMode, 10, EAnchor.UpperLeft, string.Empty, 20, false) { m_wordWrapWidth = 130, m_textAlign = TextAlignment.Left, m_wordWrapCut = true };
            m_gameCustomParams = new CGuiText(screen, m_gui, EAnchor.Center, m_xParams, 10, EAnchor.UpperLeft, string.Empty, 20, false) { m_wordWrapWidth = 205, m_textAlign = TextAlignment.Left, m_wordWrapCut = true };
            m_gameDifficulty = new CGuiText(screen, m_gui, EAnchor.Center, m_xDifficulty, 0, EAnchor.MiddleLeft, string.Empty, 20, false);
            m_nbDays = new CGuiText(screen, m_gui, EAnchor.Center, m_xNbDays, 0, EAnchor.MiddleLeft, string.Empty, 20, false);
            m_nbPlayers = new CGuiText(screen, m_gui, EAnchor.Center, m_xNbPlayers, 0, EAnchor.MiddleLeft, string.Empty, 20, false);
            m_ping = new CGuiText(screen, m_gui, EAnchor.Center, m_xPing, 0, EAnchor.MiddleLeft, string.Empty, 20, false);
            // The row button has no background and matches the back bar's width and 30-pixel
            // height, so hovering or clicking anywhere on the row counts.
            m_bt = new CGuiButton(screen, m_gui, EAnchor.Center, 0, 0, EAnchor.MiddleLeft) { m_textSize = 20, m_width = (int)size.x - 20, m_height = 30, m_hasBackground = false };
        }
    }

    // OnInit
    protected override void OnInit()
    {
        // The header row is recoloured and has its lock marker hidden, but it is never positioned
        // or filled by UpdateGameList.
        m_guiTitles = new CGuiLobby(this, m_guiTitlesRoot);
        m_guiTitles.m_isLock.SetVisible(false, 0);
        m_guiTitles.m_hostName.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_gameName.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_mode.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_gameCustomParams.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_gameDifficulty.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_nbDays.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_nbPlayers.m_textColor = GColors.m_textBlueLight.Color;
        m_guiTitles.m_ping.m_textColor = GColors.m_textBlueLight.Color;
        // Both chat buttons get left-aligned text shifted 100 pixels right and an icon at x 50.
        // m_spBts must hold at least two sprites, matched to the buttons by index.
        CGuiButton[] joins = new CGuiButton[] { m_btJoinChat, m_btJoinChat2 };
        for (int i = 0; i < joins.Length; ++i)
        {
            joins[i].m_isCentered = false;
            joins[i].SetTextOffset(int2.right * 100);
            CGuiBitmap bmpIcon = new CGuiBitmap(this, joins[i], EAnchor.MiddleLeft, 50, 0, EAnchor.Center) { m_sprite = m_spBts[i] };
        }
    }

	// OnActivate
	protected override void OnActivate()
    {
        // The title and the header's mode column depend on whether the outgame mode is custom. A
        // new lobby request is sent on every activation.
        m_guiPanel.SetTitle(SLoc.GetText(SOutgame.IsModeCustom() ? "CUSTOM_TITLE" : "MULTI_TITLE"));
        SSingleton<SNetworkLobbies>.Inst.RequestLobbies();
        m_guiTitles.m_mode.SetVisible(SOutgame.IsModeCustom());
        m_guiTitles.m_hostName.SetText(SLoc.GetText("MULTI_HOST"));
        m_guiTitles.m_gameName.SetText(SLoc.GetText("MULTI_GAMENAME"));
        m_guiTitles.m_mode.SetText(SLoc.GetText("MULTI_MODE"));
        m_guiTitles.m_gameCustomParams.SetText(SLoc.GetText("MULTI_PARAMS"));
        m_guiTitles.m_gameDifficulty.SetText(SLoc.GetText("MULTI_DIFFICULTY"));
        m_guiTitles.m_nbDays.SetText(SLoc.GetText("MULTI_NB_DAYS"));
        m_guiTitles.m_nbPlayers.SetText(SLoc.GetText("MULTI_NB_PLAYERS"));
        m_guiTitles.m_ping.SetText(SLoc.GetText("MULTI_PING"));
    }

    // OnDeactivate
    protected override void OnDeactivate()
    {
    }

    // OnUpdate
    protected override void OnUpdate()
    {
        // Buttons.
        if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this)) Deactivate(true);
        if (m_btNew.IsClicked()) SSingletonScreen<SScreenChooseMultiOptions>.Inst.Activate(false);
        if (m_btJoinChat.IsClicked()) Steamworks.SteamFriends.ActivateGameOverlayToUser("chat", new Steamworks.CSteamID(0UL));
        if (m_btJoinChat2.IsClicked()) Application.OpenURL("https://chat.example/invite");
        if (m_btLoad.IsClicked()) SSingletonScreen<SScreenSave>.Inst.Open(false);
        // The quick-load key works only outside custom mode and while the save screen is not
        // active.
        if (SInputs.qload.IsKeyDown() && !SSingletonScreen<SScreenSave>.Inst.IsActive(true) && !SOutgame.IsModeCustom()) SGameStartEnd.LoadGame("Multi");
        if (m_btJoin.IsClicked())
        {
            // SetModeIFN runs before the ping check, so it is called even when the join stops at a
            // popup.
            SOutgame.SetModeIFN(m_lobbySelected.m_modName);
            // A host counts as reachable only when the time since its last ping reply is under 3.
            // UpdateGameList uses the same threshold for the ping column.
            bool bValidPing = SNetwork.GetPing(m_lobbySelected.HostId).GetTimeSinceReceived() < 3;
            if (bValidPing == false)
                SSingletonScreen<SScreenPopup>.Inst.Show(null, "MESSAGE_HOST_NO_ANSWER");
            else
                Join_AskPasswordIFN();
        }
        if (m_btRefresh.IsClicked() || Input.GetKeyDown(KeyCode.R))
        {
            // Every known host's m_lastTimeSent is set to float.MinValue, which is as far in the
            // past as the type allows. The loop walks the list as it stands right after the
            // request call.
            SSingleton<SNetworkLobbies>.Inst.RequestLobbies();
            for (int i = 0; i < SNetworkLobbies.Lobbies.Count; ++i)
                SNetwork.GetPing(SNetworkLobbies.Lobbies[i].HostId).m_lastTimeSent = float.MinValue;
        }
        UpdateGameList();

        // Disable join ?
        m_btJoin.SetLocked(m_lobbySelected == null || m_lobbySelected.IsHostMe());
    }

    // Join_AskPassword
    private void Join_AskPasswordIFN()
    {
        // An empty MD5 means the lobby has no password. Otherwise a popup with text input asks for
        // one, and Join_OnPasswordConfirmed runs on confirm.
        if (m_lobbySelected.m_gameParams.m_passwordMD5 != string.Empty)
            SSingletonScreen<SScreenPopup>.Inst.Show(Join_OnPasswordConfirmed, "MULTI_ENTER_PASS", "COMMON_OK", "COMMON_CANCEL", true);
        else
            Join_WarningBuildIFN();
    }

    // Join_OnPasswordConfirmed
    private void Join_OnPasswordConfirmed()
    {
        // The typed text is hashed and compared with the stored hash by exact string equality. A
        // mismatch shows an error and ends the chain, so the player must press Join again.
        string pass = SMisc.Md5Sum(SSingletonScreen<SScreenPopup>.Inst.GetInput());
        if (pass == m_lobbySelected.m_gameParams.m_passwordMD5)
            Join_WarningBuildIFN();
        else
            SSingletonScreen<SScreenPopup>.Inst.Show(null, "MULTI_ENTER_PASSWRONG");
    }

    // Join_WarningBuild
    private void Join_WarningBuildIFN()
    {
        // The local build is read from the ping entry for the player's own ID and compared with
        // the host's. On a mismatch, the popup shows the host build first and then the local one,
        // and the join needs explicit confirmation.
        int build = SNetwork.GetPing(SNetwork.MySteamID).m_build;
        int buildHost = SNetwork.GetPing(m_lobbySelected.HostId).m_build;
        if (build != buildHost)
            SSingletonScreen<SScreenPopup>.Inst.Show(Join_OnBuildConfirmed, "MESSAGE_DIFFERENT_BUILD", "COMMON_OK", "COMMON_CANCEL", false, buildHost + string.Empty, build + string.Empty);
        else
            SSingleton<SNetworkLobbies>.Inst.JoinLobby(m_lobbySelected);
    }

    // Join_OnBuildConfirmed
    private void Join_OnBuildConfirmed()
    {
        SSingleton<SNetworkLobbies>.Inst.JoinLobby(m_lobbySelected);
    }

    // UpdateGameList
    private void UpdateGameList()
    {
        // Display.
        int index = 0;
        // Rows start 20 pixels below the top of the scroll child and each takes 30 pixels: row 0
        // sits at -20, row 1 at -50 and row 2 at -80.
        int y = -20;
        List<CLobby> lobbies = SNetworkLobbies.Lobbies;
        for (int i = 0; i < lobbies.Count; ++i)
        {
            CLobby lobby = lobbies[i];
            // Add if missing.
            if (m_guiLobbies.Count <= index)
                m_guiLobbies.Add(new CGuiLobby(this, m_guiScroll.GetScrollChild()));

            // Fill gui.
            CGuiLobby lobbyGui = m_guiLobbies[index++];
            lobbyGui.m_gui.m_y = y;

            lobbyGui.m_isLock.SetVisible(lobby.m_gameParams.m_passwordMD5 != string.Empty);
            lobbyGui.m_hostName.SetText(lobby.m_gameParams.m_hostName);
            DrawTooltipIFN(lobbyGui.m_hostName, m_xGameName - m_xHostName, lobby.m_gameParams.m_hostName);
            lobbyGui.m_gameName.SetText(lobby.m_gameParams.m_gameName);
            // The game name column widens when the mode column is hidden. For "Multi" lobbies the
            // width is 550 - 20 - 210 = 320; otherwise it is 400 - 20 - 210 = 170.
            lobbyGui.m_gameName.m_wordWrapWidth = (lobby.m_modName == "Multi" ? m_xParams : m_xMode) - 20 - m_xGameName;
            DrawTooltipIFN(lobbyGui.m_gameName, 340, lobby.m_gameParams.m_gameName);
            lobbyGui.m_mode.SetVisible(lobby.m_modName != "Multi");
            string modName = SLoc.GetText("GAMEMODE_" + lobby.m_modName);
            // When the localization lookup returns null, the raw mod name is shown instead.
            lobbyGui.m_mode.SetText(modName ?? lobby.m_modName);
            lobbyGui.m_gameCustomParams.SetText(lobby.m_customParams);
            DrawTooltipIFN(lobbyGui.m_gameCustomParams, 225, lobby.m_customParams);
            // Difficulty is offset by one into the choices table, so a difficulty of -1 reads
            // entry 0.
            lobbyGui.m_gameDifficulty.SetText(SLoc.GetText(SScreenChooseMultiOptions.StrDifficultyChoices[lobby.m_gameParams.m_difficulty + 1]));
            lobbyGui.m_nbDays.SetText(lobby.m_nbDays);
            lobbyGui.m_nbPlayers.SetText(lobby.m_nbPlayers);

            // Ping.
            SNetwork.CPingInfos ping = SNetwork.GetPing(lobby.HostId);
            bool bValidPing = ping.GetTimeSinceReceived() < 3;
            lobbyGui.m_ping.SetText(bValidPing ? ping.m_pingStr : SMisc.GetWaitString());
            // A fresh ping is coloured by value: 30 is green, 75 yellow, 120 orange, and 150 or
            // more red. A stale ping shows the wait string in the header blue.
            lobbyGui.m_ping.m_textColor = !bValidPing ?  GColors.m_textBlueLight.Color :
                  ping.m_ping < 50 ? Color.green :
                  ping.m_ping < 100 ? Color.yellow :
                  ping.m_ping < 150 ? new Color(1, 0.6f, 0) :
                  Color.red;

            y -= 30;

            // Interaction.
            bool bSelected = lobbies[i] == m_lobbySelected;
            // The back bar shows on hover, on the selected row, and on every even row, which
            // stripes the list. The selected row is red at 0.7 alpha, a hovered row white at 0.3,
            // and any other row white at 0.05.
            lobbyGui.m_bmpBack.SetVisible(lobbyGui.m_bt.IsOver() || bSelected || (i % 2) == 0);
            Color col = bSelected ? new Color(1, 0, 0, 0.7f) : new Color(1, 1, 1, lobbyGui.m_bt.IsOver() ? 0.3f : 0.05f);
            lobbyGui.m_bmpBack.SetColor(col);
            // Selection is stored after this row's colours are set, so a clicked row turns red on
            // the next frame.
            if (lobbyGui.m_bt.IsClicked()) m_lobbySelected = lobbies[i];
        }
        // Pooled rows beyond the current lobby count are hidden rather than removed.
        for (int i = 0; i < m_guiLobbies.Count; ++i)
            m_guiLobbies[i].m_gui.SetVisible(i < index);
        // The scroll height is 30 per row plus 30, so 4 lobbies give 150.
        m_guiScroll.m_zoneHeight = (index * 30) + 30;
        m_guiScroll.SetVisible(!SSingletonScreen<SScreenSave>.Inst.IsActive(false));
    }

    // DrawToolip
    private void DrawTooltipIFN(CGuiText control, int width, string fullText)
    {
        // The hover zone starts 25 pixels above the text rect's y, is 30 pixels tall and uses the
        // given width. The tooltip appears only while the mouse is inside the zone and the
        // displayed string differs from fullText.
        Rect r = new Rect(control.GetRect().x, control.GetRect().y - 25, width, 30);
        if (r.Contains(SOutgame.MouseGuiPos) && control.m_str.ToString() != fullText)
            SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip(r, null, fullText);
    }
}
