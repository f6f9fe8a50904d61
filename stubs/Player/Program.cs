// Stand-in for Unity's player: loads Assets/Scene.json (next to the program), then runs frames at
// Application.targetFrameRate (60 when unset) until Application.Quit or the end of standard input.
// Usage: Player [--fast] [scene.json]     --fast (or PLAYER_FAST=1): frames as fast as possible.
//
// Input, one line on standard input each, applied at the next frame boundary (names are KeyCode
// names, case ignored; mouse buttons 0 = left, 1 = right, 2 = middle; pixels from the bottom left):
//   down <Key>        key pressed, e.g. "down Space", "down Mouse0"
//   up <Key>          key released, e.g. "up Space"
//   move <x> <y>      mouse moved to screen pixel x, y, e.g. "move 400 300"
//   mousedown <b>     mouse button b pressed, e.g. "mousedown 0"
//   mouseup <b>       mouse button b released, e.g. "mouseup 0"
//   wheel <n>         mouse wheel turned n notches (negative: towards the user), e.g. "wheel -1"
//   text <chars>      characters typed (the rest of the line), e.g. "text hello"
//   wait <n>          the lines after it apply n frames later, e.g. "wait 30"
//   quit              as Application.Quit
// Empty lines and lines starting with # are skipped.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

[assembly: InternalsVisibleTo("Tests")]

public static class Program
{
	public static int Main(string[] args)
	{
		bool fast = Environment.GetEnvironmentVariable("PLAYER_FAST") == "1" || Array.IndexOf(args, "--fast") >= 0;
		string scene = Array.Find(args, a => !a.StartsWith("--")) ?? Path.Combine(AppContext.BaseDirectory, "Assets", "Scene.json");
		// The game keeps saves and user mods in the user's documents folder, as on a desktop.
		Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
		PlayerLoop.Run(scene, Console.In, fast);
		return 0;
	}
}

/// <summary>The player's loop, also driven in-process by the tests.</summary>
internal static class PlayerLoop
{
	/// <summary>Loads the scene and runs frames until Application.Quit or the end of input; then OnApplicationQuit.</summary>
	internal static void Run(string scenePath, TextReader input, bool fast)
	{
		var lines = new ConcurrentQueue<string>();
		bool ended = false;
		var reader = new Thread(() =>
		{
			string line;
			while ((line = input.ReadLine()) != null) lines.Enqueue(line);
			Volatile.Write(ref ended, true);
		}) { IsBackground = true };
		reader.Start();

		SceneLoader.Load(scenePath);
		var clock = Stopwatch.StartNew();
		double next = 0;
		int wait = 0;
		while (!Engine.s_quitRequested)
		{
			if (wait > 0) wait--;
			while (wait == 0 && lines.TryDequeue(out string line)) wait = Apply(line);
			bool last = Volatile.Read(ref ended) && lines.IsEmpty && wait == 0;
			Engine.Frame();
			if (last) break;
			if (!fast)
			{
				next += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				double ahead = next - clock.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
				else next = clock.Elapsed.TotalSeconds;
			}
		}
		Engine.Shutdown();
	}

	/// <summary>Applies one input line (syntax at the top of this file); returns the frames to wait before the next.</summary>
	internal static int Apply(string line)
	{
		string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return 0;
		string arg = w.Length > 1 ? w[1] : "";
		try
		{
			switch (w[0])
			{
				case "down": case "up": Input.Key(Enum.Parse<KeyCode>(arg, true), w[0] == "down"); return 0;
				case "mousedown": case "mouseup": Input.MouseButton(int.Parse(arg), w[0] == "mousedown"); return 0;
				case "move":
					string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					Input.MouseMove(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
					return 0;
				case "wheel": Input.Wheel(float.Parse(arg, CultureInfo.InvariantCulture)); return 0;
				case "text": Input.Text(line.TrimStart().Length > 5 ? line.TrimStart().Substring(5) : ""); return 0;
				case "wait": return Math.Max(0, int.Parse(arg));
				case "quit": Application.Quit(); return 0;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { }
		Debug.LogWarning("Input: cannot read the line '" + line + "'");
		return 0;
	}
}
