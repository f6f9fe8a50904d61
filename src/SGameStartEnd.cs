/*
 * Runs the game's lifecycle: creating a new world, joining an online session, loading, saving and
 * quitting. The public static entry points refuse to start while the loading screen is active,
 * then run the matching coroutine on SMain's coroutine runner. Each coroutine shows the loading
 * screen and calls QuitGame to tear down the previous game. It then resets GVars clocks, builds or
 * loads the world, and yields between steps so the loading percentage can redraw. All three paths
 * end in StartGame_FinalStep, which turns the HUD on and unpauses. SaveGame runs synchronously
 * within one call.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using MoonSharp.Interpreter;

public class SGameStartEnd : SSingleton<SGameStartEnd>
{
	public static void StartNewGame()
	{
		// An active loading screen is the only lock against overlapping creation, loading and
		// saving, so every entry point checks it first.
		if (SSingletonScreen<SScreenLoading>.Inst.IsActive())
		{
			Debug.LogWarning("Attempt to create a new game during a creation/saving/loading");
			return;
		}
		
		SSingletonMono<SMain>.Inst.StartCoroutine(SSingleton<SGameStartEnd>.Inst.StartNewGame_Coroutine());
	}
	
	public static void JoinMultiGame(bool skipLoadingInProgressCheck = false)
	{
		// Unlike the other entry points, joining is refused only when the loading screen is up and
		// the join-me phase is None. A join that arrives mid-handshake can therefore go ahead
		// while loading.
		if (SSingletonScreen<SScreenLoading>.Inst.IsActive() && SMessageSingleton<SMessageJoinMe>.Inst.Phase == EPhase.None)
		{
			Debug.LogWarning("Attempt to join during a creation/saving/loading");
			return;
		}
		
		SSingletonMono<SMain>.Inst.StartCoroutine(SSingleton<SGameStartEnd>.Inst.JoinMultiGame_Coroutine());
	}
	
	public static void LoadGame(string modeName, string name = null)
	{
		if (SSingletonScreen<SScreenLoading>.Inst.IsActive())
		{
			Debug.LogWarning("Attempt to load during a creation/saving/loading");
			return;
		}
		
		// The mode is set before choosing a file so that the save listing and the load use that
		// mode.
		SOutgame.SetModeIFN(modeName);
		// With no name, the last entry of GetFilesByDate("*.save") is used, without its extension.
		// If there are no saves, name stays null and nothing happens, with no message.
		if (name == null)
		{
			FileInfo[] files = SSingleton<SDataSave>.Inst.GetFilesByDate("*.save");
			if (files.Length > 0)
			{
				name = Path.GetFileNameWithoutExtension(files[files.Length - 1].Name);
			}
		}
		
		if (name != null)
		{
			SSingletonMono<SMain>.Inst.StartCoroutine(SSingleton<SGameStartEnd>.Inst.LoadGame_Coroutine(name));
		}
	}
	
	public static void SaveGame(SDataSave.SaveType saveType, string name = null, bool hideMessage = false)
	{
		if (SSingletonScreen<SScreenLoading>.Inst.IsActive())
		{
			Debug.LogWarning("Attemp to save during a creation/saving/loading");
			return;
		}
		
		// Save returns the name it actually used, which is the one shown in the confirmation
		// message.
		name = SSingleton<SDataSave>.Inst.Save(saveType, name);
		SSingletonScreen<SScreenSave>.Inst.Deactivate();
		SSingletonScreen<SScreenPause>.Inst.Deactivate();
		// Saving is reached from the save and pause screens, so both are closed and the game is
		// unpaused.
		SMain.IsPaused = false;
		if (!hideMessage)
		{
			SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_SAVED", false, name), SScreenMessages.MessageType.Normal, Vector2.up * 300f, 1.5f, 0.1f, 0.3f);
		}
		
		SMisc.ExportWorldToPNG();
		SSteamStats.SendGlobalStats();
	}
	
	/// <summary>
	/// The join and load paths pass false so an open lobby survives the teardown. A new game and
	/// the plain default close it.
	/// </summary>
	public static void QuitGame(bool closeLobby = true)
	{
		Debug.Log(SDebug.Tabs + "- QuitGame (quitLobby=" + closeLobby + ")");
		if (closeLobby)
		{
			SSingleton<SNetworkLobbies>.Inst.CloseLobby();
		}
		
		// Simulation systems are cleared first, then stats are sent, sounds are stopped and save
		// variables are cleared. In-game screens are closed last.
		SSingleton<SGame>.Inst.CleanAll();
		SSingleton<SUnits>.Inst.CleanAll();
		SSingleton<SItems>.Inst.CleanAll();
		SSingleton<SPickups>.Inst.CleanAll();
		SSingleton<SBullets>.Inst.CleanAll();
		SSingleton<SShipAI>.Inst.Clean();
		SSingleton<SEnvironment>.Inst.Clean();
		SSteamStats.UploadStats();
		SSteamStats.SendGlobalStats();
		SSingletonMono<SAudio>.Inst.KillAllSounds();
		SSingleton<SDataSave>.Inst.ClearVars();
		SSingletonScreen<SScreenInventory>.Inst.Deactivate();
		SSingletonScreen<SScreenCrafting>.Inst.Deactivate();
		SSingletonScreen<SScreenHudWorld>.Inst.Deactivate();
		SSingletonScreen<SScreenHud>.Inst.Deactivate();
		SSingletonScreen<SScreenHudNetwork>.Inst.Deactivate();
		SSingletonScreen<SScreenHudChat>.Inst.Deactivate();
		SSingletonScreen<SScreenMessages>.Inst.Deactivate();
	}
	
	private IEnumerator StartNewGame_Coroutine()
	{
		Debug.Log(SDebug.TabsBegin + "- Start new game (" + Time.realtimeSinceStartup + ") with mode \'" + SOutgame.Mode.m_name + "\' and difficulty=\'" + SOutgame.Params.m_difficulty + "\'...\n");
		// The loading screen is activated before QuitGame so the entry-point guards reject any
		// re-entry during teardown and generation.
		SSingletonScreen<SScreenLoading>.Inst.Activate();
		SGameStartEnd.QuitGame();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(0, null);
		// Each bare yield gives up one frame so the loading screen can redraw its new percentage.
		yield return null;
		// A fresh seed from 0 to 99999 is drawn for every new game.
		SOutgame.Params.m_seed = UnityEngine.Random.Range(0, 100000);
		GVars.m_simuTimeD = 0d;
		GVars.m_clock = 0.15f;
		GVars.m_achievNoElectricity = true;
		GVars.m_achievNoShoot = true;
		GVars.m_achievNoCraft = true;
		GVars.m_achievNoMK2 = true;
		// Achievements are locked if the Lua params were modified, the mode is neither "Solo" nor
		// "Multi", the start is cheated, or events are active. For example, an unmodified "Solo"
		// game with no cheats and no events leaves them unlocked.
		GVars.m_achievementsLocked = SSingleton<SDataLua>.Inst.ParamsSoloMultiModified || (SOutgame.Mode.m_name != "Solo" && SOutgame.Mode.m_name != "Multi") || SOutgame.Params.m_startCheated || SOutgame.Params.m_eventsActive;
		// The native world is reset to grid size Gs and an empty world is made, so generation
		// starts from a blank grid.
		SSingleton<SWorldDll>.Inst.ResetDll(SWorld.Gs);
		SSingleton<SWorld>.Inst.GenerateEmptyWorld();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(3, null);
		yield return null;
		// Waits for GenerateWorld to finish; it moves the progress from 4 to 97.
		yield return SSingletonMono<SMain>.Inst.StartCoroutine(GenerateWorld());
		SSingletonScreen<SScreenLoading>.Inst.Refresh(98, null);
		yield return null;
		SOutgame.Mode.OnNewGame();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(99, null);
		yield return null;
		SSingleton<SUnits>.Inst.SpawnBosses();
		// Simulation time here already includes the pre-simulation time added in GenerateWorld, so
		// the intro is timed from the end of generation.
		GVars.m_cinematicIntroTime = GVars.SimuTime;
		SSingletonScreen<SScreenLoading>.Inst.Refresh(100, null);
		yield return null;
		SSingletonScreen<SScreenCharacter>.Inst.Activate();
		StartGame_FinalStep();
		// The lobby is only created once the game has fully started.
		if (SNetwork.IsMulti())
		{
			SSingleton<SNetworkLobbies>.Inst.CreateLobby();
		}
	}
	
	private IEnumerator JoinMultiGame_Coroutine()
	{
		Debug.Log(SDebug.TabsBegin + "- Join a multi game (" + Time.realtimeSinceStartup + ") with mode \'" + SOutgame.Mode.m_name + "\' ...\n");
		SSingletonScreen<SScreenLoading>.Inst.Activate();
		SGameStartEnd.QuitGame(false);
		// QuitGame removed all units, so each player's unit reference is cleared and none points
		// at a destroyed unit.
		for (int i = 0; i < SNetwork.Players.Count; i++)
		{
			SNetwork.Players[i].m_unitPlayer = null;
		}
		
		GVars.m_simuTimeD = 0d;
		GVars.m_clock = 0.15f;
		SSingleton<SWorldDll>.Inst.ResetDll(SWorld.Gs);
		SSingleton<SWorld>.Inst.GenerateEmptyWorld();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(3, null);
		yield return null;
		// The world comes from data held by the start-infos message rather than from generation.
		// The camera format is sent right after.
		SMessageSingleton<SMessageStartInfos>.Inst.LoadWorld();
		SMessageSingleton<SMessageCamFormat>.Inst.Send();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(99, null);
		yield return null;
		// A negative hair style marks an unset character, so the character screen opens.
		if (SNetwork.GetMyPlayer().m_skinHairStyle < 0)
		{
			SSingletonScreen<SScreenCharacter>.Inst.Activate();
		}
		
		SOutgame.Mode.OnJoinGame();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(100, null);
		yield return null;
		StartGame_FinalStep();
	}
	
	private IEnumerator LoadGame_Coroutine(string name)
	{
		Debug.Log(SDebug.TabsBegin + "- Load game " + name + " (mod=" + SOutgame.Mode.m_name + ")\n");
		SSingletonScreen<SScreenLoading>.Inst.Activate();
		SGameStartEnd.QuitGame(false);
		List<ulong> connectedPlayers = new List<ulong>();
		// Other lobby members are recorded and told phase None before loading, then told Starting
		// once loading is done. Only players recorded here receive the second message.
		if (SNetwork.IsMulti() && SNetworkLobbies.CurrentLobby != null)
		{
			for (int i = 0; i < SNetwork.Players.Count; i++)
			{
				if (!SNetwork.Players[i].IsMe() && SNetwork.Players[i].m_isInLobby)
				{
					connectedPlayers.Add(SNetwork.Players[i].m_steamId);
					SMessageSingleton<SMessageJoinMe>.Inst.Send(SNetwork.Players[i].m_steamId, EPhase.None);
				}
				
			}
			
		}
		
		SSingletonScreen<SScreenLoading>.Inst.Refresh(0, null);
		yield return null;
		yield return SSingletonMono<SMain>.Inst.StartCoroutine(SSingleton<SDataSave>.Inst.LoadData(name));
		// A non-null LoadingError aborts the load. QuitGame has already run, so the player returns
		// to the home screen with no game.
		if (SSingleton<SDataSave>.Inst.LoadingError != null)
		{
			Debug.LogError("Error loading game: " + SSingleton<SDataSave>.Inst.LoadingError + "\n");
			// This one error is shown with its own text key; any other error uses the generic key
			// and passes the error string as the last argument.
			if (SSingleton<SDataSave>.Inst.LoadingError == "LOADING_ERROR_preV0.3")
			{
				SSingletonScreen<SScreenPopup>.Inst.Show(null, SSingleton<SDataSave>.Inst.LoadingError, "COMMON_OK", null, false, null);
			}
			else
			{
				SSingletonScreen<SScreenPopup>.Inst.Show(null, "LOADING_ERROR", "COMMON_OK", null, false, SSingleton<SDataSave>.Inst.LoadingError);
			}
			
			SSingletonScreen<SScreenLoading>.Inst.Deactivate();
			SSingletonScreen<SScreenHome>.Inst.Activate();
			yield break;
		}
		
		if (SNetwork.GetMyPlayer().m_skinHairStyle < 0)
		{
			Debug.Log("- Detect unset character skin, launch character window");
			SSingletonScreen<SScreenCharacter>.Inst.Activate();
		}
		
		SSingletonScreen<SScreenLoading>.Inst.Refresh(100, null);
		yield return null;
		SSingletonScreen<SScreenSave>.Inst.Deactivate();
		SSingletonScreen<SScreenPause>.Inst.Deactivate();
		StartGame_FinalStep();
		if (SNetwork.IsMulti())
		{
			// A multiplayer save loaded without a lobby creates one. Otherwise the recorded
			// players are re-invited with phase Starting.
			if (SNetworkLobbies.CurrentLobby == null)
			{
				SSingleton<SNetworkLobbies>.Inst.CreateLobby();
			}
			else
			{
				for (int i = 0; i < connectedPlayers.Count; i++)
				{
					SMessageSingleton<SMessageJoinMe>.Inst.Send(connectedPlayers[i], EPhase.Starting);
				}
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Shared final step of new, join and load. World, minimap and environment are brought up to
	/// date before the mode hook runs. The in-game screens open and the menu screens close, then
	/// SGame finishes and pausing is cleared.
	/// </summary>
	private void StartGame_FinalStep()
	{
		SSingleton<SWorld>.Inst.OnStartGame_FinalStep();
		SMisc.ExportWorldToPNG();
		SSingleton<SMinimap>.Inst.ReloadMinimapWorld();
		SSingleton<SEnvironment>.Inst.OnLoad();
		SOutgame.Mode.OnStartGame_FinalStep();
		SSingletonScreen<SScreenInventory>.Inst.Activate();
		SSingletonScreen<SScreenCrafting>.Inst.Activate();
		SSingletonScreen<SScreenHudWorld>.Inst.Activate();
		SSingletonScreen<SScreenHud>.Inst.Activate();
		SSingletonScreen<SScreenHudNetwork>.Inst.Activate();
		SSingletonScreen<SScreenHudChat>.Inst.Activate();
		SSingletonScreen<SScreenMessages>.Inst.Activate();
		SSingletonScreen<SScreenHome>.Inst.Deactivate();
		SSingletonScreen<SScreenLoading>.Inst.Deactivate();
		SSingletonScreen<SScreenChooseMultiOptions>.Inst.Deactivate();
		SSingletonScreen<SScreenLobbies>.Inst.Deactivate();
		// Only custom modes are remembered as the last custom mode.
		if (SOutgame.IsModeCustom())
		{
			SDataOptions.LastCustomMode = SOutgame.Mode.m_name;
		}
		
		SSingleton<SGame>.Inst.OnStartFinalStep();
		SMain.IsPaused = false;
		Debug.Log(SDebug.TabsEnd + "- Start game complete (achievementsLocked=" + GVars.m_achievementsLocked + ")\n");
	}
	
	/// <summary>
	/// Builds a new world over the loading screen in stages: ground generation, per-cell content,
	/// lighting, then water and plant pre-simulation. Each stage advances the progress value.
	/// </summary>
	private IEnumerator GenerateWorld()
	{
		Debug.Log(SDebug.Tabs + "- GenerateWorld()... (mod=" + SOutgame.Mode.m_name + ")");
		SSingletonScreen<SScreenLoading>.Inst.Refresh(4, "GENERATION_START");
		yield return null;
		SOutgame.Mode.GenerateGround();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(10, "GENERATION_START");
		yield return null;
		// Every cell's own content is written back through SetContent, so SetContent's per-cell
		// handling runs over the whole generated grid.
		for (int i = 0; i < SWorld.Gs.x; i++)
		{
			for (int j = 0; j < SWorld.Gs.y; j++)
			{
				SSingleton<SWorld>.Inst.SetContent(i, j, SWorld.Grid[i, j].GetContent());
			}
			
		}
		
		SSingletonScreen<SScreenLoading>.Inst.Refresh(11, "GENERATION_START");
		yield return null;
		SSingleton<SWorld>.Inst.UpdateLightSunValue();
		// Fifteen lighting passes cover cells 1 to Gs-1 on each axis, so row 0 and column 0 are
		// outside the processed square.
		for (int i = 0; i < 15; i++)
		{
			SSingleton<SWorldDll>.Inst.ProcessLightingSquare(new int2(1, 1), new int2(SWorld.Gs.x - 1, SWorld.Gs.y - 1), default(RectInt));
		}
		
		SSingletonScreen<SScreenLoading>.Inst.Refresh(14, "GENERATION_LIGHT");
		yield return null;
		G.m_sunLight = 1f;
		for (int i = 0; i < 42; i++)
		{
			// In the editor, fast auto-create skips these steps entirely during the first 5
			// seconds of play time. Skipped steps add no time and do not refresh progress.
			if (UnityEngine.Application.isEditor && G.m_autoCreateMode != null && G.m_autoCreateMode_Fast && UnityEngine.Time.time < 5f)
			{
				continue;
			}
			
			// Rain falls only in the first 15 times the mode's multiplier steps. A multiplier of 1
			// rains for i from 0 to 14 and uses base water for the remaining 27 steps.
			bool isRaining = i < 15f * SOutgame.Mode.GetGenerationWater_WaterPartMult();
			double dt = SOutgame.Mode.GetGenerationWater_DtDuration();
			// Simulation time advances by the mode's step, and world time is set equal to it so
			// both clocks agree after generation.
			GVars.m_simuTimeD += dt;
			GVars.m_worldTimeD = GVars.m_simuTimeD;
			SSingleton<SWorldDll>.Inst.ProcessWater(GVars.m_simuTimeD, dt, isRaining ? WaterMapType.RainWater : WaterMapType.BaseWater, 100);
			// Progress runs from 15 to 68: at i = 41, 15 + 41*55/42 is 68.69, which truncates to
			// 68.
			SSingletonScreen<SScreenLoading>.Inst.Refresh((int)(15f + i * 55 / 42f), "GENERATION_WATER");
			yield return null;
		}
		
		for (int i = 0; i < 25; i++)
		{
			if (UnityEngine.Application.isEditor && G.m_autoCreateMode != null && G.m_autoCreateMode_Fast && UnityEngine.Time.time < 5f)
			{
				continue;
			}
			
			// Twenty-five fixed 6-second steps add 150 seconds of simulation. Each step relights
			// the same interior square, and progress goes from 71 to 95.
			double dt = 6d;
			GVars.m_simuTimeD += dt;
			GVars.m_worldTimeD = GVars.m_simuTimeD;
			SSingleton<SWorldDll>.Inst.ProcessSimu(GVars.m_simuTimeD, dt, true);
			SSingleton<SWorldDll>.Inst.ProcessLightingSquare(new int2(1, 1), new int2(SWorld.Gs.x - 1, SWorld.Gs.y - 1), default(RectInt));
			SSingletonScreen<SScreenLoading>.Inst.Refresh(71 + i, "GENERATION_PLANTS");
			yield return null;
		}
		
		SOutgame.Mode.OnPresimulationFinished();
		SSingletonScreen<SScreenLoading>.Inst.Refresh(97, "GENERATION_FINAL");
		yield return null;
	}
}
