using System.Collections.Generic;
using UnityEngine;

public class CBackground : CDesc
{
    public enum Type
    {
        Static,
        StaticNight,
        StaticRain,
        ParralaxFront,
        ParralaxBack,
    }

    public string      m_spriteName;
    public CAssetSprite m_sprite;
    public Type        m_type;
    public int2[]      m_parralaxCoords;
    public int         m_staticYMin;
    public int         m_staticYMax;
    public bool        m_isStaticMoving;
    public int         m_staticXMin = -1;
    public int         m_staticXMax = -1;


	public CBackground ()
	{
    }

    /// <summary>
    /// Draws back to front: static sky, night overlay, rain tint, back clouds, back parallax, front
    /// clouds, front parallax, then mist on top. Reordering changes what covers what.
    /// </summary>
    public static void DrawBackgrounds(int2 gMin, int2 gMax)
    {
        float skyColor = G.m_sunLight;
        DrawBackgroundStatic(gMin, gMax, Type.Static, UnityEngine.Color.white);
        // The night layer fades in as sunlight drops, reaching full opacity at zero sunlight. It
        // is skipped when the day sky is already fully lit.
        if (skyColor < 0.999f)
        {
            DrawBackgroundStatic(gMin, gMax, Type.StaticNight,new UnityEngine.Color(1, 1, 1, 1-skyColor));
        }
        if (SGame.RainRate > 0) DrawBackgroundStatic(gMin, gMax, Type.StaticRain, new UnityEngine.Color(skyColor, skyColor, skyColor, 0.8f * SGame.RainRate));

        DrawCloud(gMin, gMax, GResources.m_spCloudBack.Sprite, 8, new UnityEngine.Color(skyColor, skyColor, skyColor, 1));
        DrawBackgroundParallax(gMin, gMax, Type.ParralaxBack, 4);
        DrawCloud(gMin, gMax, GResources.m_spCloudFront.Sprite, 3, new UnityEngine.Color(skyColor, skyColor, skyColor, 1));
        DrawBackgroundParallax(gMin, gMax, Type.ParralaxFront, 2);

        // Mist reuses the rain sprites but ignores their Y and X limits, so it covers every depth.
        // It fades in and out over five seconds at the edges of the event.
        if (SEnvironment.GetEnvironmentCurrent().m_mist)
        {
            DrawBackgroundStatic(gMin, gMax, Type.StaticRain, new UnityEngine.Color(0.7f * skyColor, 0.7f * skyColor, 0.7f * skyColor, 0.7f * SEnvironment.GetEnvironmentCurrent().GetBeginEndSmoothingValue(5)), true);
        }
    }

