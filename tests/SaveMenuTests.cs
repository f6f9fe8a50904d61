using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Saves and loads, the options, the controls, help and credits, creative mode and the rocket's
/// end, as a player runs them from the screens and keys of a Solo game.
/// </summary>
public class SaveMenuTests
{
	static void Key(string key)
	{
		TestGame.Input("down " + key, "up " + key);
	}

	/// <summary>
	/// A Solo game in play with its intro over, so that saving is allowed and the player has
	/// control: the one running if it is a plain one, else a new one.
	/// </summary>
	static CUnitPlayer Play()
	{
		if (!SGame.Playing || SOutgame.Mode.m_name != "Solo" || SOutgame.Params.m_startCheated || GVars.m_postGame || SGame.IsRocketPrepOrLaunch()
			|| SMain.IsPaused || G.m_player == null || !G.m_player.IsAlive() || Array.Exists(TestGame.Screens(), s => s.m_isModal && s.IsActive(false)))
			TestGame.NewSoloGame();
		GVars.m_cinematicIntroTime = -1f;
		TestGame.Frames(2);
		return G.m_player;
	}

	static string SaveFile(string name) => Path.Combine(SOutgame.GetSaveFolder(), name + ".save");

	static void UntilLoaded()
	{
		TestGame.Until(() => SSingletonScreen<SScreenLoading>.Inst.IsActive(false));
		TestGame.Until(() => SGame.Playing && !SSingletonScreen<SScreenLoading>.Inst.IsActive(false), 60);
		TestGame.Until(() => SSingletonScreen<SScreenHud>.Inst.IsActive(true) && !SSingletonScreen<SScreenHud>.Inst.IsInputLocked());
	}

	/// <summary>
	/// Moves the mouse over a cell of the world, through the world camera.
	/// </summary>
	static void MouseToCell(int2 cell)
	{
		Vector3 cam = G.m_cameraWorld.transform.position;
		float pixelsPerCell = Screen.height / (2f * G.m_cameraWorld.orthographicSize);
		UnityEngine.Input.MouseMove(Screen.width / 2f + (cell.x + 0.5f - cam.x) * pixelsPerCell, Screen.height / 2f + (cell.y + 0.5f - cam.y) * pixelsPerCell);
		TestGame.Frames(3);
	}

	[Fact]
	public void QuickSaveF5_ThenQuickLoadF8_BringsBackTheSavedWorldAndPlayer()
	{
		CUnitPlayer player = Play();
		Vector2 pos = player.Pos;
		int2 ground = player.PosCell - new int2(0, 1);
		CItemCell content = SWorld.Grid[ground.x, ground.y].GetContent();
		Assert.NotNull(content);
		DateTime before = DateTime.Now.AddSeconds(-1);

		Key("F5");
		FileInfo[] quick = new DirectoryInfo(SOutgame.GetSaveFolder()).GetFiles("QuickSave?.save");
		Assert.Contains(quick, f => f.LastWriteTime >= before);
		Assert.False(SMain.IsPaused);

		// Dig the ground, fly off and let an hour go by; F8 loads the newest file, the quick save.
		SSingleton<SWorld>.Inst.SetContent(ground, null);
		player.Pos = pos + new Vector2(20, 10);
		GVars.m_clock += 0.1f;
		float clock = GVars.m_clock;
		Key("F8");
		UntilLoaded();
		Assert.NotSame(player, G.m_player);
		// Where it was saved, give or take what a puddle's flow pushes it by.
		Assert.InRange((G.m_player.Pos - pos).magnitude, 0f, 0.5f);
		Assert.Same(content, SWorld.Grid[ground.x, ground.y].GetContent());
		Assert.InRange(GVars.m_clock, clock - 0.11f, clock - 0.09f);
	}

