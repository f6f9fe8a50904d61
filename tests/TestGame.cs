using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the game in the test process as the player does: the scene loaded once, frames run, input
/// lines applied. The game's statics live once a process, so every test shares this one game.
/// </summary>
internal static class TestGame
{
	static bool s_booted;

	/// <summary>Loads the scene and runs frames until SMain has initialised the application.</summary>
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
		Frames(15);
	}

	internal static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Frame();
	}

	/// <summary>Applies input lines as the player reads them from standard input, then runs one frame.</summary>
	internal static void Input(params string[] lines)
	{
		foreach (string line in lines) Frames(PlayerLoop.Apply(line));
		Frames(1);
	}
}
