/*
 * Picks and plays background music by scoring every entry of the Lua-defined music list against
 * the current ambiance, game tension and recent play history, and destroys registered sound
 * sources once they stop playing. Callers set the wanted ambiance through SetAmbiance. Once the
 * main singleton reports initialization, Update runs UpdateMusics every frame. UpdateMusics asks
 * ComputeMusicScores, which uses GetGameTension, for the best track and for the score of the track
 * now playing. A gap above 0.3 between those scores fades the current track out, and after more
 * than three silent frames the best track is started and moved to the end of the play history.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SAudio : SSingletonMono<SAudio>
{
	public AudioClip m_musicMenu;
	public AudioClip[] m_musicsDay;
	public AudioClip[] m_musicsNight;

	/// <summary>
	/// Requested musical mood; while it is None no new track is started, though a playing track
	/// keeps going until it fades or ends.
	/// </summary>
	public enum Ambiance
	{
		None,
		Menu,
		Day,
		Credits,
		NightOrLaunch,
        BossFight
    }

	/// <summary>
	/// Taken from the AudioSource on this same GameObject in Start; UpdateMusics uses it without a
	/// null check, so that component must exist.
	/// </summary>
	private AudioSource m_musicSource;
	/// <summary>
	/// Multiplier in 0..1 applied on top of the option volume; it is set back to 1 when a fade-out
	/// stops the track, so the next track starts at full level.
	/// </summary>
	private float m_musicFadeVolume = 1;
	/// <summary>
	/// Play history, oldest first, whose last entry is treated as the current music; a track
	/// appears at most once because replaying it moves it to the end.
	/// </summary>
	List<CMusic> m_lastMusicsPlayed = new List<CMusic>();

	List<AudioSource> m_soundSources = new List<AudioSource>();

	/// <summary>
	/// Requested ambiance, compared with the two fields below, which hold the ambiance when the
	/// last track started and the one before it.
	/// </summary>
	Ambiance m_ambiance;
	Ambiance m_ambiancePlayed;
	Ambiance m_ambiancePlayedPreviously;

	/// <summary>
	/// Consecutive frames with the music source stopped while the ambiance is not None.
	/// </summary>
	int m_nbFramesNoMusic;

	//--------------------------------------------------------------------------------

	public static CSound Get(string id)
	{
		// Resolved through the current mode and then its parent modes, so a mod can override a
		// sound of its parent.
		return SDataLua.GetDesc<CSound>(id);
	}

	public static void SetAmbiance(Ambiance ambianceNew)
	{
		// Only stores the value; the actual switch happens later in UpdateMusics through scoring
		// and fading.
		if (SSingletonMono<SAudio>.Inst.m_ambiance != ambianceNew)
		{
			Debug.Log("- Set new music ambiance (" + SSingletonMono<SAudio>.Inst.m_ambiance + "=>" + ambianceNew + ")");
			SSingletonMono<SAudio>.Inst.m_ambiance = ambianceNew;
		}

	}

	//--------------------------------------------------------
	// Sounds
	//--------------------------------------------------------
	public static AudioSource GetMusicAudioSource()
	{
		return SSingletonMono<SAudio>.Inst.m_musicSource;
	}

	internal AudioSource CreateAudioSource(AudioClip clip)
	{
		// The new looping source starts silent, so the caller must set its volume; it is not
		// registered here, and passing it to RegisterSource makes Update destroy its GameObject
		// once it is no longer playing.
		AudioSource source = SMisc.CreateGameObject("Looped sound", transform).gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = 0;
		source.loop = true;
		return source;
	}

	internal void RegisterSource(AudioSource source)
	{
		m_soundSources.Add(source);
	}
	internal void KillAllSounds()
	{
		// Scans every AudioSource in the scene and destroys only those named "One shot audio", the
		// name Unity gives objects created by AudioSource.PlayClipAtPoint.
		var allSounds = FindObjectsOfType<AudioSource>();

		for(int i = 0; i < allSounds.Length; i++)
		{
			if (allSounds[i].name == "One shot audio")
			{
				Destroy(allSounds[i].gameObject);
				continue;
			}

		}

	}

	//--------------------------------------------------------------------------------

	protected void Start()
	{
		m_musicSource = GetComponent<AudioSource>();
	}

	protected void Update()
	{
		// Music scoring reads Lua descriptors and options, so it waits for SMain initialization;
		// sound cleanup below runs regardless.
		if(SSingletonMono<SMain>.Inst.IsInitialized())
			UpdateMusics();

		// Finished entries are set to null inside the loop and removed afterwards so indices stay
		// valid while iterating.
		for(int i = 0; i < m_soundSources.Count; i++)
		{
			if (!m_soundSources[i].isPlaying)
			{
				Destroy(m_soundSources[i].gameObject);
				m_soundSources[i] = null;
			}
		}
		m_soundSources.RemoveAll((x) => x == null);

		List<CSound> sounds = SDataLua.GetDescs_ListOf1Type<CSound>();
		for (int i = 0; i < sounds.Count; i++)
		{
			sounds[i].Update();
		}
	}

	private void UpdateMusics()
	{
		// The last history entry counts as current even if it has already stopped playing.
		CMusic currentMusic = m_lastMusicsPlayed.Count > 0 ? m_lastMusicsPlayed[m_lastMusicsPlayed.Count - 1] : null;

		// Compute current score and best music
		float currentScore = float.MinValue;
		CMusic bestMusic;
		float bestScore;
		ComputeMusicScores(currentMusic, ref currentScore, out bestMusic, out bestScore);

		// Manage fade out
		if (m_musicSource.isPlaying)
		{
			float fade = 0;
			// Example: current 0.5 and best 0.9 give a gap of 0.4, so the track fades; with an
			// unchanged ambiance, or Day after BossFight, the rate is 0.1 per second, about 10 s
			// from full volume, otherwise 1 per second.
			if (Mathf.Abs(currentScore - bestScore) > 0.3f)
			{
				bool interruptVictoryMusic = m_ambiance == m_ambiancePlayed || (m_ambiance == Ambiance.Day && m_ambiancePlayed == Ambiance.BossFight);
				fade = interruptVictoryMusic ? -0.1f : -1; // fade out at high speed
			}
			else if(m_musicFadeVolume < 1)
				fade = 0.3f; // fade in

			// Clamped to 0..1; reaching 0 stops the track, which lets the start logic below choose
			// the next one.
			m_musicFadeVolume = Mathf.Clamp01(m_musicFadeVolume + SMain.DeltaTimeFrame*fade);

			if(m_musicFadeVolume <= 0)
			{
				m_musicSource.Stop();
				m_musicFadeVolume = 1;
			}
		}

		// Change music volume
		m_musicSource.volume = m_musicFadeVolume * (SDataOptions.Music.Value ? 1 : 0) * SDataOptions.MusicVolume.Value;

		// Start new song if needed
		if (!m_musicSource.isPlaying && m_ambiance != Ambiance.None)
			m_nbFramesNoMusic++; // Wait several frames because source.isPlaying lags
		else
			m_nbFramesNoMusic = 0;

		// Scores are computed again with logging on, and that second result for bestMusic is the
		// one played.
		if (m_nbFramesNoMusic > 3 && bestMusic != null && m_ambiance != Ambiance.None)
		{
			ComputeMusicScores(currentMusic, ref currentScore, out bestMusic, out bestScore, true);

			m_musicSource.clip = bestMusic.Clip;
			m_musicSource.time = 0;
			m_musicSource.Play();

			// New music history : reset music if already played (to add it in last position), remove null and add new music in last position
			for (int i = 0; i < m_lastMusicsPlayed.Count; i++)
				if (m_lastMusicsPlayed[i] == bestMusic)
					m_lastMusicsPlayed[i] = null;
			// Entries matching the chosen track are set to null and removed so it reappears only
			// at the end; history [A, B, C] with A chosen becomes [B, C, A].
			m_lastMusicsPlayed.RemoveAll((x) => x == null);
			m_lastMusicsPlayed.Add(bestMusic);

			// Shifting the ambiance history here feeds the isNewFight test in ComputeMusicScores.
			m_ambiancePlayedPreviously = m_ambiancePlayed;
			m_ambiancePlayed = m_ambiance;
		}
	}

	/// <summary>
	/// Score is RandomBonus plus m_bonus, plus for each bonus/malus pair its index 0 when the
	/// condition holds or index 1 otherwise, plus recency and tension penalties; only a strictly
	/// higher score replaces the best, so ties keep the earlier list entry.
	/// </summary>
	private void ComputeMusicScores(CMusic currentMusic, ref float currentScore, out CMusic bestMusic, out float bestScore, bool debugInfos=false)
	{
		bestMusic = null;
		bestScore = float.MinValue;

		bool isFight = m_ambiance == Ambiance.NightOrLaunch || m_ambiance == Ambiance.BossFight;
		// True in NightOrLaunch when the last track started under another ambiance, or when the
		// track before it did and a track is still playing.
		bool isNewFight = m_ambiance == Ambiance.NightOrLaunch && (m_ambiancePlayed != m_ambiance || (m_ambiancePlayedPreviously != m_ambiance && m_musicSource.isPlaying)); // No song was played during night yet, or ambiance changed during a song of night

		float terrainTier2 = 0;
		float playerTier2 = 0;
		float tension = GetGameTension(ref terrainTier2, ref playerTier2);

		string debugInfosS = string.Empty;

		List<CMusic> musics = SDataLua.GetDescList<CMusic>("list_musics");

		for (int i = 0; i < musics.Count; i++)
		{
			CMusic music = musics[i];

			// Skip addition isle song on original Isle for original survivant
			if (G.m_version < 1f && music.m_filename.Contains("additions2"))
				continue;

			// calculate bonus (with random part)
			float score = music.RandomBonus + music.m_bonus;
			if (music.m_bonusMalus_fight != null)
				score += music.m_bonusMalus_fight[isFight ? 0 : 1];

			if (music.m_bonusMalus_homeScreen != null)
				score += music.m_bonusMalus_homeScreen[m_ambiance == Ambiance.Menu ? 0 : 1];

			if (music.m_bonusMalus_bossFight != null)
				score += music.m_bonusMalus_bossFight[m_ambiance == Ambiance.BossFight ? 0 : 1];

			if (music.m_bonusMalus_nightStart != null)
				score += music.m_bonusMalus_nightStart[isNewFight ? 0 : 1];

			// Score without the random part, used only in the debug line.
			float bonus = score - music.RandomBonus;

			// calculate penalty
			int indexInLastMusicsPlayed = m_lastMusicsPlayed.IndexOf(music);
			bool isCurrentMusicPlaying = indexInLastMusicsPlayed == m_lastMusicsPlayed.Count - 1 && m_musicSource.isPlaying;
			// Example: with 4 tracks in history, the one at index 3 gets -1 when not playing and
			// the one at index 0 gets -0.25; a track absent from history, or the last one while
			// still playing, gets 0.
			float penaltyTime = indexInLastMusicsPlayed >= 0 && !isCurrentMusicPlaying ? -(indexInLastMusicsPlayed + 1) / ((float)m_lastMusicsPlayed.Count) : 0; // Recent malus
			score += penaltyTime;

			float penaltyTension = 0;
			if (tension != float.MinValue) // Tension
			{
				// Example: m_scoreTension 4 against tension 1.5 gives -0.5; skipped when
				// GetGameTension returns float.MinValue.
				penaltyTension = -Mathf.Abs(music.m_scoreTension - tension) / 5.0f;
			}
			score += penaltyTension;

			// update best score and best score indexing
			if (score > bestScore)
			{
				bestScore = score;
				bestMusic = musics[i];
			}

			if (currentMusic == music)
				currentScore = score;

			// debug
			if (debugInfos)
				debugInfosS += (i < 10 ? "  " : string.Empty) + i + ": " + (score < 0 ? string.Empty : " ") + SMisc.Round(score, 2) + " \t" + musics[i].m_id + "\tmalusTime=" + SMisc.Round(penaltyTime, 1) + "\tmodifiers=" + SMisc.Round(bonus, 1) + (music.m_scoreTension != 0 ? "\ttension=" + music.m_scoreTension + "  \tt_malus=" + SMisc.Round(penaltyTension, 2) : string.Empty) + (currentMusic == music ? " <=" : string.Empty) + "\n";

		} // each music loop

		// debug
		if (debugInfos)
		{
			debugInfosS += "Last=";
			for (int i = 0; i < m_lastMusicsPlayed.Count; i++)
				debugInfosS += m_lastMusicsPlayed[i].m_id + ", ";
			Debug.Log("- Change music. Current=" + (currentMusic != null ? currentMusic.m_id + " (" + SMisc.Round(currentScore, 2) + ")" : "-") + (m_musicSource.isPlaying ? " (playing)" : " (stopped)") + ", Type=" + m_ambiance + ", Tension=" + SMisc.Round(tension, 1) + "(" + terrainTier2 + "|" + playerTier2 + "), Best=" + bestMusic.m_id + " (" + SMisc.Round(bestScore, 2) + ") \n" + debugInfosS);
		}
	}

	/// <summary>
	/// Returns float.MinValue outside Day ambiance or when not playing; the two ref values return
	/// the raw tiers for logging only.
	/// </summary>
	private float GetGameTension(ref float terrainTier2, ref float playerTier2)
	{
		if (m_ambiance != Ambiance.Day || !SGame.Playing)
			return float.MinValue;

		CUnitMonster.CDesc[] monstersList = SOutgame.Mode.GetMonstersList(G.m_player.Pos);
		if (monstersList == null)
			return float.MinValue;

		// Only the first entry of the monster list at the player position is used for the terrain
		// tier.
		float speciesTier = terrainTier2 = monstersList[0].m_tier;
		// The auto builder level used, or the level built when the used level is negative.
		float playerTier = playerTier2 = (GVars.m_autoBuilderLevelUsed < 0 ? GVars.m_autoBuilderLevelBuilt : GVars.m_autoBuilderLevelUsed);
		bool isOnLava = SWorld.Grid[G.m_player.PosCell.x, G.m_player.PosCell.y].GetBgSurface() == GSurfaces.bgLava;


		bool skyVisible = false;
		// Any cell with no background surface between sunlight Y max and the top of the camera,
		// across the camera width, counts as visible sky.
		for (int x = (int)G.m_camMin.x; x < G.m_camMax.x; x++)
			for (int y = SOutgame.Params.m_sunLightYMax; y < G.m_camMax.y; y++)
				skyVisible |= SWorld.Grid[x, y].GetBgSurface() == null; // sky visible

		// Example: species tier 3, player tier 2, on lava, no sky gives (6 - 2 + 1 + 0 + 5) * 5 /
		// 12 ≈ 4.17.
		return (speciesTier * 2 - playerTier + (isOnLava ? 1 : 0) + (skyVisible ? -1 : 0) + 5) * 5 / 12;
	}
}