	[Fact]
	public void NamedSaveFromPause_LoadFromHome_AndDelete()
	{
		CUnitPlayer player = Play();
		SScreenPause pause = SSingletonScreen<SScreenPause>.Inst;
		SScreenSave save = SSingletonScreen<SScreenSave>.Inst;
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		string name = "Named " + Environment.TickCount;
		File.Delete(SaveFile(name));
		Vector2 pos = player.Pos;

		Key("Escape");
		TestGame.Until(() => pause.IsActive(true));
		Assert.True(SMain.IsPaused);
		TestGame.Click(pause.m_btSave);
		TestGame.Until(() => save.IsActive(true));
		// A name a file cannot have is refused with a message; then the player's name is taken.
		CGuiButton[] rows = TestGame.GetField<CGuiButton[]>(save, "m_btFiles");
		foreach (string typed in new[] { "a/b", name })
		{
			TestGame.Click(rows[rows.Length - 1]);
			TestGame.Until(() => popup.IsActive(true));
			TestGame.Click(popup.m_inputText);
			TestGame.Input("text " + typed);
			TestGame.Click(popup.m_btPopinYes);
			if (typed != name)
			{
				TestGame.Until(() => popup.IsActive(true) && popup.m_btPopinOk.IsVisible());
				TestGame.Click(popup.m_btPopinOk);
			}
		}
		Assert.False(popup.IsActive(false));
		Assert.True(File.Exists(SaveFile(name)));
		TestGame.Until(() => !save.IsActive(false) && !pause.IsActive(false));
		Assert.False(SMain.IsPaused);

		// Back at Home, Load lists the saves; the chosen one is loaded.
		player.Pos = pos + new Vector2(-15, 8);
		SScreenHome home = TestGame.ToHome();
		TestGame.Click(home.m_btLoad);
		TestGame.Until(() => save.IsActive(true));
		FileInfo[] files = TestGame.GetField<FileInfo[]>(save, "m_files");
		int row = Array.FindIndex(files, f => f.Name == name + ".save");
		Assert.True(TestGame.GetField<bool>(save.m_btSave, "m_isLocked"));
		TestGame.Click(TestGame.GetField<CGuiButton[]>(save, "m_btFiles")[row]);
		TestGame.Click(save.m_btSave);
		UntilLoaded();
		Assert.InRange((G.m_player.Pos - pos).magnitude, 0f, 0.5f);
		Assert.False(save.IsActive(false));

		// Pause Load, the file, Delete and Yes remove it from the disk and the list.
		File.WriteAllBytes(SaveFile("Broken"), new byte[] { 1, 2, 3 });
		Key("Escape");
		TestGame.Until(() => pause.IsActive(true));
		TestGame.Click(pause.m_btLoad);
		TestGame.Until(() => save.IsActive(true));
		TestGame.Click(TestGame.GetField<CGuiButton[]>(save, "m_btFiles")[row]);
		TestGame.Click(save.m_btDelete);
		TestGame.Until(() => popup.IsActive(true));
		TestGame.Click(popup.m_btPopinYes);
		Assert.False(File.Exists(SaveFile(name)));
		files = TestGame.GetField<FileInfo[]>(save, "m_files");
		Assert.DoesNotContain(files, f => f.Name == name + ".save");

		// A file that does not decompress: the game is left, an error is shown, then Home.
		TestGame.Click(TestGame.GetField<CGuiButton[]>(save, "m_btFiles")[Array.FindIndex(files, f => f.Name == "Broken.save")]);
		TestGame.Click(save.m_btSave);
		TestGame.Until(() => popup.IsActive(true), 30);
		File.Delete(SaveFile("Broken"));
		Assert.Equal(SLoc.GetText("LOADING_ERROR_preV0.3"), popup.m_textPopin.m_str.ToString().Replace("\n", " "));
		Assert.False(SGame.Playing);
		TestGame.Click(popup.m_btPopinOk);
		// Home is behind the load and pause screens, which Escape closes.
		Assert.True(SSingletonScreen<SScreenHome>.Inst.IsActive(false));
		Key("Escape");
		TestGame.Until(() => !save.IsActive(false) && pause.IsActive(true));
		Key("Escape");
		TestGame.Until(() => SSingletonScreen<SScreenHome>.Inst.IsActive(true) && !pause.IsActive(false));
		Assert.False(SMain.IsPaused);
	}

