/*
 * A container widget with no visual content of its own: it reports a zero size and relies only on
 * the base class's anchoring and positioning.
 */
using System;
using UnityEngine;

[Serializable]
public class CGuiBasic : CGui
{
	public CGuiBasic()
	{
	}

	public CGuiBasic(SScreen screen, CGui parent, EAnchor parentAnchor = EAnchor.Center, int x = 0, int y = 0, EAnchor coordsOrigin = EAnchor.Center)
		: base(screen, parent, parentAnchor, x, y, coordsOrigin)
	{
	}

	protected override Vector2 GetGuiSize()
	{
		return Vector2.zero;
	}
}
