/*
 * The game in progress. Playing is true from the end of a start (new game, join or load) until
 * QuitGame. Each simulation step advances the day clock (dawn ends the night for the mode), the
 * clouds and rain, the lava pressure, the intro and rocket cinematics and the autosave. Each frame
 * moves the world camera after the local player, applies the zoom and shakes, counts the play
 * time, finds the mouse in the world and picks the music ambiance.
 */
using UnityEngine;

public class SGame : SSingleton<SGame>
{
	/// <summary>
	/// Half the height of the world camera's view, in cells, at zoom 1.
	/// </summary>
	const float CamOrthoSize = 7f;
	/// <summary>
	/// The intro: black for 1 s, fading in over 2 s, the player without control for 5 s.
	/// </summary>
	const float IntroDuration = 5f;
	/// <summary>
	/// Seconds from the liftoff to the end of the game; the screen goes black in the last 2.
	/// </summary>
	const float LiftoffDuration = 10f;
	/// <summary>
	/// Days of one lava pressure cycle.
	/// </summary>
	const float LavaCycleDays = 4f;

	bool m_playing;
	float m_gameStartTime;
	Vector2 m_mouseWorldPos;
	float m_rainRate;
	float m_lavaPressure;
	Vector2 m_camPos;
	Vector2 m_shake;
	bool m_shakeFade;
	float m_lastAutosaveTime;

	public static bool Playing => Inst.m_playing;
	public static Vector2 MouseWorldPos => Inst.m_mouseWorldPos;
	public static int2 MouseWorldPosInt => new int2(Mathf.FloorToInt(Inst.m_mouseWorldPos.x), Mathf.FloorToInt(Inst.m_mouseWorldPos.y));
	/// <summary>
	/// The cell under the mouse; an empty cell off the grid or with no grid.
	/// </summary>
	public static CCell MouseCell
	{
		get
		{
			int2 p = MouseWorldPosInt;
			return SWorld.Grid != null && SWorld.IsInWorld(p, 0) ? SWorld.Grid[p.x, p.y] : default(CCell);
		}
	}
	public static bool HideUI => SScreenHud.m_hideUIOption || CinematicNoUINorSave;
	public static float CinematicBlackAlpha
	{
		get
		{
			float t = GVars.SimuTime - GVars.m_cinematicIntroTime;
			float intro = IsIntroRunning() ? Mathf.Clamp01(1f - (t - 1f) / 2f) : 0f;
			float end = GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff ? Mathf.Clamp01((GVars.SimuTime - GVars.m_cinematicRocketStepStartTime - LiftoffDuration + 2f) / 2f) : 0f;
			return Mathf.Max(intro, end);
		}
	}
	public static bool CinematicNoUINorSave => IsIntroRunning() || GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff;
	public static bool CinematicPlayerNoControl => CinematicNoUINorSave || GItems.rocketTop.GetVars(SNetwork.GetMyPlayer()).IsInRocketTop;
	/// <summary>
	/// Simulation time when the game in progress started (or was joined or loaded).
	/// </summary>
	public static float GameStartTime => Inst.m_gameStartTime;
	/// <summary>
	/// Pushes the lava up: from 0 to 1 along its cycle, more during an eruption.
	/// </summary>
	public static float LavaPressure => Inst.m_lavaPressure;
	/// <summary>
	/// How much it rains where the camera is, from 0 to 1.
	/// </summary>
	public static float RainRate => Inst.m_rainRate;

	static bool IsIntroRunning() { return GVars.m_cinematicIntroTime >= 0f; }

	public static float GetCloudPosX() { return GVars.m_cloudPosRatio * SWorld.Gs.x; }
	/// <summary>
	/// Half the night in clock units: the night is centred on midnight (clock 0).
	/// </summary>
	public static float GetNightClockHalfDuration() { return 0.5f * SOutgame.Params.m_nightDuration / SOutgame.Params.m_dayDurationTotal; }
	public static bool IsNight()
	{
		float h = GetNightClockHalfDuration();
		return GVars.m_clock < h || GVars.m_clock >= 1f - h;
	}
	public static bool IsRocketPrepOrLaunch() { return GVars.m_cinematicRocketStep != GVars.RocketStep._Inactive; }

