/*
 * Lets the local player customize their character. On activation the screen loads gender, hair
 * style and three color-picker cursor positions from SDataOptions, or randomizes them all when the
 * saved hair style is negative. Each update copies the picked colors into the local player,
 * handles the gender and hair buttons, and keeps the game paused while the screen is active in
 * solo or with at most one connected player. OK saves the game unless this side is a client, sends
 * the player info, stores the values and closes the screen. OnPostUpdate draws a preview of the
 * player.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using MoonSharp.Interpreter;

/**
\ingroup lua_ui
\brief Customization of character for the player in singleplayer / multiplayer mode.
**/
public class SScreenCharacter : SSingletonScreen<SScreenCharacter>
{
	public CGuiBitmap m_bmpCinematicsBlack;
	public CGuiPanel m_guiPanel;
	public CGuiButton m_btBackPlayer;
	public CGuiButton m_btRandom;
	public CGuiButton m_btOK;	

	CGuiOptionButton m_optionFemale;
	CGuiOptionColorPick m_optionColorSkin;
	CGuiOptionButton m_optionHairStyle;
	CGuiOptionColorPick m_optionColorHair;
	CGuiOptionColorPick m_optionColorEyes;
	/// <summary>
	/// Flipped each time Time.time passes m_timeNextAnimChange, which is then set 0.5 to 5 s ahead,
	/// so the preview switches between run and stand at random intervals.
	/// </summary>
	bool m_isRunning;
	float m_timeNextAnimChange;

	/// <summary>
	/// Measures from the center of m_btBackPlayer's rect to the mouse. A positive x means facing
	/// right. Angles on the left half get π added before SMisc.GetAngleMinusPiToPi, and the result
	/// is halved. For example, a mouse offset of (100, 100) gives a base angle of π/4 and a head
	/// angle of π/8.
	/// </summary>
	internal void GetAngles(ref bool isFacingRight, ref bool isLookingRight, ref float headAngle, ref float armsAngle)
	{
		Vector2 dirToMouse = SOutgame.MouseGuiPos - m_btBackPlayer.GetRect().center;
		isFacingRight = isLookingRight = dirToMouse.x > 0;
		float baseAngle = Mathf.Atan2(dirToMouse.y, dirToMouse.x);

		armsAngle = 0;
		headAngle = (Mathf.Abs(baseAngle) > Mathf.PI / 2 ? SMisc.GetAngleMinusPiToPi(baseAngle + Mathf.PI) : baseAngle) / 2;
	}

	protected override void OnInit()
	{
		// The five rows are 100 px apart going down from y 225: 225, 125, 25, -75, -175.
		int2 posBase = new int2(-200, 225);
		int step = -100;
		m_optionFemale = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, posBase.x, posBase.y + 0 * step, "CHARACTER_GENDER", 250, 480);
		m_optionColorSkin = new CGuiOptionColorPick(this, m_guiRoot, EAnchor.Center, posBase.x, posBase.y + 1 * step, "CHARACTER_SKIN_COLOR", 250, 480, true);
		m_optionHairStyle = new CGuiOptionButton(this, m_guiRoot, EAnchor.Center, posBase.x, posBase.y + 2 * step, "CHARACTER_HAIR_STYLE", 250, 480);
		m_optionColorHair = new CGuiOptionColorPick(this, m_guiRoot, EAnchor.Center, posBase.x, posBase.y + 3 * step, "CHARACTER_HAIR_COLOR", 250, 480, false);
		m_optionColorHair.SetCursorPixelPos(10, 2);
		m_optionColorEyes = new CGuiOptionColorPick(this, m_guiRoot, EAnchor.Center, posBase.x, posBase.y + 4 * step, "CHARACTER_EYES_COLOR", 250, 480, false);
		m_optionColorEyes.SetCursorPixelPos(7, 0);

		m_timeNextAnimChange = 0;

