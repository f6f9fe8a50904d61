using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every widget: a node of a screen's GUI tree, in GUI units with y up. Each update the
/// rect is placed again from the parent's: the parent's m_parentAnchor point, moved by (m_x, m_y),
/// is where the widget's m_coordsOrigin point goes. A widget without parent (a screen's root)
/// covers the whole screen.
/// </summary>
[Serializable]
public abstract class CGui
{
	public int m_x;
	public int m_y;
	public EAnchor m_parentAnchor = EAnchor.Center;
	public EAnchor m_coordsOrigin = EAnchor.Center;

	protected SScreen m_screen;
	/// <summary>
	/// A hidden widget skips its update, so neither it nor its children draw or take input.
	/// </summary>
	protected bool m_visible = true;
	protected Rect m_guiRect;

	CGui m_parent;
	List<CGui> m_children = new List<CGui>();

	public CGui()
	{
	}

	/// <summary>
	/// A widget built in code is attached and initialised here, before the derived constructor
	/// body runs.
	/// </summary>
	public CGui(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
	{
		m_parentAnchor = parentAnchor;
		m_x = x;
		m_y = y;
		m_coordsOrigin = coordsOrigin;
		Init(screen, parent);
	}

	/// <summary>
	/// Calling it again moves the widget to the new parent.
	/// </summary>
	public void Init(SScreen screen, CGui parent)
	{
		m_screen = screen;
		if (m_parent != null) m_parent.m_children.Remove(this);
		m_parent = parent;
		parent.m_children.Add(this);
		OnInit();
	}

	public void OnActivateBase()
	{
		OnActivate();
		for (int i = 0; i < m_children.Count; i++) m_children[i].OnActivateBase();
	}

	public void OnDeactivateBase()
	{
		OnDeactivate();
		for (int i = 0; i < m_children.Count; i++) m_children[i].OnDeactivateBase();
	}

	/// <summary>
	/// Parent before children, so children draw on top.
	/// </summary>
	public void OnUpdateBase()
	{
		CalculateGuiRect();
		if (!m_visible) return;
		OnUpdate();
		for (int i = 0; i < m_children.Count; i++) m_children[i].OnUpdateBase();
	}

	public Rect GetRect() { return m_guiRect; }
	public Vector2 GetCenter() { return m_guiRect.center; }
	public bool IsVisible() { return m_visible; }
	public SScreen GetScreen() { return m_screen; }

	/// <summary>
	/// True under a CGuiScroll (not for the scroll itself): such widgets draw into the scroll's
	/// texture.
	/// </summary>
	public bool IsScrolled()
	{
		for (CGui p = m_parent; p != null; p = p.m_parent)
			if (p is CGuiScroll) return true;
		return false;
	}

	public void ClearChildren() { m_children.Clear(); }

	public void SetXY(int x, int y)
	{
		m_x = x;
		m_y = y;
	}

	/// <summary>
	/// Puts the m_coordsOrigin point at a GUI position.
	/// </summary>
	public void SetGuiPos(Vector2 guiPos)
	{
		Vector2 d = guiPos - GetAnchorPoint(m_parent.m_guiRect, m_parentAnchor);
		SetXY(Mathf.RoundToInt(d.x), Mathf.RoundToInt(d.y));
		CalculateGuiRect();
	}

	public void CalculateGuiRect()
	{
		if (m_parent == null)
		{
			m_guiRect = new Rect(Vector2.zero, SOutgame.ScreenGuiSize);
			return;
		}
		Vector2 size = GetGuiSize();
		Vector2 origin = GetAnchorPoint(new Rect(Vector2.zero, size), m_coordsOrigin);
		m_guiRect = new Rect(GetAnchorPoint(m_parent.m_guiRect, m_parentAnchor) + new Vector2(m_x, m_y) - origin, size);
	}

	/// <summary>
	/// Shows or hides at once: every caller passes no fade duration.
	/// </summary>
	public virtual void SetVisible(bool visible = true, float duration = 0f)
	{
		m_visible = visible;
	}

	protected Color GetColorAlphaModified(Color c)
	{
		return m_screen.GetColorAlphaModified(c);
	}

	/// <summary>
	/// EAnchor values run row by row from upper left, so value % 3 gives the column and value / 3
	/// the row.
	/// </summary>
	static Vector2 GetAnchorPoint(Rect r, EAnchor anchor)
	{
		int v = (int)anchor;
		return new Vector2(r.x + r.width * (v % 3) * 0.5f, r.yMax - r.height * (v / 3) * 0.5f);
	}

	protected abstract Vector2 GetGuiSize();

	protected virtual void OnInit() {}
	protected virtual void OnActivate() {}
	protected virtual void OnDeactivate() {}
	protected virtual void OnUpdate() {}
}