	/// <summary>
	/// The camera's view in world units, grown by margin on each side.
	/// </summary>
	public static Rect GetRectAroundScreenF(Vector2 margin)
	{
		return new Rect(G.m_camMin - margin, G.m_camMax - G.m_camMin + 2f * margin);
	}

	/// <summary>
	/// Moves the camera by amplitude (in pixels of a cell) towards angleDeg; with fade the shake
	/// dies away over a few frames, otherwise it lasts one frame. The screen shaking option
	/// reduces it (1) or removes it (2).
	/// </summary>
	public static void ShakeCam(float angleDeg, float amplitude, bool fade)
	{
		float mult = SDataOptions.ScreenShaking.Value == 0 ? 1f : SDataOptions.ScreenShaking.Value == 1 ? 0.3f : 0f;
		Inst.m_shake = SMisc.GetVector(angleDeg * Mathf.Deg2Rad, amplitude * mult / G.m_textureResolution);
		Inst.m_shakeFade = fade;
	}

	//----------------------
	// Start and end

	public void OnStartFinalStep()
	{
		// A loaded host or solo game has no unit yet for its own player.
		CPlayer me = SNetwork.GetMyPlayer();
		if (!SNetwork.IsClient() && !me.HasUnitPlayer())
		{
			SUnits.SpawnUnit(GUnits.player, me.m_posSaved != Vector2.zero ? me.m_posSaved : SWorld.GetBestValidSpawnPoint(false), me.m_unitPlayerId);
		}
		m_playing = true;
		m_gameStartTime = GVars.SimuTime;
		m_lastAutosaveTime = GVars.SimuTime;
		m_camPos = G.m_player != null ? G.m_player.PosCenter : (Vector2)SOutgame.Params.m_spawnPos;
	}

	public void CleanAll()
	{
		m_playing = false;
		m_rainRate = 0f;
		m_lavaPressure = 0f;
		m_shake = Vector2.zero;
		G.m_zoom = 1f;
	}

	/// <summary>
	/// Refuses (false) for a client, during a cinematic or the rocket, during an event that
	/// prevents saving, out of a game, and while paused unless asked from the pause menu.
	/// </summary>
	public bool CheckSave(bool fromMenu = false)
	{
		if (SNetwork.IsClient())
		{
			SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_CANNOT_SAVE_CLIENT"), SScreenMessages.MessageType.Red, Vector2.up * 300f);
			return false;
		}
		return m_playing && !CinematicNoUINorSave && !IsRocketPrepOrLaunch() && !SEnvironment.GetEnvironmentCurrent().m_preventSave && (fromMenu || !SMain.IsPaused);
	}

	//----------------------
	// Rocket

	/// <summary>
	/// A rocket is its top at pos, five tanks below it and the engine below them.
	/// </summary>
	public bool CheckRocketIntegrity(int2 pos)
	{
		if (pos.y < 6)
		{
			return false;
		}
		for (int i = 1; i < 6; i++)
		{
			if (SWorld.Grid[pos.x, pos.y - i].m_contentId != GItems.rocketTank.m_id)
			{
				return false;
			}
		}
		return SWorld.Grid[pos.x, pos.y].m_contentId == GItems.rocketTop.m_id && SWorld.Grid[pos.x, pos.y - 6].m_contentId == GItems.rocketEngine.m_id;
	}

	/// <summary>
	/// The player gets into the rocket's top; the first one starts the countdown.
	/// </summary>
	public void RocketActivation(CPlayer player, int2 pos)
	{
		GItems.rocketTop.GetVars(player).IsInRocketTop = true;
		if (!IsRocketPrepOrLaunch())
		{
			GVars.m_cinematicRocketPos = new Vector2(pos.x + 0.5f, pos.y);
			ChangeCinematicRocketStep(GVars.RocketStep.Count0_50, GVars.m_postGame);
		}
	}

