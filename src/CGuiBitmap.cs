/*
 * Draws one sprite each frame, scaled by m_scale, rotated by m_angle and tinted by a colour set
 * through SetColor. Its reported size is the sprite's pixel rect times the scale, or zero when no
 * sprite is assigned, in which case nothing is drawn.
 */
using System;
using UnityEngine;

[Serializable]
public class CGuiBitmap : CGui
{
	public Sprite m_sprite;

	public Vector2 m_scale = Vector2.one;

	public float m_angle;

	private Color m_color = Color.white;

	public CGuiBitmap()
	{
	}

	public CGuiBitmap(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
	}

	public void SetColor(Color c)
	{
		m_color = c;
	}

	protected override void OnUpdate()
	{
		if (!(m_sprite == null))
		{
			Color color = GetColorAlphaModified(m_color);
			// m_angle is multiplied by 57.29578 (180/π), so it is read as radians and the draw
			// call receives degrees.
			CMesh<CMeshSprite>.Get(this).DrawGui(m_guiRect, m_sprite, color, m_angle * 57.29578f);
		}
	}

	protected override Vector2 GetGuiSize()
	{
		return (!(m_sprite == null)) ? new Vector2(m_sprite.rect.width * m_scale.x, m_sprite.rect.height * m_scale.y) : Vector2.zero;
	}
}
