using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Play as the player does it from the Launcher, by the stand-in player's input: a new Solo game
/// through the difficulty and Character screens, walking, jumping and flying, the pause and the
/// minimap, and Home's Quit.
/// </summary>
public class PlayTests
{
	/// <summary>Holds a binding's first key until the condition holds, then releases it.</summary>
	static void Hold(SInputs.KeyBinding binding, Func<bool> condition)
	{
		TestGame.Input("down " + binding.m_keyCodes[0]);
		TestGame.Until(condition);
		TestGame.Input("up " + binding.m_keyCodes[0]);
	}

	/// <summary>
	/// A Solo game in play with the intro over, the player standing on a flat rock floor in an
	/// open room 30 cells wide and 20 high without background, with nothing in the inventory.
	/// </summary>
	static CUnitPlayer InOpenRoom()
	{
		if (!SGame.Playing || G.m_player == null || !SSingletonScreen<SScreenHud>.Inst.IsActive(false) || Array.Exists(TestGame.Screens(), s => s.IsActive(false) && (s.m_isModal || s is SScreenCharacter)))
			TestGame.NewSoloGame();
		GVars.m_cinematicIntroTime = -1f;
		CUnitPlayer player = G.m_player;
		int2 cell = player.PosCell;
		for (int i = cell.x - 15; i <= cell.x + 15; i++)
			for (int j = cell.y - 1; j < cell.y + 20; j++)
			{
				SSingleton<SWorld>.Inst.SetContent(i, j, j < cell.y ? GItems.rock : null);
				SWorld.Grid[i, j].m_water = 0;
				SWorld.Grid[i, j].SetBgSurface(null);
			}
		player.Pos = new Vector2(cell.x + 0.5f, cell.y);
		SNetwork.GetMyPlayer().m_inventory.CleanAll();
		TestGame.Frames(5);
		return player;
	}

	[Fact]
	public void NewGame_TakesTheChosenDifficultyAndEvents_AndTheCharacterScreensChoices()
	{
		SScreenHome home = TestGame.ToHome();
		SScreenChooseDifficulty difficulty = SSingletonScreen<SScreenChooseDifficulty>.Inst;
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		bool events = SDataOptions.HazardousEvents.Value;
		TestGame.Click(home.m_btNew);
		TestGame.Until(() => difficulty.IsActive(true));
		TestGame.Click(difficulty.m_btHard);
		TestGame.Click(TestGame.GetField<CGuiOptionButton>(difficulty, "m_btEvents").Button);
		Assert.Equal(!events, SDataOptions.HazardousEvents.Value);
		TestGame.Click(difficulty.m_btStart);
		TestGame.Until(() => character.IsActive(true), 60);
		Assert.Equal("Solo", SOutgame.Mode.m_name);
		Assert.Equal(2, SOutgame.Params.m_difficulty);
		Assert.Equal(!events, SOutgame.Params.m_eventsActive);
		Assert.Equal(new int2(1024, 1024), SWorld.Gs);
		Assert.True(SMain.IsPaused);

		CPlayer me = SNetwork.GetMyPlayer();
		bool female = me.m_skinIsFemale;
		int hair = me.m_skinHairStyle;
		TestGame.Click(TestGame.GetField<CGuiOptionButton>(character, "m_optionFemale").Button);
		TestGame.Click(TestGame.GetField<CGuiOptionButton>(character, "m_optionHairStyle").Button);
		Assert.Equal(!female, me.m_skinIsFemale);
		Assert.Equal((hair + 1) % 6, me.m_skinHairStyle);
		// A press on the eyes' palette (the control's right 480 units) picks the colour under the
		// mouse: the top right of its first square is pure red.
		Rect palette = TestGame.GetField<CGuiOptionColorPick>(character, "m_optionColorEyes").GetRect();
		UnityEngine.Input.MouseMove((palette.xMax - 478 + 476 * 3.5f / 48) * SOutgame.GuiToScreen, (palette.yMax - 4) * SOutgame.GuiToScreen);
		TestGame.Input("mousedown 0");
		TestGame.Input("mouseup 0");
		Assert.Equal((Color32)Color.red, me.m_skinColorEyes);
		TestGame.Click(character.m_btRandom);
		int hairRandom = me.m_skinHairStyle;

		TestGame.Click(character.m_btOK);
		// Fading out, it still pins the intro's start (TestGame.NewSoloGame).
		TestGame.Until(() => !character.IsActive(false) && character.GetAlpha() == 0);
		Assert.True(SGame.Playing);
		Assert.False(SMain.IsPaused);
		Assert.True(SSingletonScreen<SScreenHud>.Inst.IsActive(false));
		Assert.False(home.IsActive(false));
		Assert.Equal(hairRandom, SDataOptions.CharacterHairStyle);
		Assert.Equal(me.m_skinIsFemale, SDataOptions.CharacterFemale);
		SDataOptions.HazardousEvents.Value = events;
	}