	/// <summary>
	/// Sets the rocket step here (the host also sends it). The liftoff takes the rocket off the
	/// grid and its blast kills the local player if left beside it; postGame ends the game.
	/// </summary>
	public void ChangeCinematicRocketStep_local(GVars.RocketStep step, bool postGame)
	{
		Debug.Log(SDebug.Tabs + "- Rocket step " + step + " (postGame=" + postGame + ")");
		GVars.m_cinematicRocketStep = step;
		GVars.m_cinematicRocketStepStartTime = GVars.SimuTime;
		CPlayer me = SNetwork.GetMyPlayer();
		if (step == GVars.RocketStep.Liftoff)
		{
			int2 top = new int2(GVars.m_cinematicRocketPos);
			for (int i = 0; i < 7 && !SNetwork.IsClient(); i++)
			{
				SSingleton<SWorld>.Inst.DestroyCell(new int2(top.x, top.y - i), 0);
			}
			if (me.HasUnitPlayerAlive() && !GItems.rocketTop.GetVars(me).IsInRocketTop && (me.m_unitPlayer.PosCenter - new Vector2(top.x, top.y - 6)).magnitude < 6f)
			{
				me.m_unitPlayer.Damage(me.m_unitPlayer.GetHp(), null, true, "rocket");
			}
		}
		if (postGame && !GVars.m_postGame)
		{
			GVars.m_postGame = true;
			SDataOptions.GameFinished = true;
			foreach (CPlayer player in SNetwork.Players)
			{
				GItems.rocketTop.GetVars(player).IsInRocketTop = false;
				if (!SNetwork.IsClient() && player.HasUnitPlayer())
				{
					SOutgame.Mode.CreateInitialPlayerItems(player);
				}
			}
			SSingletonScreen<SScreenCredits>.Inst.SetEndGame();
			SSingletonScreen<SScreenCredits>.Inst.Activate();
		}
	}

	void ChangeCinematicRocketStep(GVars.RocketStep step, bool postGame)
	{
		SMessageSingleton<SMessageRocketChangeStep>.Inst.Send(step, postGame);
		ChangeCinematicRocketStep_local(step, postGame);
	}

	/// <summary>
	/// The host moves the countdown on: 0 to 50% in half the preparation, a wait until every player
	/// with a unit is in, 50 to 100% in the other half, then the liftoff, then the end.
	/// </summary>
	void UpdateRocket()
	{
		float t = GVars.SimuTime - GVars.m_cinematicRocketStepStartTime;
		float half = SOutgame.Params.m_rocketPreparationDuration / 2f;
		if (GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff)
		{
			// Accelerates at 6 cells/s².
			GVars.m_cinematicRocketPos.y += 6f * t * SMain.SimuDeltaTime;
		}
		if (SNetwork.IsClient())
		{
			return;
		}
		if (GVars.m_cinematicRocketStep == GVars.RocketStep.Count0_50 && t > half)
		{
			ChangeCinematicRocketStep(GVars.RocketStep.Count50_Wait, GVars.m_postGame);
		}
		else if (GVars.m_cinematicRocketStep == GVars.RocketStep.Count50_Wait && SNetwork.Players.TrueForAll(p => !p.HasUnitPlayer() || GItems.rocketTop.GetVars(p).IsInRocketTop))
		{
			ChangeCinematicRocketStep(GVars.RocketStep.Count50to100, GVars.m_postGame);
		}
		else if (GVars.m_cinematicRocketStep == GVars.RocketStep.Count50to100 && t > half)
		{
			ChangeCinematicRocketStep(GVars.RocketStep.Liftoff, GVars.m_postGame);
		}
		else if (GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff && t > LiftoffDuration)
		{
			ChangeCinematicRocketStep(GVars.RocketStep._Inactive, true);
		}
	}

	//----------------------
	// Updates

