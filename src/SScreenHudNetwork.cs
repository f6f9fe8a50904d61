/*
 * Handles the multiplayer player-list panel and a blinking warning shown to a host who has no
 * lobby. The panel-open flag is toggled by the OK button, the players button or a key, and it is
 * also exposed through static accessors. Each frame pings every player in the lobby, more often
 * while the panel is open. The panel reuses one row per lobby player to show name and ping, plus
 * kick and ban buttons for the host, which issue chat commands through SScreenHudChat.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;





public class SScreenHudNetwork : SSingletonScreen<SScreenHudNetwork>
{
	bool m_isPanelOpen;
	public CGuiPanel m_btPanel;
	public CGuiButton m_btOK;
	public CGuiText m_strErrorMessage;
	public CGuiButton m_btPlayers;
	List<CGuiPlayer> m_guiPlayers = new List<CGuiPlayer>();

	//====================================================================================================================
	public static bool IsPanelOpen(){ return SSingletonScreen<SScreenHudNetwork>.Inst.m_isPanelOpen; }
	public static void Close(){ SSingletonScreen<SScreenHudNetwork>.Inst.m_isPanelOpen = false; }
	/// <summary>
	/// These static helpers read and write the singleton's flag, so other code can query or force
	/// the panel state without holding a reference.
	/// </summary>
	public static void Open(){ SSingletonScreen<SScreenHudNetwork>.Inst.m_isPanelOpen = true; }

	//====================================================================================================================
	protected override void OnInit(){ }

	//====================================================================================================================
	protected override void OnActivate()
	{
		// OnUpdate sets this button's visibility again every frame from SGame.HideUI.
		m_btPlayers.SetVisible(SOutgame.Mode.m_isMulti);
	}


	//====================================================================================================================
	protected override void OnUpdate()
	{
		// Taking Time.time modulo 1 and testing below 0.5 makes the warning blink, shown for the
		// first half of each second.
		m_strErrorMessage.SetVisible(SNetwork.IsMulti() && !SNetwork.IsClient() && SNetworkLobbies.CurrentLobby == null && ((Time.time % 1) < 0.5f));

		// Panel open / close
		if(m_btOK.IsClicked())
			m_isPanelOpen = false;
		// The key only toggles the panel in a multiplayer game, while the button toggles it in any
		// mode.
		if((SInputs.playersList.IsKeyDown() && SNetwork.IsMulti(false)) || m_btPlayers.IsClicked())
			m_isPanelOpen = !m_isPanelOpen;

		// Panel
		m_btPanel.SetVisible(m_isPanelOpen);
		m_btOK.SetVisible(m_isPanelOpen);
		m_btPlayers.SetVisible(!SGame.HideUI);

		// Send ping
		for(int i=0 ; i<SNetwork.Players.Count ; ++i)
		{
			CPlayer player = SNetwork.Players[i];
			if(!player.m_isInLobby)
				continue;

			SNetwork.CPingInfos ping = SNetwork.GetPing(player.m_steamId);
			// A new ping is sent once the last one is more than 5 seconds old while the panel is
			// open, or more than 20 seconds old while it is closed.
			if(ping.GetTimeSinceSent() > (m_isPanelOpen ? 5 : 20))
			{
				// The send time is stamped before sending, so the same player is not pinged again
				// on the next frames. The payload carries the current real time.
				ping.m_lastTimeSent = SMain.TimeFrame;
				SMessageSingleton<SMessagePing2>.Inst.Send(player.m_steamId, Time.realtimeSinceStartup);
			}
		}

		// Update
		if(m_isPanelOpen)
		{
			// Rows are never removed. All of them are hidden first, and only the rows for the
			// current lobby players are shown again, so rows left over from players who left stay
			// hidden.
			for(int i=0 ; i<m_guiPlayers.Count ; ++i)
				m_guiPlayers[i].m_gui.SetVisible(false);
			int nb = 0;
			for(int i=0 ; i<SNetwork.Players.Count ; ++i)
			{
				CPlayer player = SNetwork.Players[i];
				if(!player.m_isInLobby)
					continue;

				// Rows are created on demand and matched to players by their index nb among the
				// lobby players.
				if(m_guiPlayers.Count <= nb)
					m_guiPlayers.Add(new CGuiPlayer(this, m_btPanel, nb));
				CGuiPlayer gui = m_guiPlayers[nb];
				gui.m_name.SetText(player.m_name);
				gui.m_gui.SetVisible(true);
				SNetwork.CPingInfos ping = SNetwork.GetPing(player.m_steamId);
				// A player without a unit shows "x". Otherwise the last ping string is shown only
				// if a reply arrived within 5 seconds, and the wait string replaces it after that.
				gui.m_ping.SetText((player.HasUnitPlayer()) ? ((ping.GetTimeSinceReceived() < 5) ? ping.m_pingStr : SMisc.GetWaitString()) : "x");

				nb++;

				// Admin buttons
				gui.m_btKick.SetVisible(SNetwork.IsHost() && !player.IsMe());
				// Only the host sees kick and ban, and never on its own row. A click sends the
				// command as chat, which broadcasts it and also runs it locally.
				gui.m_btBan.SetVisible(SNetwork.IsHost() && !player.IsMe());

				if(gui.m_btKick.IsClicked())
					SScreenHudChat.AddChatMessage_Networked("/kick " + player.m_name);
				if(gui.m_btBan.IsClicked())
					SScreenHudChat.AddChatMessage_Networked("/ban " + player.m_name);
			}
		}
	}

	//====================================================================================================================
	class CGuiPlayer
	{
		public CGuiBasic m_gui;
		public CGuiText m_name;
		public CGuiText m_ping;
		public CGuiButton m_btKick;
		public CGuiButton m_btBan;

		public CGuiPlayer(SScreen screen, CGui parent, int id)
		{
			// Each row sits 50 units below the previous one, starting 35 down. For example, id 2
			// is placed at -135.
			m_gui = new CGuiBasic(screen, parent, EAnchor.UpperLeft, 0, -35 - id * 50, EAnchor.Center);
			m_name = new CGuiText(screen, m_gui, EAnchor.Center, 30, 0, EAnchor.MiddleLeft, string.Empty, 25, false);

			// The kick button at x 290 and the ban button at x 395 are each 100 wide, so they fit
			// between the name at x 30 and the ping at x 500.
			m_btKick = new CGuiButton(screen, m_gui, EAnchor.Center, 290, 0, EAnchor.MiddleLeft);
			m_btKick.m_textSize = 25;
			m_btKick.m_height = 45;
			m_btKick.m_width = 100;
			m_btKick.m_backSprite = GResources.m_spUiBtSmall;

			m_btBan = new CGuiButton(screen, m_gui, EAnchor.Center, 395, 0, EAnchor.MiddleLeft);
			m_btBan.m_textSize = 25;
			m_btBan.m_height = 45;
			m_btBan.m_width = 100;
			m_btBan.m_backSprite = GResources.m_spUiBtSmall;

			m_btKick.SetText(SLoc.GetText("MULTI_KICK"), true);
			m_btBan.SetText(SLoc.GetText("MULTI_BAN"), true);

			m_ping = new CGuiText(screen, m_gui, EAnchor.Center, 500, 0, EAnchor.MiddleLeft, string.Empty, 25, false);
		}
	}
}
