using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Two games on this machine, run as two programs signed in as two Steam users who share the
/// Steam stand-in's folder: one hosts a game through Home Multi, the other finds it in its
/// Lobbies and joins (unless the lobby is full); what one does reaches the other. Both are
/// driven by input lines at the places where the test's own game (the same scene) lays out the
/// widgets.
/// </summary>
public class MultiplayerTests : IDisposable
{
	readonly string m_steamDir = Directory.CreateTempSubdirectory("game-steam-").FullName;

	public MultiplayerTests()
	{
		TestGame.Boot();
	}

	public void Dispose()
	{
		Directory.Delete(m_steamDir, true);
	}

	/// <summary>A TestProbe line.</summary>
	class Probe
	{
		internal Dictionary<int, Vector3> m_units = new Dictionary<int, Vector3>();
		internal Dictionary<int, int> m_items = new Dictionary<int, int>();
		internal int m_pickups;
		internal Vector3 m_cam;
		internal int[] m_cells;

		internal Probe(string line)
		{
			foreach (string part in line.Split(' '))
			{
				string[] kv = part.Split('=');
				if (kv.Length < 2) continue;
				string[][] list = Array.ConvertAll(kv[1].Split(',', StringSplitOptions.RemoveEmptyEntries), e => e.Split(':'));
				switch (kv[0])
				{
					case "units": foreach (string[] u in list) m_units[int.Parse(u[0])] = new Vector3(F(u[2]), F(u[3]), F(u[4])); break;
					case "items": foreach (string[] i in list) m_items[int.Parse(i[0])] = int.Parse(i[1]); break;
					case "pickups": m_pickups = int.Parse(kv[1]); break;
					case "cam": m_cam = new Vector3(F(list[0][0]), F(list[0][1]), F(list[0][2])); break;
					case "cells": m_cells = Array.ConvertAll(list, c => int.Parse(c[0])); break;
				}
			}
		}

		static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>Where a world point is on that side's 1920x1080 screen, as SGame maps the mouse.</summary>
		internal string ScreenOf(float x, float y)
		{
			float pixelsPerCell = 1080 / (2 * m_cam.z);
			return (960 + (x - m_cam.x) * pixelsPerCell).ToString("0") + " " + (540 + (y - m_cam.y) * pixelsPerCell).ToString("0");
		}
	}

	/// <summary>The cell that is not empty nearest to the top of a column of the probed rect (9 wide, 5 high).</summary>
	static int CellNear(int[] cells, int column)
	{
		int best = -1;
		for (int i = 0; i < cells.Length; i++)
			if (cells[i] != 0 && (best < 0 || Dist(i, column) < Dist(best, column)))
				best = i;
		return best;
	}

	static int Dist(int cell, int column) => Math.Abs(cell % 9 - column) + Math.Abs(cell / 9 - 4);

	/// <summary>Holds the right button (the miniaturizor) on the cell of the probed rect until that side sees it empty.</summary>
	static void Dig(TestProcess game, int cell, int x0, int y0)
	{
		game.Input("move " + WaitProbe(game, p => true).ScreenOf(x0 + cell % 9 + 0.5f, y0 + cell / 9 + 0.5f), "mousedown 1");
		WaitProbe(game, p => p.m_cells[cell] == 0);
		game.Input("mouseup 1");
	}

	/// <summary>The next probe line of that game for which the condition holds.</summary>
	static Probe WaitProbe(TestProcess game, Func<Probe, bool> condition, double seconds = 20)
	{
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		while (true)
		{
			Probe probe = new Probe(game.WaitFor("PROBE ", seconds - watch.Elapsed.TotalSeconds));
			if (condition(probe)) return probe;
		}
	}

	/// <summary>Launcher Play, then Home Multi: the Lobbies screen asks for the lobbies.</summary>
	static void OpenLobbies(TestProcess game)
	{
		game.WaitFor("- Init application complete");
		game.Input("wait 60");
		game.Click(SSingletonScreen<SScreenLauncher>.Inst.m_btPlay);
		game.WaitFor("- Set Display Params");
		game.WaitFor("- Refresh screen size");
		game.Input("wait 60");
		game.Click(SSingletonScreen<SScreenHome>.Inst.m_btMulti);
		game.WaitFor("- Network: RequestLobbbies()");
		game.Input("wait 30");
	}

	/// <summary>Lobbies New, the options filled, Start: the world is being made.</summary>
	static void Host(TestProcess game, string gameName, string password)
	{
		OpenLobbies(game);
		SScreenChooseMultiOptions options = SSingletonScreen<SScreenChooseMultiOptions>.Inst;
		game.Click(SSingletonScreen<SScreenLobbies>.Inst.m_btNew);
		game.Input("wait 30");
		game.Click(TestGame.GetField<CGuiOptionInput>(options, "m_guiGameName").Input);
		game.Input("text " + gameName);
		game.Click(TestGame.GetField<CGuiOptionInput>(options, "m_guiPassword").Input);
		game.Input("text " + password);
		// Peaceful, the first of the difficulties, and creative, after its warning.
		Rect difficulty = game.GuiRect(TestGame.GetField<CGuiOptionDropDown>(options, "m_guiDifficulty").DropDown);
		game.ClickAt(difficulty.center);
		game.ClickAt(new Vector2(difficulty.center.x, difficulty.y - 15));
		game.Click(TestGame.GetField<CGuiOptionButton>(options, "m_btCheated").Button);
		game.Input("wait 30");
		game.Click(SSingletonScreen<SScreenPopup>.Inst.m_btPopinYes);
		game.Input("wait 30");
		game.Click(options.m_btStart);
		Assert.Contains("difficulty='-1'", game.WaitFor("- Start new game"));
	}

