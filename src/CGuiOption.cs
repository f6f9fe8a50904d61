/*
 * Lays out rows made of a localized label on the left and one control next to it. The row width is
 * the label width plus the control width. Subclasses place a drop-down, an input, a button or a
 * colour picker at the label's right edge. The colour picker builds a small palette texture, turns
 * mouse drags into a cursor snapped to a texel centre, and reads its value from the texel under
 * the cursor.
 */
using UnityEngine;
using System;

public class CGuiOption : CGui
{
	protected CGuiText m_txtLabel;
	protected int2 m_size;
	protected string m_txtLabelId;

	public CGuiOption( SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0
		, string labelTextId = null, int labelWidth = 0, int controlWidth = 0, int height = 60 ) : base( screen, parent, parentAnchor, x, y, EAnchor.Center )
	{
		// Row width is label plus control. For example, a 200 label and a 300 control give 500.
		m_size = new int2( labelWidth + controlWidth, height );
		m_txtLabelId = labelTextId;
		// -m_size.x/2 is the row's left edge relative to its centre, so the label starts at -250
		// in the example above.
		m_txtLabel = new CGuiText( screen, this, parentAnchor, -m_size.x / 2, 0, EAnchor.MiddleLeft, SLoc.GetText( labelTextId ), 40, false ){ m_textAlign = TextAlignment.Left };
	}

	public CGuiText GetLabel()
	{
		return m_txtLabel;
	}

	/// <summary>
	/// Reads the text again from the stored id, so the label follows a changed localization.
	/// </summary>
	public void RefreshLabelText()
	{
		m_txtLabel.SetText( SLoc.GetText( m_txtLabelId ) );
	}

	protected override Vector2 GetGuiSize()
	{
		return (Vector2)m_size;
	}
}

[Serializable]
public class CGuiOptionDropDown : CGuiOption
{
	private CGuiDropDownList m_dropDown;

	public CGuiOptionDropDown( SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, 
		string labelTextId = null, int labelWidth = 0, int controlWidth = 0 ) : base( screen, parent, parentAnchor, x, y, labelTextId, labelWidth, controlWidth )
	{
		// The control's left edge is the row's left edge plus labelWidth: -250 + 200 = -50 in the
		// example. It fills the row's height.
		m_dropDown = new CGuiDropDownList( screen, this, parentAnchor, -m_size.x / 2 + labelWidth, 0, EAnchor.MiddleLeft ){ m_height = m_size.y, m_width = controlWidth };
	}

	public CGuiDropDownList DropDown
	{
		get{ return m_dropDown; }
	}
}

[Serializable]
public class CGuiOptionInput : CGuiOption
{
	private CGuiInput m_input;

	public CGuiOptionInput( SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, 
		string labelTextId = null, int labelWidth = 0, int controlWidth = 0 ) : base( screen, parent, parentAnchor, x, y, labelTextId, labelWidth, controlWidth )
	{
		// Same placement as the other controls, with a fixed text size of 30.
		m_input = new CGuiInput( screen, this, parentAnchor, -m_size.x / 2 + labelWidth, 0, EAnchor.MiddleLeft ) { m_height = m_size.y, m_width = controlWidth, m_textSize = 30 };
	}

	public CGuiInput Input
	{
		get{ return m_input; }
	}
}

[Serializable]
public class CGuiOptionButton : CGuiOption
{
	private CGuiButton m_button;

	public CGuiOptionButton( SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, 
		string labelTextId = null, int labelWidth = 0, int controlWidth = 0 ) : base( screen, parent, parentAnchor, x, y, labelTextId, labelWidth, controlWidth )
	{
		m_button = new CGuiButton( screen, this, parentAnchor, -m_size.x / 2 + labelWidth, 0, EAnchor.MiddleLeft ){ m_height = m_size.y, m_width = controlWidth };
	}

	public CGuiButton Button
	{
		get{ return m_button; }
	}
}

[Serializable]
public class CGuiOptionColorPick : CGuiOption
{
	private float m_controlWidth;
	private CGuiBitmap m_bitmapColor;
	private Texture2D m_txColors;
	private Vector2 m_cursorPos01;
	private bool m_isDragging;
	private Color m_colorValue;
	/// <summary>
	/// Palette texture size in texels: twelve squares of 48/12 = 4 by 8 texels when colour mode is
	/// used.
	/// </summary>
	private readonly int2 m_txSize = new int2( 48, 8 );

	public CGuiOptionColorPick( SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, 
		string labelTextId = null, int labelWidth = 0, int controlWidth = 0, bool isBlackWhite = false ) : base( screen, parent, parentAnchor, x, y, labelTextId, labelWidth, controlWidth, 80 )
	{
		m_controlWidth = controlWidth;

		m_txColors = new Texture2D( m_txSize.x, m_txSize.y, TextureFormat.ARGB32, false );
		m_txColors.filterMode = FilterMode.Point;
		// Grey ramp along x, so the value is i/(n-1): column 0 is black and column 47 is white,
		// and every row is the same.
		if( isBlackWhite )
		{
			float n = m_txColors.width;
			for( int i = 0; i < m_txColors.width; i++ )
				for( int j = 0; j < m_txColors.height; j++ )
					m_txColors.SetPixel( i, j, new Color( i / ( n - 1f ), i / ( n - 1f ), i / ( n - 1f ) ) );
		}
		else
		{
			// Fills row 0 with twelve 4-texel squares. Only the last one uses fullColors, so it
			// runs from black to the full grey.
			DrawSquare( 0, 0, new Color24( 255,   0,   0 ) );
			DrawSquare( 1, 0, new Color24( 255, 100,   0 ) );
			DrawSquare( 2, 0, new Color24( 255, 150,   0 ) );
			DrawSquare( 3, 0, new Color24( 255, 255,   0 ) );
			DrawSquare( 4, 0, new Color24(   0, 255,   0 ) );
			DrawSquare( 5, 0, new Color24(   0, 255, 192 ) );
			DrawSquare( 6, 0, new Color24(   0, 255, 255 ) );
			DrawSquare( 7, 0, new Color24(   0, 192, 255 ) );
			DrawSquare( 8, 0, new Color24(   0,  64, 255 ) );
			DrawSquare( 9, 0, new Color24( 128,   0, 255 ) );
			DrawSquare( 10, 0, new Color24( 255,   0, 255 ) );		
			DrawSquare( 11, 0, new Color24( 128, 128, 128 ), true );	
		}
		// Sends the SetPixel writes to the GPU texture.
		m_txColors.Apply();

		// The cursor starts at (0,0), so the first value is texel (0,0).
		RefreshColorValue();
	}

