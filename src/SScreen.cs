/*
 * Drives the game's UI screens from one static list, which InitScreens fills once from the
 * children of the "_Screens" object. Each frame, OnUpdateAll fades every screen, runs each visible
 * screen's hooks and then chooses the modal screen. Activate and Deactivate only set the active
 * flag and call the GUI root and subclass hooks. The alpha then moves toward 1 or 0 in
 * OnUpdate_Base, which also shows or hides the screen's GameObject. Start connects public CGui
 * fields to the GUI root using reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/**
\ingroup lua_ui
\brief An UI screen.
**/
public abstract class SScreen : MonoBehaviour
{
	/// <summary>
	/// When set and the screen is active at full alpha, OnUpdateAll makes it the modal screen,
	/// which locks input on every other screen.
	/// </summary>
	public bool m_isModal;

	/// <summary>
	/// Moved by OnUpdate_Base at a rate of 10 per second of frame time, so a full fade takes 0.1 s.
	/// </summary>
	float m_alpha; // 0.0 - 1.0
	string m_name;
	bool m_isActive;
	// Store time until fade change can be processed, because it uses a "frame" timestep and it is run at lower frequency
	protected float m_alphaLockEndTime;	
	/// <summary>
	/// Frame of the last change from inactive to active; IsInputLocked treats that whole frame as
	/// locked.
	/// </summary>
	protected int m_activationFrame;

	/// <summary>
	/// Recomputed at the end of each OnUpdateAll; if several screens qualify, the last one in list
	/// order wins.
	/// </summary>
	static SScreen m_screenModal = null;
	/// <summary>
	/// Filled once by InitScreens, in the order of the "_Screens" children.
	/// </summary>
	static List<SScreen> m_screens = new List<SScreen>();

	protected CGuiBasic m_guiRoot = new CGuiBasic();
	
	public float GetAlpha() { return m_alpha; }
	public Color GetColorAlphaModified(Color c) { return new Color(c.r, c.g, c.b, c.a * m_alpha); }
	public Color GetColorAlphaModified(Color c, float alpha) { return new Color(c.r, c.g, c.b, c.a * m_alpha * alpha); }
	public string GetName() { return m_name; }	
	/// <summary>
	/// With andAlphaFull true, a screen that is still fading in (alpha 0.5) reports inactive; the
	/// exact comparison with 1 holds because MoveTowards lands exactly on its target.
	/// </summary>
	public bool IsActive(bool andAlphaFull = true) { return m_isActive && (!andAlphaFull || m_alpha == 1); }
	public bool IsInputLocked() { return ((m_screenModal != null && m_screenModal != this) || m_activationFrame == Time.frameCount || !m_isActive); }
	public void OnInit_Base() { m_name = this.name; OnInit(); }

	public void Activate(bool fadeDelay = false) 
	{
		// Only a real change from inactive to active stamps the frame, so ReactivateAll calling
		// Activate again does not lock input.
		if (!m_isActive)
		{
			m_activationFrame = Time.frameCount;
		}
		m_isActive = true; 
		// Holds the fade for 0.1 s of frame time; Activate defaults to no delay, while Deactivate
		// defaults to a delay.
		if (fadeDelay) { m_alphaLockEndTime = SMain.TimeFrame + 0.1f; }
		// GUI
		m_guiRoot.OnActivateBase();
		OnActivate();
	}
	public void Deactivate(bool fadeDelay = true)
	{
		m_isActive = false;
		if (fadeDelay) { m_alphaLockEndTime = SMain.TimeFrame + 0.1f; }
		// GUI
		m_guiRoot.OnDeactivateBase();		
		OnDeactivate();
	}
	
	/// <summary>
	/// Calls Activate again, without a fade delay, on every screen whose flag is set, even while it
	/// is still fading, so the GUI and subclass activation hooks run again.
	/// </summary>
	public static void ReactivateAll()
	{
		for (int i = 0; i < m_screens.Count; ++i)
		{
			if (m_screens[i].IsActive(false))
			{
				m_screens[i].Activate(false);
			}
		}	
	}
	internal static void InitScreens()
	{		
		// Requires a "_Screens" object in which every child has an SScreen component.
		GameObject goScreen = GameObject.Find("_Screens");

		for (int i = 0; i < goScreen.transform.childCount; ++i)
		{
			Transform child = goScreen.transform.GetChild(i);
			SScreen screen = child.GetComponent<SScreen>();
			m_screens.Add(screen);
			screen.OnInit_Base();
		}
	}
	internal static void OnUpdateAll()
	{			
		SDebug.BeginFPS("\tSScreen");

		int numScreens = m_screens.Count;

		// GUI updates are not dependant of each other 
		for (int i = 0; i < numScreens; ++i) 
		{ 
			m_screens[i].OnUpdate_Base();
		}

		// Modal state
		m_screenModal = null;
		// Only considered after every screen's update has run, so this frame's alpha values decide
		// which screen is modal.
		for (int i = 0; i < numScreens; ++i)
		{
			if (m_screens[i].IsActive(true) && m_screens[i].m_isModal)
			{
				m_screenModal = m_screens[i];
			}
		}

		SDebug.EndFPS("\tSScreen");
	}
	
	protected virtual void			OnInit() {}
	protected virtual void			OnActivate() {}
	protected virtual void			OnDeactivate() {}
	protected virtual void			OnUpdate() {}
	protected virtual void			OnPostUpdate() {}

	protected virtual void Start()
	{	
		// Returns without connecting any GUI element unless Steam is initialized or G.m_skipSteam
		// is set.
		if (!SteamManager.Initialized && !G.m_skipSteam)
		{
			return;
		}

		// GetFields() returns only public fields, so private widgets such as the option controls
		// built in OnInit are not connected here.
		FieldInfo[] fields = this.GetType().GetFields();
		for (int i = 0; i < fields.Length; ++i)
		{
			Type fieldType = fields[i].FieldType;
			if (fieldType == typeof(CGui) || fieldType.IsSubclassOf(typeof(CGui)))
			{
				CGui gui = fields[i].GetValue(this) as CGui;
				if (gui == null)
				{
					Debug.Log("GUI element '" + fields[i].Name + "' not found in screen '" + m_name + "'.");
					continue;
				}
				gui.Init(this, m_guiRoot);
			}
		}	
	}

	/// @cond DOXYGEN_SHOULD_SKIP_THIS
	public void OnUpdate_Base()
	{
		// Note: we are forced to use a delayed fade, because the fade is "frame" time-based and low fps would make the fade time appear very long
		if (SMain.TimeFrame >= m_alphaLockEndTime)
		{ 			    
			// For example, with DeltaTimeFrame 0.016 the alpha rises by 0.16 per update and
			// reaches 1 after seven updates.
			m_alpha = Mathf.MoveTowards(m_alpha, m_isActive ? 1 : 0, 10 * SMain.DeltaTimeFrame);
		}

		// Calls SetActive only when the state differs, so the screen's object is active exactly
		// while alpha is above 0.
		if (gameObject.activeInHierarchy != (m_alpha > 0))
		{
			gameObject.SetActive(m_alpha > 0);
		}

		// Hooks run only while the screen is visible and the component is enabled, in the order
		// subclass update, GUI update, post-update.
		if (m_alpha > 0 && this.enabled)
        {
            OnUpdate();
			m_guiRoot.OnUpdateBase();
			OnPostUpdate();
		}
    }
	/// @endcond
}
