/*
 * Creates static scene roots that group mesh objects under a _Meshes object; Init gives each
 * instance its own GameObject, named by ToString, on the layer named by the CLayer and placed
 * under parent.
 */
using UnityEngine;

public class CMeshBase
{
    public const string m_trUiScrollingName = "UiScrolling";
    public const string m_trUiMinimapName = "UiMinimap";

    public static Transform m_trListsRoot = new GameObject("_Meshes").transform;
    /// <summary>
    /// Static initializers run in text order, so the root must be declared before these children
    /// that use it.
    /// </summary>
    public static Transform m_trMeshesPoly = SMisc.CreateGameObject("MeshesPoly", m_trListsRoot);
    public static Transform m_trUiScrolling = SMisc.CreateGameObject(m_trUiScrollingName, m_trListsRoot);
    public static Transform m_trUiMinimap = SMisc.CreateGameObject(m_trUiMinimapName, m_trListsRoot);
    public GameObject m_go;
    public Transform m_tr;
    public int m_lastFrameDisplayed = -1; // allows CItems to know which meshes are not used anymore

    public virtual void Init(Transform parent, CLayer layer)
    {
        m_go = new GameObject(ToString());
        m_go.layer = LayerMask.NameToLayer(layer.m_layerName);
        m_tr = m_go.transform;
        m_tr.parent = parent;
    }
}