	public Color ColorValue
	{
		get{ return m_colorValue; }
	}

	/// <summary>
	/// Places the cursor on the centre of texel (i,j). For example, (5,3) becomes (5.5/48, 3.5/8).
	/// </summary>
	public void SetCursorPixelPos( int i, int j )
	{
		m_cursorPos01 = new Vector2( ( i + 0.5f ) / m_txSize.x, ( j + 0.5f ) / m_txSize.y );
		RefreshColorValue();
	}

	public void SetCursorPos( float x, float y )
	{
		// Snaps a 0..1 position to the centre of the texel it falls in. For example, x = 0.5 gives
		// floor(24) + 0.5 = 24.5, and 24.5/48 ≈ 0.51.
		m_cursorPos01 = new Vector2( ( Mathf.Floor( m_txSize.x * x ) + 0.5f ) / m_txSize.x, ( Mathf.Floor( m_txSize.y * y ) + 0.5f ) / m_txSize.y );
		RefreshColorValue();
	}

	public Vector2 GetCursorPos01()
	{
		return m_cursorPos01;
	}

	/// <summary>
	/// Inside the square, x blends from grey toward the tinted colour and y sets brightness. p.x
	/// and p.y are normalised by size-1, so the corners reach exactly 0 and 1 (x steps are 0, 1/3,
	/// 2/3, 1). Without fullColors, both the brightness and the blend are squeezed into 0.2..1. The
	/// bottom-left texel is then 0.2 grey blended 20% toward c·0.2, and with fullColors it is pure
	/// black.
	/// </summary>
	private void DrawSquare( int squareI, int squareJ, Color24 c24, bool fullColors = false )
	{
		Color c = c24.ToColor();
		int2 squareSize = new int2( m_txSize.x / 12, m_txSize.y );
        for( int i = 0; i < squareSize.x; i++ )
			for( int j = 0; j < squareSize.y; j++ )
			{
				Vector2 p = new Vector2( (float)i / ( squareSize.x - 1 ), ( (float)j / ( squareSize.y - 1 ) ) );
				float vMin = fullColors ? p.y : 0.2f + 0.8f * p.y;
				m_txColors.SetPixel( squareI * squareSize.x + i, squareJ * squareSize.y + j, Color.Lerp( new Color( vMin, vMin, vMin ), new Color( c.r * vMin, c.g * vMin, c.b * vMin ), fullColors? p.x : 0.2f + 0.8f * p.x ) );
			}
	}

    protected override void OnUpdate()
    {
		// The control box sits at the right end of the row and is m_controlWidth wide. It is drawn
		// as a plain background first.
		Rect r = new Rect( GetRect().xMax - m_controlWidth, GetRect().y, m_controlWidth, m_guiRect.height );
		CMesh<CMeshSprite>.Get( m_screen, false ).DrawGui( r, GResources.m_spUiWhite.Sprite, GColors.m_uiButton.Color );

		// A 2-unit inset leaves the background visible as a border around the palette.
		Rect r2 = new Rect( r.x + 2, r.y + 2, r.width - 4, r.height - 4 );
		CMesh<CMeshQuad>.Get(this).DrawGui(r2,m_txColors);

		// A drag starts only when the button is pressed inside the palette. It continues while the
		// button stays held, even outside, until release.
		if( Input.GetMouseButtonDown( 0 ) && r2.Contains( SOutgame.MouseGuiPos ) )
			m_isDragging = true;
		if( !Input.GetMouseButton( 0 ) )
			m_isDragging = false;
		if( m_isDragging )
		{
			Vector2 v = SOutgame.MouseGuiPos - r2.position;
			// Clamping to 0.99 keeps Floor(48·x) at 47 or less and Floor(8·y) at 7 or less, so the
			// cursor never leaves the texture.
			v = new Vector2( Mathf.Clamp( v.x / r2.width, 0f, 0.99f ), Mathf.Clamp( v.y / r2.height, 0f, 0.99f ) );
			SetCursorPos( v.x, v.y );
		}

		// The cross sprite is centred on the cursor's spot in the palette.
		Rect r3 = new Rect( r2.position + new Vector2( r2.width * m_cursorPos01.x, r2.height * m_cursorPos01.y ), GResources.m_spCross.Sprite.textureRect.size );
		r3.position -= r3.size / 2;
		CMesh<CMeshSprite>.Get( m_screen, false ).DrawGui( r3, GResources.m_spCross.Sprite, GColors.m_uiButtonPressed.Color );
    }

	private void RefreshColorValue()
	{
		// The cursor is always on a texel centre, so truncating picks exactly that texel.
		m_colorValue = m_txColors.GetPixel( (int)( m_cursorPos01.x * m_txSize.x ), (int)( m_cursorPos01.y * m_txSize.y ) );
	}
}
