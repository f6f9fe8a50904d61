using System.Collections.Generic;
using UnityEngine;

public class CSound : CDesc
{
    public string[] m_soundFiles;
    List<CAssetAudioClip> m_clips;
    public float m_volumeMult = 1;
    public float m_loopSpeed = 3;
    AudioSource m_loopAudioSource;
    float m_lastTimePlayed = 0;
    float m_loopVolumeTarget;


	public CSound ()
	{
    }

    public override void Init()
    {
        if (m_soundFiles != null)
        {
            m_clips = new List<CAssetAudioClip>();
            for (int i = 0; i < m_soundFiles.Length; ++i)
            {
                m_clips.Add(SResources.GetAudioClip(m_soundFiles[i]));
            }
        }
    }

    public void Play(Vector3 pos, float volumeMult = 1)
    {
        // Limits each sound to one play per 0.1 seconds. Calls inside that window are dropped.
        if(SMain.TimeFrame > m_lastTimePlayed + 0.1f)
        {
            if (SDataOptions.Sound.Value)
            {
                // Full volume within 3 units of the player, fading linearly to silence at 18
                // units.
                float distVolume = m_volumeMult * 0.4f * (1 - Mathf.Clamp01((((Vector2)pos - G.m_player.Pos).magnitude - 3f) / 15));
                // m_clips is null if m_soundFiles was not set, and an empty list fails here.
                CAssetAudioClip playedClip = m_clips[Random.Range(0, m_clips.Count)];
                PlayClipAtPoint(playedClip.AudioClip, pos, distVolume * volumeMult * SDataOptions.SoundVolume.Value);
                m_lastTimePlayed = SMain.TimeFrame;
            }
        }
    }

    public void Stop()
    {
        AudioSource[] sources = Object.FindObjectsOfType<AudioSource>();
        for (int i = 0; i < sources.Length; ++i)
        {
            if (sources[i].name != "One shot audio") continue;

            for (int j = 0; j < m_clips.Count; ++j)
            {
                if (m_clips[j].AudioClip == sources[i].clip) Object.Destroy(sources[i].gameObject);
            }
        }
    }

    public void PlayLoop(Vector2 pos, float volume = 1, bool reduceOnDistance = false)
    {
        if (volume > 0 && SDataOptions.Sound.Value)
        {
            // Fades out between 3 and 28 units. Outside that range the call returns without
            // refreshing the timer, so Update fades the loop out.
            float distVolume = reduceOnDistance ? (1 - Mathf.Clamp01(((pos - G.m_player.Pos).magnitude - 3f) / 25)) : 1;
            if (distVolume == 0) return;

            if (m_loopAudioSource == null)
            {
                if (m_clips.Count == 0) Debug.LogError("No clip found for sound " + m_id);
                m_loopAudioSource = SSingletonMono<SAudio>.Inst.CreateAudioSource(m_clips[0].AudioClip);
            }

            if (!m_loopAudioSource.isPlaying)
            {
                m_loopAudioSource.gameObject.SetActive(true);
                m_loopAudioSource.Play();
            }

            m_loopAudioSource.transform.position = pos;
            m_loopVolumeTarget = distVolume*volume*m_volumeMult * SDataOptions.SoundVolume.Value;
            // Important, to avoid volume oscillations
            m_loopVolumeTarget = Mathf.Max(m_loopVolumeTarget, m_loopAudioSource.volume * 0.9f);
            m_lastTimePlayed = SMain.TimeFrame;
        }
    }
    
    internal void Update()
    {
        if (m_loopAudioSource != null && m_loopAudioSource.isPlaying)
        {
            // If PlayLoop has not been called within 0.2 seconds, the loop fades to zero and is
            // then stopped and hidden.
            if (SMain.TimeFrame > m_lastTimePlayed + 0.2f)
            {
                m_loopAudioSource.volume = Mathf.MoveTowards(m_loopAudioSource.volume, 0, m_volumeMult * m_loopSpeed * SMain.DeltaTimeFrame);
                if (m_loopAudioSource.volume == 0)
                {
                    m_loopAudioSource.Stop();
                    m_loopAudioSource.gameObject.SetActive(false);
                }
            }
            else
            {
                m_loopAudioSource.volume = Mathf.MoveTowards(m_loopAudioSource.volume, m_loopVolumeTarget, m_volumeMult * m_loopSpeed * SMain.DeltaTimeFrame);
            }
        }
    }

    void PlayClipAtPoint(AudioClip clip, Vector3 pos, float vol)
    {
        // The source is handed to SAudio; nothing here destroys it.
        GameObject gameObject = new GameObject("TempAudio");
        gameObject.transform.position = pos;
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = vol;
        audioSource.bypassEffects = true;
        audioSource.bypassListenerEffects = true;
        audioSource.bypassReverbZones = true;
        audioSource.Play();
        SSingletonMono<SAudio>.Inst.RegisterSource(audioSource);
    }
}
