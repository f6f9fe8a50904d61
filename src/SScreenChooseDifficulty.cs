/*
 * Sets up a solo new game. The screen has five difficulty buttons in a column, a hazardous events
 * toggle and a cheated/creative toggle. Clicking a difficulty button stores its index, and Start
 * stays locked until one is chosen. StartNewGame builds new game params with difficulty equal to
 * the index minus 1, so peaceful is -1 and brutal is 3. Turning cheats on shows a warning popup
 * first, unless the game was already finished or cheats were played before.
 */
using UnityEngine;
using MoonSharp.Interpreter;

/**
\ingroup lua_ui
\brief Select game difficulty and mode.
**/
public class SScreenChooseDifficulty : SSingletonScreen<SScreenChooseDifficulty>
{
	public CGuiBitmap m_bmpBack;
	public CGuiPanel m_btPanel;
	public CGuiButton m_btPeaceful;
	public CGuiButton m_btEasy;
	public CGuiButton m_btNormal;
	public CGuiButton m_btHard;
	public CGuiButton m_btBrutal;
	public CGuiButton m_btBack;
	public CGuiButton m_btStart;
	CGuiOptionButton m_btEvents;
	CGuiOptionButton m_btCheated;

	// Private
	CGuiButton[] m_btsLevels;
	/// <summary>
	/// Subtitle ids, listed in the same order as m_btsLevels.
	/// </summary>
	private string[] m_btsLevelsTextId = new string[5] {"DIFFICULTY_PEACEFUL_SUB", "DIFFICULTY_EASY_SUB", "DIFFICULTY_NORMAL_SUB", "DIFFICULTY_HARD_SUB", "DIFFICULTY_BRUTAL_SUB"};

	/// <summary>
	/// -1 means no difficulty has been picked yet.
	/// </summary>
	int m_selection = -1;
	bool m_startCheated;

	protected override void OnInit()
	{
		m_btsLevels = new CGuiButton[5] { m_btPeaceful, m_btEasy, m_btNormal, m_btHard, m_btBrutal };

		for (int i = 0; i < m_btsLevels.Length; ++i)
		{
			// Buttons are stacked at y = 320, 210, 100, -10, -120.
			m_btsLevels[i].m_y = 320 - 110 * i;
			m_btsLevels[i].SetTextOffset(new int2(0, 10));
			// Each button gets a small subtitle, 20 px below its center, showing the matching
			// localized text id.
			CGuiText gui = new CGuiText(this, m_btsLevels[i], EAnchor.Center, 0, -20, EAnchor.Center, string.Empty, 20);
			gui.m_textId = m_btsLevelsTextId[i];
			gui.m_textColor = GColors.m_textBlueLight.Color;
		}

		m_btEvents = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, 0, -240, "COMMON_EVENTS", 500, 60);
		// Below version 1.0 the toggle is labeled as cheated and the events toggle stays hidden.
		m_btCheated = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, 0, -320, G.m_version >= 1.0f ? "COMMON_CREATIVE" : "COMMON_CHEATED", 500, 60);
		m_btEvents.SetVisible(G.m_version >= 1.0f, 0);

		base.OnInit();
	}

	protected override void OnActivate()
	{
		m_startCheated = false;
		m_btCheated.SetVisible(SDataOptions.GameFinished || G.m_version >= 1.0f, 0);
		// Keeps hazardous events turned off whenever their toggle is hidden.
		SDataOptions.HazardousEvents.Value &= m_btEvents.IsVisible();
		Refresh();
		base.OnActivate();
	}

	protected override void OnUpdate()
	{
		if (m_btPeaceful.IsClicked())
		{
			m_btPeaceful.m_isHighlighted = !m_btPeaceful.m_isHighlighted;
		}

		for (int i = 0; i < m_btsLevels.Length; ++i)
		{
			CGuiButton gui = m_btsLevels[i];
			if (gui.IsClicked())
			{
				m_selection = i;
			}
			// Only the selected button stays highlighted.
			gui.m_isHighlighted = m_selection == i;
			if (gui.IsOver())
			{
				// The difficulty tooltip is shown only for Easy and Normal.
				if (gui == m_btEasy || gui == m_btNormal)
				{
					SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip(m_btsLevels[i].GetRect(), null, SLoc.GetText("DIFFICULTY_TOOLTIP"));
				}
			}
		}

		if (m_btCheated.Button.IsClicked())
		{
			OnCheatClick();
		}
		if (m_btEvents.Button.IsOver())
		{
			SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip(m_btEvents.GetRect(), null, SLoc.GetText("COMMON_EVENTS_TOOLTIP") + "\n" + SLoc.GetText("COMMON_NO_ACHIEV"));
		}
		if (m_btCheated.Button.IsOver())
		{
			SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip(m_btCheated.GetRect(), null, SLoc.GetText("COMMON_NO_ACHIEV"));
		}

		if (m_btEvents.Button.IsClicked())
		{
			SDataOptions.HazardousEvents.Value = !SDataOptions.HazardousEvents.Value;
			Refresh();
		}
		if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this)) { Deactivate(); }		
		m_btStart.SetLocked(m_selection < 0);
		if (m_btStart.IsClicked())
		{
			// Converts the button index to the game's difficulty value: 0 (peaceful) becomes -1,
			// and 2 (normal) becomes 1.
			StartNewGame(m_selection - 1);
		}
	}

	protected void Refresh()
	{		
		// An enabled toggle shows a check mark, and a disabled one shows empty text.
		m_btCheated.Button.SetText(m_startCheated ? "✔" : string.Empty, true);
		m_btEvents.Button.SetText(SDataOptions.HazardousEvents.Value ? "✔" : string.Empty, true);
		m_btCheated.RefreshLabelText();
		m_btEvents.RefreshLabelText();
	}
	private void StartNewGame(int difficulty)
	{
		SOutgame.SetModeIFN("Solo");
		// Params are replaced from the Lua description params before this screen's choices are
		// written into them.
		SOutgame.Params = SDataLua.GetDescParamsCopy();
		SOutgame.Params.m_difficulty = difficulty;
		SOutgame.Params.m_startCheated = m_startCheated;
		SOutgame.Params.m_eventsActive = SDataOptions.HazardousEvents.Value;
		if (m_startCheated) { SDataOptions.CheatedPlayed = true; }
		// Closes the home screen and this screen before the game starts.
		SSingletonScreen<SScreenHome>.Inst.Deactivate();
		Deactivate();
		SGameStartEnd.StartNewGame();
	}

	private void OnCheatClick()
	{
		// The warning appears only when turning cheats on for the first time; CheatToggle is
		// handed to the popup instead of being called directly.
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
