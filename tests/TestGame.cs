using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game in the test process as the player does: the scene loaded once, frames run, input
/// given as the stand-in player gives it. The game's statics live once a process, so every test
/// shares this one game.
/// </summary>
internal static class TestGame
{
	static bool s_booted;

	/// <summary>Loads the scene and runs frames until the game shows the Launcher.</summary>
	internal static void Boot()
	{
		if (s_booted) return;
		s_booted = true;
		// A home of its own (documents: saves, user params) and a Steam folder of its own.
		string home = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(home, "steam"));
		SceneLoader.Load(Path.Combine(AppContext.BaseDirectory, "Assets", "Scene.json"));
		Until(() => SSingletonScreen<SScreenLauncher>.Inst.IsActive(true));
	}

	/// <summary>Fades are timed by the wall clock, so frames run at about 200 a second.</summary>
	internal static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(5);
		}
	}

	internal static void Until(Func<bool> condition, double seconds = 20)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out waiting for the game.");
			Frames(1);
		}
	}

	/// <summary>Applies input lines as the player reads them from standard input, then runs one frame.</summary>
	internal static void Input(params string[] lines)
	{
		foreach (string line in lines) Frames(PlayerLoop.Apply(line));
		Frames(1);
	}

	internal static void MoveMouseTo(CGui gui)
	{
		Vector2 p = gui.GetRect().center * SOutgame.GuiToScreen;
		UnityEngine.Input.MouseMove(p.x, p.y);
	}

	/// <summary>
	/// Once the widget shows (the HUD hides during the intro), hovers it for three frames (focus
	/// comes a frame after it is asked), then clicks it.
	/// </summary>
	internal static void Click(CGui gui)
	{
		Until(gui.IsVisible);
		MoveMouseTo(gui);
		Frames(3);
		UnityEngine.Input.MouseButton(0, true);
		Frames(1);
		UnityEngine.Input.MouseButton(0, false);
		Frames(2);
	}

	/// <summary>
	/// From the Launcher, Home or a game, gets to a freshly generated Solo game in play as a player
	/// does: Home New, a level and Start, then the Character screen's OK. Returns when SGame.Playing,
	/// no modal screen is open and the Character screen has faded out (the intro runs from then).
	/// </summary>
	internal static void NewSoloGame()
	{
		SScreenHome home = ToHome();
		SScreenChooseDifficulty difficulty = SSingletonScreen<SScreenChooseDifficulty>.Inst;
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		Click(home.m_btNew);
		Until(() => difficulty.IsActive(true));
		Click(difficulty.m_btNormal);
		Click(difficulty.m_btStart);
		Until(() => character.IsActive(true), 60);
		Click(character.m_btOK);
		Until(() => SGame.Playing && character.GetAlpha() == 0 && Array.TrueForAll(Screens(), s => !s.m_isModal || !s.IsActive(false)));
	}

	/// <summary>
	/// From the Launcher, Home or a game, gets to Home as a player does: Pause Quit and its popup
	/// in a game, Launcher Play. Other modal screens and the menus over Home are closed first.
	/// </summary>
	internal static SScreenHome ToHome()
	{
		Boot();
		SScreenLauncher launcher = SSingletonScreen<SScreenLauncher>.Inst;
		SScreenHome home = SSingletonScreen<SScreenHome>.Inst;
		SScreenPause pause = SSingletonScreen<SScreenPause>.Inst;
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		// A start, load or save under way ends first; one that a failed test left hanging is closed.
		SScreenLoading loading = SSingletonScreen<SScreenLoading>.Inst;
		for (Stopwatch watch = Stopwatch.StartNew(); loading.IsActive(false) && watch.Elapsed.TotalSeconds < 30; )
			Frames(1);
		foreach (SScreen s in Screens())
			if ((s.m_isModal && s != pause || s is SScreenCharacter || s is SScreenChooseDifficulty || s is SScreenLobbies || s is SScreenChooseMultiOptions || s is SScreenLoading) && s.IsActive(false))
				s.Deactivate(false);
		if (!SGame.Playing && !launcher.IsActive(false) && !home.IsActive(false))
			home.Activate();
		if (SGame.Playing)
		{
			if (!pause.IsActive(false))
				pause.Activate();
			Until(() => pause.IsActive(true));
			Click(pause.m_btQuit);
			Until(() => popup.IsActive(true));
			Click(popup.m_btPopinOk.IsVisible() ? popup.m_btPopinOk : popup.m_btPopinYes);
		}
		Until(() => launcher.IsActive(true) || home.IsActive(true));
		if (launcher.IsActive(true))
			Click(launcher.m_btPlay);
		Until(() => home.IsActive(true));
		return home;
	}

	internal static SScreen[] Screens()
	{
		Transform root = GameObject.Find("_Screens").transform;
		SScreen[] screens = new SScreen[root.childCount];
		for (int i = 0; i < screens.Length; i++)
			screens[i] = root.GetChild(i).GetComponent<SScreen>();
		return screens;
	}

	/// <summary>
	/// A small world made the way a new game makes it (SWorldDll.ResetDll, then
	/// SWorld.GenerateEmptyWorld), with rock below the ground row; no pickups, no units, no other
	/// player. Returns the local player.
	/// </summary>
	internal static CPlayer SmallWorld(int ground)
	{
		Boot();
		GVars.m_simuTimeD = 100;
		GVars.m_worldTimeD = 100;
		SWorld.Gs = new int2(64, 64);
		Call(SSingleton<SWorldDll>.Inst, "ResetDll", SWorld.Gs);
		SSingleton<SWorld>.Inst.GenerateEmptyWorld();
		for (int i = 0; i < SWorld.Gs.x; i++)
			for (int j = 0; j < ground; j++)
				SSingleton<SWorld>.Inst.SetContent(i, j, GItems.rock);
		SSingleton<SPickups>.Inst.CleanAll();
		SSingleton<SUnits>.Inst.CleanAll();
		SNetwork.Players.RemoveAll(p => !p.IsMe());
		CPlayer me = SNetwork.GetMyPlayer();
		me.m_inventory.CleanAll();
		return me;
	}

	internal static T GetField<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	internal static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>Calls a game method that is internal to the game's assembly.</summary>
	internal static object Call(object target, string name, params object[] args)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (m != null)
				return m.Invoke(target, args);
		}
		throw new MissingMethodException(name);
	}
}
