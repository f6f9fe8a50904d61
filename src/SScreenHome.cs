/*
 * Runs the main menu. On activation it refreshes the version text, whether loading is available, a
 * random background and the menu ambiance. Each frame it turns clicks and hotkeys into mode
 * changes, other screens, quitting or external pages. Solo and load set the "Solo" mode before
 * opening their screens. Multiplayer and custom set their mode and open the lobby list, then
 * compare the local build with a minimum build read from a Steam stat and offer to quit when the
 * local one is older.
 */
using Steamworks;
using UnityEngine;

public class SScreenHome : SSingletonScreen<SScreenHome>
{
	// CACHE

	public CGuiBitmap m_bmpBack;
	public CGuiPanel m_btPanel;
	public CGuiBitmap m_bmpLogo;
	public CGuiText m_txtVersion;
	public CGuiButton m_btNew;
	public CGuiButton m_btLoad;
	public CGuiButton m_btMulti;
	public CGuiButton m_btCustom;
	public CGuiButton m_btHelp;
	public CGuiButton m_btOptions;
	public CGuiButton m_btQuit;
	public CGuiPanel m_panelInfos;
	public CGuiButton m_txtInfosLink1;
	public CGuiButton m_txtInfosLink2;
	public CGuiButton m_txtInfosLink3;
	public CGuiButton m_txtInfosLink4;
	/// <summary>
	/// Set in OnActivate only while the mode is "Solo", true when no file matching *.save exists;
	/// otherwise it keeps its previous value.
	/// </summary>
	bool m_isLoadLocked;

	public Sprite[] m_spBts;
	public Sprite[] m_backgrounds;

	// INIT

	protected override void OnInit()
	{
		// Each link gets the icon at the same index of m_spBts, so that array needs at least four
		// sprites.
		CGuiButton[] btInfos = { m_txtInfosLink1, m_txtInfosLink2, m_txtInfosLink3, m_txtInfosLink4 };
		for (int i = 0; i < btInfos.Length; i++)
		{
			btInfos[i].m_isCentered = false;
			// Link text is pushed 190 units right, past the icon placed 140 units from the
			// button's left edge.
			btInfos[i].SetTextOffset(int2.right * 190);
			var bmp = new CGuiBitmap(this, btInfos[i], EAnchor.MiddleLeft, 140, 0, EAnchor.Center);
			bmp.m_sprite = m_spBts[i];
		}

		m_panelInfos.m_titleSize = 30;
		m_panelInfos.SetTitle("HOME_INFOS_TITLE");

		// Below version 1, where OnActivate hides the custom button, the first three buttons and
		// the last three shift 50 units in opposite directions.
		if (G.m_version < 1f)
		{
			m_btNew.m_y -= 50;
			m_btLoad.m_y -= 50;
			m_btMulti.m_y -= 50;
			m_btHelp.m_y += 50;
			m_btOptions.m_y += 50;
			m_btQuit.m_y += 50;
		}
	}

	protected override void OnActivate()
	{
		// The format keeps one to four decimals, e.g. version 0.95 build 412 gives "0.95 (build
		// 412)" and 1.0 gives "1.0 (build …)".
		string strVersion = string.Format("{0:0.0###} (build {1})", G.m_version, G.m_versionBuild);
		m_txtVersion.m_str.Set(SLoc.GetText("HOME_VERSION", false, strVersion));

		if (SOutgame.Mode.m_name == "Solo")
		{
			m_isLoadLocked = SSingleton<SDataSave>.Inst.GetFilesByDate("*.save").Length == 0;
		}

		m_bmpBack.m_sprite = m_backgrounds[Random.Range(0, m_backgrounds.Length)];
		SAudio.SetAmbiance(SAudio.Ambiance.Menu);

		m_btCustom.SetVisible(G.m_version >= 1f, 0f);

		base.OnActivate();
	}

	// UPDATE

