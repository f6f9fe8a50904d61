/*
 * A single-line text field that, while unfocused, draws itself as a bordered box with left-aligned
 * text. While focused it hands editing to GUI.TextField. OnUpdate decides focus from mouse presses
 * and, when focused, schedules OnGui for the current frame and records that frame's
 * Input.inputString. OnGui maps the rect to screen pixels, keeps keyboard focus on this control
 * through a unique name, and writes the edited text back to m_text.
 */
using System;
using UnityEngine;

[Serializable]
public class CGuiInput : CGui
{
	public int m_width = 300;

	public int m_height = 80;

	public string m_text = string.Empty;

	public int m_textSize = 40;

	private bool m_isOver;

	private bool m_hasFocus;

	private string m_lastInputStr = string.Empty;

	private string m_focusControlName;

	private bool m_resetCursor;

	public CGuiInput()
	{
	}

	public CGuiInput(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
	}

	public string GetInputStr()
	{
		return m_lastInputStr;
	}

	public bool IsInputEnter()
	{
		// True only when this frame's input string is exactly a carriage return, so Enter typed in
		// the same frame as other characters does not count.
		return m_lastInputStr == "\r";
	}

	public void SetFocus(bool value)
	{
		m_hasFocus = value;
	}

	public bool IsFocus()
	{
		return m_hasFocus;
	}

	internal void ChangeText(string text)
	{
		m_text = text;
		// Asks the next OnGui to move the cursor to the end of the new text.
		m_resetCursor = true;
	}

	protected override void OnInit()
	{
		// A new GUID gives each instance a unique control name, so FocusControl targets only this
		// field.
		m_focusControlName = Guid.NewGuid().ToString();
	}

	protected override void OnUpdate()
	{
		m_isOver = m_guiRect.Contains(SOutgame.MouseGuiPos) && m_visible && !m_screen.IsInputLocked();
		// A press outside the field drops focus; a press inside takes focus only if AskForFocus
		// grants it.
		if (m_hasFocus && !m_isOver && Input.GetMouseButtonDown(0))
		{
			m_hasFocus = false;
		}
		if (m_isOver && Input.GetMouseButtonDown(0) && SSingleton<SDisplay>.Inst.AskForFocus(this))
		{
			m_hasFocus = true;
		}
		if (m_isOver)
		{
			SSingleton<SDisplay>.Inst.AskForFocus(this);
		}
		if (m_hasFocus)
		{
			SMain.AddGuiCallbackCurrentFrame(OnGui);
			m_lastInputStr = Input.inputString;
			// Returning here skips drawing the static box while the TextField is shown in its
			// place.
			return;
		}
		// Without focus no typing is read, so an Enter of the last focused frame is dropped.
		m_lastInputStr = string.Empty;
		CMesh<CMeshSprite>.Get(m_screen).DrawGui(m_guiRect, GResources.m_spUiWhite.Sprite, SMisc.GetColor(11384761u));
		CMesh<CMeshSprite>.Get(m_screen).DrawGui(new Rect(m_guiRect.x + 1f, m_guiRect.y + 1f, m_guiRect.width - 2f, m_guiRect.height - 2f), GResources.m_spUiWhite.Sprite, SMisc.GetColor(1254440u));
		CMesh<CMeshText>.Get(m_screen).DrawGui(m_text, new Vector2(m_guiRect.x, m_guiRect.center.y), m_textSize, EAnchor.MiddleLeft, SMisc.GetColor(11384761u), CMeshText.FontFamily.Normal, TextAlignment.Center);
	}

	protected void OnGui()
	{
		float guiToScreen = SOutgame.GuiToScreen;
		// The GUI rect is scaled by GuiToScreen, and y is flipped because IMGUI measures from the
		// top; yMax maps to the top edge on screen.
		Rect position = new Rect(m_guiRect.x * guiToScreen, Screen.height - m_guiRect.yMax * guiToScreen, m_guiRect.width * guiToScreen, m_guiRect.height * guiToScreen);
		// This writes the shared GUI.skin, so the font size also applies to text fields drawn
		// after it.
		GUI.skin.textField.fontSize = (int)(m_textSize * SOutgame.GuiToScreen);
		GUI.SetNextControlName(m_focusControlName);
		m_text = GUI.TextField(position, m_text);
		GUI.FocusControl(m_focusControlName);
		if (m_resetCursor)
		{
			// The TextEditor of the keyboard-focused control holds the cursor. If no editor is
			// returned, m_resetCursor stays set and the reset is tried again on the next OnGui.
			TextEditor textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
			if (textEditor != null)
			{
				textEditor.cursorIndex = textEditor.text.Length;
				textEditor.SelectNone();
				m_resetCursor = false;
			}
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return new Vector2(m_width, m_height);
	}
}
