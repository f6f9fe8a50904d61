/*
 * Draws the first sprite of a tile each frame, tinted by m_color and optionally mirrored
 * horizontally. Its size is that sprite's rect size times m_scale, or zero with no tile.
 */
using System;
using UnityEngine;

[Serializable]
public class CGuiBitmapTile : CGui
{
	public CTile m_tile;

	public bool m_inverseX;

	public float m_scale = 1f;

	public Color m_color = Color.white;

	public CGuiBitmapTile()
	{
	}

	public CGuiBitmapTile(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center, CTile tile = null)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
		m_tile = tile;
	}

	protected override void OnUpdate()
	{
		if (m_tile != null && m_tile.m_sprites != null)
		{
			Color color = GetColorAlphaModified(m_color);
			// Only entry 0 of m_sprites is drawn, and m_inverseX is passed through to mirror it.
			CMesh<CMeshSprite>.Get(this).DrawGui(m_guiRect, m_tile.m_sprites[0].Sprite, color, 0f, m_inverseX);
		}
	}

	protected override Vector2 GetGuiSize()
	{
		// For example, a 64x32 sprite with m_scale 1.5 gives a 96x48 size.
		return (!(m_tile == null) && m_tile.m_sprites != null) ? (m_tile.m_sprites[0].Sprite.rect.size * m_scale) : Vector2.zero;
	}
}