		// Locked so it cannot be clicked; GetAngles still uses its rect as the point it measures
		// from.
		m_btBackPlayer.SetLocked(true);
	}
	protected override void OnActivate()
	{
		InitValues();
	}
	protected override void OnUpdate()
	{
		// Runs every update, setting the intro cinematic time to the current simulation time.
		GVars.m_cinematicIntroTime = GVars.SimuTime;// Abort intro

		CPlayer player = SNetwork.GetMyPlayer();

		// Change walk/stop regularly
		if (Time.time > m_timeNextAnimChange)
		{
			m_timeNextAnimChange = Time.time + UnityEngine.Random.Range(0.5f, 5);
			m_isRunning = !m_isRunning;
		}

		// Recomputed every update, so the pause follows changes in the player count.
		SMain.IsPaused = IsActive() && (!SNetwork.IsMulti() || SNetwork.GetNbPlayersConnected() <= 1);

		// Options
		if (m_optionFemale.Button.IsClicked())
		{
			// The gender is flipped first, and then the player unit's description is assigned
			// again.
			SNetwork.GetMyPlayer().m_skinIsFemale = !player.m_skinIsFemale;
			player.m_unitPlayer.UDesc = GUnits.player;
			Refresh();
		}
		if (m_optionHairStyle.Button.IsClicked())
		{
			// Cycles through hair styles 0 to 5, with 5 wrapping to 0; this is the same range that
			// SetAllRandom draws from.
			SNetwork.GetMyPlayer().m_skinHairStyle = (player.m_skinHairStyle + 1) % 6;
			Refresh();
		}
		// Skin uses only the red channel of the picked color, while hair and eyes keep the whole
		// color.
		player.m_skinColorSkin = m_optionColorSkin.ColorValue.r;
		player.m_skinColorHair = m_optionColorHair.ColorValue;
		player.m_skinColorEyes = m_optionColorEyes.ColorValue;

		// Buttons
		if (m_btRandom.IsClicked())
		{
			SetAllRandom();
		}

		if (m_btOK.IsClicked())
		{
			// Clients skip the autosave, but they still send their player info.
			if (!SNetwork.IsClient())
			{
				SGameStartEnd.SaveGame(SDataSave.SaveType.AutoSave);
			}

			SMessageSingleton<SMessagePlayerInfos>.Inst.Send(player);
			SMain.IsPaused = false;
			// The values are stored only on OK, so closing the screen any other way keeps the
			// previous saved values.
			SaveValues();
			Deactivate();
		}
	}

	private void InitValues()
	{	    
		// A negative saved hair style means there is no saved customization, so everything is
		// randomized instead.
		if (SDataOptions.CharacterHairStyle < 0)
		{
			SetAllRandom();
		}
		else
		{
            UnityEngine.Debug.Log(SDebug.Tabs +  "- Load character customization values...");
			SNetwork.GetMyPlayer().m_skinIsFemale = SDataOptions.CharacterFemale;
			SNetwork.GetMyPlayer().m_skinHairStyle = SDataOptions.CharacterHairStyle;
			m_optionColorSkin.SetCursorPos(SDataOptions.CharacterColorSkin.x, SDataOptions.CharacterColorSkin.y);
			m_optionColorHair.SetCursorPos(SDataOptions.CharacterColorHair.x, SDataOptions.CharacterColorHair.y);
			m_optionColorEyes.SetCursorPos(SDataOptions.CharacterColorEyes.x, SDataOptions.CharacterColorEyes.y);
			Refresh();
		}
	}
	private void SaveValues()
	{
         UnityEngine.Debug.Log(SDebug.Tabs + "- Save character customization values...");
		SDataOptions.CharacterFemale = SNetwork.GetMyPlayer().m_skinIsFemale;
		SDataOptions.CharacterHairStyle = SNetwork.GetMyPlayer().m_skinHairStyle;
		// Cursor positions are stored in the 0..1 form that InitValues later passes back to
		// SetCursorPos.
		SDataOptions.CharacterColorSkin = m_optionColorSkin.GetCursorPos01();
		SDataOptions.CharacterColorHair = m_optionColorHair.GetCursorPos01();
		SDataOptions.CharacterColorEyes = m_optionColorEyes.GetCursorPos01();
	}
	private void SetAllRandom()
	{

         UnityEngine.Debug.Log(SDebug.Tabs + "- Randomize character customization values...");
		SNetwork.GetMyPlayer().m_skinIsFemale = UnityEngine.Random.value < 0.5f;
		SNetwork.GetMyPlayer().m_skinHairStyle = UnityEngine.Random.Range(0, 6);
		m_optionColorSkin.SetCursorPos(UnityEngine.Random.value, UnityEngine.Random.value);
		m_optionColorHair.SetCursorPos(UnityEngine.Random.value, UnityEngine.Random.value);
		m_optionColorEyes.SetCursorPos(UnityEngine.Random.value, UnityEngine.Random.value);
		Refresh();
	}
	protected override void OnPostUpdate()
	{
		// The preview is skipped while there is no player unit. It is drawn at the UI camera
		// position offset by (4.2, 0.75), with animation time equal to real time × 10.
		CUnitPlayer unitPlayer = G.m_player;
		if (unitPlayer != null)
		{
			SSingleton<SDrawWorld>.Inst.DrawSpecificPlayer(unitPlayer, (Vector2)G.m_cameraUI.transform.position + new Vector2(4.2f, 0.75f), m_isRunning ? unitPlayer.UDesc.m_anims.m_run : unitPlayer.UDesc.m_anims.m_stand, Time.realtimeSinceStartup * 10, true);
		}
	}
	protected void Refresh()
	{
		// Gender shows as a localized label, and hair style shows as "#" plus its index (for
		// example "#3").
		m_optionFemale.Button.SetText(SLoc.GetText(SNetwork.GetMyPlayer().m_skinIsFemale ? "CHARACTER_GENDER_F" : "CHARACTER_GENDER_M"), true);
		m_optionHairStyle.Button.SetText("#" + SNetwork.GetMyPlayer().m_skinHairStyle, true);
	}


}
