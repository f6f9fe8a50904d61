using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The chat (SScreenHudChat) and its commands (SNetworkCommands), the players list with kick and
/// ban (SScreenHudNetwork), the host leaving or reloading (SMessageJoinMe) and the one-cell update
/// a dig sends (SMessageOneBlock).
/// </summary>
public class ChatTests : IDisposable
{
	static SScreenHudChat Chat => SSingletonScreen<SScreenHudChat>.Inst;
	TestProcess m_client;
	int m_cursor;

	/// <summary>
	/// Leaves no lobby behind: a host closes it (its clients are told to quit), then Home.
	/// </summary>
	public void Dispose()
	{
		m_client?.Dispose();
		if (SNetworkLobbies.CurrentLobby != null)
		{
			SGameStartEnd.QuitGame();
			SSingletonScreen<SScreenHome>.Inst.Activate();
			TestGame.Frames(2);
		}
	}

	/// <summary>The chat line i, 0 the newest.</summary>
	static string Line(int i) => ((List<CGuiText>)typeof(SScreenHudChat).GetField("m_txtChatLines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Chat))[i].m_str.ToString();

	/// <summary>Return opens the chat input, the text is typed, Return sends it.</summary>
	static void Say(string text)
	{
		TestGame.Input("down Return", "up Return");
		Assert.True(Chat.m_inputChat.IsVisible());
		TestGame.Input("text " + text);
		TestGame.Input("down Return", "up Return");
		Assert.False(Chat.m_inputChat.IsVisible());
	}

	[Fact]
	public void Chat_TypedLineIsShown_CommandsRunWhenAlone_TabAndHistoryEdit()
	{
		TestGame.NewSoloGame();
		CPlayer me = SNetwork.GetMyPlayer();
		Say("hello");
		Assert.Equal(me.m_name + ": hello", Line(0));
		Assert.Equal("hello", me.m_lastChat);

		Say("/param m_difficulty");
		Assert.Equal("m_difficulty = " + SOutgame.Params.m_difficulty, Line(0));
		Assert.Equal("/param m_difficulty", Line(1));

		// Tab completes the param's name, Up brings back the last command.
		TestGame.Input("down Return", "up Return");
		TestGame.Input("text /param m_nbPlayersM");
		TestGame.Input("down Tab", "up Tab");
		Assert.Equal("/param m_nbPlayersMax", Chat.m_inputChat.m_text);
		TestGame.Input("down UpArrow", "up UpArrow");
		Assert.Equal("/param m_difficulty", Chat.m_inputChat.m_text);
		TestGame.Input("down Escape", "up Escape");
		Assert.False(Chat.m_inputChat.IsVisible());
	}

	[Fact]
	public void Commands_EachDoesWhatItsHelpSays_WrongUsesShowTheHelp()
	{
		TestGame.NewSoloGame();
		CPlayer me = SNetwork.GetMyPlayer();
		void Run(string command) => TestGame.Call(SSingleton<SNetworkCommands>.Inst, "ProcessCommand", command, me);
		GVars.m_achievementsLocked = false;

		GVars.m_nbNightsSurvived = 5;
		Run("/cleardaycounter");
		Assert.Equal(0, GVars.m_nbNightsSurvived);
		Run("/clearminimapfog");
		Assert.True(SWorld.Grid[3, 3].HasFlag(CCell.Flag_IsMapped));
		Run("/clearminimap");
		Assert.False(SWorld.Grid[3, 3].HasFlag(CCell.Flag_IsMapped));
		Run("/clearbosses");
		Assert.Equal("All bosses have been killed and their lair area deleted.", Line(0));
		Assert.DoesNotContain(SUnits.Units, u => u is CUnitBoss && u.IsAlive());
		Assert.All(GVars.m_bossAreas.Split('|'), a => Assert.EndsWith(":-100:-100", a));
		Run("/clearkills");
		Assert.All(SSingleton<SUnits>.Inst.SpeciesKilled, k => Assert.True(k.m_uDesc == GUnits.firefly || k.m_uDesc == GUnits.hound));
		Run("/music");
		Assert.True(Line(0) == "No music currently played" || Line(0).StartsWith("Music played: "));
		Run("/find " + GItems.rock.m_codeName);
		Assert.Matches("^(- .* found at .*|[0-9]+ more objects .*)$", Line(0));

		// An event starts in 30 s and locks the achievements; an unknown one shows the usage.
		CEnvironment storm = SDataLua.GetDescList<CEnvironment>("list_environments")[1];
		Run("/event " + storm.m_id);
		Assert.Equal(storm.m_idNum, GVars.m_eventIdNum);
		Assert.Equal(GVars.SimuTime + 30f, GVars.m_eventStartTime, 1f);
		Assert.Equal("Achievements have been deactivated in this game", Line(0));
		Assert.True(GVars.m_achievementsLocked);
		Run("/event nothing");
		Assert.Equal("Command usage:", Line(1));
		Assert.StartsWith("<color='#afe8f5'>/event", Line(0));

		// A param is shown, changed (alone, not being host), refused when the value does not fit.
		int max = SOutgame.Params.m_nbPlayersMax;
		Run("/param m_nbPlayersMax = " + (max + 1));
		Assert.Equal(max + 1, SOutgame.Params.m_nbPlayersMax);
		Assert.Equal("m_nbPlayersMax value has been modified from [" + max + "] to [" + (max + 1) + "]", Line(0));
		Run("/param m_nbPlayersMax = many");
		Assert.Equal(max + 1, SOutgame.Params.m_nbPlayersMax);
		Assert.Equal("Value [many] not valid for param [m_nbPlayersMax]", Line(3));
		SOutgame.Params.m_gameName = "name";
		Run("/param m_gameName =");
		Assert.Equal(string.Empty, SOutgame.Params.m_gameName);
		Run("/param m_none");
		Assert.Equal("Command usage:", Line(2));

		// Kick, ban and help need a lobby (and kick and ban its host): alone they list the commands.
		foreach (string command in new[] { "/kick " + me.m_name, "/ban " + me.m_name, "/help", "/unknown" })
		{
			Run(command);
			Assert.Equal("Commands list:", Line(14));
		}
		Assert.False(me.m_isBanned);

		Run("/system CHAT_PICKED|" + GItems.rock.m_id);
		Assert.Equal(SLoc.GetText("CHAT_PICKED", false, GItems.rock.Name), Line(0));
		// Once the player can be hurt (not at the start, nor just after a respawn).
		TestGame.Until(() => GVars.m_simuTimeD > SGame.GameStartTime + 2f && !G.m_player.IsRespawnInvincible());
		Run("/killme");
		Assert.False(G.m_player.IsAlive());
	}

	/// <summary>
	/// The shared game hosts: from wherever it is, to Home, Multi, Lobbies New, the options as
	/// they come, Start, Character OK. Returns when in play with a lobby.
	/// </summary>
	static void HostGame()
	{
		SScreenHome home = TestGame.ToHome();
		TestGame.Click(home.m_btMulti);
		TestGame.Until(() => SSingletonScreen<SScreenLobbies>.Inst.IsActive(true));
		TestGame.Click(SSingletonScreen<SScreenLobbies>.Inst.m_btNew);
		TestGame.Until(() => SSingletonScreen<SScreenChooseMultiOptions>.Inst.IsActive(true));
		TestGame.Click(SSingletonScreen<SScreenChooseMultiOptions>.Inst.m_btStart);
		SScreenCharacter character = SSingletonScreen<SScreenCharacter>.Inst;
		TestGame.Until(() => character.IsActive(true), 60);
		TestGame.Click(character.m_btOK);
		TestGame.Until(() => SGame.Playing && !character.IsActive(false) && SNetwork.IsHost());
	}

	/// <summary>
	/// Runs the shared game's frames until the other game writes text (after what the last wait
	/// found); fails with the end of what it wrote.
	/// </summary>
	void Wait(string text, double seconds = 30)
	{
		int found = -1;
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		TestGame.Until(() => (found = m_client.Output.IndexOf(text, m_cursor, StringComparison.Ordinal)) >= 0 || watch.Elapsed.TotalSeconds > seconds, seconds + 10);
		string output = m_client.Output;
		Assert.True(found >= 0, "No '" + text + "' from the other game after:\n" + output.Substring(Math.Max(m_cursor, output.Length - 4000)));
		m_cursor = found + text.Length;
	}

	/// <summary>The other game, from its start: Launcher Play, Home Multi, the first lobby, Join.</summary>
	void Join()
	{
		ClickJoin();
		Wait("- Join a multi game");
		Wait("- Start game complete");
	}

	/// <summary>
	/// In the other game's Lobbies (after Launcher Play and Home Multi when it starts), once the
	/// list has come and shows (unless waited for already): the first lobby, then Join.
	/// </summary>
	void ClickJoin(bool waitList = true)
	{
		if (m_client == null)
		{
			m_client = new TestProcess(Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR"), 76561198000000031, "Clienty", 90);
			Wait("- Init application complete");
			m_client.Input("wait 30");
			m_client.Click(SSingletonScreen<SScreenLauncher>.Inst.m_btPlay);
			Wait("- Set Display Params");
			Wait("- Refresh screen size");
			m_client.Input("wait 30");
			m_client.Click(SSingletonScreen<SScreenHome>.Inst.m_btMulti);
			// The host's answer to its ping, which Join needs.
			Wait("steamIdRemote=" + SNetwork.MySteamID);
		}
		else if (waitList)
			Wait("- Network: OnLobbyRequested()");
		m_client.Input("wait 30");
		Rect list = m_client.GuiRect(SSingletonScreen<SScreenLobbies>.Inst.m_guiScroll);
		m_client.ClickAt(new Vector2(list.x + list.width / 2, list.yMax - 20));
		m_client.Click(SSingletonScreen<SScreenLobbies>.Inst.m_btJoin);
	}

	static int Nb(CPlayer player) => player.m_inventory.GetStack(GItems.rock)?.m_nb ?? 0;

	/// <summary>Clicks the host's button on the client's row of the players list (opened if closed).</summary>
	static void ClickRow(string button)
	{
		if (!SScreenHudNetwork.IsPanelOpen())
			TestGame.Click(SSingletonScreen<SScreenHudNetwork>.Inst.m_btPlayers);
		CGuiButton bt = null;
		TestGame.Until(() =>
		{
			foreach (object row in (IList)typeof(SScreenHudNetwork).GetField("m_guiPlayers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SSingletonScreen<SScreenHudNetwork>.Inst))
				if (((CGui)row.GetType().GetField("m_gui").GetValue(row)).IsVisible() && ((CGuiText)row.GetType().GetField("m_name").GetValue(row)).m_str.ToString() == "Clienty")
					bt = (CGuiButton)row.GetType().GetField(button).GetValue(row);
			return bt != null;
		}, 5);
		TestGame.MoveMouseTo(bt);
		TestGame.Until(() => bt.IsOver(), 5);
		TestGame.Click(bt);
	}

	[Fact]
	public void TwoGames_ChatReachesTheOther_HostKicks_ThenBans_WhoCannotRejoin()
	{
		HostGame();
		Join();
		CPlayer client = SNetwork.Players.Find(p => p.m_steamId == m_client.m_steamId);
		TestGame.Until(() => client.m_isInLobby && client.HasUnitPlayer());
		m_client.Input("wait 10");
		m_client.Click(SSingletonScreen<SScreenCharacter>.Inst.m_btOK);
		m_client.Input("wait 10", "down Return", "up Return", "wait 2", "text hello host", "wait 2", "down Return", "up Return");
		TestGame.Until(() => Line(0) == "Clienty: hello host");
		Say("hello client");
		Wait("SMessageChat(");
		// The host's command runs on both sides.
		Say("/param m_banGiveLootToHost = True");
		Assert.True(SOutgame.Params.m_banGiveLootToHost);
		Wait("- Process command=[/param] arg=[m_banGiveLootToHost = True]");

		// The players list: the host kicks the client, who is told so and back at the lobbies.
		Assert.False(SScreenHudNetwork.IsPanelOpen());
		ClickRow("m_btKick");
		Assert.Equal("Clienty has been kicked by host", Line(0));
		Wait("- Process command=[/kick] arg=[Clienty]");
		m_client.Input("wait 10");
		m_client.Click(SSingletonScreen<SScreenPopup>.Inst.m_btPopinOk);
		Wait("- Network: QuitLobby()");
		TestGame.Until(() => !client.m_isInLobby);

		// It joins again, then is banned: its inventory goes to the host.
		Join();
		TestGame.Until(() => client.m_isInLobby && client.HasUnitPlayer());
		client.m_inventory.AddToInventory(GItems.rock, 7, false, true);
		int rocks = Nb(SNetwork.GetMyPlayer());
		ClickRow("m_btBan");
		Assert.Equal("Clienty has been banned by host (inventory given to host)", Line(0));
		Assert.True(client.m_isBanned);
		Assert.Equal(rocks + 7, Nb(SNetwork.GetMyPlayer()));
		Assert.Equal(0, Nb(client));
		Wait("- Process command=[/ban] arg=[Clienty]");
		m_client.Input("wait 10");
		m_client.Click(SSingletonScreen<SScreenPopup>.Inst.m_btPopinOk);
		Wait("- Network: QuitLobby()");
		TestGame.Until(() => !client.m_isInLobby);

		// It cannot join again: the host drops its messages, pings included. Once its lobby browser
		// has had no answer for over 3 s, Join tells that the host does not answer: it does not
		// enter the Steam lobby, and no world comes.
		Wait("- Network: OnLobbyRequested()");
		do Wait("because ping not received for ", 60);
		while (float.Parse(m_client.Output.Substring(m_cursor).Split('s')[0], CultureInfo.InvariantCulture) <= 3);
		int click = m_cursor;
		ClickJoin(false);
		m_client.Input("wait 30", "join clicked");
		Wait("cannot read the line 'join clicked'");
		Assert.DoesNotContain("- Network: Join Lobby", m_client.Output.Substring(click));
		Assert.DoesNotContain("- Join a multi game", m_client.Output.Substring(click));
		Assert.Equal(1, Steamworks.SteamMatchmaking.GetNumLobbyMembers((Steamworks.CSteamID)SNetworkLobbies.CurrentLobby.m_lobbyId));
		Assert.False(client.m_isInLobby);
	}

	[Fact]
	public void TwoGames_TheHostReloads_TheClientRejoins_TheHostQuits_TheClientLeavesToo()
	{
		HostGame();
		Join();
		TestGame.Until(() => SNetwork.Players.Exists(p => p.m_steamId == m_client.m_steamId && p.m_isInLobby));

		// Quick save (once the intro is over), quick load: the client is told to wait (JoinMe phase
		// 0), then to join again.
		TestGame.Until(() => !SGame.HideUI);
		TestGame.Input("down F5", "up F5");
		TestGame.Input("down F8", "up F8");
		Wait("SMessageJoinMe(");
		Wait("- QuitGame (quitLobby=True)");
		Wait("- Network: QuitLobby()");
		Wait("SMessageJoinMe(");
		Wait("- Network: Join Lobby " + SNetworkLobbies.CurrentLobby.m_lobbyId);
		Wait("- Join a multi game");
		Wait("- Start game complete");
		TestGame.Until(() => SNetwork.Players.Exists(p => p.m_steamId == m_client.m_steamId && p.m_isInLobby));

		// Pause Quit: the client quits the lobby and the game and is back at the lobbies (told by
		// the lobby that the host left or by the host's /allquitlobby, whichever comes first).
		SScreenPause pause = SSingletonScreen<SScreenPause>.Inst;
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		TestGame.Click(SSingletonScreen<SScreenHud>.Inst.m_btMenu);
		TestGame.Until(() => pause.IsActive(true));
		TestGame.Click(pause.m_btQuit);
		TestGame.Until(() => popup.IsActive(true));
		TestGame.Click(popup.m_btPopinYes);
		Assert.Null(SNetworkLobbies.CurrentLobby);
		int from = m_cursor;
		Wait("- Network: RequestLobbbies()");
		Assert.Contains("- Network: QuitLobby()", m_client.Output.Substring(from));
		Assert.Contains("- QuitGame", m_client.Output.Substring(from));
	}

	/// <summary>
	/// Makes the shared game a member of a lobby hosted by hostId, with another player in it; no
	/// unit, no Steam lobby. Returns the other player.
	/// </summary>
	static CPlayer FakeLobby(ulong hostId, ulong otherId)
	{
		TestGame.SmallWorld(10);
		typeof(SNetworkLobbies).GetField("m_currentLobby", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SSingleton<SNetworkLobbies>.Inst, new CLobby { m_lobbyId = 42, m_gameParams = new CParams { m_hostId = hostId } });
		SNetwork.GetMyPlayer().m_isInLobby = true;
		CPlayer other = new CPlayer(otherId) { m_isInLobby = true, m_name = "Other" };
		SNetwork.Players.Add(other);
		return other;
	}

	static void LeaveFakeLobby()
	{
		typeof(SNetworkLobbies).GetField("m_currentLobby", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SSingleton<SNetworkLobbies>.Inst, null);
		SNetwork.Players.RemoveAll(p => !p.IsMe());
		SNetwork.GetMyPlayer().m_isInLobby = false;
		// The next new game has the world's size again.
		SWorld.Gs = new int2(1024, 1024);
	}

	[Fact]
	public void Commands_OfAClientAreRefused_OfTheHostApplyOnTheClient()
	{
		TestGame.Boot();
		CParams before = SOutgame.Params;
		SOutgame.SetModeIFN("Multi");
		SOutgame.Params = SDataLua.GetDescParamsCopy();
		CPlayer me = SNetwork.GetMyPlayer();
		CPlayer host = FakeLobby(SNetwork.MySteamID + 1, SNetwork.MySteamID + 1);
		try
		{
			void Run(string command, CPlayer sender) => TestGame.Call(SSingleton<SNetworkCommands>.Inst, "ProcessCommand", command, sender);
			int max = SOutgame.Params.m_nbPlayersMax;
			Run("/param m_nbPlayersMax = 2", me);
			Assert.Equal("Only the host can change the params", Line(0));
			Run("/kick Other", me);
			Assert.Equal("Commands list:", Line(14));
			Run("/ban Other", me);
			Assert.False(host.m_isBanned);
			Assert.Equal(max, SOutgame.Params.m_nbPlayersMax);
			// The host's commands: a param changes here too; being kicked asks to quit.
			Run("/param m_nbPlayersMax = 2", host);
			Assert.Equal(2, SOutgame.Params.m_nbPlayersMax);
			Run("/kick " + me.m_name, host);
			SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
			TestGame.Until(() => popup.IsActive(true));
			Assert.Equal(SLoc.GetText("MESSAGE_KICKED"), popup.m_textPopin.m_str.ToString());
			TestGame.Click(popup.m_btPopinOk);
			Assert.Null(SNetworkLobbies.CurrentLobby);
			Assert.True(SSingletonScreen<SScreenLobbies>.Inst.IsActive(false));
			SSingletonScreen<SScreenLobbies>.Inst.Deactivate(false);
		}
		finally
		{
			LeaveFakeLobby();
			SOutgame.SetModeIFN("Solo");
			SOutgame.Params = before;
		}
	}

	[Fact]
	public void OneBlock_TheHostsDigReachesTheOthersAtOnce()
	{
		TestGame.Boot();
		ulong me = SNetwork.MySteamID;
		CPlayer other = FakeLobby(me, me + 1);
		SNetworkMessages messages = SSingleton<SNetworkMessages>.Inst;
		CBuffer Queued() => (CBuffer)TestGame.Call(messages, "GetBuffer", other.m_steamId, false);
		try
		{
			Queued().m_pos = 0;
			SWorld.Grid[5, 9].m_contentHP = 3;
			// Only a dig is sent, as the cell is now.
			SWorldNetwork.OnSetContent(5, 9);
			Assert.Equal(0, Queued().m_pos);
			SWorldNetwork.OnSetContent(5, 9, true, GItems.rock);
			CBuffer b = Queued();
			Assert.Equal(1 + 12, b.m_pos);
			byte[] packet = b.m_data.AsSpan(0, b.m_pos).ToArray();
			b.m_pos = 0;
			// What the other gets: the cell's flags, content and HP.
			CCell sent = SWorld.Grid[5, 9];
			SWorld.Grid[5, 9].m_contentHP = 0;
			SWorld.Grid[5, 9].m_contentId = 0;
			SWorld.Grid[5, 9].m_flags = 0;
			Steamworks.SteamNetworking.SendP2PPacket((Steamworks.CSteamID)me, packet, (uint)packet.Length, Steamworks.EP2PSend.k_EP2PSendReliable);
			TestGame.Call(messages, "ReceiveAllMessages");
			Assert.Equal((sent.m_flags, sent.m_contentId, sent.m_contentHP), (SWorld.Grid[5, 9].m_flags, SWorld.Grid[5, 9].m_contentId, SWorld.Grid[5, 9].m_contentHP));
			// A client's dig is only asked of the host (SMessageRequestDig).
			SNetworkLobbies.CurrentLobby.m_gameParams.m_hostId = me + 1;
			SWorldNetwork.OnSetContent(5, 9, true, GItems.rock);
			Assert.Equal(0, Queued().m_pos);
		}
		finally
		{
			LeaveFakeLobby();
		}
	}
}
