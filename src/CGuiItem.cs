/*
 * Draws a square slot that shows a stack's icon, its count, an optional shortcut digit and an
 * optional extra number, and reports hover and clicks. SetStack and the Set helpers switch the
 * child widgets on or off and fill them. Each frame OnUpdate works out hover from the mouse,
 * screen lock, lock flag and display focus, shows a tooltip, adds up how long the button is held
 * and draws the background. IsOver, IsOverEvenLocked and IsClicked only read what the most recent
 * OnUpdate stored.
 */
using UnityEngine;

[System.Serializable]
public class CGuiItem : CGui
{
	/// <summary>
	/// Side length of the square slot in GUI units; GetGuiSize returns it on both axes.
	/// </summary>
	[System.NonSerialized] public float m_size = 68f;
	[System.NonSerialized] public CAssetSprite m_backSprite = GResources.m_spUiItem;
	[System.NonSerialized] public CAssetSprite m_backHLSprite = GResources.m_spUiItemHL;

	public bool m_isLocked;
	public bool m_isBackVisible = true;
	public bool m_isHL;
	public CStack m_stack;

	[System.NonSerialized] public string m_tooltipCustomName;
	[System.NonSerialized] public string m_tooltipCustomDesc;

	public CGuiBitmapTile m_bmpItem;
	public CGuiText		  m_txtNb;
	public CGuiBitmap	  m_bmpNb;

	public CGuiText		  m_txtShortcut;
	public CGuiBitmap	  m_bmpShortcut;

	public CGuiBitmap	  m_bmpAdditionnal;
	public CGuiText		  m_txtAdditionnal;
	public CGuiBitmap	  m_bmpAdditionnal2;

	public bool m_setFocus = true;

	private bool m_isOverEvenLocked;
	private bool m_isOver;
	private bool m_isPressed;
	private float m_pressDuration;
	private float m_lastClickTime;
	private bool m_hideTooltip;

	public CGuiItem(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center) : base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{		
		m_bmpItem = new CGuiBitmapTile(screen, this, EAnchor.Center, 0, 0, EAnchor.Center, null);
		m_bmpItem.m_scale = 0.55f;	

		m_txtNb	= new CGuiText( screen, this, EAnchor.Center, 0, -26, EAnchor.Center, string.Empty, 20, false );
		m_bmpNb = new CGuiBitmap( m_screen, this, EAnchor.Center, 0, -35, EAnchor.Center );

		m_bmpAdditionnal = new CGuiBitmap( m_screen, this, EAnchor.Center, 0, 0, EAnchor.Center );
		m_bmpAdditionnal.SetVisible( false );
	}

	/// <summary>
	/// Creates the shortcut widgets the first time it gets a slot of zero or more, and hides them
	/// for -1. The label is (slot+1)%10, with a "*" in front for slots above 9: slot 0 gives "1",
	/// slot 9 gives "0", slot 10 gives "*1".
	/// </summary>
	public void SetShortcut( int slot = -1 )
	{
		if( m_txtShortcut == null && slot > -1 )
		{
			m_txtShortcut = new CGuiText( m_screen, this, EAnchor.UpperRight, -15, 0, EAnchor.UpperCenter, string.Empty, 25, false ); 
			m_txtShortcut.m_textAlign = TextAlignment.Center;
			m_bmpShortcut = new CGuiBitmap( m_screen, this, EAnchor.UpperRight, -5, -5, EAnchor.UpperRight );
			m_bmpShortcut.m_sprite = GResources.m_spUiItemShortcut.Sprite;		
		}
		
		if( m_txtShortcut != null )
		{
			m_txtShortcut.SetVisible( slot > -1 );
			m_bmpShortcut.SetVisible( m_txtShortcut.IsVisible() );
		}

		// By this point slot > -1 means the widgets exist, so m_txtShortcut is not null here; the
		// text is rewritten only when IsModified reports a new slot.
		if( slot > -1 && m_txtShortcut.m_str.IsModified( slot ) )
			m_txtShortcut.m_str.Set( ( slot > 9 ? "*" : string.Empty ) + ( slot + 1 ) % 10 );
	}

	/// <summary>
	/// The widget is created and positioned on the first call only, so later x and y arguments are
	/// ignored. A negative value hides it.
	/// </summary>
	public void SetTxtAdditionnal( int value = -1, int x = 0, int y = 0 )
	{
		if( m_txtAdditionnal == null )
			m_txtAdditionnal = new CGuiText( m_screen, this, EAnchor.Center, x, y, EAnchor.Center, string.Empty, 30, false ){ m_textColor = GColors.m_textGray170.Color };

		m_txtAdditionnal.SetVisible( value >= 0 );

		if( value >= 0 && m_txtAdditionnal.m_str.IsModified( value ) )
			m_txtAdditionnal.m_str.Set( value.ToString() );
	}

