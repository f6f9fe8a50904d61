/*
 * Describes an animation as a run of equally sized cells on a sprite sheet, starting at a cell
 * index. CreateSprite cuts one sprite per image, moving left to right and wrapping to the next row
 * near the sheet's edge, then loads a SurfaceBorders material for that sheet. The constructor does
 * not set m_textureSize; callers assign it when the sheet is not 1024 wide.
 */
using UnityEngine;

public class CTile
{
	public int2 m_tileIndex;
	public string m_textureName;
	public int m_nbImages = 1;
	public CAssetSprite[] m_sprites;
	public CAssetMaterial m_mat;
	public int2 m_tileSize = new int2(128, 128);
	public int m_textureSize = G.m_atlasSize;

	public CTile(int indexI, int indexJ, int nbImages = 1, int tileSizeX = 128, int tileSizeY = 128)
	{
		m_tileIndex = new int2(indexI, indexJ);
		m_nbImages = nbImages;
		m_tileSize = new int2(tileSizeX, tileSizeY);
	}

	public CTile Clone()
	{
		return new CTile(m_tileIndex.x, m_tileIndex.y, m_nbImages, m_tileSize.x, m_tileSize.y) { m_textureSize = m_textureSize };
	}

	/// <summary>
	/// Shifts this tile in place and returns the same instance; call Clone first to keep the
	/// original.
	/// </summary>
	internal CTile ModifTile(int i, int j)
	{
		m_tileIndex += new int2(i, j);
		return this;
	}

	public void CreateSprite(string textureName)
	{
		m_textureName = textureName;
		m_sprites = new CAssetSprite[m_nbImages];

		int ti = m_tileIndex.x;
		int tj = m_tileIndex.y;

		for (int i = 0; i < m_nbImages; i++)
		{
			m_sprites[i] = SResources.GetSprite(textureName, new Rect(ti*m_tileSize.x, tj*m_tileSize.y, m_tileSize.x, m_tileSize.y));
			ti++;
			// After each image ti advances, and once ti times the tile width reaches
			// m_textureSize, it restarts at column 0 of the next row.
			if (ti*m_tileSize.x >= m_textureSize)
			{
				ti = 0;
				tj++;
			}
		}
		m_mat = SResources.GetMaterial("SurfaceBorders", textureName);
	}
}
