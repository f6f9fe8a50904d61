using UnityEngine;
using System.Collections.Generic;

public class CMesh<T> : CMeshBase where T : CMeshBase,new()
{
	public CMesh ()
	{
    }

    public static Dictionary<string, CMeshesList<T>> m_dicoMeshLists = new Dictionary<string, CMeshesList<T>>();
    public static CMeshPoly GetMeshPoly(Material material, int sortingOrder)
    {
        CMeshesList <T> list = null;
        m_dicoMeshLists.TryGetValue("MeshesPoly", out list);
        if (list == null)
        {
            list = new CMeshesList<T>(m_trMeshesPoly, CLayer.World);
            m_dicoMeshLists["MeshesPoly"] = list;
        }
        return list.GetMeshPoly(material, sortingOrder);
    }

    /// <summary>
    /// Each group name gets its own list under the lists root. The node is reused if it exists,
    /// otherwise created, on first use.
    /// </summary>
    public static T Get(string groupName)
    {
        CMeshesList<T> list = null;
        m_dicoMeshLists.TryGetValue(groupName, out list);
        if (list == null)
        {
            Transform tr = m_trListsRoot.Find(groupName);
            if(tr == null) tr = SMisc.CreateGameObject(groupName, m_trListsRoot);
            list = new CMeshesList<T>(tr, CLayer.World);
            m_dicoMeshLists[groupName] = list;
        }
        return list.GetMesh();
    }

    public static T GetMeshMinimap()
    {
        CMeshesList<T> list = null;
        m_dicoMeshLists.TryGetValue(m_trUiMinimapName, out list);
        if (list == null)
        {
            list = new CMeshesList<T>(CMeshBase.m_trUiMinimap, CLayer.Minimap);
            m_dicoMeshLists[m_trUiMinimapName] = list;
        }
        return list.GetMesh();
    }

    public static T Get(CGui gui)
    {
        return Get(gui.GetScreen(), gui.IsScrolled());
    }

    public static T Get(SScreen screen, bool isScrolled = false)
    {
        // Each change of screen raises the sorting order by 2000, so later screens draw above
        // earlier ones. Frequent switching keeps increasing the value.
        if (screen != SDisplay.m_lastScreenDrawn)
        {
            SDisplay.m_lastScreenDrawn = screen;
            SDisplay.m_sortingOrder += 2000;
        }

        CMeshesList<T> list = null;
        // All scrolled GUIs share one list whatever the screen. Others are keyed by screen name,
        // so two screens with the same name share a list.
        string listName = isScrolled ? m_trUiScrollingName : screen.GetName();
        m_dicoMeshLists.TryGetValue(listName, out list);
        if (list == null)
        {
            if (isScrolled)
            {
                list = new CMeshesList<T>(m_trUiScrolling, CLayer.Scroll);
                m_dicoMeshLists[m_trUiScrollingName] = list;
            }
            else
            {
                list = new CMeshesList<T>(screen.transform, CLayer.UI);
                m_dicoMeshLists[screen.GetName()] = list;
            }
        }

        return list.GetMesh();
    }
}
