using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The custom modes as Home's Custom button starts them, the user's params files as a start of the
/// program reads them, the stats and achievements sent to the Steam stand-in, and the debug
/// readout and its cheats in a player's build.
/// </summary>
public class ModesTests
{
	static SScreenHome Home => SSingletonScreen<SScreenHome>.Inst;

	/// <summary>Back at Home with no game and no menu over it, as a player who quit to the menu.</summary>
	static void ToHome()
	{
		TestGame.ToHome();
		foreach (SScreen s in new SScreen[] { SSingletonScreen<SScreenLobbies>.Inst, SSingletonScreen<SScreenChooseMultiOptions>.Inst })
			s.Deactivate(false);
		TestGame.Until(() => SSingletonScreen<SScreenLobbies>.Inst.GetAlpha() == 0 && SSingletonScreen<SScreenChooseMultiOptions>.Inst.GetAlpha() == 0);
	}

	/// <summary>A new Solo game in play, with achievements open (no events) and the intro over.</summary>
	static void SoloGame()
	{
		SDataOptions.HazardousEvents.Value = false;
		TestGame.NewSoloGame();
		Assert.False(GVars.m_achievementsLocked);
		SOutgame.Params.m_speedSimu = 8f;
		TestGame.Until(() => !SGame.CinematicNoUINorSave);
		SOutgame.Params.m_speedSimu = 1f;
	}

	/// <summary>Moves the mouse over a point of the world, through the world camera.</summary>
	static void MouseAt(Vector2 world)
	{
		Camera cam = G.m_cameraWorld;
		Vector2 p = new Vector2(Screen.width, Screen.height) / 2f + (world - (Vector2)cam.transform.position) * (Screen.height / (2f * cam.orthographicSize));
		UnityEngine.Input.MouseMove(p.x, p.y);
	}

	static void Press(string key) => TestGame.Input("down " + key, "up " + key);

	/// <summary>Opens a dropdown with a click, then releases the mouse over its row i.</summary>
	static void Pick(CGuiDropDownList list, int i)
	{
		TestGame.Click(list);
		Rect r = list.GetRect();
		Vector2 p = new Vector2(r.center.x, r.y - (i + 0.5f) * list.m_textListSize) * SOutgame.GuiToScreen;
		UnityEngine.Input.MouseMove(p.x, p.y);
		TestGame.Frames(2);
		UnityEngine.Input.MouseButton(0, true);
		TestGame.Frames(1);
		UnityEngine.Input.MouseButton(0, false);
		TestGame.Frames(2);
	}

