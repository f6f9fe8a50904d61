/*
 * A drop-down picker: a spliced box shows the current text, and while the list is open m_texts is
 * drawn beneath it, one row of m_textListSize per entry. OnUpdate runs a three-state machine
 * driven by mouse presses and releases. It rebuilds the row under the mouse each frame and commits
 * that row to m_selection on the release that closes the list. While open, the list is drawn at a
 * raised sorting order and the widget keeps asking for focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CGuiDropDownList : CGui
{
	/// <summary>
	/// Opening lasts from the press that opens the list until its release, so that release does not
	/// pick a row. Opened then waits for the next release, which closes the list.
	/// </summary>
	private enum State
	{
		Closed,
		Opening,
		Opened
	}

	public int m_width = 300;

	public int m_height = 80;

	public int m_textSize = 40;

	public int m_textListSize = 30;

	private State m_isOpen;

	private bool m_isOver;

	private bool m_isPressed;

	public string m_text = string.Empty;

	public List<string> m_texts = new List<string>();

	/// <summary>
	/// A value of -1 means nothing is selected. m_selectionOver is the row under the mouse, rebuilt
	/// on every frame the list is drawn.
	/// </summary>
	public int m_selection = -1;

	public int m_selectionOver = -1;

	public CGuiDropDownList()
	{
	}

	public CGuiDropDownList(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
	}

	public bool IsClicked()
	{
		// Returns true only while the list is still Opened. OnUpdate closes the list on that same
		// release, so this sees the click only if called before OnUpdate in that frame.
		bool isClicked = m_isOpen == State.Opened && m_selectionOver > -1 && Input.GetMouseButtonUp(0);
		if (isClicked)
		{
			SetSelection(m_selectionOver);
		}
		return isClicked;
	}

	public bool IsOver()
	{
		return m_isOver;
	}

	public void SetSelection(int i)
	{
		m_selection = i;
		// i must be a valid index into m_texts; the shown text is copied from that entry.
		m_text = m_texts[m_selection];
	}

	protected override void OnInit()
	{
	}

	protected override void OnActivate()
	{
	}

	public override void SetVisible(bool visible, float duration = 0f)
	{
		base.SetVisible(visible, duration);
		// Any change of visibility also closes the list.
		m_isOpen = State.Closed;
	}

	protected override void OnUpdate()
	{
		m_isOver = m_guiRect.Contains(SOutgame.MouseGuiPos) && m_visible && !m_screen.IsInputLocked() && SSingleton<SDisplay>.Inst.AskForFocus(this);
		m_isPressed = m_isOver && Input.GetMouseButton(0);
		if (m_isOpen == State.Closed)
		{
			if (m_isOver && Input.GetMouseButtonDown(0))
			{
				m_isOpen = State.Opening;
				m_selectionOver = m_selection;
			}
		}
		else if (m_isOpen == State.Opening)
		{
			if (Input.GetMouseButtonUp(0))
			{
				m_isOpen = State.Opened;
			}
		}
		else if (m_isOpen == State.Opened && Input.GetMouseButtonUp(0))
		{
			m_isOpen = State.Closed;
			// A release outside every row leaves m_selectionOver at -1, so the list closes without
			// changing the selection.
			if (m_selectionOver >= 0)
			{
				SetSelection(m_selectionOver);
			}
		}
		if (m_isOpen != State.Closed)
		{
			SSingleton<SDisplay>.Inst.AskForFocus(this, 2);
		}
		Color color = GetColorAlphaModified(((!m_isPressed) ? ((m_isOver || m_isOpen != State.Closed) ? GColors.m_uiButtonOver : GColors.m_uiButton) : GColors.m_uiButtonPressed).Color);
		CMeshSprite.DrawGuiSpliced(m_screen, IsScrolled(), m_guiRect, GResources.m_spUiDropDownList.Sprite, color);
		if (m_text != string.Empty)
		{
			CMesh<CMeshText>.Get(this).DrawGui(m_text, m_guiRect.center, m_textSize, EAnchor.Center, GColors.m_textWhite.Color, CMeshText.FontFamily.Normal, TextAlignment.Center);
		}
		if (m_isOpen != State.Closed)
		{
			// The shared sorting order is raised by 1000 for the list and lowered again below; the
			// two changes must stay paired.
			SDisplay.m_sortingOrder += 1000;
			m_selectionOver = -1;
			// The list background spans m_texts.Count rows below the box; for example, 4 entries
			// of 30 give a rect 120 high whose y is 120 below the box's y.
			CMeshSprite.DrawGuiSpliced(m_screen, IsScrolled(), new Rect(m_guiRect.x, m_guiRect.y - m_texts.Count * m_textListSize, m_guiRect.width, m_texts.Count * m_textListSize), GResources.m_spUiDropDownListBottom.Sprite, GColors.m_uiButton.Color);
			for (int i = 0; i < m_texts.Count; i++)
			{
				color = GColors.m_uiButton.Color;
				// Row i covers from m_guiRect.y-(i+1)*size up to m_guiRect.y-i*size, so row 0 sits
				// directly under the box.
				Rect rect = new Rect(m_guiRect.x, m_guiRect.y - (i + 1) * m_textListSize, m_guiRect.width, m_textListSize);
				if (rect.Contains(SOutgame.MouseGuiPos))
				{
					m_selectionOver = i;
					color = GColors.m_uiButtonHL.Color;
					CMeshSprite.DrawGuiSpliced(m_screen, IsScrolled(), rect, GResources.m_spUiDropDownListBottom.Sprite, color);
				}
				// The text centre is the box centre moved down by half the box height plus (i+0.5)
				// rows. For example, with height 80 and row size 30, row 1 is 40+45=85 below the
				// centre.
				Vector2 position = m_guiRect.center - Vector2.up * ((i + 0.5f) * m_textListSize + 0.5f * m_guiRect.height);
				CMesh<CMeshText>.Get(this).DrawGui(m_texts[i], position, m_textListSize, EAnchor.Center, GColors.m_textWhite.Color, CMeshText.FontFamily.Normal, TextAlignment.Center);
			}
			SDisplay.m_sortingOrder -= 1000;
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return new Vector2(m_width, m_height);
	}
}
