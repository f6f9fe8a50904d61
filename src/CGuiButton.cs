/*
 * A clickable button that draws a spliced background, tinted by its hover, pressed, highlighted
 * and locked states, with optional text on top. OnUpdate recomputes the hover flag every frame,
 * and IsClicked and IsOver read that flag, so their answers come from the latest update. Text is
 * taken from a localisation id on init and again on every activation. SetText can recompute the
 * drawn text size so the text fits the button rect.
 */
using System;
using UnityEngine;

[Serializable]
public class CGuiButton : CGui
{
	public int m_width = 300;

	public int m_height = 80;

	public string m_textId = string.Empty;

	public int m_textSize = 40;

	public string m_text = string.Empty;

	[NonSerialized]
	public bool m_isCentered = true;

	[NonSerialized]
	public bool m_isHighlighted;

	[NonSerialized]
	public bool m_hasBackground = true;

	[NonSerialized]
	public CAssetSprite m_backSprite = GResources.m_spUiBt;

	private bool m_isOver;

	private bool m_isLocked;

	private int m_textSizeModified;

	private Vector2 m_textPosOffset = Vector2.zero;

	public CGuiButton()
	{
	}

	public CGuiButton(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
	}

	public bool IsClicked()
	{
		// True only on the frame the left mouse button is released while m_isOver is set. A locked
		// or unfocused button therefore never reports a click, nor one on a screen whose input is
		// locked (m_isOver is last frame's: a hidden button keeps it).
		return m_isOver && Input.GetMouseButtonUp(0) && !m_screen.IsInputLocked();
	}

	public void SetLocked(bool locked)
	{
		m_isLocked = locked;
	}

	public bool IsOver()
	{
		return m_isOver;
	}

	public void SetText(string text, bool autosize = true)
	{
		m_text = text;
		// Resets the drawn size to the base size first, so any earlier autosize is dropped.
		// CalculateGuiRect then refreshes m_guiRect, because the fit below is measured against its
		// size.
		m_textSizeModified = m_textSize;
		CalculateGuiRect();
		if (autosize)
		{
			// The fit area is the button rect minus 16 horizontally and 4 vertically; for example,
			// a 300x80 button fits its text into 284x76.
			m_textSizeModified = CMesh<CMeshText>.Get(this).GetTextSizeModified(m_guiRect.size - new Vector2(16f, 4f), m_text, m_textSize, m_isCentered ? EAnchor.Center : EAnchor.MiddleLeft, FontStyle.Normal, TextAlignment.Center);
		}
	}

	public void SetTextOffset(int2 offset)
	{
		m_textPosOffset = offset;
	}

	public void SetTextSize(int value)
	{
		// Sets both the base size and the drawn size, which discards any autosize until the next
		// SetText.
		m_textSize = (m_textSizeModified = value);
	}

	protected override void OnInit()
	{
		// Text not given through SetText is drawn at the base size.
		m_textSizeModified = m_textSize;
		if (m_textId != string.Empty)
		{
			m_text = SLoc.GetText(m_textId, false);
		}
		else if (m_text != string.Empty)
		{
			// Literal text that has no localisation id is logged as a warning, together with the
			// screen and the widget.
			Debug.LogWarning(string.Concat(m_screen, " ", this, " : [", m_text, "]\n"));
		}
	}

	protected override void OnActivate()
	{
		if (m_textId != string.Empty)
		{
			SetText(SLoc.GetText(m_textId, false));
		}
	}

	protected override void OnUpdate()
	{
		// Hover needs the mouse inside the rect, visibility, no input lock on the screen or the
		// button, and focus from AskForFocus. With && short-circuiting, AskForFocus is only called
		// when all the other checks pass.
		m_isOver = m_guiRect.Contains(SOutgame.MouseGuiPos) && m_visible && !m_screen.IsInputLocked() && !m_isLocked && SSingleton<SDisplay>.Inst.AskForFocus(this);
		bool isPressed = m_isOver && Input.GetMouseButton(0);
		// The pressed colour takes priority over the hover colour, which takes priority over the
		// default. A highlight then replaces any of them without the alpha change, and a lock
		// halves the alpha afterwards.
		Color color = GetColorAlphaModified((!isPressed) ? ((!m_isOver) ? GColors.m_uiButton.Color : GColors.m_uiButtonOver.Color) : GColors.m_uiButtonPressed.Color);
		if (m_isHighlighted)
		{
			color = GColors.m_uiButtonHL.Color;
		}
		if (m_isLocked)
		{
			color.a = color.a * 0.5f;
		}
		if (m_hasBackground)
		{
			CMeshSprite.DrawGuiSpliced(m_screen, IsScrolled(), m_guiRect, m_backSprite.Sprite, color);
		}
		if (m_text != string.Empty)
		{
			// Centred text is anchored at the rect centre; otherwise it is anchored at the left
			// edge, halfway up. Either position is then shifted by m_textPosOffset.
			Vector2 position = ((!m_isCentered) ? new Vector2(m_guiRect.x, m_guiRect.y + m_guiRect.height * 0.5f) : m_guiRect.center) + m_textPosOffset;
			color = GColors.m_textWhite.Color;
			if (m_isLocked)
			{
				color.a = color.a * 0.6f;
			}
			CMesh<CMeshText>.Get(this).DrawGui(m_text, position, m_textSizeModified, (!m_isCentered) ? EAnchor.MiddleLeft : EAnchor.Center, color, CMeshText.FontFamily.Title, TextAlignment.Center);
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return new Vector2(m_width, m_height);
	}
}
