/*
 * Sets up a multiplayer game. The screen offers a mode dropdown (shown only for custom modes),
 * game name, visibility, password, difficulty, hazardous events and a cheated/creative toggle.
 * Most choices are written back to SDataOptions defaults as they change. Refresh applies the
 * selected mode and rebuilds the difficulty list, leaving out peaceful when the mode has
 * m_noPeacefulMode. The stored difficulty default always uses full-list indexes, where 0 is
 * peaceful, so the dropdown index is shifted by 1 whenever peaceful is missing. StartGame puts all
 * choices into new game params, along with the host's Steam identity and a password hash, and
 * starts the game.
 */
using UnityEngine;
using System;
using MoonSharp.Interpreter;
using System.Collections.Generic;

/**
\ingroup lua_ui
\brief In the "multiplayer" menu, select the kind of multiplayer game.
**/
public class SScreenChooseMultiOptions : SSingletonScreen<SScreenChooseMultiOptions>
{
	public CGuiBitmap m_bmpBack;
	public CGuiPanel m_btPanel;
	public CGuiText m_txtMode;
	CGuiOptionDropDown m_guiMode;
	CGuiOptionInput m_guiGameName;
	CGuiOptionDropDown m_guiVisibility;
	CGuiOptionInput m_guiPassword;
	CGuiOptionDropDown m_guiDifficulty;
	CGuiOptionButton m_btEvents;
	CGuiOptionButton m_btCheated;
	public CGuiButton m_btStart;
	public CGuiButton m_btBack;
	private CGuiButton[] m_btsDifficulty;
	private CGuiText[] m_textDifficultySubtitles;

	private readonly string[] m_strVisibilityChoices = new string[] { "MULTI_OPTIONS_VISIBILITY_PUBLIC", "MULTI_OPTIONS_VISIBILITY_FRIENDS" };
	/// <summary>
	/// The custom-mode list adds a third choice, so its index is stored in a separate default.
	/// </summary>
	private readonly string[] m_strVisibilityChoicesCustom = new string[] { "MULTI_OPTIONS_VISIBILITY_PUBLIC", "MULTI_OPTIONS_VISIBILITY_FRIENDS", "MULTI_OPTIONS_VISIBILITY_SOLO" };

	public static readonly string[] StrDifficultyChoices = new string[] { "DIFFICULTY_PEACEFUL", "DIFFICULTY_EASY", "DIFFICULTY_NORMAL", "DIFFICULTY_HARD", "DIFFICULTY_BRUTAL" };
	/// <summary>
	/// The list used when the mode has no peaceful difficulty; index 0 here is Easy, which is index
	/// 1 in the full list.
	/// </summary>
	public static readonly string[] StrDifficultyChoices_NoPeaceful = new string[] { "DIFFICULTY_EASY", "DIFFICULTY_NORMAL", "DIFFICULTY_HARD", "DIFFICULTY_BRUTAL" };

	bool m_startCheated;