	[Fact]
	public void ControlsAndOptions_AreStoredAndApplied_AlsoAfterARestart()
	{
		SScreenHome home = TestGame.ToHome();
		SScreenOptions options = SSingletonScreen<SScreenOptions>.Inst;
		SScreenControls controls = SSingletonScreen<SScreenControls>.Inst;
		SScreenHelp help = SSingletonScreen<SScreenHelp>.Inst;
		int helpIndex = SInputs.m_inputs.IndexOf(SInputs.help);
		int width = Screen.width, height = Screen.height;
		try
		{
			TestGame.Click(home.m_btOptions);
			TestGame.Until(() => options.IsActive(true));
			TestGame.Click(options.m_guiControls.m_bt);
			TestGame.Until(() => controls.IsActive(true));
			// Help's first key slot, then the key released: F6 takes F1's place.
			object[] guiInputs = TestGame.GetField<object[]>(controls, "m_guiInputs");
			TestGame.Click(TestGame.GetField<CGuiButton[]>(guiInputs[helpIndex], "m_bts")[0]);
			Assert.True(controls.IsWaitingForInput());
			Key("F6");
			Assert.False(controls.IsWaitingForInput());
			TestGame.Click(controls.m_btOk);
			TestGame.Until(() => !controls.IsActive(false));

			// Music volume at a quarter, and the second smallest resolution.
			Rect slider = options.m_guiMusicVolume.m_slider.GetRect();
			UnityEngine.Input.MouseMove((slider.x + slider.width / 4) * SOutgame.GuiToScreen, slider.center.y * SOutgame.GuiToScreen);
			TestGame.Frames(3);
			TestGame.Input("mousedown 0", "wait 2", "mouseup 0");
			CGuiDropDownList resolutions = options.m_guiResolution.m_dropDown;
			TestGame.Click(resolutions);
			Rect box = resolutions.GetRect();
			int rowFromTop = resolutions.m_texts.IndexOf("1024x768");
			UnityEngine.Input.MouseMove(box.center.x * SOutgame.GuiToScreen, (box.y - (rowFromTop + 0.5f) * resolutions.m_textListSize) * SOutgame.GuiToScreen);
			TestGame.Frames(3);
			TestGame.Input("mousedown 0", "wait 2", "mouseup 0");
			TestGame.Click(options.m_btOk);
			TestGame.Until(() => !options.IsActive(false));
			Assert.Equal(0.25f, SDataOptions.MusicVolume.Value);
			Assert.InRange(SAudio.GetMusicAudioSource().volume, 0.01f, 0.25f);
			Assert.Equal(new Vector2(1024, 768), new Vector2(Screen.width, Screen.height));

			// At Home, F1 no longer opens Help; F6 does.
			Key("F1");
			Assert.False(help.IsActive(false));
			Key("F6");
			Assert.True(help.IsActive(false));
			Key("Escape");
			TestGame.Until(() => !help.IsActive(false));

			// A restart: the preferences file read again, the keys and display set from it as the
			// program's start sets them.
			TestGame.Frames(1);
			PlayerPrefs.Reload();
			SInputs.help.m_keyCodes[0] = KeyCode.F1;
			Screen.SetResolution(width, height, false);
			TestGame.Call(SSingleton<SInputs>.Inst, "OnInit");
			TestGame.Call(options, "SetDisplayParams");
			Assert.Equal(KeyCode.F6, SInputs.help.m_keyCodes[0]);
			Assert.Equal(1024, Screen.width);
			Assert.Equal(0.25f, SDataOptions.MusicVolume.Value);
		}
		finally
		{
			foreach (string step in new[] { "SetDefaultInputs", "SaveInputs" })
				typeof(SInputs).GetMethod(step, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			SDataOptions.MusicVolume.Value = SDataOptions.MusicVolume.m_defaultValue;
			SDataOptions.ResX.Value = width;
			SDataOptions.ResY.Value = height;
			TestGame.Call(options, "SetDisplayParams");
			TestGame.Frames(1);
		}
	}

	[Fact]
	public void Help_PagesThroughAndCloses_CreditsScrollToTheirEnd()
	{
		SScreenHome home = TestGame.ToHome();
		SScreenHelp help = SSingletonScreen<SScreenHelp>.Inst;
		SScreenCredits credits = SSingletonScreen<SScreenCredits>.Inst;
		int nbPages = help.m_pages.Length;
		TestGame.Click(home.m_btHelp);
		TestGame.Until(() => help.IsActive(true));
		Assert.Equal(0, TestGame.GetField<int>(help, "m_page"));
		Assert.True(TestGame.GetField<bool>(help.m_btPrev, "m_isLocked"));
		TestGame.Click(help.m_btNext);
		Assert.Equal(1, TestGame.GetField<int>(help, "m_page"));
		TestGame.Click(help.m_btPrev);
		Assert.Equal(0, TestGame.GetField<int>(help, "m_page"));
		TestGame.Click(TestGame.GetField<CGuiButton[]>(help, "m_btPages")[nbPages - 1]);
		Assert.Equal(nbPages - 1, TestGame.GetField<int>(help, "m_page"));
		// Next on the last page closes; F1 opens Help again at its first page.
		TestGame.Click(help.m_btNext);
		TestGame.Until(() => !help.IsActive(false));
		Key("F1");
		TestGame.Until(() => help.IsActive(true));
		Assert.Equal(0, TestGame.GetField<int>(help, "m_page"));

		TestGame.Click(help.m_btCredits);
		TestGame.Until(() => credits.IsActive(true));
		int y = credits.m_txtCredits.m_y;
		TestGame.Frames(20);
		Assert.True(credits.m_txtCredits.m_y > y);
		// Some forty seconds later the text has gone by and the credits close.
		credits.m_timeStart -= 40f;
		TestGame.Until(() => !credits.IsActive(false));
		// Escape closes the credits, and Help beneath them with a second Escape.
		TestGame.Click(help.m_btCredits);
		TestGame.Until(() => credits.IsActive(true));
		Key("Escape");
		TestGame.Until(() => !credits.IsActive(false));
		Assert.True(help.IsActive(true));
		Key("Escape");
		TestGame.Until(() => !help.IsActive(false));
		Assert.True(home.IsActive(true));
	}

	[Fact]
	public void CreativeStart_GivesTheUltimateGear_AndTheBrushPaintsMinerals()
	{
		SScreenHome home = TestGame.ToHome();
		SScreenChooseDifficulty difficulty = SSingletonScreen<SScreenChooseDifficulty>.Inst;
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		SScreenInventory inventory = SSingletonScreen<SScreenInventory>.Inst;
		SDataOptions.GameFinished = false;
		SDataOptions.CheatedPlayed = false;
		TestGame.Click(home.m_btNew);
		TestGame.Until(() => difficulty.IsActive(true));
		TestGame.Click(difficulty.m_btEasy);
		// The first creative start asks to confirm.
		TestGame.Click(TestGame.GetField<CGuiOptionButton>(difficulty, "m_btCheated").Button);
		TestGame.Until(() => popup.IsActive(true));
		TestGame.Click(popup.m_btPopinYes);
		TestGame.Click(difficulty.m_btStart);
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		TestGame.Until(() => character.IsActive(true), 60);
		TestGame.Click(character.m_btOK);
		// The intro runs once the screen has faded out: it is cut.
		TestGame.Until(() => SGame.Playing && character.GetAlpha() == 0);
		GVars.m_cinematicIntroTime = -1f;
		Assert.True(SOutgame.Params.m_startCheated);
		Assert.True(SDataOptions.CheatedPlayed);
		Assert.True(GVars.m_achievementsLocked);
		CInventory items = SNetwork.GetMyPlayer().m_inventory;
		Assert.True(items.IsInInventory(GItems.ultimateBrush) && items.GetStack(GItems.wallUltimate).m_nb == 1000);

		// The brush selected from the bar shows the minerals; a mineral picked and a click in the
		// world paints it there.
		int slot = Array.IndexOf(items.BarItems, items.GetStack(GItems.ultimateBrush));
		Key(slot == 9 ? "Alpha0" : "Alpha" + (slot + 1));
		Assert.Same(GItems.ultimateBrush, items.GetItemSelected());
		TestGame.Frames(2);
		var minerals = TestGame.GetField<System.Collections.Generic.List<CGuiItem>>(inventory, "m_guiBarCreativeMins");
		int iron = TestGame.GetField<System.Collections.Generic.List<CItem_Mineral>>(inventory, "m_barCreativeMins").IndexOf((CItem_Mineral)GItems.iron) + 1;
		TestGame.Click(minerals[iron]);
		int2 cell = G.m_player.PosCell + new int2(3, 3);
		MouseToCell(cell);
		TestGame.Input("mousedown 0", "wait 2", "mouseup 0");
		Assert.Same(GItems.iron, SWorld.Grid[cell.x, cell.y].GetContent());
		SDataOptions.CheatedPlayed = false;
	}

	[Fact]
	public void RocketUsedWithE_LiftsOff_AndEndsInTheCreditsAndThePostGame()
	{
		CUnitPlayer player = Play();
		SScreenCredits credits = SSingletonScreen<SScreenCredits>.Inst;
		SOutgame.Params.m_rocketPreparationDuration = 1f;
		// A finished rocket beside the player: engine, five tanks and the top at head height.
		int2 top = player.PosCell + new int2(2, 1);
		for (int i = 0; i < 7; i++)
			SSingleton<SWorld>.Inst.SetContent(top - new int2(0, i), i == 0 ? GItems.rocketTop : i == 6 ? GItems.rocketEngine : (CItemCell)GItems.rocketTank);
		MouseToCell(top);
		Assert.Same(GItems.rocketTop, SItems.ActivableItem);
		try
		{
			Key("E");
			Assert.True(GItems.rocketTop.GetVars(SNetwork.GetMyPlayer()).IsInRocketTop);
			TestGame.Until(() => GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff, 10);
			Assert.Null(SWorld.Grid[top.x, top.y].GetContent());
			Assert.True(SGame.CinematicNoUINorSave);
			// The ten seconds of the liftoff gone by, the end: credits with the tally, post-game.
			GVars.m_cinematicRocketStepStartTime -= 10f;
			TestGame.Until(() => credits.IsActive(true));
			Assert.Equal(GVars.RocketStep._Inactive, GVars.m_cinematicRocketStep);
			Assert.True(GVars.m_postGame && SDataOptions.GameFinished);
			Assert.True(credits.m_nbLinesAdd >= 9);
			Assert.True(G.m_player.IsAlive() && SNetwork.GetMyPlayer().m_inventory.IsInInventory(GItems.miniaturizorUltimate));
			credits.m_timeStart -= 40f;
			TestGame.Until(() => !credits.IsActive(false));
			Assert.True(SSingleton<SGame>.Inst.CheckSave());
		}
		finally
		{
			SDataOptions.GameFinished = false;
		}
	}
}