	protected override void OnUpdate()
	{
		// Solo
		if (m_btNew.IsClicked())
		{
			SOutgame.SetModeIFN("Solo");
			SSingletonScreen<SScreenChooseDifficulty>.Inst.Activate();
		}
		m_btLoad.SetLocked(m_isLoadLocked);
		if (m_btLoad.IsClicked())
		{
			SOutgame.SetModeIFN("Solo");
			SSingletonScreen<SScreenSave>.Inst.Open();
		}
		// The quick-load key loads the solo game directly, skipping the save screen, but only when
		// saves exist.
		if (!m_isLoadLocked && SInputs.qload.IsKeyDown() && !IsInputLocked())
		{
			SGameStartEnd.LoadGame("Solo");
		}

		// Multi
		if (m_btMulti.IsClicked())
		{
			OnMultiOrCustomClicked(false);
		}
		if (m_btCustom.IsClicked())
		{
			OnMultiOrCustomClicked(true);
		}

		// Options
		if (m_btHelp.IsClicked() || (SInputs.help.IsKeyDown() && !IsInputLocked()))
		{
			SSingletonScreen<SScreenHelp>.Inst.Activate();
		}
		if (m_btOptions.IsClicked())
		{
			SSingletonScreen<SScreenOptions>.Inst.Activate();
		}

		// Quit
		if (m_btQuit.IsClicked())
		{
			Screen.SetResolution(624, 384, false);
			Application.Quit();
		}

		// Infos
		if (m_txtInfosLink1.IsClicked())
			Application.OpenURL("http://digordie.gamepedia.com");
		if (m_txtInfosLink2.IsClicked())
			Application.OpenURL("http://steamcommunity.com/app/STEAM_APP_ID/discussions");
		if (m_txtInfosLink3.IsClicked())
			Application.OpenURL("https://twitter.com/ExampleStudio");
		if (m_txtInfosLink4.IsClicked())
			Application.OpenURL("https://discord.gg/DISCORD_INVITE_CODE");

		// Background
		m_bmpBack.m_scale = Vector2.one * Mathf.Max(SOutgame.ScreenGuiSize.x / m_bmpBack.m_sprite.texture.width, SOutgame.ScreenGuiSize.y / m_bmpBack.m_sprite.texture.height);

		// Debug: delete stats
		if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.L))
		{
			SSingletonScreen<SScreenPopup>.Inst.Show(OnClearStatsConfirmed, "HOME_CONFIRM_DELETE_STATS", "COMMON_YES", "COMMON_NO", false, null, null);
		}
	}

	void OnClearStatsConfirmed()
	{
		SSteamStats.ClearAllStats();
	}

	// MISC

	void OnMultiOrCustomClicked(bool isCustom)
	{
		// Set mode
		if(isCustom)
		{
			// The custom mode is the first mod name that is neither "Solo" nor "Multi".
			SOutgame.SetModeIFN(SOutgame.ModNames.Find(x => x != "Solo" && x != "Multi"));
		}
		else
		{
			SOutgame.SetModeIFN("Multi");
		}

		// The lobby screen opens before the build check, so the outdated-build popup appears over
		// it.
		SSingletonScreen<SScreenLobbies>.Inst.Activate(true);

		// Check versions
		int buildRefPublic = SSteamStats.GetStat("system_build_public");
		int buildLocal = G.m_versionBuild;
		string branch;
		SteamApps.GetCurrentBetaName(out branch, 50);
		// An empty beta name means the default branch, recorded as "public"; only the public and
		// beta branches are compared with the minimum build.
		if (branch == null || branch == string.Empty) branch = "public";
		Debug.Log("- Check build: local=" + buildLocal + " minimum=" + buildRefPublic + " (version=" + G.m_version + " branch=" + branch + ")");
		if (branch == "public" || branch == "beta")
		{
			if (buildLocal < buildRefPublic)
			{
				Debug.LogWarning(SLoc.GetText("MESSAGE_OLD_BUILD", false, buildLocal.ToString(), branch) + " system_build_public=" + buildRefPublic);
				SSingletonScreen<SScreenPopup>.Inst.Show(OnAskToQuit, "MESSAGE_OLD_BUILD", "HOME_QUIT", "COMMON_CANCEL", false, G.m_versionBuild.ToString(), branch);
			}
		}
	}

	void OnAskToQuit()
	{
		// With false, Steam is asked to verify all installed files rather than only missing ones,
		// before the game quits.
		bool isUpdatePending = SteamApps.MarkContentCorrupt(false);
		Debug.Log("- Mark content as corrupt (" + isUpdatePending + ")");
		Application.Quit();
	}
}