	protected override void OnUpdateSimu()
	{
		float dt = SMain.SimuDeltaTime;
		CParams p = SOutgame.Params;

		// Day clock; dawn ends the night (the host counts it, clients get it from the host).
		float h = GetNightClockHalfDuration();
		float clockPrev = GVars.m_clock;
		GVars.m_clock += dt / p.m_dayDurationTotal;
		if (GVars.m_clock >= 1f)
		{
			GVars.m_clock -= 1f;
		}
		if (clockPrev < h && GVars.m_clock >= h && !SNetwork.IsClient())
		{
			SOutgame.Mode.OnEndOfNight();
		}
		SSingleton<SWorld>.Inst.UpdateLightSunValue();

		// The cloud crosses the world once a day; the rain comes down under it.
		GVars.m_cloudPosRatio = SMisc.Modulo(GVars.m_cloudPosRatio + dt / p.m_dayDurationTotal, 1f);
		CEnvironment env = SEnvironment.GetEnvironmentCurrent();
		float rain = Mathf.Clamp01(1f - Mathf.Abs(m_camPos.x - GetCloudPosX()) / p.m_cloudRadius) * Mathf.Clamp01(env.m_rainQuantityModifier);
		m_rainRate = Mathf.MoveTowards(m_rainRate, rain, 0.2f * dt);

		// Lava pressure: a slow cycle, raised towards 2 during an eruption.
		m_lavaPressure = 0.5f - 0.5f * Mathf.Cos(2f * Mathf.PI * GVars.SimuTime / (LavaCycleDays * p.m_dayDurationTotal));
		if (env.m_eruption)
		{
			m_lavaPressure = Mathf.Lerp(GVars.m_eruptionStartPressure, 2f, env.GetBeginEndSmoothingValue(10f));
		}

		// Cinematics
		if (IsIntroRunning() && GVars.SimuTime > GVars.m_cinematicIntroTime + IntroDuration)
		{
			GVars.m_cinematicIntroTime = -1f;
		}
		UpdateRocket();

		// Autosave, the given number of times a day
		int nbAutosaves = SDataOptions.AutosaveFrequency.Value;
		if (nbAutosaves > 0 && GVars.SimuTime > m_lastAutosaveTime + p.m_dayDurationTotal / nbAutosaves && !SNetwork.IsClient() && CheckSave())
		{
			m_lastAutosaveTime = GVars.SimuTime;
			SGameStartEnd.SaveGame(SDataSave.SaveType.AutoSave);
		}
	}

	protected override void OnUpdate()
	{
		UpdateCamera();
		// Play time, for the stats
		SSingleton<SSteamStats>.Inst.IncreasePlayTime();

		// The mouse in the world, through the camera just placed
		Vector2 mouseFromCenter = (Vector2)Input.mousePosition - new Vector2(Screen.width, Screen.height) / 2f;
		m_mouseWorldPos = (Vector2)G.m_cameraWorld.transform.position + mouseFromCenter * (2f * G.m_cameraWorld.orthographicSize / Screen.height);

		// Music, unless the credits play theirs
		if (!SSingletonScreen<SScreenCredits>.Inst.IsActive(false))
		{
			SAudio.SetAmbiance(IsNight() || IsRocketPrepOrLaunch() ? SAudio.Ambiance.NightOrLaunch : IsBossFighting() ? SAudio.Ambiance.BossFight : SAudio.Ambiance.Day);
		}
	}

	/// <summary>
	/// The camera follows the local player (the rocket during the liftoff), zooms and shakes, and
	/// keeps its view inside the part of the grid it may show.
	/// </summary>
	void UpdateCamera()
	{
		if (SInputs.zoom.IsKeyDown())
		{
			G.m_zoomIndex = (G.m_zoomIndex + 1) % 2;
		}
		G.m_zoom = Mathf.MoveTowards(G.m_zoom, G.m_zoomIndex == 0 ? 1f : 1.5f, SMain.DeltaTimeFrame);
		Camera cam = G.m_cameraWorld;
		cam.orthographicSize = CamOrthoSize * G.m_zoom;

		Vector2 target = GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff ? GVars.m_cinematicRocketPos : G.m_player.PosCenter;
		m_camPos += (target - m_camPos) * Mathf.Min(1f, 10f * SMain.DeltaTimeFrame);
		Vector2 half = new Vector2(cam.orthographicSize * Screen.width / Screen.height, cam.orthographicSize);
		Rect r = SWorld.GridRectCam;
		m_camPos = new Vector2(r.width > 2f * half.x ? Mathf.Clamp(m_camPos.x, r.x + half.x, r.xMax - half.x) : r.center.x,
							   r.height > 2f * half.y ? Mathf.Clamp(m_camPos.y, r.y + half.y, r.yMax - half.y) : r.center.y);

		Vector2 pos = m_camPos + m_shake;
		m_shake = m_shakeFade ? m_shake * 0.9f : Vector2.zero;
		cam.transform.position = new Vector3(pos.x, pos.y, cam.transform.position.z);
		G.m_camMin = pos - half;
		G.m_camMax = pos + half;
	}

	static bool IsBossFighting()
	{
		return SUnits.Units.Exists(u => u is CUnitBoss && u.IsAlive() && (u as CUnitBoss).Target != null);
	}
}
