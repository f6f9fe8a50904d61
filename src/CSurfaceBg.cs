/*
 * Background surfaces add themselves to GSurfaces.BgSurfacesList when constructed. Because slot 0
 * is filled with null on first use, the first surface gets id 1 and id 0 never refers to a
 * surface.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSurfaceBg : CSurface
{
	public int m_id;
	public bool m_preventJetpack;
	public Color m_color;

	public CSurfaceBg(string surfaceTexture, int surfaceSortingOrder, Color color) : base(surfaceTexture, surfaceSortingOrder)
	{
		if (GSurfaces.BgSurfacesList == null)
		{
			List<CSurfaceBg> bgSurfaces = new List<CSurfaceBg>();		bgSurfaces.Add(null);
			GSurfaces.BgSurfacesList = bgSurfaces;
		}

		m_id = GSurfaces.BgSurfacesList.Count;
		m_color = color;
		GSurfaces.BgSurfacesList.Add(this);
	}
}
