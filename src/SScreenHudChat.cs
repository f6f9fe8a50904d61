/*
 * Keeps a scrolling on-screen chat log of 15 text lines and the input box that feeds it.
 * AddChatMessage_Networked sends a message to a remote player and, when it is meant for the local
 * player or for no specific one, runs it locally: as a command if it starts with '/', otherwise
 * through AddChatMessage_Local. AddChatMessage_Local pushes each line up one slot and writes the
 * new line at the bottom. OnUpdate fades the lines out, opens and closes the input on key presses,
 * and submits the typed text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;



public class SScreenHudChat : SSingletonScreen<SScreenHudChat>
{
	public const int m_chatNbLines = 15;

	List<CGuiText> m_txtChatLines = new List<CGuiText>();
	List<float> m_txtChatLinesTime = new List<float>();
	public CGuiInput m_inputChat;

	//====================================================================================================================
	public static void AddChatMessage_Networked(string str, ulong steamIdRemote=0)
	{
		if(!str.Contains("/system CHAT_PICKED"))
			Debug.Log("- Add Chat Message on network to " + steamIdRemote + " : [" + str + "]");

		// The default id 0 is not the local id, so the message is sent out and then also handled
		// locally by the check below.
		if(steamIdRemote != SNetwork.MySteamID)
			SMessageSingleton<SMessageChat>.Inst.Send(steamIdRemote, str);
		if(steamIdRemote == SNetwork.MySteamID || steamIdRemote == 0)
		{
			if(str[0] == '/')
				SSingleton<SNetworkCommands>.Inst.ProcessCommand(str, SNetwork.GetMyPlayer());
			else
				SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(SNetwork.GetMyPlayer(), str);
		}
	}

	//====================================================================================================================
	internal void AddChatMessage_Local(CPlayer player, string message, bool forcePlayersColors=false)
	{
		// The loop copies from the end down to index 1, so the text, colour and time of the oldest
		// line (the last index) are lost and slot 0 is freed.
		for(int i=(m_txtChatLines.Count-1) ; i>0 ; --i)
		{
			m_txtChatLines[i].SetText(m_txtChatLines[i-1].m_str.ToString());
			m_txtChatLines[i].m_textColor = m_txtChatLines[i-1].m_textColor;
			m_txtChatLinesTime[i] = m_txtChatLinesTime[i-1];
		}

		if(player != null)
		{
			m_txtChatLines[0].m_str.Set(player.m_name, ": ", message);
			// The stored last chat and its time drive the speech text that SScreenHudWorld draws
			// above the unit for 15 seconds.
			player.m_lastChat = message;
			player.m_lastChatTime = Time.time;
		}
		else
		{
			m_txtChatLines[0].m_str.Set(message);
		}
		// A player message, or one forced to player colours, is blue. System text with no player
		// is white.
		m_txtChatLines[0].m_textColor = ((player != null) || forcePlayersColors) ? GColors.m_textBlue.Color : GColors.m_textWhite.Color;
		m_txtChatLinesTime[0] = Time.time;
	}

	//====================================================================================================================
	protected override void OnInit()
	{
		// Chat lines
		for(int i=0 ; i<m_chatNbLines ; ++i)
		{
			// The y offset rises by 20 per index, so index 0 (the newest line) is the lowest: i=0
			// sits at 130 and i=14 at 410.
			m_txtChatLines.Add(new CGuiText(this, m_guiRoot, EAnchor.LowerLeft, 25, 130 + i * 20, EAnchor.LowerLeft, string.Empty, 20, true));
			m_txtChatLines[m_txtChatLines.Count-1].m_isRichText = true;
			// float.MinValue keeps an empty line hidden, because its time plus 8 never passes
			// Time.time.
			m_txtChatLinesTime.Add(float.MinValue);
		}
	}

	//====================================================================================================================
	protected override void OnActivate()
	{
		m_inputChat.SetVisible(false);
		// Resetting the times stops messages from before the screen was deactivated from
		// reappearing for their remaining 8 seconds.
		for(int i=0 ; i<m_chatNbLines ; ++i)
			m_txtChatLinesTime[i] = float.MinValue;
	}

	//====================================================================================================================
	protected override void OnUpdate()
	{
		// Chat lines
		for(int i=0 ; i<m_txtChatLines.Count ; ++i)
			m_txtChatLines[i].SetVisible(((Time.time < (m_txtChatLinesTime[i]+8)) || m_inputChat.IsVisible())
										 && !SScreenHud.m_hideUIOption);

		// Open input
		if(!m_inputChat.IsVisible() && SInputs.GetKeyDown(KeyCode.Return)
			&& !SSingletonScreen<SScreenOptions>.Inst.IsActive(true) && !SSingletonScreen<SScreenPause>.Inst.IsActive(true))
		{
			m_inputChat.SetVisible(true);
			m_inputChat.SetFocus(true);
		}

		// Chat and input
		else if(m_inputChat.IsVisible())
		{
			if(SInputs.GetKeyDown(KeyCode.Tab))
				m_inputChat.ChangeText(SSingleton<SNetworkCommands>.Inst.TabCommand(m_inputChat.m_text));

			if(SInputs.GetKeyDown(KeyCode.UpArrow))
				m_inputChat.ChangeText(SSingleton<SNetworkCommands>.Inst.MoveInHistory(m_inputChat.m_text, true));
			if(SInputs.GetKeyDown(KeyCode.DownArrow))
				m_inputChat.ChangeText(SSingleton<SNetworkCommands>.Inst.MoveInHistory(m_inputChat.m_text, false));

			if(!m_inputChat.IsFocus() 
				|| SInputs.GetKeyDown(KeyCode.Return) 
				|| SSingletonScreen<SScreenOptions>.Inst.IsActive(true) 
				|| SSingletonScreen<SScreenPause>.Inst.IsActive(true)
				|| SInputs.GetKeyDown(KeyCode.Escape))
			{
				// Only Return with non-empty text submits. Escape, losing focus or opening options
				// or pause hides the box and keeps the typed text.
				if(SInputs.GetKeyDown(KeyCode.Return) && m_inputChat.m_text != string.Empty)
				{
					// With at most one player connected, a command runs locally without going
					// through the network path.
					if(m_inputChat.m_text.StartsWith("/") && (SNetwork.GetNbPlayersConnected() <= 1))
						SSingleton<SNetworkCommands>.Inst.ProcessCommand(m_inputChat.m_text, SNetwork.GetMyPlayer());
					else
						SScreenHudChat.AddChatMessage_Networked(m_inputChat.m_text);
					m_inputChat.m_text = string.Empty;
				}
				m_inputChat.SetVisible(false);
			}
		}
	}

	//====================================================================================================================
	class CGuiPlayer
	{
		public CGuiBasic m_gui;
		public CGuiText m_name;
		public CGuiText m_ping;

		public CGuiPlayer(SScreen screen, CGui parent, int id)
		{
			m_gui = new CGuiBasic(screen, parent, EAnchor.UpperLeft, 0, -25 - id * 50, EAnchor.Center);
			m_name = new CGuiText(screen, m_gui, EAnchor.Center, 30, 0, EAnchor.MiddleLeft, string.Empty, 25, false);
			m_ping = new CGuiText(screen, m_gui, EAnchor.Center, 500, 0, EAnchor.MiddleLeft, string.Empty, 25, false);
		}
	}
}
