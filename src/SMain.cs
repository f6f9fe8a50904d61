/*
 * Starts the application and runs it every frame. Awake reads the version files, sets up the
 * window and frame rate, and records the start time. Update waits for Steam (or the skip flag) and
 * frame 10, runs InitApp once, and then calls UpdateApp each frame. UpdateApp advances the real,
 * simulation and world clocks, then updates subsystems, the simulation when playing and unpaused,
 * screens and network world sync. OnGUI runs the callbacks queued this frame, and LateUpdate
 * flushes outgoing network messages. Static properties expose this singleton's per-frame values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SMain : SSingletonMono<SMain>
{
	// Non static part
	// ---------------

	public delegate void OnGuiCallback();
	
	private bool m_initialized;
	/// <summary>
	/// Seconds taken from DateTime.Now.Ticks in Awake. GetTimeReal and GetTimeRealF subtract it, so
	/// they return time since Awake.
	/// </summary>
	private double m_timeAppStart;
	private float m_timeFrame;
	private float m_deltaTimeFrame;
	/// <summary>
	/// These starting values only apply until the first UpdateApp overwrites both deltas.
	/// </summary>
	private double m_simuDeltaTimeD = 0.05;
	private double m_worldDeltaTimeD = 0.025;
	/// <summary>
	/// Exponentially smoothed frame rate, seeded at 10 so the first averages have a base.
	/// </summary>
	private float m_fps = 10f;
	private bool m_isPaused;
	/// <summary>
	/// Last frame on which no game was playing. UpdateApp keeps the first three playing frames
	/// after it at a tiny step.
	/// </summary>
	private int m_lastFrameNotPlaying;
	/// <summary>
	/// Smoothed ratio of simulation step to engine delta time.
	/// </summary>
	private float m_speedRatio_Simu_Time = 1f;
	/// <summary>
	/// Smoothed ratio of world step to simulation step.
	/// </summary>
	private float m_speedRatio_World_Simu = 1f;
	/// <summary>
	/// Cleared at the start of every Update, so a callback runs only in the OnGUI calls of the
	/// frame it was added in.
	/// </summary>
	private List<OnGuiCallback> m_onGuiCallbacksCurrentFrame = new List<OnGuiCallback>();
	
	public bool IsInitialized()
	{
		return m_initialized;
	}
	
	public float GetTimeRealF()
	{
		// Ticks are divided as decimals to get seconds before conversion, then the start time is
		// subtracted.
		decimal ticks = new decimal(System.DateTime.Now.Ticks);
		return (float)((double)(ticks / new decimal(TimeSpan.TicksPerSecond)) - m_timeAppStart);
	}
	
	public double GetTimeReal()
	{
		decimal ticks = new decimal(System.DateTime.Now.Ticks);
		return (double)(ticks / new decimal(TimeSpan.TicksPerSecond)) - m_timeAppStart;
	}

	protected void Awake()
	{
		// General
		G.m_version = float.Parse((Resources.Load("version_number") as TextAsset).text, System.Globalization.CultureInfo.InvariantCulture);
		int versionBuild = int.Parse((Resources.Load("version_build") as TextAsset).text);
		int devModeBoost = 0;
		// Editor builds add 0 to the build number and player builds add 1.
		if (UnityEngine.Application.isEditor)
		{
			devModeBoost = 0;
		}
		else
		{
			devModeBoost = 1;
		}

		G.m_versionBuild = versionBuild + devModeBoost;
		Debug.Log(SDebug.TabsBegin + "- Start Application (" + Time.realtimeSinceStartup + "s). Version = " + G.m_version + " (build " + G.m_versionBuild + ")...\n");
		Screen.SetResolution(624, 384, false);
		Application.runInBackground = true;
		Application.targetFrameRate = 120;
		// Records the start time on the same tick-to-second scale that GetTimeReal uses.
		m_timeAppStart = (double)(new decimal(DateTime.Now.Ticks) / new decimal(TimeSpan.TicksPerSecond));
		Debug.Log(SDebug.Tabs + "- Steam initialized: " + SteamManager.Initialized + "\n");
		// Without Steam, and without the skip flag, only the error message is shown. Update never
		// calls InitApp in that state, so the app stays on that message.
		if ((!(SteamManager.Initialized) && !(G.m_skipSteam)))
		{
			SSingletonScreen<SScreenDebug>.Inst.AddDebugMessage("Error launching Dig or Die: Steam not initialized.\n\nPlease launch the game from your Steam client. If you did, restarting your computer will probably solve the issue.");
			return;
		}
		
		SSingleton<SLoc>.Inst.InitBase();
		Debug.Log(SDebug.TabsEnd + "- Application started (" + Time.realtimeSinceStartup + "s). Version = " + G.m_version + " (build " + G.m_versionBuild + ")...\n");
	}

	protected void Update()
	{
		m_onGuiCallbacksCurrentFrame.Clear();
		// Initialisation waits until frame 11 or later and until Steam is ready or skipped. That
		// frame returns without updating.
		if ((!(this.m_initialized) && (SteamManager.Initialized || G.m_skipSteam) && (Time.frameCount > 10)))
		{
			InitApp();
			return;
		}
		
		if (m_initialized)
		{
			UpdateApp();
		}
		
	}

	protected void OnGUI()
	{
		if (G.m_debugCrashesFull)
		{
			Debug.Log("SMain.OnGUI start");
		}
		
		// Unity may call OnGUI several times per frame, so every queued callback runs on each
		// call.
		for (int i = 0; i < m_onGuiCallbacksCurrentFrame.Count; i++)
		{
			m_onGuiCallbacksCurrentFrame[i]();
		}
		
		if (G.m_debugCrashesFull)
		{
			Debug.Log("SMain.OnGUI end");
		}
		
	}

	protected void OnApplicationFocus(bool focus)
	{
		// Audio is muted while the window is unfocused and restored when focus returns.
		AudioListener.volume = focus ? 1 : 0;
	}

	protected void OnApplicationQuit()
	{
		SSingleton<SWorldDll>.Inst.QuitDll();
	}
	
	private void InitApp()
	{
		Debug.Log(SDebug.TabsBegin + "- Init application (" + Time.realtimeSinceStartup + "s)...\n");
		Time.timeScale = 1f;
		GVars.m_simuTimeD = 0d;
		GVars.m_worldTimeD = 0d;
		// Fills G.m_randomList with new random values each time the app starts.
		for (int i = 0; i < G.m_randomList.Length; i++)
		{
			G.m_randomList[i] = UnityEngine.Random.value;
		}
		
		G.m_cameraUI = GameObject.Find("_CameraUI").GetComponent<Camera>();
		G.m_cameraWorld = GameObject.Find("_CameraWorld").GetComponent<Camera>();
		SteamUtils.SetOverlayNotificationPosition(ENotificationPosition.k_EPositionBottomLeft);
		SSingleton<SResources>.Inst.InitBase();
		SSingleton<SOutgame>.Inst.InitBase();
		SSingleton<SNetwork>.Inst.InitBase();
		SSingleton<SNetworkMessages>.Inst.InitBase();
		SSingleton<SNetworkLobbies>.Inst.InitBase();
		SSingleton<SSteamStats>.Inst.InitBase();
		SSingleton<SDataSave>.Inst.InitBase();
		SSingleton<SInputs>.Inst.InitBase();
		SSingleton<SDisplay>.Inst.InitBase();
		SScreen.InitScreens();
		SSingleton<SParticles>.Inst.InitBase();
		SSingleton<SWorldDll>.Inst.InitBase();
		SSingleton<SMinimap>.Inst.InitBase();
		SSingleton<SShipAI>.Inst.InitBase();
		SSingleton<SEnvironment>.Inst.InitBase();
		SSingleton<SUnits>.Inst.InitBase();
		SSingleton<SWorld>.Inst.InitBase();
		SSingleton<SItems>.Inst.InitBase();
		SSingleton<SPickups>.Inst.InitBase();
		SSingleton<SDataLua>.Inst.InitBase();
		SSingletonScreen<SScreenDebug>.Inst.Activate();
		SSingletonScreen<SScreenTooltip>.Inst.Activate();
		// In the editor with an auto-create mode set, a game starts immediately instead of showing
		// the launcher.
		if (UnityEngine.Application.isEditor && G.m_autoCreateMode != null)
		{
			StartCoroutine(AutoCreate_Coroutine());
		}
		else
		{
			SSingletonScreen<SScreenLauncher>.Inst.Activate();
		}
		
		// This is set last, so UpdateApp first runs on the next frame.
		m_initialized = true;
		Debug.Log(SDebug.TabsEnd + "- Init application complete (" + Time.realtimeSinceStartup + "s)\n");
	}
	
	private IEnumerator AutoCreate_Coroutine()
	{
		// Waits one frame after initialisation before setting up the test game.
		yield return null;
		SOutgame.SetModeIFN(G.m_autoCreateMode);
		// A clone of the Lua "params" description is used, so the edits below leave the
		// description untouched.
		SOutgame.Params = SDataLua.GetDesc<CParams>("params").Clone<CParams>();
		SOutgame.Params.m_difficulty = 0;
		SOutgame.Params.m_hostId = SNetwork.MySteamID;
		SOutgame.Params.m_hostName = SNetwork.MySteamName;
		SOutgame.Params.m_gameName = "Test";
		SOutgame.Params.m_visibility = 1;
		SGameStartEnd.StartNewGame();
	}

	private void UpdateApp()
	{
		if (G.m_debugCrashesFull)
		{
			Debug.Log("SMain.UpdateApp start");
		}
		
		SDebug.BeginFPS("Scripts");
		// Clock
		float timeFrame = GetTimeRealF();
		m_deltaTimeFrame = timeFrame - m_timeFrame;
		m_timeFrame = timeFrame;
		// When paused, timeScale becomes 0. When not paused, a timeScale of 0 is put back to 1 and
		// any other value is kept.
		Time.timeScale = SMain.IsPaused ? 0f : (Time.timeScale == 0f ? 1f : Time.timeScale);
		// Example: with m_fps at 10 and a 0.02-second frame, 1/0.02 is 50, so the new value is
		// 0.8*10 + 0.2*50 = 18. A zero delta keeps the old value.
		m_fps = 0.8f * m_fps + 0.2f * (m_deltaTimeFrame != 0f ? 1f / m_deltaTimeFrame : m_fps);
		// The step is capped at 0.2 seconds times timeScale and then scaled by the game's speed. A
		// 0.5-second stall with speed 1 advances only 0.2 seconds, and pausing gives 0.
		m_simuDeltaTimeD = Math.Min(0.2 * Time.timeScale, Time.deltaTime) * (SOutgame.Params != null ? SOutgame.Params.m_speedSimu : 1f);
		// During the three frames after a save, the step is capped further at 0.02 times
		// timeScale.
		if (Time.frameCount < SSingleton<SDataSave>.Inst.LastSaveFrame + 3)
		{
			m_simuDeltaTimeD = Math.Min(0.02 * Time.timeScale, m_simuDeltaTimeD);
		}
		
		// For the first three frames after play begins, the step is forced to 0.001.
		if (!SGame.Playing)
		{
			m_lastFrameNotPlaying = Time.frameCount;
		}
		else if (Time.frameCount <= m_lastFrameNotPlaying + 3)
		{
			m_simuDeltaTimeD = 0.001f;
		}
		
		GVars.m_simuTimeD += m_simuDeltaTimeD;
		// World time is capped at 0.025 seconds times timeScale per frame. With locked speed it
		// follows the simulation step times the world speed instead.
		m_worldDeltaTimeD = Math.Min(0.025 * Time.timeScale, Time.deltaTime) * (SOutgame.Params != null ? SOutgame.Params.m_speedSimuWorld : 1f);
		if (SOutgame.Params != null && SOutgame.Params.m_speedSimuWorldLocked)
		{
			m_worldDeltaTimeD = m_simuDeltaTimeD * (SOutgame.Params != null ? SOutgame.Params.m_speedSimuWorld : 1f);
		}
		
		GVars.m_worldTimeD += m_worldDeltaTimeD;
		// A zero engine delta counts as ratio 1. Both ratios are smoothed with weight 0.1 per
		// frame.
		float speedRatio_Simu_Real = Time.deltaTime != 0f ? (float)m_simuDeltaTimeD / Time.deltaTime : 1f;
		m_speedRatio_Simu_Time = 0.9f * m_speedRatio_Simu_Time + 0.1f * speedRatio_Simu_Real;
		float speedRatio_World_Simu = (float)m_simuDeltaTimeD != 0f ? (float)m_worldDeltaTimeD / (float)m_simuDeltaTimeD : 1f;
		m_speedRatio_World_Simu = 0.9f * m_speedRatio_World_Simu + 0.1f * speedRatio_World_Simu;
		
		// Outgame
		SSingleton<SOutgame>.Inst.UpdateBase();
		SSingleton<SResources>.Inst.UpdateBase();
		SSingleton<SNetwork>.Inst.UpdateBase();
		SSingleton<SNetworkMessages>.Inst.UpdateBase();
		// Incoming messages are handled before the game update, and outgoing ones are sent in
		// LateUpdate after it.
		SSingleton<SNetworkMessages>.Inst.ReceiveAllMessages();
		SSingleton<SNetworkLobbies>.Inst.UpdateBase();
		SSingleton<SInputs>.Inst.UpdateBase();
		SSingleton<SDebug>.Inst.UpdateBase();
		// Game
		if (SGame.Playing && G.m_player != null)
		{
			if (!m_isPaused)
			{
				SSingleton<SUnits>.Inst.UpdateSimuBase();
				SSingleton<SItems>.Inst.UpdateSimuBase();
				SSingleton<SItemsNetwork>.Inst.UpdateSimuBase();
				SSingleton<SPickups>.Inst.UpdateSimuBase();
				SSingleton<SBullets>.Inst.UpdateSimuBase();
				SSingleton<SShipAI>.Inst.UpdateSimuBase();
				SSingleton<SEnvironment>.Inst.UpdateSimuBase();
				SSingleton<SGame>.Inst.UpdateSimuBase();
				SSingleton<SWorld>.Inst.UpdateSimuBase();
			}
			
			SSingleton<SGame>.Inst.UpdateBase();
			SSingleton<SMinimap>.Inst.UpdateBase();
			SSingleton<SDrawWorld>.Inst.UpdateBase();
			SSingleton<SParticles>.Inst.UpdateBase();
		}
		
		// Screens
		SScreen.OnUpdateAll();
		SSingleton<SDisplay>.Inst.UpdateBase();
		// Multi
		if (SGame.Playing && !m_isPaused)
		{
			// World network sync also stops while paused.
			SSingleton<SWorldNetwork>.Inst.UpdateBase();
		}
		
		// Debug
		SDebug.EndFPS("Scripts", float.MinValue);
		SDebug.EndFPS("DT real", SMain.DeltaTimeFrame);
		SDebug.EndFPS("DT simu", SMain.SimuDeltaTime);
		SSingleton<SDebug>.Inst.UpdateFPS();
		if (G.m_debugCrashesFull)
		{
			Debug.Log("SMain.UpdateApp end");
		}
		
	}

	protected void LateUpdate()
	{
		if (m_initialized)
		{
			SSingleton<SNetworkMessages>.Inst.SendAllMessages();
		}
		
	}
	
	public static float TimeFrame
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_timeFrame;
		}
	}
	
	public static float DeltaTimeFrame
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_deltaTimeFrame;
		}
	}
	
	public static bool IsPaused
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_isPaused;
		}
		set
		{
			SSingletonMono<SMain>.Inst.m_isPaused = value;
		}
	}

	public static float SimuDeltaTime
	{
		get
		{
			return (float)SSingletonMono<SMain>.Inst.m_simuDeltaTimeD;
		}
	}
	
	public static double SimuDeltaTimeD
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_simuDeltaTimeD;
		}
	}
	
	public static double WorldDeltaTimeD
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_worldDeltaTimeD;
		}
	}
	
	public static float FPS
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_fps;
		}
	}
	
	public static float SpeedRatio_Simu_Time
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_speedRatio_Simu_Time;
		}
	}
	
	public static float SpeedRatio_World_Simu
	{
		get
		{
			return SSingletonMono<SMain>.Inst.m_speedRatio_World_Simu;
		}
	}
	
	/// <summary>
	/// Callbacks added during Update run in that frame's OnGUI and are dropped at the next Update.
	/// </summary>
	public static void AddGuiCallbackCurrentFrame(SMain.OnGuiCallback callback)
	{
		SSingletonMono<SMain>.Inst.m_onGuiCallbacksCurrentFrame.Add(callback);
	}
}