	[Fact]
	public void ThePlayerWalksWithTheLeftAndRightKeys_JumpsWithUp_AndFliesHigherWithAJetpack()
	{
		CUnitPlayer player = InOpenRoom();
		Vector2 start = player.Pos;
		Hold(SInputs.right, () => player.Pos.x > start.x + 2);
		Assert.Equal(start.y, player.Pos.y, 1);
		Vector2 right = player.Pos;
		Hold(SInputs.left, () => player.Pos.x < right.x - 2);

		// A jump rises and lands back on the floor.
		float floor = player.Pos.y, top = floor;
		Hold(SInputs.up, () => (top = Mathf.Max(top, player.Pos.y)) > player.Pos.y + 0.5f);
		TestGame.Until(() => player.Pos.y < floor + 0.1f);
		TestGame.Frames(5);
		Assert.True(top > floor + 1);
		Assert.Equal(floor, player.Pos.y, 1);

		// With a jetpack on, holding Up keeps rising above a jump's height.
		SNetwork.GetMyPlayer().m_inventory.AddToInventory(GItems.ultimateJetpack, 1, false, true);
		GItems.ultimateJetpack.GetVars(SNetwork.GetMyPlayer()).IsPassiveItemOn = true;
		Hold(SInputs.up, () => player.Pos.y > top + 2);
		SNetwork.GetMyPlayer().m_inventory.CleanAll();
	}

	[Fact]
	public void EscapeClosesTheInventoryFirst_ThenOpensThePause_WhichStopsTheGameUntilEscapeAgain_TheMinimapShowsWithAMinimapper()
	{
		CUnitPlayer player = InOpenRoom();
		SScreenPause pause = SSingletonScreen<SScreenPause>.Inst;
		SScreenInventory inventory = SSingletonScreen<SScreenInventory>.Inst;
		TestGame.Input("down " + SInputs.inventory.m_keyCodes[0], "up " + SInputs.inventory.m_keyCodes[0]);
		Assert.True(inventory.IsOpen());
		TestGame.Input("down Escape", "up Escape");
		Assert.False(inventory.IsOpen());
		TestGame.Frames(2);
		Assert.False(pause.IsActive(false));
		TestGame.Input("down Escape", "up Escape");
		TestGame.Until(() => pause.IsActive(true));
		Assert.True(SMain.IsPaused);
		double time = GVars.m_simuTimeD;
		Vector2 pos = player.Pos;
		TestGame.Input("down " + SInputs.right.m_keyCodes[0]);
		TestGame.Frames(10);
		TestGame.Input("up " + SInputs.right.m_keyCodes[0]);
		Assert.Equal(time, GVars.m_simuTimeD);
		Assert.Equal(pos, player.Pos);
		TestGame.Input("down Escape", "up Escape");
		TestGame.Until(() => !pause.IsActive(false));
		Assert.False(SMain.IsPaused);
		TestGame.Frames(10);
		Assert.True(GVars.m_simuTimeD > time);

		// The cells around the player are mapped; the minimap and its zoom button show with a
		// minimapper, whose zoom doubles the view.
		int2 cell = player.PosCell;
		Assert.True(SWorld.Grid[cell.x, cell.y + 2].HasFlag(CCell.Flag_IsMapped));
		SScreenHud hud = SSingletonScreen<SScreenHud>.Inst;
		Assert.False(hud.m_btMinimapZoom.IsVisible());
		SNetwork.GetMyPlayer().m_inventory.AddToInventory(GItems.minimapper, 1, false, true);
		TestGame.Frames(2);
		Assert.True(hud.m_btMinimapZoom.IsVisible());
		bool zoomed = SDataOptions.MinimapZoomed.Value;
		TestGame.Click(hud.m_btMinimapZoom);
		Assert.Equal(!zoomed, SDataOptions.MinimapZoomed.Value);
		Assert.Equal(zoomed ? 640 : 1280, SSingleton<SMinimap>.Inst.MinimapRenderTx.width);
		TestGame.Click(hud.m_btMinimapZoom);
		Assert.Equal(zoomed, SDataOptions.MinimapZoomed.Value);
		SNetwork.GetMyPlayer().m_inventory.CleanAll();
	}

	[Fact]
	public void HomeQuit_QuitsTheProgram()
	{
		SScreenHome home = TestGame.ToHome();
		TestGame.Click(home.m_btQuit);
		Assert.True(Engine.s_quitRequested);
		Assert.Equal(624, Screen.width);
		// The program goes on for the other tests, at the display size Launcher Play sets.
		Engine.s_quitRequested = false;
		TestGame.Call(SSingletonScreen<SScreenOptions>.Inst, "SetDisplayParams");
		TestGame.Frames(2);
	}
}
