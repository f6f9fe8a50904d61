using System.Collections.Generic;
using UnityEngine;

public class CMusic : CDesc
{
    public string m_filename;
    public float m_bonus;
    public float m_scoreTension;
    public List<float> m_bonusMalus_fight;
    public List<float> m_bonusMalus_homeScreen;
    public List<float> m_bonusMalus_bossFight;
    public List<float> m_bonusMalus_nightStart;
    AudioClip m_audioClip;
    float m_randomBonus;
    public AudioClip Clip { get { return m_audioClip; } }
    public float RandomBonus { get { return m_randomBonus; } }


	public CMusic ()
	{
    }

    public override void Init()
    {
        m_audioClip = Resources.Load<AudioClip>("Musics/" + m_filename);
        // A tiny random value, presumably used to break ties in music scoring.
        m_randomBonus = Random.Range(0.001f, 0.009f);
    }
}
