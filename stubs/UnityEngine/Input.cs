// Stand-in for Unity's input and immediate-mode GUI: Input, Event, GUI, GUIUtility, TextEditor, Cursor.
// Input events are queued by the player (or a test) and take effect at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly bool[] s_held = new bool[1024];
		static readonly int[] s_downFrame = new int[1024], s_upFrame = new int[1024];
		static readonly List<Action> s_pending = new List<Action>();
		static readonly List<Event> s_events = new List<Event>();
		static float s_wheel;

		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta => new Vector2(0, s_wheel);
		/// <summary>Characters typed this frame; Return gives "\r", Backspace "\b".</summary>
		public static string inputString { get; private set; } = "";

		public static bool GetKey(KeyCode key) => s_held[(int)key];
		public static bool GetKeyDown(KeyCode key) => s_downFrame[(int)key] == Time.frameCount;
		public static bool GetKeyUp(KeyCode key) => s_upFrame[(int)key] == Time.frameCount;
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		/// <summary>"Mouse ScrollWheel" is a tenth of the wheel's notches this frame.</summary>
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? s_wheel * 0.1f : 0;

		// --- driven by the player and the tests: each takes effect at the next frame ---
		internal static void Key(KeyCode key, bool down) => s_pending.Add(() =>
		{
			if (s_held[(int)key] == down) return;
			s_held[(int)key] = down;
			(down ? s_downFrame : s_upFrame)[(int)key] = Time.frameCount;
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) return;
			char c = key == KeyCode.Backspace ? '\b' : key == KeyCode.Return || key == KeyCode.KeypadEnter ? '\r' : '\0';
			if (down && c != 0) inputString += c;
			s_events.Add(new Event { type = down ? EventType.KeyDown : EventType.KeyUp, keyCode = key, character = down ? c : '\0' });
		});
		internal static void MouseButton(int button, bool down) => Key(KeyCode.Mouse0 + button, down);
		/// <summary>Screen pixels, origin at the bottom left.</summary>
		internal static void MouseMove(float x, float y) => s_pending.Add(() => mousePosition = new Vector3(x, y, 0));
		internal static void Wheel(float notches) => s_pending.Add(() => s_wheel += notches);
		internal static void Text(string text) => s_pending.Add(() =>
		{
			inputString += text;
			foreach (char c in text) s_events.Add(new Event { type = EventType.KeyDown, character = c });
		});

		internal static void NextFrame()
		{
			inputString = "";
			s_wheel = 0;
			s_events.Clear();
			foreach (Action a in s_pending) a();
			s_pending.Clear();
		}

		/// <summary>The events for this frame's OnGUI calls: the key events, then a repaint.</summary>
		internal static IEnumerable<Event> GuiEvents()
		{
			bool shift = GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
			foreach (Event e in s_events) { e.shift = shift; yield return e; }
			yield return new Event { type = EventType.Repaint, shift = shift };
		}

		internal static void Reset()
		{
			Array.Clear(s_held); Array.Clear(s_downFrame); Array.Clear(s_upFrame);
			s_pending.Clear(); s_events.Clear(); s_wheel = 0; inputString = ""; mousePosition = Vector3.zero;
		}
	}

	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public bool shift { get; set; }
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public Font font { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUISkin : Object
	{
		public GUIStyle textField { get; set; } = new GUIStyle();
	}

	/// <summary>Draws nothing; a text field with keyboard focus takes the typed characters.</summary>
	public static class GUI
	{
		static string s_nextName, s_focused;
		public static GUISkin skin { get; } = new GUISkin();

		public static void SetNextControlName(string name) => s_nextName = name;
		public static void FocusControl(string name) => s_focused = name;
		public static void Label(Rect position, string text, GUIStyle style) { }

		public static string TextField(Rect position, string text)
		{
			bool focused = s_nextName != null && s_nextName == s_focused;
			s_nextName = null;
			GUIUtility.keyboardControl = focused ? 1 : 0;
			Event e = Event.current;
			if (focused && e != null && e.type == EventType.KeyDown && e.character != 0)
			{
				text ??= "";
				if (e.character == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
				else if (e.character >= ' ') text += e.character;
			}
			if (focused) TextEditor.s_focused.text = text;
			return text;
		}
	}

	public static class GUIUtility
	{
		public static int keyboardControl { get; set; }
		/// <summary>The focused field's editor (id 1); none for another id.</summary>
		public static object GetStateObject(Type t, int controlID) => controlID == 1 && t == typeof(TextEditor) ? TextEditor.s_focused : null;
	}

	public class TextEditor
	{
		internal static readonly TextEditor s_focused = new TextEditor();
		public string text { get; set; } = "";
		public int cursorIndex { get; set; }
		public void SelectNone() { }
	}
}
