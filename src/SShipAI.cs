/*
 * Picks and shows one scripted ship-AI message at a time from an ordered table of sentences, each
 * gated by a condition over global game state. On every simulation tick OnUpdateSimu refreshes the
 * tracked drone and checks whether the player is near the AI position or pressed use. It then
 * scans the table in order and shows the first valid sentence not yet told, recording its id in
 * GVars.m_aiSentencesTold; if nothing is new and the player asked, it cycles through the valid
 * ones instead. IsTold reads that same shared list, so many sentences only unlock after an earlier
 * id has been told. GetAiPos places the AI at the live drone, the rocket or the ship, and drone
 * kill combos are counted here as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SShipAI : SSingleton<SShipAI>
{
	/// <summary>
	/// One table entry: a localisation id, a display duration derived from its text length, and the
	/// rules deciding whether it may be shown now.
	/// </summary>
	private class CAISentence
	{
		public string m_strId;
		public float m_duration;
		/// <summary>
		/// When set, the id is dropped from the told list once 20 seconds pass after the last
		/// sentence ended, so the line can count as new again.
		/// </summary>
		public bool m_repeated;

		/// <summary>
		/// Once such a sentence is told, TestCondition stays false for good, so it also leaves the
		/// replay cycle.
		/// </summary>
		private bool m_onlyOnce;
		private AiConditionFunction m_condition;

		public CAISentence(string strId, bool onlyOnce, AiConditionFunction condition)
		{
			m_strId = strId;
			m_onlyOnce = onlyOnce;
			m_condition = condition;
		}

		internal bool TestCondition()
		{
			// Checks run in order: the once-only filter first, then the game condition, then the
			// skip list read from the Lua data, so a skipped id never reaches the cycle.
			return (!m_onlyOnce || !SShipAI.IsTold(m_strId)) && m_condition() && !SDataLua.GetDescList<string>("aiMessagesSkipped").Contains(m_strId);
		}
	}

	private CUnitDrone m_drone;

	/// <summary>
	/// Array order is priority: the scan stops at the first valid untold entry, so later entries
	/// are not even evaluated that tick. Chains such as AI_10 to AI_60 each require the previous
	/// id, so at most one link is told per trigger.
	/// </summary>
	private CAISentence[] m_aiSentences = new[]
	{
		new CAISentence("AI_2010_10", false, () =>
		{
			return IsTold("AI_2000") && !IsDroneInInventory() && DroneUnit == null && G.m_player.IsAlive();
		}),

		new CAISentence("AI_DRONE_LAUNCH_IT", false, () =>
		{
			return IsDroneInInventory() && DroneUnit == null && GVars.m_cinematicRocketStep == GVars.RocketStep._Inactive;
		}),

		new CAISentence("AI_DRONE_T1", false, () =>
		{
			// Five-second window of simulation time after the drone last entered; if it entered at
			// 100, the condition holds until 105. The T2 and T3 entries differ only in the drone
			// item compared.
			return GVars.SimuTime < GVars.m_droneLastTimeEnters + 5 && GetDroneItem() == GItems.drone;
		}),

		new CAISentence("AI_DRONE_T2", false, () =>
		{
			return GVars.SimuTime < GVars.m_droneLastTimeEnters + 5 && GetDroneItem() == GItems.droneCombat;
		}),

		new CAISentence("AI_DRONE_T3", false, () =>
		{
			return GVars.SimuTime < GVars.m_droneLastTimeEnters + 5 && GetDroneItem() == GItems.droneWar;
		}),

		new CAISentence("AI_DRONE_BETTER_HERE", false, () =>
		{
			return GVars.SimuTime < GVars.m_droneLastTimeDontEnter + 5;
		}),
		new CAISentence("AI_DRONE_BACK_IN_SHIP", false, () =>
		{
			// A positive enter time means the drone has entered at least once; together with no
			// live drone it reports that the drone is gone.
			return GVars.m_droneLastTimeEnters > 0 && DroneUnit == null && GVars.m_cinematicRocketStep == GVars.RocketStep._Inactive;
		}),
		new CAISentence("AI_DRONE_GOT_YOU", true, () =>
		{
			// Exactly two chained kills, counted by OnMonsterKilledByDrone; told once only.
			return GVars.m_droneComboNb == 2;
		}),
		new CAISentence("AI_DRONE_MONSTER_KILL", false, () =>
		{
			return GVars.m_droneComboNb >= 5;
		}),
		new CAISentence("AI_MINERALS_NEAR", false, () =>
		{
			// Repeated via the object initializer, so the mineral hint can come back after a quiet
			// spell; the search radius is 15 around the player centre.
			return SSingleton<SWorld>.Inst.IsItemAround(G.m_player.PosCenter, 15, GItems.sapphire, GItems.thorium, GItems.gold, GItems.uranium);
		}) {m_repeated=true},
		new CAISentence("AI_3010_9", false, () =>
		{
			return IsTold("AI_3000") && !GVars.m_bossKilled_Madcrab && !SOutgame.IsModeCustom();
		}),
		new CAISentence("AI_4010_2", false, () =>
		{
			return IsTold("AI_4000") && !GVars.m_bossKilled_FireflyQueen && !SOutgame.IsModeCustom();
		}),
		new CAISentence("AI_BOSS_DWELLER", false, () =>
		{
			return IsTold("AI_4000") && !GVars.m_bossKilled_DwellerLord;
		}),
		new CAISentence("AI_BASALT", false, () =>
		{
			return !GotItem(GItems.lava) && GVars.m_bossKilled_DwellerLord;
		}),
		new CAISentence("AI_OLD_BASALT", false, () =>
		{
			return !GotItem(GItems.lavaOld) && GVars.m_autoBuilderLevelBuilt >= 5 && SSingleton<SWorld>.Inst.IsLavaOldAround(G.m_player.Pos);
		}),
		new CAISentence("AI_ORGANIC", false, () =>
		{
			// The rectangle spans x from 0 to 725 and y from 940 to 1030.
			return !GotItem(GItems.organicRock) && new Rect(0, 940, 725, 90).Contains(G.m_player.Pos) && !SOutgame.IsModeCustom();
		}),
		new CAISentence("AI_Lightonium", false, () =>
		{
			return GotItem(GItems.lightonium);
		}),
		new CAISentence("AI_VOLCANO", false, () =>
		{
			return G.m_player.IsJetpackOn() && SWorld.Grid[G.m_player.PosCell.x, G.m_player.PosCell.y].GetBgSurface() == GSurfaces.bgLava;
		}),
		new CAISentence("AI_ARMOR", false, () =>
		{
			return SItems.GetMyInventory().GetBestActiveOfGroup(GItems.armorMk3.m_groupId) == GItems.armorMk3;
		}),
		new CAISentence("AI_END_1", true, () =>
		{
			return GVars.m_cinematicRocketStep == GVars.RocketStep.Count0_50;
		}),
		new CAISentence("AI_END_2", false, () =>
		{
			// AI_END_1 is once-only, so after it is told, this entry becomes the first valid one
			// while the countdown step lasts.
			return IsTold("AI_END_1") && GVars.m_cinematicRocketStep == GVars.RocketStep.Count0_50;
		}),
		new CAISentence("AI_END_3", false, () =>
		{
			return GVars.m_cinematicRocketStep == GVars.RocketStep.Count50_Wait;
		}),
		new CAISentence("AI_END_4", false, () =>
		{
			return GVars.m_cinematicRocketStep == GVars.RocketStep.Liftoff;
		}),

		new CAISentence("AI_10", true, () =>
		{
			return true;
		}),

		new CAISentence("AI_20", true, () =>
		{
			return IsTold("AI_10");
		}),

		new CAISentence("AI_30", true, () =>
		{
			return IsTold("AI_20");
		}),

		new CAISentence("AI_40", true, () =>
		{
			return IsTold("AI_30");
		}),

		new CAISentence("AI_50", true, () =>
		{
			return IsTold("AI_40");
		}),

		new CAISentence("AI_60", true, () =>
		{
			return IsTold("AI_50");
		}),

		new CAISentence("AI_70_1", false, () =>
		{
			// Nine entries share this condition; since the scan takes the first untold one, they
			// are told in table order, one per trigger, and afterwards only replayed by the use
			// key.
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_2", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_3", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_4", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_5", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_6", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_7", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_8", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_70_9", false, () =>
		{
			return IsTold("AI_60") && GVars.m_nbNightsSurvived == 0;
		}),

		new CAISentence("AI_1000", true, () =>
		{
			return GVars.m_nbNightsSurvived >= 1;
		}),

		new CAISentence("AI_1010", true, () =>
		{
			return IsTold("AI_1000");
		}),

		new CAISentence("AI_1020", true, () =>
		{
			return IsTold("AI_1010");
		}),

		new CAISentence("AI_1030_1", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_2", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_3", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_4", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_5", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_6", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_7", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),

		new CAISentence("AI_1030_8", false, () =>
		{
			return IsTold("AI_1020") && GVars.m_autoBuilderLevelBuilt < 2;
		}),
		
		new CAISentence("AI_2000", true, () =>
		{
			return GVars.m_autoBuilderLevelBuilt >= 2;
		}),

		new CAISentence("AI_2010_1", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_2", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_3", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3 && !GotItem(GItems.fernRed) && !SOutgame.IsModeCustom();
		}),

		new CAISentence("AI_2010_4", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3 && !GotItem(GItems.flashLight);
		}),

		new CAISentence("AI_2010_5", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_6", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_7", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_8", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_9", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_11", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_12", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_13", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),

		new CAISentence("AI_2010_14", false, () =>
		{
			return IsTold("AI_2000") && GVars.m_autoBuilderLevelBuilt < 3;
		}),
		
		new CAISentence("AI_3000", true, () =>
		{
			return GVars.m_autoBuilderLevelBuilt >= 3;
		}),

		new CAISentence("AI_3010_1", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4 && !GotItem(GItems.aluminium);
		}),

		new CAISentence("AI_3010_2", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_3", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_4", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4 && !GotItem(GItems.flowerWhite) && !SOutgame.IsModeCustom();
		}),

		new CAISentence("AI_3010_5", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4 && !GotItem(GItems.rockGaz);
		}),

		new CAISentence("AI_3010_6", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_7", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_8", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_10", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),

		new CAISentence("AI_3010_11", false, () =>
		{
			return IsTold("AI_3000") && GVars.m_autoBuilderLevelBuilt < 4;
		}),
		
		new CAISentence("AI_4000", true, () =>
		{
			return GVars.m_autoBuilderLevelBuilt >= 4;
		}),

		new CAISentence("AI_4010_1", false, () =>
		{
			return IsTold("AI_4000") && GVars.m_autoBuilderLevelBuilt < 5;
		}),

		new CAISentence("AI_4010_3", false, () =>
		{
			return IsTold("AI_4000") && GVars.m_autoBuilderLevelBuilt < 5;
		}),

		new CAISentence("AI_5000", true, () =>
		{
			return GVars.m_autoBuilderLevelBuilt >= 5;
		}),

		new CAISentence("AI_5010_1", false, () =>
		{
			return IsTold("AI_5000") && GVars.m_autoBuilderLevelBuilt < 6;
		}),

		new CAISentence("AI_6000", false, () =>
		{
			// Neither of the last two entries is once-only, so both stay in the replay cycle after
			// being told.
			return GVars.m_autoBuilderLevelBuilt >= 6;
		}),
		new CAISentence("AI_6001", false, () =>
		{
			return GVars.m_autoBuilderLevelBuilt >= 6;
		})
	};

	/// <summary>
	/// Grows with each replay and is reduced modulo the valid count; only Clean resets it.
	/// </summary>
	private int m_sentencesCycleIndex;
	/// <summary>
	/// Minus one means nothing has been shown yet, which lifts the pacing delay on the proximity
	/// trigger.
	/// </summary>
	private int m_lastSentenceIndex = -1;
	private float m_lastSentenceTime = float.MinValue;

	/// <summary>
	/// Resets pacing and cycling only; the told list is cleared by ResetAIMemory.
	/// </summary>
	internal void Clean()
	{
		m_lastSentenceTime = float.MinValue;
		m_sentencesCycleIndex = 0;
		m_lastSentenceIndex = -1;
	}

	/// <summary>
	/// A kill within 0.8 seconds of the previous one extends the combo; otherwise it restarts at 1.
	/// Kills at 10.0, 10.5 and 11.5 give 1, 2, then 1. The stat is only pushed when the combo
	/// grows.
	/// </summary>
	internal void OnMonsterKilledByDrone()
	{
		if(GVars.SimuTime < m_lastTimeKilled+0.8f) {
			GVars.m_droneComboNb++;
			SSteamStats.SetStat("ach14_drone_nb_combo", GVars.m_droneComboNb);
		}
		else {
			GVars.m_droneComboNb = 1;
		}
		m_lastTimeKilled = GVars.SimuTime;
	}

	/// <summary>
	/// At float.MinValue the 0.8 offset is lost to precision, so the first kill always takes the
	/// restart branch.
	/// </summary>
	private float m_lastTimeKilled = float.MinValue;

	/// <summary>
	/// Reused buffer of table indexes that passed TestCondition during the current scan.
	/// </summary>
	private List<int> m_sentencesValid = new List<int>();

	/// <summary>
	/// The log shows only the steam id modulo 1000; control changes hands only while a drone is
	/// tracked.
	/// </summary>
	internal void SetMaster_Local(CPlayer player)
	{
		Debug.Log("SShipAI.SetMaster_Local(" + player.m_steamId % 1000 + ")");

		if(m_drone!=null) {
			m_drone.SetPlayerMaster(player.m_unitPlayer);
		}
	}

	/// <summary>
	/// Durations are 1.5 seconds plus 0.05 per character: a 40-character text lasts 3.5 seconds. A
	/// missing text is logged and gets the 1.5-second base.
	/// </summary>
	protected override void OnInit()
	{
		ResetAIMemory();
		for (int i = 0; i < m_aiSentences.Length; i++)
		{
			string text = SLoc.GetText(m_aiSentences[i].m_strId);
			if (text == null)
			{
				Debug.LogError("Missing AI sentence in localisation texts: " + m_aiSentences[i].m_strId + "\n");
			}
			m_aiSentences[i].m_duration = 1.5f + (text != null ? text.Length : 0) * 0.05f;
		}
	}

	protected override void OnUpdateSimu()
	{
		if (G.m_player == null)
		{
			return;
		}
		// Debug keys: P dumps the state and the told ids, and P with O held wipes the told list.
		if (G.m_debug && Input.GetKeyDown(KeyCode.P))
		{
			Debug.Log(string.Concat(new object[]
			{
				"SHIP AI DATA. m_nbNightsSurvived=", GVars.m_nbNightsSurvived, " m_autoBuilderLevelBuilt=",
				GVars.m_autoBuilderLevelBuilt, " IsDroneInInventory()=", IsDroneInInventory(), " GetDroneItem()=", GetDroneItem()
			}));
			string text = "SHIP AI DATA. ";
			for (int i = 0; i < GVars.m_aiSentencesTold.Count; i++)
			{
				text = text + GVars.m_aiSentencesTold[i] + " ";
			}
			Debug.Log(text);
		}
		if (G.m_debug && Input.GetKeyDown(KeyCode.P) && Input.GetKey(KeyCode.O))
		{
			GVars.m_aiSentencesTold.Clear();
		}
		// Use counts only when no other activable item is targeted and the activable position lies
		// within one unit of the AI position. This reads the drone found on the previous tick,
		// since the refresh comes later.
		bool usePressed = (SInputs.use.IsKeyDown() && SItems.ActivableItem == null && (SItems.ActivableItemPos - GetAiPos()).sqrMagnitude < 1f);
		bool itemModePressed = SInputs.itemMode.IsKeyDown() && SItems.ActivableItem == null && (SItems.ActivableItemPos - GetAiPos()).sqrMagnitude < 1f;
		// Automatic speech needs daytime, the player within 9 units (81 squared), and the last
		// sentence finished plus 3 seconds. A 3.5-second line shown at 100 allows the next after
		// 106.5.
		bool playerNear = !SGame.IsNight() && (G.m_player.PosCenter - GetAiPos()).sqrMagnitude < 81f && (m_lastSentenceIndex < 0 || GVars.SimuTime > m_lastSentenceTime + m_aiSentences[m_lastSentenceIndex].m_duration + 3f);
		bool talkRequested = usePressed;
		// Mastery is requested over the network and applied locally at once.
		if(talkRequested && m_drone != null) {
			SMessageSingleton<SMessageRequestMasterDrone>.Inst.Send(SNetwork.GetMyPlayer());
			SetMaster_Local(SNetwork.GetMyPlayer());
		}
		// Once 20 seconds pass after the last sentence ends, repeated sentences are forgotten;
		// this runs on every tick from then on.
		if (m_lastSentenceIndex >= 0 && GVars.SimuTime > m_lastSentenceTime + m_aiSentences[m_lastSentenceIndex].m_duration + 20f)
		{
			for (int j = 0; j < m_aiSentences.Length; j++)
			{
				CAISentence sentence = m_aiSentences[j];
				if (sentence.m_repeated && GVars.m_aiSentencesTold.Contains(sentence.m_strId))
				{
					GVars.m_aiSentencesTold.Remove(sentence.m_strId);
				}
			}
		}

		// Rebuilt every tick: the last live drone in the unit list wins, and none is tracked in
		// post-game.
		m_drone = null;
		for(int i = 0; i < SUnits.Units.Count; ++i) {
			if(SUnits.Units[i] is CUnitDrone && SUnits.Units[i].IsAlive() && !GVars.m_postGame) {
				m_drone = SUnits.Units[i] as CUnitDrone;
			}
		}
		if (m_drone != null) {
			if (SGame.IsRocketPrepOrLaunch() || itemModePressed) {
				// Damage equal to the drone's current hit points removes it during rocket
				// preparation or launch, or when item mode is pressed.
				m_drone.Damage(m_drone.GetHp(), G.m_player);
			}
		}

		if (playerNear|| talkRequested)
		{
			// Nothing is said while the intro cinematic time is non-negative, or in post-game.
			if (GVars.m_cinematicIntroTime < 0 && !GVars.m_postGame) {
				m_sentencesValid.Clear();
				int sentenceIndex = -1;
				for (int l = 0; l < m_aiSentences.Length; l++)
				{
					CAISentence sentence = m_aiSentences[l];
					if (sentence.TestCondition())
					{
						m_sentencesValid.Add(l);
						// The new sentence is marked told immediately, which is what lets the next
						// chained entry pass on a later trigger.
						if (!GVars.m_aiSentencesTold.Contains(sentence.m_strId))
						{
							sentenceIndex = l;
							GVars.m_aiSentencesTold.Add(m_aiSentences[sentenceIndex].m_strId);
							break;
						}
					}
				}
				bool firstSpeech = sentenceIndex >= 0;
				// Reaching here means the scan found nothing new and never broke early, so the
				// list holds every valid entry. With valid [3, 7, 9] and cycle index 4, 4 % 3 = 1
				// picks entry 7, and the index becomes 5.
				if (!firstSpeech && m_sentencesValid.Count > 0 && talkRequested)
				{
					sentenceIndex = m_sentencesValid[m_sentencesCycleIndex++ % m_sentencesValid.Count];
				}
				if (sentenceIndex >= 0)
				{
					m_lastSentenceIndex = sentenceIndex;
					m_lastSentenceTime = GVars.SimuTime;
					// The last argument is true when this is a replay rather than a first telling.
					SSingletonScreen<SScreenHudWorld>.Inst.ShowShipMessage(m_aiSentences[m_lastSentenceIndex].m_strId, m_aiSentences[m_lastSentenceIndex].m_duration, !firstSpeech);
				}
			}
		}
	}

	/// <summary>
	/// Forgets every told sentence, so the whole script can play again.
	/// </summary>
	internal void ResetAIMemory()
	{
		GVars.m_aiSentencesTold.Clear();
	}

	internal static bool IsTold(string sentenceId)
	{
		return GVars.m_aiSentencesTold.Contains(sentenceId);
	}

	public static CItem_Device GetDroneItem()
	{
		// Null without a live drone, so the drone-tier conditions fail then.
		return SSingleton<SShipAI>.Inst.m_drone != null ? SSingleton<SShipAI>.Inst.m_drone.UDesc.m_itemDrone : null;
	}

	public static Vector2 GetAiPos()
	{
		// Priority order: live drone centre, then one unit above the rocket while it is being
		// prepared or launched, then the ship position.
		return SSingleton<SShipAI>.Inst.m_drone != null ? SSingleton<SShipAI>.Inst.m_drone.PosCenter :
			SGame.IsRocketPrepOrLaunch() ? GVars.m_cinematicRocketPos + Vector2.up * 1 : SOutgame.Params.m_shipPos;
	}

	public static CUnitDrone DroneUnit
	{
		get
		{
			return SSingleton<SShipAI>.Inst.m_drone;
		}
	}

	/// <summary>
	/// True if any stack holds a device of group "Drone" with a positive count.
	/// </summary>
	public static bool IsDroneInInventory()
	{
		CInventory inventory = SItems.GetMyInventory();
		for (int i = 0; i < inventory.Items.Count; i++)
		{
			CItem_Device device = inventory.Items[i].m_item as CItem_Device;
			if (device != null && device.m_groupId == "Drone" && inventory.Items[i].m_nb > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// False for a missing stack as well as for an empty one.
	/// </summary>
	internal static bool GotItem(CItem item)
	{
		CStack stack = SItems.GetMyInventory().GetStack(item);
		return stack != null && stack.m_nb > 0;
	}

	/// <summary>
	/// Condition signature for table entries, evaluated on every scan that reaches them.
	/// </summary>
	private delegate bool AiConditionFunction();
}