	static CGuiDropDownList ModeList(SScreenChooseMultiOptions options) =>
		((CGuiOptionDropDown)typeof(SScreenChooseMultiOptions).GetField("m_guiMode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(options)).DropDown;

	/// <summary>From Home, the lobbies that its Custom button opens.</summary>
	static SScreenLobbies CustomLobbies()
	{
		ToHome();
		TestGame.Click(Home.m_btCustom);
		TestGame.Until(() => SSingletonScreen<SScreenLobbies>.Inst.IsActive(true));
		return SSingletonScreen<SScreenLobbies>.Inst;
	}

	static int Monsters() => SUnits.Units.Count(u => u is CUnitMonster && !(u is CUnitBoss) && u.IsAlive());

	[Fact]
	public void HomeCustom_Lobbies_New_StartsTheChosenCustomModesWorldAndLobby_DefenseWavesComeAtNight()
	{
		SScreenLobbies lobbies = CustomLobbies();
		SScreenChooseMultiOptions options = SSingletonScreen<SScreenChooseMultiOptions>.Inst;
		Assert.Equal(SOutgame.ModNamesCustom[0], SOutgame.Mode.m_name);
		TestGame.Click(lobbies.m_btNew);
		TestGame.Until(() => options.IsActive(true));
		Pick(ModeList(options), SOutgame.ModNamesCustom.IndexOf("Defense"));
		Assert.Equal("Defense", SOutgame.Mode.m_name);
		TestGame.Click(options.m_btStart);
		TestGame.Until(() => SGame.Playing && SNetworkLobbies.CurrentLobby != null, 60);
		Assert.IsType<CModeDefense>(SOutgame.Mode);
		Assert.Equal("Defense", SteamMatchmaking.GetLobbyData(new CSteamID(SNetworkLobbies.CurrentLobby.m_lobbyId), "Mode"));
		Assert.False(lobbies.IsActive(false) || options.IsActive(false) || Home.IsActive(false));
		int2 cell = G.m_player.PosCell;
		Assert.True(G.m_player.IsAlive() && SWorld.Grid[cell.x, cell.y].IsPassable());
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		TestGame.Until(() => character.IsActive(true));
		TestGame.Click(character.m_btOK);
		Assert.False(SMain.IsPaused);

		// Defense: no monster comes by day; at night the species unlocked so far come in waves.
		SOutgame.Params.m_speedSimu = 8f;
		int before = Monsters();
		TestGame.Frames(100);
		Assert.False(SGame.IsNight());
		Assert.Equal(before, Monsters());
		GVars.m_clock = 0.95f;
		TestGame.Until(() => Monsters() > before);

		Assert.All(SUnits.Units.OfType<CUnitMonster>().Where(u => !(u is CUnitBoss) && u.IsAlive()), u => Assert.True(u.IsNightSpawn() && SUnits.IsSpeciesKilled(u.UDesc)));
		ToHome();
	}

	[Fact]
	public void HomeCustom_Lobbies_Load_ASelectedSaveIsDroppedWhenTheModeListChanges()
	{
		SScreenLobbies lobbies = CustomLobbies();
		SScreenSave save = SSingletonScreen<SScreenSave>.Inst;
		// More saves in the first custom mode than in the second, so its last row is past the
		// second's list.
		string[] folders = Array.ConvertAll(SOutgame.ModNamesCustom.GetRange(0, 2).ToArray(), m => Path.Combine(Path.GetDirectoryName(SOutgame.GetSaveFolder()), m));
		int fewer = Directory.CreateDirectory(folders[1]).GetFiles("*.save").Length;
		for (int i = 0; i <= fewer; i++)
			File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(folders[0]).FullName, "Listed" + i + ".save"), new byte[] { 1 });
		SDataOptions.LastCustomMode = SOutgame.ModNamesCustom[0];
		TestGame.Click(lobbies.m_btLoad);
		TestGame.Until(() => save.IsActive(true));
		CGuiButton[] rows = TestGame.GetField<CGuiButton[]>(save, "m_btFiles");
		TestGame.Click(rows[rows.Length - 1]);
		Pick(TestGame.GetField<CGuiOptionDropDown>(save, "m_guiMode").DropDown, 1);
		Assert.Equal(SOutgame.ModNamesCustom[1], SOutgame.Mode.m_name);
		Assert.True(TestGame.GetField<bool>(save.m_btSave, "m_isLocked"));
		foreach (string file in Directory.GetFiles(folders[0], "Listed*.save"))
			File.Delete(file);
		ToHome();
	}

	[Fact]
	public void UserParamsFile_ChangesItsModeAtTheNextStart_AndTheDefaultsFileIsWrittenAtStart()
	{
		ToHome();
		SScreenLauncher launcher = SSingletonScreen<SScreenLauncher>.Inst;
		SScreenLobbies lobbies = SSingletonScreen<SScreenLobbies>.Inst;
		SScreenChooseMultiOptions options = SSingletonScreen<SScreenChooseMultiOptions>.Inst;
		// The user's file, in the documents folder of a home of the program's own.
		string home = Directory.CreateTempSubdirectory("modes-home-").FullName;
		string docs = Path.Combine(home, Path.GetRelativePath(Environment.GetEnvironmentVariable("HOME"), SOutgame.GetMyDocumentsFolder()), "Params", "UnderTheSea");
		Directory.CreateDirectory(docs);
		File.WriteAllText(Path.Combine(docs, "params.lua"), "params.m_nbPlayersMax = 3\n");
		DateTime started = DateTime.UtcNow.AddSeconds(-1);
		using (TestProcess game = new TestProcess(Path.Combine(home, "steam"), SNetwork.MySteamID, "Modes", 120, "HOME=" + home))
		{
			// The program is driven on the widgets of this process's game (the same scene).
			game.WaitFor("Custom params for mod UnderTheSea:");
			game.WaitFor("Init application complete");
			game.Input("wait 40");
			game.Click(launcher.m_btPlay);
			game.WaitFor("Set Display Params");
			game.WaitFor("Refresh screen size");
			game.Input("wait 40");
			game.Click(Home.m_btCustom);
			game.Input("wait 40");
			game.Click(lobbies.m_btNew);
			game.Input("wait 40");
			SOutgame.SetModeIFN(SOutgame.ModNamesCustom[0]);
			options.Activate();
			TestGame.Until(() => options.IsActive(true));
			CGuiDropDownList modes = ModeList(options);
			game.Click(modes);
			Rect box = game.GuiRect(modes);
			game.ClickAt(new Vector2(box.center.x, box.y - (SOutgame.ModNamesCustom.IndexOf("UnderTheSea") + 0.5f) * modes.m_textListSize));
			game.Input("wait 5");
			game.Click(options.m_btStart);
			ToHome();
			game.WaitFor("Start new game");
			game.WaitFor("Start game complete", 60);
			game.WaitFor("Create Lobby (max 3 players)");
			Assert.Contains("with mode 'UnderTheSea'", game.Output);
			Assert.Single(Regex.Matches(game.Output, "Custom params for mod"));
			// The defaults are written at each start, with the mod's values, not the user's.
			foreach (string mode in SOutgame.ModNames)
				Assert.True(File.GetLastWriteTimeUtc(Path.Combine(game.m_folder, "Assets", "StreamingAssets", "Params", mode, "defaults_params.lua")) > started);
			Assert.Contains("params.m_nbPlayersMax = 8", File.ReadAllText(Path.Combine(game.m_folder, "Assets", "StreamingAssets", "Params", "UnderTheSea", "defaults_params.lua")));
		}
		Directory.Delete(home, true);
	}

