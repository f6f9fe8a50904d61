/*
 * Defines shared colours that hold both Unity colour formats, computed once at construction, so
 * callers read a Color or a Color32 without converting on each access. GColors exposes them as
 * static, writable fields created when the class is first used.
 */
using UnityEngine;
using DevLib;

public class CColor
{
    Color m_color;

    Color32 m_color32;

    public CColor(uint color)
    {
        // SMisc.GetColor produces the Color, and the chained assignment converts it into Color32,
        // so both fields describe the same colour.
        m_color32 = m_color = SMisc.GetColor(color);
    }

    /// <summary>
    /// Alpha defaults to 255, which is fully opaque.
    /// </summary>
    public CColor(byte r, byte g, byte b, byte a = 255)
    {
        // Assigning a Color32 to a Color divides each channel by 255, so alpha 128 becomes about
        // 0.502.
        m_color = m_color32 = new Color32(r, g, b, a);
    }

    public Color Color { get { return m_color; } }
    public Color32 Color32 { get { return m_color32; } }
}

public class GColors
{
    public static CColor m_uiButton = new CColor(0x22aad4);
    public static CColor m_uiButtonOver = new CColor(0x29cdff);
    public static CColor m_uiButtonPressed = new CColor(0x3aeaff);
    public static CColor m_uiButtonHL = new CColor(0xff0000);

    public static CColor m_uiPanel = new CColor(0x22aad4);
    public static CColor m_uiPanelHL = new CColor(0xa7eaff);

    public static CColor m_uiMinimapBorder = new CColor(0x22aad4);

    public static CColor m_uiItem = new CColor(0x22aad4);
    public static CColor m_uiItemOver = new CColor(0x29cdff);
    public static CColor m_uiItemPressed = new CColor(0xffffff);
    public static CColor m_uiItemHL = new CColor(0xffffff);

    public static CColor m_uiTeleportOn = new CColor(0x22aad4);
    public static CColor m_uiTeleportOff = new CColor(1, 83, 103, 255);

    public static CColor m_textBlue = new CColor(96, 185, 206, 255);
    public static CColor m_textBlueLight = new CColor(0xafe8f5);
    public static CColor m_textWhite = new CColor(240, 240, 240, 255);
    public static CColor m_textGray170 = new CColor(170, 170, 170, 255);
    public static CColor m_textRed = new CColor(235, 51, 66, 255);
    public static CColor m_textBlack = new CColor(0, 0, 0, 255);

    public static CColor[] m_electricityOverlay = new CColor[] { new CColor(100, 0, 0, 255), new CColor(255, 0, 0, 255) };

    public static CColor m_water = new CColor(0x2c5571);
    /// <summary>
    /// An alpha of 128 gives about half opacity.
    /// </summary>
    public static CColor m_waterFall = new CColor(255, 255, 255, 128);
    public static CColor m_waterMult = new CColor(173, 220, 253, 255);
    public static CColor m_lava = new CColor(190, 45, 24, 192);
    public static CColor m_lavaLight = new CColor(234, 72, 8, 255);
    public static CColor m_waterAcid = new CColor(0x376e3a);

}
