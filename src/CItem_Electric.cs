/*
 * A plain record of item properties: weight, electric settings, an anchor, a light colour,
 * int-typed kind flags and a custom value.
 */
using UnityEngine;

public struct CItem_PluginData
{
    public float m_weight;

    public int m_electricValue;
    public int m_electricOutletFlags;
    public int m_elecSwitchType;
    public int m_elecVariablePower;
    public int m_anchor;
    public Color24 m_light;
    public int m_isBlock, m_isBlockDoor;
    public int m_isReceivingForces;
    public int m_isMineral, m_isDirt, m_isPlant;
    public int m_isFireProof;
    public int m_isWaterGenerator, m_isWaterPump, m_isLightGenerator;
    public int m_isBasalt;
    public int m_isLightonium;
    public int m_isOrganicHeart;
    public int m_isSunLamp;
    public int m_isAutobuilder;
    
    public float m_customValue;
}

/// <summary>
/// Nine anchors numbered 0 to 8 row by row, so value / 3 gives the row and value % 3 the column.
/// </summary>
public enum EAnchor : int
{
    UpperLeft,
    UpperCenter,
    UpperRight,
    MiddleLeft,
    Center,
    MiddleRight,
    LowerLeft,
    LowerCenter,
    LowerRight
};
