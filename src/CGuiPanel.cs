/*
 * Draws a sliced panel background and, when a title is set, a header strip along the top with
 * centred title text. The title comes from m_textId through localization on init and activation,
 * or from SetTitle. SetTitle also measures a shrunk font size so the text fits the panel.
 */
using UnityEngine;

// Generic rounded panel
[System.Serializable]
public class CGuiPanel : CGui
{
	[System.NonSerialized] public float m_alpha = 1f;
	public bool m_isHL;

	public int m_width = 100;
	public int m_height = 100;
	public string m_textId = string.Empty;

	[System.NonSerialized] public int m_titleSize = 50;
	private int m_titleSizeModified;
	private string m_title = string.Empty;

	public CGuiPanel()
	{
	}

	public CGuiPanel(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center) : base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
		m_titleSizeModified = m_titleSize;
	}

	public void SetTitle( string text )
	{
		m_title = text;
		// Fits the title into the panel size minus 16×4 units of padding. The result is kept in
		// m_titleSizeModified for drawing.
		m_titleSizeModified = CMesh<CMeshText>.Get(this).GetTextSizeModified( GetGuiSize() - new Vector2(16,4), m_title, m_titleSize, EAnchor.Center, FontStyle.Normal, TextAlignment.Center );
	}

	protected override void OnInit()
	{
		if( m_textId != string.Empty )
		{
			m_title = SLoc.GetText( m_textId );
			// A localized title resets to the unshrunk m_titleSize.
			m_titleSizeModified = m_titleSize;
		}
		else if( m_title != string.Empty )
		{
			// Logs a title that was set without a text id.
			Debug.Log( m_screen + " " + this + " : [" + m_title + "]\n" );
		}
	}

	protected override void OnActivate()
	{
		if( m_textId != string.Empty )
			m_title = SLoc.GetText( m_textId );
	}

	protected override void OnUpdate()
	{
		CMeshSprite.DrawGuiSpliced( m_screen, IsScrolled(), m_guiRect, GResources.m_spUiPanel.Sprite, m_alpha * GetColorAlphaModified( m_isHL ? GColors.m_uiPanelHL.Color : GColors.m_uiPanel.Color ) );

		if( m_title != string.Empty )
		{
			// The header strip is 60 units high and sits 1 unit below the panel's top edge.
			Rect r = new Rect( m_guiRect.x, m_guiRect.yMax - 61, m_guiRect.width, 60 );
			CMeshSprite.DrawGuiSpliced( m_screen, IsScrolled(), r, GResources.m_spUiPanelHeader.Sprite, m_alpha * GetColorAlphaModified( m_isHL ? GColors.m_uiPanelHL.Color : GColors.m_uiPanel.Color ) );
			CMesh<CMeshText>.Get(this).DrawGui( m_title, r.center, m_titleSizeModified, EAnchor.Center, GetColorAlphaModified( GColors.m_textWhite.Color ), CMeshText.FontFamily.Title, TextAlignment.Center );
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return new Vector2( m_width, m_height );
	}
}