	/// <summary>
	/// Sets a flag that makes OnUpdate skip the tooltip. Nothing in this class clears it.
	/// </summary>
	public void HideTooltip()
	{
		m_hideTooltip = true;
	}

	public bool IsOver()
	{
		return m_isOver;
	}

	/// <summary>
	/// Hover that ignores m_isLocked and focus but still needs visibility and an unlocked screen.
	/// </summary>
	public bool IsOverEvenLocked()
	{
		return m_isOverEvenLocked;
	}
	/// <summary>
	/// Fires on mouse-up while hovered. When loop is true it also fires again and again once the
	/// button has been held over the item for more than 0.5 s, at most once every 0.1 s, because
	/// m_lastClickTime is stamped on each true result. For example, holding for 0.8 s while calling
	/// this every frame gives about three repeats. m_pressDuration only grows while m_isOver is
	/// true, so repeats stop once the pointer leaves.
	/// </summary>
	public bool IsClicked( bool loop = true )
	{
		bool ret = 
			( ( m_isOver && Input.GetMouseButtonUp(0) || loop && m_pressDuration > 0.5f && SMain.TimeFrame > m_lastClickTime + 0.1f )
				&& !SScreenHud.m_hideUIOption );
		if( ret )
			m_lastClickTime = SMain.TimeFrame;
		return ret;
	}

	/// <summary>
	/// The icon is shown only when both the stack and its item exist. The count is shown only when
	/// the stack count is not 1 and setNbVisible is true. The count background sprite is assigned
	/// the first time it is shown. If setNb is false, the old count text stays.
	/// </summary>
	public void SetStack( CStack stack, bool setVisible = true, bool setNbVisible = true, bool setNb = true )
	{
		m_stack = stack;
		m_bmpItem.SetVisible( stack != null && stack.m_item != null );
		m_txtNb.SetVisible( stack != null && stack.m_item != null && stack.m_nb != 1 && setNbVisible );
		m_bmpNb.SetVisible( m_txtNb.IsVisible() );
		if( m_bmpNb.IsVisible() && m_bmpNb.m_sprite == null )
			m_bmpNb.m_sprite = GResources.m_spUiItemNbBack.Sprite;

		if( m_bmpItem.IsVisible() )
		{
			m_bmpItem.m_tile = stack.m_item.m_tileIcon;
			if( setNb && stack.m_nb != 1 && m_txtNb.m_str.IsModified( stack.m_nb ))
				m_txtNb.m_str.Set<string,int>( "x", stack.m_nb );
		}

		SetVisible( setVisible );
	}

	protected override void OnInit() 
	{
		
	}

	protected override void OnUpdate()
	{
		bool isOver = m_guiRect.Contains( SOutgame.MouseGuiPos ) && m_visible && !m_screen.IsInputLocked();
		m_isOverEvenLocked = isOver;
		if( isOver && !m_hideTooltip )
		{
			// A custom name overrides the item name, and a custom description overrides the item
			// description, with an empty string as the fallback. The tooltip is requested every
			// frame while the pointer hovers.
			if( ( m_stack != null && m_stack.m_item != null) || m_tooltipCustomName != null )
				SSingletonScreen<SScreenTooltip>.Inst.ShowTooltip( GetRect(), m_tooltipCustomName != null ? m_tooltipCustomName : m_stack.m_item.Name, m_tooltipCustomDesc != null ? m_tooltipCustomDesc : ( m_stack != null && m_stack.m_item != null ? m_stack.m_item.Desc : string.Empty ) );
		}

		// Because of short-circuiting, AskForFocus is called only for an unlocked, hovered item,
		// and only when m_setFocus is set.
		m_isOver = isOver && !m_isLocked && ( !m_setFocus || SSingleton<SDisplay>.Inst.AskForFocus( this ) && !SScreenHud.m_hideUIOption );
	
		m_isPressed = m_isOver && Input.GetMouseButton(0);
		if( m_isPressed )
			m_pressDuration += SMain.DeltaTimeFrame;
		else
			m_pressDuration = 0f;
			
		if( m_isBackVisible )
		{
			// Colour priority is pressed, then hovered, then normal. The second sprite is drawn
			// over the first when m_isHL is set.
			Color c = ( m_isPressed ? GColors.m_uiItemPressed : m_isOver ? GColors.m_uiItemOver : GColors.m_uiItem ).Color;
			CMesh<CMeshSprite>.Get(this).DrawGui( m_guiRect, m_backSprite.Sprite, GetColorAlphaModified( c ) );
			if( m_isHL )
				CMesh<CMeshSprite>.Get(this).DrawGui( m_guiRect, m_backHLSprite.Sprite, GetColorAlphaModified( GColors.m_uiItemHL.Color ) );
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return Vector2.one * m_size;
	}
}
