/*
 * Draws a horizontal slider holding a value from 0 to 1. Mouse drags snap the value to steps of
 * 0.05. While hovered, the arrow keys nudge it by 0.01 and report that change for one frame.
 */
using UnityEngine;

[System.Serializable]
public class CGuiSlider : CGui
{
	public int m_width = 300;
	public int m_height = 80;

	private float m_value = 1f;
	private bool m_isOver;
	private bool m_isPressed;
	private bool m_isArrowKeyPressed;

	public CGuiSlider() {}
	public CGuiSlider(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center) : base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{

	}

	public void SetValue( float value )
	{
		m_value = value;
	}

	public float GetValue()
	{
		return m_value;
	}

	public bool IsPressed()
	{
		return m_isOver && Input.GetMouseButton(0);
	}

	public bool IsArrowKeysPressed()
	{
		return m_isArrowKeyPressed;
	}

	protected override void OnInit()
	{
		
	}

	protected override void OnUpdate()
	{
		m_isOver = m_guiRect.Contains( SOutgame.MouseGuiPos ) && m_visible && !m_screen.IsInputLocked() && SSingleton<SDisplay>.Inst.AskForFocus( this );
		m_isPressed = m_isOver && Input.GetMouseButton(0);

		// Value drag
		if( m_isPressed )
		{	
			m_value = ( SOutgame.MouseGuiPos.x - m_guiRect.x ) / m_guiRect.width;
			// For example, the pointer at 37% of the width gives round(7.4)/20 = 0.35.
			m_value = Mathf.Clamp01( Mathf.Round( m_value * 20 ) / 20 );
		}

		// Value arrow
		float valueBefore = m_value;
		if( m_isOver && Input.GetKeyDown( KeyCode.LeftArrow ) )
			m_value = Mathf.Clamp01( m_value - 0.01f );
		if( m_isOver && Input.GetKeyDown( KeyCode.RightArrow ) )
			m_value = Mathf.Clamp01( m_value + 0.01f );

		// True only in a frame where an arrow key actually changed the value, so pressing it at 0
		// or 1 reports nothing.
		m_isArrowKeyPressed = m_value != valueBefore;		

		// Draw   

		Color c = GetColorAlphaModified( ( m_isPressed ? GColors.m_uiButtonPressed : m_isOver ? GColors.m_uiButtonOver : GColors.m_uiButton ).Color );
		CMesh<CMeshSprite>.Get(this).DrawGui( m_guiRect, GResources.m_spUiSlider.Sprite, c );
		// A 20-unit cursor is drawn at value × width, shifted 15 units left.
		Rect r = new Rect( (int)( m_guiRect.x + m_value * m_guiRect.width - 15 ), m_guiRect.y, 20, m_guiRect.height );

		CMesh<CMeshSprite>.Get(this).DrawGui( r, GResources.m_spUiSliderCursor.Sprite, c );
	}

	protected override Vector2 GetGuiSize()
	{
		return new Vector2( m_width, m_height );
	}
}
