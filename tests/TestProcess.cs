using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Another game on this machine: the built player run as a program of its own, as the README's
/// start command runs it, signed in as its own Steam user. It runs from a copy of the program in a
/// folder of its own (its PersistentData and its HOME), is driven by input lines on its standard
/// input and watched through its standard output (Debug.Log, and TestProbe's lines). Dispose kills
/// it; it also ends when its input ends (the test host gone) or after its lifetime.
/// </summary>
internal sealed class TestProcess : IDisposable
{
	static readonly string[] s_programFiles = { "Player.dll", "Player.deps.json", "Player.runtimeconfig.json", "Assembly-CSharp.dll", "UnityEngine.dll", "Steamworks.dll", "MoonSharp.Interpreter.dll", "libDigOrDie.so" };

	readonly Process m_process;
	readonly List<string> m_lines = new List<string>();
	readonly Timer m_lifetime;
	int m_cursor;
	/// <summary>The folder of this copy of the program; its HOME is home/ in it.</summary>
	internal readonly string m_folder;
	internal readonly ulong m_steamId;

	/// <summary>
	/// Starts the player as Steam user steamId with the given Steam stand-in folder (the same for
	/// the games that meet), frames at the game's rate; extra environment variables as "NAME=value".
	/// </summary>
	internal TestProcess(string steamDir, ulong steamId, string steamName, int lifetimeSeconds = 180, params string[] env)
	{
		m_steamId = steamId;
		m_folder = Directory.CreateTempSubdirectory("game-process-").FullName;
		foreach (string file in s_programFiles)
			File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(m_folder, file));
		string assets = Path.Combine(AppContext.BaseDirectory, "Assets");
		foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(m_folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "Player.dll")
		{
			WorkingDirectory = m_folder,
			UseShellExecute = false,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		info.Environment["HOME"] = Path.Combine(m_folder, "home");
		info.Environment["STEAM_STANDIN_DIR"] = steamDir;
		info.Environment["STEAM_USER_ID"] = steamId.ToString();
		info.Environment["STEAM_USER_NAME"] = steamName;
		info.Environment["PLAYER_FAST"] = null;
		info.Environment["DOTNET_STARTUP_HOOKS"] = typeof(TestProbe).Assembly.Location;
		foreach (string e in env)
			info.Environment[e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
		m_process = new Process { StartInfo = info };
		m_process.OutputDataReceived += OnLine;
		m_process.ErrorDataReceived += OnLine;
		m_process.Start();
		m_process.BeginOutputReadLine();
		m_process.BeginErrorReadLine();
		m_lifetime = new Timer(_ => Kill(), null, lifetimeSeconds * 1000, Timeout.Infinite);
	}

	void OnLine(object sender, DataReceivedEventArgs e)
	{
		if (e.Data == null) return;
		lock (m_lines)
		{
			m_lines.Add(e.Data);
			Monitor.PulseAll(m_lines);
		}
	}

	/// <summary>Everything the program wrote so far (standard output and error).</summary>
	internal string Output
	{
		get { lock (m_lines) return string.Join("\n", m_lines); }
	}

	/// <summary>Input lines as README.md lists them, applied from the program's next frame.</summary>
	internal void Input(params string[] lines)
	{
		foreach (string line in lines)
			m_process.StandardInput.WriteLine(line);
		m_process.StandardInput.Flush();
	}

	/// <summary>
	/// Waits for an output line containing text, after the line the previous WaitFor found;
	/// returns it. Fails with the end of the output when it does not come in time or the program ends.
	/// </summary>
	internal string WaitFor(string text, double seconds = 60)
	{
		Stopwatch watch = Stopwatch.StartNew();
		lock (m_lines)
		{
			while (true)
			{
				for (; m_cursor < m_lines.Count; m_cursor++)
					if (m_lines[m_cursor].Contains(text))
						return m_lines[m_cursor++];
				double left = seconds - watch.Elapsed.TotalSeconds;
				if (left <= 0 || m_process.HasExited)
					Assert.Fail("Process " + m_steamId % 1000 + ": no line with '" + text + "'" + (m_process.HasExited ? " (exited)" : "") + ". Last lines:\n" + string.Join("\n", m_lines.GetRange(Math.Max(0, m_lines.Count - 40), Math.Min(40, m_lines.Count))));
				Monitor.Wait(m_lines, TimeSpan.FromSeconds(Math.Min(left, 0.5)));
			}
		}
	}

	/// <summary>
	/// The program's screen size, from the game's last "Refresh screen size" line.
	/// </summary>
	Vector2 ScreenSize()
	{
		lock (m_lines)
		{
			string line = m_lines.FindLast(l => l.Contains("- Refresh screen size: "));
			string[] wh = line.Substring(line.IndexOf(": ") + 2).Split(' ')[0].Split(':');
			return new Vector2(float.Parse(wh[0], CultureInfo.InvariantCulture), float.Parse(wh[1], CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// A point in GUI units, as laid out on the program's screen, to screen pixels there: the
	/// scale that SOutgame computes.
	/// </summary>
	internal string ToScreen(Vector2 guiPos)
	{
		Vector2 screen = ScreenSize();
		float scale = Mathf.Min(screen.x / G.m_guiRes.x, screen.y / G.m_guiRes.y);
		return (guiPos.x * scale).ToString("0", CultureInfo.InvariantCulture) + " " + (guiPos.y * scale).ToString("0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The rect of a widget of the test's own game (the same scene) as the program lays it out on
	/// its screen size: the widget and its parents are laid out again on a root of that size, then
	/// put back.
	/// </summary>
	internal Rect GuiRect(CGui gui)
	{
		FieldInfo parentField = typeof(CGui).GetField("m_parent", BindingFlags.Instance | BindingFlags.NonPublic);
		FieldInfo sizeField = typeof(SOutgame).GetField("m_screenGuiSize", BindingFlags.Instance | BindingFlags.NonPublic);
		List<CGui> chain = new List<CGui>();
		for (CGui g = gui; g != null; g = (CGui)parentField.GetValue(g))
			chain.Insert(0, g);
		Vector2 screen = ScreenSize();
		object ownSize = sizeField.GetValue(SOutgame.Inst);
		sizeField.SetValue(SOutgame.Inst, screen / Mathf.Min(screen.x / G.m_guiRes.x, screen.y / G.m_guiRes.y));
		chain.ForEach(g => g.CalculateGuiRect());
		Rect rect = gui.GetRect();
		sizeField.SetValue(SOutgame.Inst, ownSize);
		chain.ForEach(g => g.CalculateGuiRect());
		return rect;
	}

	/// <summary>Hovers a point (GUI units) for three frames, then clicks there.</summary>
	internal void ClickAt(Vector2 guiPos)
	{
		Input("move " + ToScreen(guiPos), "wait 3", "mousedown 0", "wait 1", "mouseup 0", "wait 2");
	}

	/// <summary>Clicks the program's widget that is this widget of the test's own game.</summary>
	internal void Click(CGui gui)
	{
		TestGame.Boot();
		ClickAt(GuiRect(gui).center);
	}

	void Kill()
	{
		try
		{
			if (!m_process.HasExited)
				m_process.Kill(true);
		}
		catch (InvalidOperationException) { }
	}

	public void Dispose()
	{
		m_lifetime.Dispose();
		Kill();
		m_process.WaitForExit(10000);
		m_process.Dispose();
		try { Directory.Delete(m_folder, true); }
		catch (IOException) { }
	}
}

/// <summary>
/// Run by the runtime in a TestProcess's program before its Main (DOTNET_STARTUP_HOOKS names this
/// assembly): adds a TestProbe to the scene.
/// </summary>
internal static class StartupHook
{
	public static void Initialize()
	{
		new GameObject("TestProbe").AddComponent<TestProbe>();
	}
}

/// <summary>
/// The game's state as this side sees it, written every 30 frames of play as one line:
/// "PROBE units=id:kind:x:y:hp,... pickups=n items=id:nb,... cam=x:y:halfHeight cells=ids" where
/// cells are the contents of the w x h cells from x, y (row by row from the bottom) that the file
/// probe-cells ("x y w h") in the program's folder names.
/// </summary>
internal class TestProbe : MonoBehaviour
{
	void Update()
	{
		if (!SGame.Playing || G.m_player == null || Time.frameCount % 30 != 0) return;
		StringBuilder s = new StringBuilder("PROBE units=");
		foreach (CUnit u in SUnits.Units)
			s.Append(FormattableString.Invariant($"{u.Id}:{u.UDesc.m_codeName}:{u.Pos.x:0.0}:{u.Pos.y:0.0}:{u.GetHp():0},"));
		s.Append(" pickups=").Append(SPickups.Pickups.Count).Append(" items=");
		foreach (CStack stack in SItems.GetMyInventoryItems())
			s.Append(stack.m_item.m_id).Append(':').Append(stack.m_nb).Append(',');
		Vector3 cam = G.m_cameraWorld.transform.position;
		s.Append(FormattableString.Invariant($" cam={cam.x:0.00}:{cam.y:0.00}:{G.m_cameraWorld.orthographicSize:0.000} cells="));
		string cells = Path.Combine(AppContext.BaseDirectory, "probe-cells");
		if (File.Exists(cells))
		{
			int[] r = Array.ConvertAll(File.ReadAllText(cells).Split(' '), int.Parse);
			for (int j = 0; j < r[3]; j++)
				for (int i = 0; i < r[2]; i++)
					s.Append(SWorld.Grid[r[0] + i, r[1] + j].m_contentId).Append(',');
		}
		UnityEngine.Debug.Log(s.ToString());
	}
}