	[Fact]
	public void AnAchievementAndTheWeaponTimeReachTheUsersStatsFile_OnlyWhileAchievementsAreOpen()
	{
		SoloGame();
		CPlayer me = SNetwork.GetMyPlayer();
		me.m_inventory.AddToInventory(GItems.gunFlamethrower, 1, false, true);
		me.m_inventory.SetItemToBar(SItems.GetMyInventoryItems().Find(x => x.m_item == GItems.gunFlamethrower), 0);
		Press("Alpha1");
		Assert.Same(GItems.gunFlamethrower, me.m_inventory.GetItemSelected());
		string file = Path.Combine(Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR"), "stats", SNetwork.MySteamID.ToString());

		// The flames go through three hounds at once: a lucky shot, stored at once. The weapon's
		// time, sent by the quick save, is stored with it. A tunnel is dug in front of the player.
		int2 feet = G.m_player.PosCell;
		for (int i = 1; i < 8; i++)
			for (int j = 0; j < 3; j++)
				SSingleton<SWorld>.Inst.SetContent(feet.x + i, feet.y + j, null);
		Vector2 at = new Vector2(feet.x + 5.5f, feet.y + 0.5f);
		MouseAt(at);
		TestGame.Input("down Mouse0", "wait 20", "up Mouse0");
		Press("F5");
		Assert.DoesNotContain("ach11_luckyShot", File.Exists(file) ? File.ReadAllText(file) : "");
		CUnit[] hounds = Enumerable.Range(0, 3).Select(i => SUnits.SpawnUnit(GUnits.hound, at)).ToArray();
		UnityEngine.Input.Key(KeyCode.Mouse0, true);
		for (int i = 0; i < 200 && !(File.Exists(file) && File.ReadAllText(file).Contains("ach11_luckyShot=")); i++)
		{
			MouseAt(hounds.Aggregate(Vector2.zero, (p, u) => p + u.PosCenter) / 3f);
			TestGame.Frames(1);
		}
		UnityEngine.Input.Key(KeyCode.Mouse0, false);
		TestGame.Frames(1);
		string stats = File.ReadAllText(file);
		Assert.Matches("ach11_luckyShot=[3-9]", stats);
		Assert.InRange(Hours(stats, "stat_weaponTime_gunFlamethrower"), 1e-6, 0.01);

		// Locked achievements, the post-game, a dead player or a multiplayer mode send none.
		foreach (Action<bool> state in new Action<bool>[] { b => GVars.m_achievementsLocked = b, b => GVars.m_postGame = b, b => G.m_player.SetHp(b ? 0 : G.m_player.GetHpMax()), b => SOutgame.SetModeIFN(b ? "Multi" : "Solo") })
		{
			state(true);
			SSteamStats.SetStat("ach_test", 1, true);
			state(false);
			Assert.DoesNotContain("ach_test", File.ReadAllText(file));
		}
		SSteamStats.SetStat("ach_test", 1, true);
		Assert.Contains("ach_test=1", File.ReadAllText(file));
		// The time played, counted each frame of the game, is stored in hours when it is quit.
		ToHome();
		Assert.InRange(Hours(File.ReadAllText(file), "time_played_hours"), 1e-4, 0.1);
	}

	/// <summary>A stat of hours in the stats file (a few seconds write as 1E-05 hours).</summary>
	static double Hours(string stats, string name) =>
		double.Parse(Regex.Match(stats, name + "=(\\S+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

	[Fact]
	public void F4ShowsTheReadout_KeypadCheatsStayLockedForAPlayer_TheParamsDevModeOpensTheDevKeys()
	{
		// At the program's start, before any world: F4 on Home shows the readout with no error.
		// The language writes decimals with a comma: the version is read all the same.
		TestGame.Boot();
		string steam = Directory.CreateTempSubdirectory("debug-steam-").FullName;
		using (TestProcess game = new TestProcess(steam, 76561198000000041, "Debug", 60, "LC_ALL=fr_FR.UTF-8"))
		{
			Assert.Contains("Version = 1,1 ", game.WaitFor("- Application started"));
			game.WaitFor("Init application complete");
			game.Input("wait 40");
			game.Click(SSingletonScreen<SScreenLauncher>.Inst.m_btPlay);
			game.WaitFor("Refresh screen size");
			// A line the player cannot read marks, in its output, ten frames of the readout.
			game.Input("wait 40", "down F4", "up F4", "wait 10", "readout shown");
			game.WaitFor("cannot read the line 'readout shown'");
			Assert.DoesNotContain("Exception", game.Output);
		}
		Directory.Delete(steam, true);
		SoloGame();
		SScreenDebug debug = SSingletonScreen<SScreenDebug>.Inst;
		CPlayer me = SNetwork.GetMyPlayer();
		MouseAt(G.m_player.PosCenter + Vector2.up * 3f);
		Assert.False(debug.m_txtLive.IsVisible());
		Press("F4");
		Assert.True(debug.m_txtLive.IsVisible());
		Assert.StartsWith("Mode=Solo Host=- Cloud=", debug.m_txtLive.m_str.ToString());
		Assert.DoesNotContain("Cell:", debug.m_txtLive.m_str.ToString());
		// A creative start adds the cell under the mouse.
		SOutgame.Params.m_startCheated = true;
		TestGame.Frames(1);
		Assert.Contains("\nCell: Pos=" + SGame.MouseWorldPosInt.x + ":" + SGame.MouseWorldPosInt.y, debug.m_txtLive.m_str.ToString());
		SOutgame.Params.m_startCheated = false;

		// A player's F4 is only the readout: the keypad gives no items, spawns nothing, moves nobody.
		// With the world's pickups (the crash site's scrap) taken away, an item gained is a cheat's.
		SSingleton<SPickups>.Inst.CleanAll();
		int items = me.m_inventory.Items.Count;
		List<CUnit> units = new List<CUnit>(SUnits.Units);
		float x = G.m_player.Pos.x;
		Press("Keypad0");
		TestGame.Input("down LeftArrow", "down Keypad0", "up Keypad0", "up LeftArrow", "down Keypad6", "wait 10", "up Keypad6");
		Assert.False(G.m_debug);
		Assert.Equal(items, me.m_inventory.Items.Count);
		// Monsters come out of sight; a keypad one would come at the mouse, by the player.
		Assert.DoesNotContain(SUnits.Units, u => !units.Contains(u) && (u.PosCenter - G.m_player.PosCenter).magnitude < 5f);
		Assert.InRange(G.m_player.Pos.x, x - 0.5f, x + 0.5f);

		// The params' dev mode (a user param) opens the dev keys: keypad moves, clock keys.
		SOutgame.Params.m_devMode = true;
		float clock = GVars.m_clock;
		TestGame.Input("down Keypad6", "wait 10", "up Keypad6", "down PageUp", "up PageUp");
		Assert.True(G.m_player.Pos.x > x + 3f);
		Assert.True(GVars.m_clock >= clock + 0.1f);
		items = me.m_inventory.Items.Count;
		Press("Keypad0");
		Assert.Equal(items, me.m_inventory.Items.Count);
		SOutgame.Params.m_devMode = false;

		Press("F4");
		Assert.False(debug.m_txtLive.IsVisible());
		ToHome();
	}
}