	protected override void OnInit()
	{		
		m_guiMode = new CGuiOptionDropDown(this, m_guiRoot, EAnchor.Center, 0, 300, "MULTI_OPTIONS_MODE", 400, 400);
		for (int i = 0; i < SOutgame.ModNamesCustom.Count; ++i)
		{
			m_guiMode.DropDown.m_texts.Add(SLoc.GetText("GAMEMODE_" + SOutgame.ModNamesCustom[i]));
		}
		// Custom mode names are added as localized entries, and the first one is selected by
		// default.
		m_guiMode.DropDown.SetSelection(0);
		m_guiGameName = new CGuiOptionInput(this, m_guiRoot, EAnchor.Center, 0, 200, "MULTI_OPTIONS_GAMENAME", 400, 400);		
		m_guiVisibility = new CGuiOptionDropDown(this, m_guiRoot, EAnchor.Center, 0, 100, "MULTI_OPTIONS_VISIBILITY", 400, 400);		
		m_guiPassword = new CGuiOptionInput(this, m_guiRoot, EAnchor.Center, 0, 0, "MULTI_OPTIONS_PASS", 400, 400);
		m_guiDifficulty = new CGuiOptionDropDown(this, m_guiRoot, EAnchor.Center, 0, -100, "MULTI_OPTIONS_DIFF", 400, 400);	

		m_btEvents = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, 0, -220, "COMMON_EVENTS", 500, 60);
		m_btCheated = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, 0, -300, G.m_version >= 1.0f ? "COMMON_CREATIVE" : "COMMON_CHEATED", 500, 60);
		m_btEvents.SetVisible(G.m_version >= 1.0f, 0);
		m_txtMode.m_textColor = GColors.m_textBlueLight.Color;

		base.OnInit();
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		m_guiMode.SetVisible(SOutgame.IsModeCustom());
		// The last custom mode used is restored only if it is still in the list.
		if (SOutgame.IsModeCustom() && SOutgame.ModNamesCustom.Contains(SDataOptions.LastCustomMode))
		{
			m_guiMode.DropDown.SetSelection(SOutgame.ModNamesCustom.IndexOf(SDataOptions.LastCustomMode));
		}
		m_guiGameName.Input.m_text = SDataOptions.MultiGameNameDefault.Value;
		string[] visChoice = SOutgame.IsModeCustom() ? m_strVisibilityChoicesCustom : m_strVisibilityChoices;
		m_guiVisibility.DropDown.m_texts = new List<string>(Array.ConvertAll(visChoice, x => SLoc.GetText(x)));
		// Picks the visibility default that matches the list shown, custom or normal.
		m_guiVisibility.DropDown.SetSelection(SOutgame.IsModeCustom() ? SDataOptions.MultiCustomVisibilityDefault.Value : SDataOptions.MultiVisibilityDefault.Value);
		SDataOptions.HazardousEvents.Value &= m_btEvents.IsVisible();
		m_startCheated = false;
		m_btCheated.SetVisible(SDataOptions.GameFinished || G.m_version >= 1.0f, 0);
		Refresh();
	}

	protected override void OnUpdate()
	{
		if (m_btStart.IsClicked())
		{
			StartGame();
		}

		if (m_guiMode.DropDown.IsClicked())
		{
			Refresh();
		}

		// Reads the mode that Refresh last applied.
		bool noPeaceful = SOutgame.Mode.m_noPeacefulMode;
		if (m_guiDifficulty.DropDown.IsClicked())
		{
			// For example, with no peaceful mode, picking Easy (dropdown index 0) stores 1, which
			// is the same value Easy has in the full list.
			SDataOptions.MultiDifficultyDefault.Value = m_guiDifficulty.DropDown.m_selection + (noPeaceful ? 1 : 0);
		}
		if (m_guiVisibility.DropDown.IsClicked())
		{
			if (SOutgame.IsModeCustom())
			{
				SDataOptions.MultiCustomVisibilityDefault.Value = m_guiVisibility.DropDown.m_selection;
			}
			else
			{
				SDataOptions.MultiVisibilityDefault.Value = m_guiVisibility.DropDown.m_selection;
			}
		}
		// The game name default is updated every update in which the text differs, so edits are
		// saved while the player types.
		if (m_guiGameName.Input.m_text != SDataOptions.MultiGameNameDefault.Value)
		{
			SDataOptions.MultiGameNameDefault.Value = m_guiGameName.Input.m_text;
		}
		if (m_btEvents.Button.IsOver())
		{
			SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip(m_btEvents.GetRect(), null, SLoc.GetText("COMMON_EVENTS_TOOLTIP"));
		}
		if (m_btEvents.Button.IsClicked())
		{
			SDataOptions.HazardousEvents.Value = !SDataOptions.HazardousEvents.Value;
			Refresh();
		}
		if (m_btCheated.Button.IsClicked())
		{
			OnCheatClick();
		}

		if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this))
		{
			Deactivate();
		}
	}

	private void StartGame()
	{
		// Non-custom games always use the "Multi" mode.
		SOutgame.SetModeIFN(SOutgame.IsModeCustom() ? SOutgame.ModNamesCustom[m_guiMode.DropDown.m_selection] : "Multi");
		bool noPeaceful = SOutgame.Mode.m_noPeacefulMode;
		SDataOptions.MultiDifficultyDefault.Value = m_guiDifficulty.DropDown.m_selection + (noPeaceful ? 1 : 0);
		CParams param = SOutgame.Params = SDataLua.GetDescParamsCopy();
		param.m_startCheated = m_startCheated;
		param.m_eventsActive = SDataOptions.HazardousEvents.Value;
		// Stored value minus 1, the same mapping the solo screen uses: peaceful becomes -1 and
		// easy becomes 0.
		param.m_difficulty = SDataOptions.MultiDifficultyDefault.Value - 1;
		param.m_hostId = SNetwork.MySteamID;
		param.m_hostName = SNetwork.MySteamName;
		param.m_gameName = m_guiGameName.Input.m_text;
		param.m_visibility = m_guiVisibility.DropDown.m_selection;
		// An empty password stays an empty string; any other password is stored only as its MD5
		// sum.
		param.m_passwordMD5 = m_guiPassword.Input.m_text != string.Empty ? SMisc.Md5Sum(m_guiPassword.Input.m_text) : string.Empty;
		if (m_startCheated) { SDataOptions.CheatedPlayed = true; }
		SGameStartEnd.StartNewGame();
	}

	protected void Refresh()
	{
		m_btCheated.Button.SetText(m_startCheated ? "✔" : string.Empty, true);
		m_btEvents.Button.SetText(SDataOptions.HazardousEvents.Value ? "✔" : string.Empty, true);
		m_txtMode.SetVisible(SOutgame.IsModeCustom());
		// Uses the current dropdown selection to build the mode text, which is visible only in
		// custom mode.
		string mode = SOutgame.ModNamesCustom[m_guiMode.DropDown.m_selection];
		m_txtMode.SetText(SLoc.GetText("GAMEMODE_" + mode) + SLoc.GetText("GAMEMODEDESC_" + mode));
		m_guiMode.RefreshLabelText();
		m_guiGameName.RefreshLabelText();
		m_guiVisibility.RefreshLabelText();
		m_guiPassword.RefreshLabelText();
		m_guiDifficulty.RefreshLabelText();
		m_btEvents.RefreshLabelText();
		m_btCheated.RefreshLabelText();
		// The mode must be applied before m_noPeacefulMode is read below.
		SOutgame.SetModeIFN(SOutgame.IsModeCustom() ? SOutgame.ModNamesCustom[m_guiMode.DropDown.m_selection] : "Multi");
		bool noPeaceful = SOutgame.Mode.m_noPeacefulMode;
		string[] diffChoice = noPeaceful ? StrDifficultyChoices_NoPeaceful : StrDifficultyChoices;
		m_guiDifficulty.DropDown.m_texts = new List<string>(Array.ConvertAll(diffChoice, x => SLoc.GetText(x)));
		// For example, a stored default of 0 (peaceful) with no peaceful mode gives max(0, -1) =
		// 0, so Easy is selected.
		m_guiDifficulty.DropDown.SetSelection(Mathf.Max(0, SDataOptions.MultiDifficultyDefault.Value - (noPeaceful ? 1 : 0)));
		// The panel moves and grows to make room for the extra mode row and description in custom
		// mode.
		m_btPanel.m_y = SOutgame.IsModeCustom() ? 25 : -50;
		m_btPanel.m_height = SOutgame.IsModeCustom() ? 1050 : 900;
	}

	private void OnCheatClick()
	{
		// The warning appears only when turning cheats on for the first time; CheatToggle is
		// passed to the popup.
		if (!m_startCheated && !SDataOptions.GameFinished && !SDataOptions.CheatedPlayed)
		{
			SSingletonScreen<SScreenPopup>.Inst.Show(CheatToggle, "COMMON_CHEAT_WARNING", "COMMON_CONFIRM", "COMMON_CANCEL");
		}
		else
		{
			CheatToggle();
		}
	}
	private void CheatToggle()
	{
		m_startCheated = !m_startCheated;
		Refresh();		
	}

}
