/*
 * Scrolls content held in a child widget. A dedicated camera renders that content into a render
 * texture sized to the area in screen pixels, and the texture is drawn as a quad over the area.
 * The scroll value comes from dragging the right-hand slider strip or from the mouse wheel, is
 * clamped, and the child's y follows it. The camera is active only while the area is visible and
 * its screen is active. OnInit creates m_camera, which SetVisible and OnUpdate use.
 */
using UnityEngine;

[System.Serializable]
public class CGuiScroll : CGui
{
	public Vector2 m_size;
	/// <summary>
	/// Total content height. The slider is drawn only when this is larger than the visible height
	/// m_size.y.
	/// </summary>
	public float m_zoneHeight;

	private RenderTexture m_renderTexture;
	private CGuiBasic m_guiScroll;
	private float m_scrollValue;
	private bool m_isScrolling;
	private Camera m_camera;

	public CGuiScroll() {}
	public CGuiScroll(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center) : base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{

	}

	public CGui GetScrollChild()
	{
		return m_guiScroll;
	}

	public void SetScrollValue( float value )
	{
		m_scrollValue = value;
	}

	protected override void OnInit()
	{
		// A 2×2 placeholder that OnUpdate replaces once the pixel size differs or the texture is
		// not created.
		m_renderTexture = new RenderTexture( 2, 2, 3 );
		m_guiScroll = new CGuiBasic( m_screen, this, EAnchor.UpperLeft, 0, 0, EAnchor.UpperLeft );

		m_camera = Object.Instantiate( Resources.Load<Camera>( "Prefabs/_CameraScroll" ) );
        m_camera.name = "SCROLL " + m_screen.name;
		m_camera.gameObject.SetActive( false );
	}

	public override void SetVisible( bool visible, float duration = 0 )
	{
		if( visible != m_visible )
			m_camera.gameObject.SetActive( visible );
		base.SetVisible( visible, duration );
	}

	protected override void OnDeactivate()
	{
		m_camera.gameObject.SetActive( false );
		base.OnDeactivate();
	}

	protected override void OnUpdate()
	{
		// Draw slider
		if( m_zoneHeight > m_size.y )
		{
			// The slider length follows the visible fraction of a track inset 10 units at each
			// end. For example, height 400 and zone 1000 give 380·400/1000 = 152. Its offset from
			// the top is the track length times scrollValue/zone.
			float sliderSize = ( m_guiRect.height - 2 * 10 ) * m_size.y / m_zoneHeight;
			Rect r = new Rect( m_guiRect.xMax - 10 - 6, m_guiRect.yMax - 10 - ( m_guiRect.height - 2 * 10 ) * m_scrollValue / m_zoneHeight - sliderSize, 6, sliderSize );
			CMesh<CMeshSprite>.Get( this ).DrawGui( r, GResources.m_spUiWhite.Sprite, GetColorAlphaModified( GColors.m_uiButton.Color ) );
		}

		// Enable slider camera
		bool enable = IsVisible() && m_screen.IsActive( true );
		m_camera.gameObject.SetActive( enable );

		// Converts the GUI size to screen pixels so the texture matches what is shown.
		int2 guiSize = new int2( (int)( m_size.x * SOutgame.GuiToScreen ), (int)( m_size.y * SOutgame.GuiToScreen ) );
		// Rebuilt on size change or when the GPU loses it; the camera is detached before
		// releasing, and the old texture is destroyed.
		if( guiSize.x != m_renderTexture.width || guiSize.y != m_renderTexture.height || !m_renderTexture.IsCreated() )
		{
			m_camera.targetTexture = null;
			m_renderTexture.Release();
			Object.Destroy( m_renderTexture );
			m_renderTexture = new RenderTexture( guiSize.x, guiSize.y, 0, RenderTextureFormat.Default );
			m_renderTexture.isPowerOfTwo = false;
			m_renderTexture.wrapMode = TextureWrapMode.Clamp;
			m_renderTexture.filterMode = FilterMode.Point;
			m_renderTexture.Create();
		}

		// The slider hit zone is the rightmost 26 units of the area.
		bool isOverSlider = m_guiRect.Contains( SOutgame.MouseGuiPos ) && SOutgame.MouseGuiPos.x > m_guiRect.xMax - 20 - 6 && m_visible;
		if( isOverSlider || m_isScrolling )
			SSingleton<SDisplay>.Inst.AskForFocus( this, 1 );
		bool hasFocus = SSingleton<SDisplay>.Inst.GetFocus() == this;
		if( hasFocus && Input.GetMouseButtonDown( 0 ) )
			m_isScrolling = true;
		if( m_isScrolling )
		{
			// Maps the mouse height within the area onto the content, minus half a view, so the
			// point under the pointer ends up centred.
			m_scrollValue = ( m_guiRect.yMax - SOutgame.MouseGuiPos.y ) / m_guiRect.height * m_zoneHeight - 0.5f * m_size.y;
			if( !Input.GetMouseButton( 0 ) || !hasFocus )
				m_isScrolling = false;
		}

		if( m_guiRect.Contains( SOutgame.MouseGuiPos ) )
			m_scrollValue -= (int)( 200 * Input.GetAxis("Mouse ScrollWheel") );

		// Limits the range to 0..(zone − visible height), or to 0 when the content fits.
		m_scrollValue = Mathf.Clamp( m_scrollValue, 0, (int)Mathf.Max( 0, m_zoneHeight - m_size.y ) );
		// Moves the content child toward the target at up to 10000 units per second.
		m_guiScroll.m_y = (int)Mathf.MoveTowards( m_guiScroll.m_y, m_scrollValue, 10000 * SMain.DeltaTimeFrame );

        if( m_camera.gameObject.activeInHierarchy )
        {
			m_camera.targetTexture = m_renderTexture;
            m_camera.rect = new Rect( 0, 0, 1, 1 );
            // One world unit is 100 GUI units; the orthographic size is half the area's height in
            // world units.
            m_camera.transform.position = new Vector3( m_guiRect.center.x / 100f, m_guiRect.center.y / 100f, -10 );
            m_camera.orthographicSize = m_guiRect.height / 100f / 2;
        }

		CMesh<CMeshQuad>.Get( this ).DrawGui( m_guiRect, m_renderTexture );
	}

	protected override Vector2 GetGuiSize()
	{
		return m_size;
	}
}