	/// <summary>
	/// The host (Hosty) hosts with a password; the client finds the lobby in its Lobbies, listed
	/// with the game's params and pinged, and clicks Join with the password.
	/// </summary>
	static void HostAndJoin(TestProcess host, TestProcess client)
	{
		Host(host, "Cave", "secret");
		OpenLobbies(client);
		host.WaitFor("- Start game complete");
		// The lobby is made once the game has started; the host lists it once its data is set.
		host.WaitFor(": hostName=Hosty ");
		// Listed with the game's params, then pinged: its build comes with the host's answer.
		client.Input("down R", "up R");
		Assert.Contains("creative=True", client.WaitFor(": hostName=Hosty "));
		client.WaitFor("build=" + G.m_versionBuild);
		SScreenLobbies lobbies = SSingletonScreen<SScreenLobbies>.Inst;
		Rect list = client.GuiRect(lobbies.m_guiScroll);
		client.ClickAt(new Vector2(list.x + list.width / 2, list.yMax - 20));
		client.Click(lobbies.m_btJoin);
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		client.Input("wait 30");
		client.Click(popup.m_inputText);
		client.Input("text secret");
		client.Click(popup.m_btPopinYes);
		client.WaitFor("- Network: Join Lobby");
	}

	[Fact]
	public void HostedLobby_IsJoinedWithItsPassword_ThenDigsAndMovesReachTheOtherSide()
	{
		using TestProcess host = new TestProcess(m_steamDir, 76561198000000021, "Hosty");
		using TestProcess client = new TestProcess(m_steamDir, 76561198000000022, "Clienty");
		HostAndJoin(host, client);
		client.WaitFor("- Join a multi game");
		client.WaitFor("- Start game complete");
		host.WaitFor("- Network: OnPlayerJoinLobby(steamId=" + client.m_steamId);
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		foreach (TestProcess game in new[] { host, client })
		{
			game.Click(character.m_btOK);
			game.WaitFor("SMessagePlayerInfos(16) to 0");
		}
		// The client got the world around the players. A cell beside the host's player, dug by the
		// host, goes on the client; one on the other side, dug by the client, goes on the host; then
		// the client walks and jumps right, and the host sees it move.
		Vector3 me = WaitProbe(host, p => true).m_units[0];
		int x0 = (int)me.x - 4, y0 = (int)me.y - 5;
		foreach (TestProcess game in new[] { host, client })
			File.WriteAllText(Path.Combine(game.m_folder, "probe-cells"), x0 + " " + y0 + " 9 5");
		Probe h = WaitProbe(host, p => p.m_cells.Length > 0);
		Probe c = WaitProbe(client, p => p.m_cells.Length > 0);
		Assert.Equal(h.m_cells, c.m_cells);
		int hostCell = CellNear(h.m_cells, 6), clientCell = CellNear(h.m_cells, 2);
		Dig(host, hostCell, x0, y0);
		WaitProbe(client, p => p.m_cells[hostCell] == 0);
		Dig(client, clientCell, x0, y0);
		WaitProbe(host, p => p.m_cells[clientCell] == 0);
		client.Input("down D", "down Space");
		WaitProbe(client, p => Mathf.Abs(p.m_units[1].x - me.x) > 0.5f);
		client.Input("up D", "up Space");
		WaitProbe(host, p => Mathf.Abs(p.m_units[1].x - me.x) > 0.5f);
	}

	[Fact]
	public void FullLobby_RefusesTheClient_WhoGetsNoCurrentLobbyNorWorld()
	{
		// The host's user params (in a home of its own, deleted with the stand-in's folder) take
		// one player at the most: the host.
		string home = Path.Combine(m_steamDir, "host-home");
		string docs = Path.Combine(home, Path.GetRelativePath(Environment.GetEnvironmentVariable("HOME"), SOutgame.GetMyDocumentsFolder()), "Params", "Multi");
		Directory.CreateDirectory(docs);
		File.WriteAllText(Path.Combine(docs, "params.lua"), "params.m_nbPlayersMax = 1\n");
		using TestProcess host = new TestProcess(m_steamDir, SNetwork.MySteamID, "Hosty", 180, "HOME=" + home);
		using TestProcess client = new TestProcess(m_steamDir, 76561198000000022, "Clienty");
		HostAndJoin(host, client);
		Assert.Contains("- Network: Create Lobby (max 1 players)", host.Output);
		client.WaitFor("- Network: OnLobbyEntered()");
		client.Input("down R", "up R");
		Assert.Contains("(current=0,", client.WaitFor("- Network: OnLobbyRequested()"));
		Assert.DoesNotContain("- Join a multi game", client.Output);
	}
}
