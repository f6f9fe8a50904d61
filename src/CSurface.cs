/*
 * Describes a ground surface: an opaque material from the surfaces folder plus top-border sprites
 * cut from the shared _surface_tops sheet. The constructor loads the materials and, when a top
 * tile is given, builds an icon and links the grass variants. The border sprites are built lazily
 * by InitSprites, which the SpTop getter triggers on its first read. m_spTopAlt, m_spTopL and
 * m_spTopR are plain fields filled by that same call, so they stay null until SpTop or InitSprites
 * has run.
 */
using UnityEngine;

public class CSurface
{
	/// <summary>
	/// With no texture, m_surfaceMat stays null, but the top material is still loaded.
	/// </summary>
	public static CSurface None = new CSurface(null, 0);

	public bool m_isBackground;
	public string m_surfaceTexture;
	public CAssetMaterial m_surfaceMat;
	public int m_sortingOrder;
	Sprite m_spTop;
	public CAssetMaterial m_matTop;
	public Sprite m_spTopAlt;
	public Sprite m_spTopL;
	public Sprite m_spTopR;
	public CSurface m_surfaceGrass;
	public CSurface m_surfaceGrassWet;
	public CTile m_topIcon;

	int2 m_topTileCoords;
	bool m_hasAltTop;
	bool m_isGrassWet;

	public Sprite SpTop { get{ if (m_spTop == null) InitSprites();  return m_spTop; } }

	public CSurface(string surfaceTexture, int surfaceSortingOrder, int topTileI = -1, int topTileJ = -1, bool hasAltTop = false,
							CSurface surfaceGrass = null, CSurface surfaceGrassWet = null, bool isGrassWet = false)
	{
		if (surfaceTexture != null)
		{
			m_surfaceTexture = "surfaces/" + surfaceTexture;
			m_surfaceMat = SResources.GetMaterial("SurfaceOpaque", m_surfaceTexture);
		}
		m_matTop = SResources.GetMaterial("SurfaceBorders", "surfaces/_surface_tops");
		m_sortingOrder = surfaceSortingOrder;
		m_hasAltTop = hasAltTop;
		m_isGrassWet = isGrassWet;

		if (topTileI >= 0)
		{
			m_topTileCoords = new int2(topTileI, topTileJ);
			m_surfaceGrass = surfaceGrass;
			m_surfaceGrassWet = surfaceGrassWet;
			// The icon is created square and then resized to 128 by 64 before CreateSprite, so it
			// cuts the cell at x = i*128, y = j*64.
			m_topIcon = new CTile(topTileI, topTileJ, 1, 128, 128);
			m_topIcon.m_tileSize = new int2(128, 64);
			m_topIcon.CreateSprite("surfaces/_surface_tops");
		}
	}

	public void InitSprites()
	{
		Texture texture = (SResources.GetTexture("surfaces/_surface_tops").Texture as Texture2D);

		// Wet grass uses the same layout shifted 512 pixels lower on the sheet.
		int wetOffsetY = m_isGrassWet ? 512 : 0;

		// Sprite rects count up from the texture's bottom, so row j starts at height-(j+1)*64.
		// Example: a 1024-high sheet and tile (2, 1), not wet, gives x = 272 and y = 896 for the
		// 96-wide middle strip, pivoted at its bottom centre.
		m_spTop = UnityEngine.Sprite.Create(texture as Texture2D, new Rect(m_topTileCoords.x*128+16, texture.height - (m_topTileCoords.y+1)*64 - wetOffsetY,
																																		96, 64), new Vector2(0.5f, 0));

		if (m_hasAltTop)
			m_spTopAlt = UnityEngine.Sprite.Create(texture as Texture2D, new Rect(m_topTileCoords.x*128+16, texture.height - (m_topTileCoords.y+1)*64 - 64 - wetOffsetY,
																																96, 64), new Vector2(0.5f, 0));

		// The 16-pixel left and right edges come from either side of the middle strip. Their
		// pivots sit on the inner side (right edge and left edge respectively), so they attach
		// just outside the middle sprite.
		m_spTopL = UnityEngine.Sprite.Create(texture as Texture2D, new Rect(m_topTileCoords.x*128, texture.height - (m_topTileCoords.y+1)*64 - wetOffsetY, 16, 64), new Vector2(1, 0));
		m_spTopR = UnityEngine.Sprite.Create(texture as Texture2D, new Rect(m_topTileCoords.x*128+112, texture.height - (m_topTileCoords.y+1)*64 - wetOffsetY, 16, 64), new Vector2(0, 0));
	}
}