    public static void DrawBackgroundStatic(int2 gMin, int2 gMax, Type type, UnityEngine.Color color, bool skipStaticLimits = false)
    {
        UnityEngine.Vector2 camPos = G.m_cameraWorld.transform.position;
        UnityEngine.Vector2 size = UnityEngine.Vector2.one * G.m_cameraWorld.orthographicSize * 2 * Mathf.Max(1,(float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height) ;
        List<CBackground> list_backgrounds = SDataLua.GetDescList<CBackground>("list_backgrounds");
        for (int i = 0; i < list_backgrounds.Count; ++i)
        {
            CBackground b = list_backgrounds[i];
            if (b.m_type != type) continue;
            // Y limits are exclusive bounds on the visible grid range. A background is drawn only
            // when the view overlaps the open band between min and max.
            if (!skipStaticLimits && gMax.y <= b.m_staticYMin) continue;
            if (!skipStaticLimits && gMin.y >= b.m_staticYMax) continue;
            // A negative X limit (the default is -1) means that side has no limit.
            if (!skipStaticLimits && b.m_staticXMin >= 0 && gMax.x <= b.m_staticXMin) continue;
            if (!skipStaticLimits && b.m_staticXMax >= 0 && gMin.x >= b.m_staticXMax) continue;
            // Moving backgrounds are drawn at twice the view size and drift opposite to the camera
            // by 1/1024 of its position, so they scroll slowly.
            if(b.m_isStaticMoving) CMesh<CMeshSprite>.Get("World").Draw(camPos + size / 2 - camPos / 1024f * size.x, size * 2, b.m_sprite.Sprite, color, 0);
            else CMesh<CMeshSprite>.Get("World").Draw(camPos, size, b.m_sprite.Sprite, color, 0);
        }
    }

    /// <summary>
    /// The divider sets depth: the cloud moves by (1 - 1/divider) of the camera motion. For
    /// example, a divider of 8 follows 7/8 of the camera motion and seems far away.
    /// </summary>
    public static void DrawCloud(int2 gMin, int2 gMax, UnityEngine.Sprite sprite, float divider, UnityEngine.Color color)
    {
        UnityEngine.Rect camRect = new UnityEngine.Rect(G.m_camMin.x, G.m_camMin.y, G.m_camMax.x - G.m_camMin.x, G.m_camMax.y - G.m_camMin.y);
        UnityEngine.Vector2 camPos = G.m_cameraWorld.transform.position;
        UnityEngine.Vector2 cloudSize = 8 * sprite.rect.size / G.m_textureResolution;
        UnityEngine.Vector2 pos = camPos * (1 - 1 / divider);
        // Wraps the drift into one cloud width past gMin.x so two adjacent copies always tile the
        // view. Wind speed is 2/(1+divider/6): 1.0 for a divider of 6 and 0.67 for 12.
        pos.x = gMin.x + UnityEngine.Mathf.Repeat(pos.x + GVars.SimuTime * 2 / (1 + divider/6) - gMin.x, cloudSize.x);
        UnityEngine.Rect cloudRect = new UnityEngine.Rect(pos.x - cloudSize.x, pos.y - sprite.pivot.y / sprite.rect.height * cloudSize.y, cloudSize.x * 2, cloudSize.y);
        // The cull rect spans both copies, from pos.x - cloudSize.x with width 2*cloudSize.x, and
        // is shifted down by the sprite pivot.
        if (camRect.Overlaps(cloudRect))
        {
            CMesh<CMeshSprite>.Get("World").Draw(pos - UnityEngine.Vector2.right * cloudSize.x, 8, sprite, color, 0);
            CMesh<CMeshSprite>.Get("World").Draw(pos, 8, sprite, color, 0);
        }
    }

    public static void DrawBackgroundParallax(int2 gMin, int2 gMax, Type type, float parallaxDivider)
    {
        UnityEngine.Rect camRect = new UnityEngine.Rect(G.m_camMin.x, G.m_camMin.y, G.m_camMax.x - G.m_camMin.x, G.m_camMax.y - G.m_camMin.y);
        UnityEngine.Vector2 camPos = G.m_cameraWorld.transform.position;
        float skyColor = G.m_sunLight;
        // Above 0.7 of the world height this is pure skyColor; at 0.6 and below it is 1. The lerp
        // factor is clamped, so the band in between blends linearly.
        float colorMultYPos              = UnityEngine.Mathf.Lerp(1,skyColor,10*(camPos.y/SWorld.Gs.y-0.6f)); // The underground is getting darker

        float spriteSize = 128;
        float scaledSize = spriteSize / parallaxDivider;
        UnityEngine.Vector2 binScroll = camPos * (1 - 1 / parallaxDivider);

        // Parse bins

        List<CBackground> list_backgrounds = SDataLua.GetDescList<CBackground>("list_backgrounds");


        // Bins start at -1 and run one past the world size, so partly visible edge tiles are still
        // covered.
        for (int i = -1; i < SWorld.Gs.x / spriteSize + 1; ++i)
        {
            for (int j = -1; j < SWorld.Gs.y / spriteSize + 1; ++j)
            {
                UnityEngine.Sprite spBackParralax = null;

                UnityEngine.Vector2 binCenter = new UnityEngine.Vector2(binScroll.x + i * scaledSize, binScroll.y + j * scaledSize);
                UnityEngine.Rect binRect = new UnityEngine.Rect(binCenter.x, binCenter.y, scaledSize, scaledSize);

                if (camRect.Overlaps(binRect) || G.m_debugDrawAllBackgrounds)
                {
                    for (int b = 0; b < list_backgrounds.Count; ++b)
                    {
                        CBackground background = list_backgrounds[b];
                        if (background.m_type != type) continue;
                        // A coordinate of -2 is a wildcard for that axis. When several entries
                        // match one bin, the last match in list order wins.
                        for (int k = 0; k < background.m_parralaxCoords.Length; ++k)
                        {
                            int2 bgCoords = background.m_parralaxCoords[k];
                            if (bgCoords.x != i && bgCoords.x != -2) continue;
                            if (bgCoords.y != j && bgCoords.y != -2) continue;
                            spBackParralax = background.m_sprite.Sprite;
                        }
                    }

                    if (spBackParralax != null)  CMesh<CMeshSprite>.Get("World").Draw(binRect.center, binRect.size, spBackParralax, new UnityEngine.Color(colorMultYPos, colorMultYPos, colorMultYPos,1), 0);
                }
            }
        }
    }

    public override void Init()
    {
        m_sprite = new CAssetSprite(m_spriteName, null);
    }
}
