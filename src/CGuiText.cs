/*
 * Draws a StringFast text buffer at the widget's rect centre with the set colour, size, alignment
 * and font family. The text comes from m_textId through localization on init and activation, or is
 * set directly. SetText optionally word-wraps it first. GetGuiSize is zero, so the drawn text is
 * not bounded by the rect.
 */
using UnityEngine;

// Generic text block with color modif
[System.Serializable]
public class CGuiText : CGui
{
	[System.NonSerialized] public Color m_textColor = GColors.m_textBlue.Color;
	public StringFast m_str = new StringFast( 32 );
	public string m_textId = string.Empty;
	public float m_textSize = 40;
	public TextAlignment m_textAlign = TextAlignment.Center;
	public bool m_shadow = false;
	public bool m_isRichText;
	public float m_wordWrapWidth = -1;
	public bool m_wordWrapCut;

	public CGuiText() {}
	public CGuiText(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0,EAnchor coordsOrigin = EAnchor.Center, 
		string txt = "", float textSize = 20, bool shadow = false ) : base( screen, parent, parentAnchor, x, y, coordsOrigin )
	{
		m_str.Set( txt );
		m_textSize = textSize;
		m_shadow = shadow;
	}

	internal void SetText( string text )
	{
		float modifiedTextSize;
		// Wrapping happens only when a positive width is set; -1 turns it off.
		if( m_wordWrapWidth > 0f )
			text = CMesh<CMeshText>.Get(this).WordWrapGuiText( m_wordWrapWidth, out modifiedTextSize, text, m_textSize, m_coordsOrigin, FontStyle.Normal, TextAlignment.Center, m_wordWrapCut );
		m_str.Set( text );
	}

	protected override void OnInit()
	{
		if( m_textId != string.Empty )
			m_str.Set( SLoc.GetText( m_textId ) );
		
		base.OnInit();
	}

	protected override void OnActivate()
	{
		if( m_textId != string.Empty )
			m_str.Set( SLoc.GetText( m_textId ) );
	}

	protected override void OnUpdate()
	{
		// Empty text draws nothing, so hiding a label only needs an empty string.
		if( !m_str.IsEmpty() )
		{
			Color c = GetColorAlphaModified( m_textColor );
			CMesh<CMeshText>.Get(this).DrawGui( m_str.ToString(), m_guiRect.center, m_textSize, m_coordsOrigin, c, m_shadow ? CMeshText.FontFamily.Shadow : CMeshText.FontFamily.Normal, m_textAlign, m_isRichText );
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return Vector2.zero;
	}
}
