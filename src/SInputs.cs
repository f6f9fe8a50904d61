/*
 * Holds the game's named actions as static KeyBinding objects, each with two rebindable key codes
 * and their defaults, and answers held, pressed and released queries for them through Unity's
 * Input API. Those queries are suppressed while a rebind prompt or the pause screen is up. On init
 * it either loads saved bindings or restores defaults, then registers an IMGUI callback every
 * update. That callback stamps per-key down and up frame numbers, which the static GetKey family
 * reads instead of Input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SInputs : SSingleton<SInputs>
{
	/// <summary>
	/// One action bound to up to two KeyCodes; KeyCode.None leaves a slot unused. Bindings built
	/// with hideFromOptions stay out of m_inputs, so saving, loading and resetting skip them.
	/// </summary>
	public class KeyBinding
	{
		public string m_name;

		public KeyCode[] m_keyCodes = new KeyCode[2];

		public KeyCode[] m_defaultValues = new KeyCode[2];

		public bool m_hideInOptions;

		private string m_localizationFileTag;

		private bool m_activeInMenus;

		/// <summary>
		/// Self-registration into m_inputs works for the static fields below because static
		/// initializers run in textual order and m_inputs is declared first. Example: name "Up"
		/// gives the tag "{Input_Up}".
		/// </summary>
		internal KeyBinding(string name, KeyCode defaultKey0, KeyCode defaultKey1 = KeyCode.None, bool hideFromOptions = false, bool activeInMenus = false)
		{
			if (!hideFromOptions)
			{
				SInputs.m_inputs.Add(this);
			}
			m_name = name;
			m_keyCodes[0] = m_defaultValues[0] = defaultKey0;
			m_keyCodes[1] = m_defaultValues[1] = defaultKey1;
			m_localizationFileTag = "{Input_" + m_name + "}";
			m_activeInMenus = activeInMenus;
		}

		public bool IsKey()
		{
			// Mouse KeyCodes go through the mouse-button API: button n matches KeyCode.Mouse0 + n,
			// so a binding of Mouse1 is tested with GetMouseButton(1); either slot matching is
			// enough.
			for (int button = 0; button < 7; button++)
			{
				int mouseKey = (int)KeyCode.Mouse0 + button;
				if ((int)m_keyCodes[0] == mouseKey || (int)m_keyCodes[1] == mouseKey)
				{
					if (Input.GetMouseButton(button) && IsInputActive())
					{
						return true;
					}
				}
			}
			return (Input.GetKey(m_keyCodes[0]) || Input.GetKey(m_keyCodes[1])) && IsInputActive();
		}

		public bool IsKeyDown()
		{
			for (int button = 0; button < 7; button++)
			{
				int mouseKey = (int)KeyCode.Mouse0 + button;
				if ((int)m_keyCodes[0] == mouseKey || (int)m_keyCodes[1] == mouseKey)
				{
					if (Input.GetMouseButtonDown(button) && IsInputActive())
					{
						return true;
					}
				}
			}
			return (Input.GetKeyDown(m_keyCodes[0]) || Input.GetKeyDown(m_keyCodes[1])) && IsInputActive();
		}

		public bool IsKeyUp()
		{
			for (int button = 0; button < 7; button++)
			{
				int mouseKey = (int)KeyCode.Mouse0 + button;
				if ((int)m_keyCodes[0] == mouseKey || (int)m_keyCodes[1] == mouseKey)
				{
					if (Input.GetMouseButtonUp(button) && IsInputActive())
					{
						return true;
					}
				}
			}
			return (Input.GetKeyUp(m_keyCodes[0]) || Input.GetKeyUp(m_keyCodes[1])) && IsInputActive();
		}

		/// <summary>
		/// False while the controls screen waits for a key, so pressing a key to bind it fires no
		/// action. While the pause screen reports active, only bindings built with activeInMenus
		/// pass, such as QuickSave, Help or Escape.
		/// </summary>
		public bool IsInputActive()
		{
			return !SSingletonScreen<SScreenControls>.Inst.IsWaitingForInput() && (!SSingletonScreen<SScreenPause>.Inst.IsActive(true) || m_activeInMenus);
		}

		/// <summary>
		/// With default bindings, "{Input_Use}" becomes "[E]". Only the first key code is shown,
		/// and Mouse0 and Mouse1 show localized click names instead of the enum name.
		/// </summary>
		internal void ReplaceKeyShortcut(string textStatic, StringFast stringDynamic)
		{
			if (textStatic.IndexOf(m_localizationFileTag) >= 0)
			{
				string keyName = m_keyCodes[0].ToString();
				if (m_keyCodes[0] == KeyCode.Mouse0)
				{
					keyName = SLoc.GetText("INPUT_LEFT_CLICK");
				}
				else if (m_keyCodes[0] == KeyCode.Mouse1)
				{
					keyName = SLoc.GetText("INPUT_RIGHT_CLICK");
				}
				stringDynamic.Replace(m_localizationFileTag, "[" + keyName + "]");
			}
		}
	}

	private SMain.OnGuiCallback m_callbackGui;

	public static List<KeyBinding> m_inputs = new List<KeyBinding>();

	/// <summary>
	/// Left and Up defaults are fixed from the system language at static init: French gets Q and Z,
	/// others A and W, matching AZERTY and QWERTY layouts.
	/// </summary>
	public static KeyBinding left = new KeyBinding("Left", Application.systemLanguage == SystemLanguage.French ? KeyCode.Q : KeyCode.A);

	public static KeyBinding right = new KeyBinding("Right", KeyCode.D);

	public static KeyBinding up = new KeyBinding("Up", KeyCode.Space, Application.systemLanguage == SystemLanguage.French ? KeyCode.Z : KeyCode.W);

	public static KeyBinding down = new KeyBinding("Down", KeyCode.S);

	public static KeyBinding fire = new KeyBinding("Fire", KeyCode.Mouse0);

	public static KeyBinding use = new KeyBinding("Use", KeyCode.E);

	public static KeyBinding itemMode = new KeyBinding("Mode", KeyCode.R);

	public static KeyBinding miniaturizor = new KeyBinding("Miniaturizor", KeyCode.Mouse1);

	public static KeyBinding inventory = new KeyBinding("Inventory", KeyCode.I, KeyCode.F2);

	public static KeyBinding lastSelection = new KeyBinding("LastSelection", KeyCode.X);

	public static KeyBinding item1 = new KeyBinding("Item1", KeyCode.Alpha1);

	public static KeyBinding item2 = new KeyBinding("Item2", KeyCode.Alpha2);

	public static KeyBinding item3 = new KeyBinding("Item3", KeyCode.Alpha3);

	public static KeyBinding item4 = new KeyBinding("Item4", KeyCode.Alpha4);

	public static KeyBinding item5 = new KeyBinding("Item5", KeyCode.Alpha5);

	public static KeyBinding item6 = new KeyBinding("Item6", KeyCode.Alpha6);

	public static KeyBinding item7 = new KeyBinding("Item7", KeyCode.Alpha7);

	public static KeyBinding item8 = new KeyBinding("Item8", KeyCode.Alpha8);

	public static KeyBinding item9 = new KeyBinding("Item9", KeyCode.Alpha9);

	public static KeyBinding item0 = new KeyBinding("Item0", KeyCode.Alpha0);

	public static KeyBinding itemsRight = new KeyBinding("ItemsRight", KeyCode.LeftControl);

	public static KeyBinding qsave = new KeyBinding("QuickSave", KeyCode.F5, KeyCode.None, false, true);

	public static KeyBinding qload = new KeyBinding("QuickLoad", KeyCode.F8, KeyCode.None, false, true);

	public static KeyBinding help = new KeyBinding("Help", KeyCode.F1, KeyCode.None, false, true);

	public static KeyBinding playersList = new KeyBinding("PlayersList", KeyCode.Tab);

	public static KeyBinding hideUI = new KeyBinding("HideUI", KeyCode.F11);

	public static KeyBinding shift = new KeyBinding("Shift", KeyCode.LeftShift, KeyCode.RightShift);

	public static KeyBinding zoom = new KeyBinding("Zoom", KeyCode.F3);

	public static KeyBinding enter = new KeyBinding("Enter", KeyCode.Return, KeyCode.None, false, true);

	public static KeyBinding escape = new KeyBinding("Escape", KeyCode.Escape, KeyCode.None, false, true);

	public static KeyBinding debug = new KeyBinding("Debug", KeyCode.F4, KeyCode.None, false, true);

	public static KeyBinding deleteItem = new KeyBinding("DeleteItem", KeyCode.Delete, KeyCode.None, false, true);

	private bool m_keyShift;

	/// <summary>
	/// Indexed by the integer KeyCode value; each slot holds the Time.frameCount of the last
	/// KeyDown or KeyUp event for that key, written by OnGui.
	/// </summary>
	private int[] m_keyDownFrame = new int[1024];

	private int[] m_keyUpFrame = new int[1024];

	/// <summary>
	/// Held if the last down event came in a later frame than the last up event. Down at frame 100
	/// and up at 120 gives false, and so do down and up in the same frame. Keys never seen have
	/// both slots at 0 and read as not held.
	/// </summary>
	public static bool GetKey(KeyCode key)
	{
		return Inst.m_keyDownFrame[(int)key] > Inst.m_keyUpFrame[(int)key];
	}

	public static bool GetKeyUp(KeyCode key)
	{
		return Inst.m_keyUpFrame[(int)key] == Time.frameCount;
	}

	public static bool GetKeyDown(KeyCode key)
	{
		return Inst.m_keyDownFrame[(int)key] == Time.frameCount;
	}

	public static bool GetKeyShift()
	{
		return Inst.m_keyShift;
	}

	/// <summary>
	/// Escape counts only when the given screen does not lock input and no cinematic without UI is
	/// running.
	/// </summary>
	public static bool IsEscapePressedInScreen(SScreen screen)
	{
		return escape.IsKeyDown() && !screen.IsInputLocked() && !SGame.CinematicNoUINorSave;
	}

	internal static void SaveInputs()
	{
		for (int i = 0; i < m_inputs.Count; i++)
		{
			for (int k = 0; k < m_inputs[i].m_keyCodes.Length; k++)
			{
				SDataOptions.SaveKeyBinding(m_inputs[i]);
			}
		}
	}

	internal static void LoadInputs()
	{
		for (int i = 0; i < m_inputs.Count; i++)
		{
			for (int k = 0; k < m_inputs[i].m_keyCodes.Length; k++)
			{
				SDataOptions.LoadKeyBinding(m_inputs[i]);
			}
		}
	}

	internal static void SetDefaultInputs()
	{
		for (int i = 0; i < m_inputs.Count; i++)
		{
			for (int k = 0; k < m_inputs[i].m_keyCodes.Length; k++)
			{
				m_inputs[i].m_keyCodes[k] = m_inputs[i].m_defaultValues[k];
			}
		}
	}

	protected override void OnInit()
	{
		bool forceDefaults = false;
		// A stored "Azerty" value of 0 or 1 is honoured once: 1 forces defaults, then the key is
		// set to -2 so this branch never runs again. Saved bindings are not loaded in this branch.
		if (PlayerPrefs.GetInt("Azerty", -1) >= 0)
		{
			forceDefaults = PlayerPrefs.GetInt("Azerty", -1) == 1;
			Debug.Log("- Found deprecated Azerty preference. Force to azerty defaults =" + forceDefaults);
			PlayerPrefs.SetInt("Azerty", -2);
		}
		else if (PlayerPrefs.GetInt("Input_Down_0", -1) == -1)
		{
			forceDefaults = Application.systemLanguage == SystemLanguage.French;
			Debug.Log("- Keys prefs not yet registered. Force to azerty defaults =" + forceDefaults);
		}
		else
		{
			LoadInputs();
		}
		if (forceDefaults)
		{
			SetDefaultInputs();
		}
		m_callbackGui = new SMain.OnGuiCallback(OnGui);
	}

	protected override void OnUpdate()
	{
		// The callback is added again on every update, so key events are recorded only in frames
		// where this runs.
		SMain.AddGuiCallbackCurrentFrame(m_callbackGui);
	}

	private void OnGui()
	{
		if (Event.current.type == EventType.KeyDown)
		{
			m_keyDownFrame[(int)Event.current.keyCode] = Time.frameCount;
		}
		if (Event.current.type == EventType.KeyUp)
		{
			m_keyUpFrame[(int)Event.current.keyCode] = Time.frameCount;
		}
		// Shift state comes from whichever GUI event was processed last.
		m_keyShift = Event.current.shift;
	}
}
