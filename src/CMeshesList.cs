/*
 * Pools mesh objects of one type under one parent transform and layer. GetMesh hands out pooled
 * meshes by index, creates one when the pool runs out, and stamps each with the current frame.
 * OnUpdate then activates only the meshes stamped this frame, updates active CMeshPoly and
 * CMeshQuadLit meshes, and resets the index so the next frame reuses the same objects from the
 * start. GetMeshPoly finds meshes by material instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

public class CMeshesList<T> where T : CMeshBase, new()
{
    public Transform m_transform;
    public CLayer m_layer;
    public List<T> m_meshes = new List<T>();
    /// <summary>
    /// Counts meshes handed out since the last OnUpdate, and is also the index of the next one to
    /// reuse.
    /// </summary>
    public int m_nbMeshesDrawn;
    public CMeshesList(Transform listTransform, CLayer layer)
    {
        m_transform = listTransform;
        // A null layer falls back to CLayer.World.
        m_layer = layer == null ? CLayer.World : layer;
    }

    /// <summary>
    /// Returns the first CMeshPoly whose material matches, refreshing its sorting order and frame
    /// stamp. If none matches, it creates and stores a new one. It does not advance
    /// m_nbMeshesDrawn.
    /// </summary>
    public CMeshPoly GetMeshPoly(Material mat, int sortingOrder)
    {
        for (int i = 0; i < m_meshes.Count; ++i)
        {
            var cmesh = m_meshes[i] as CMeshPoly;
            if (cmesh != null)
            {
                if (cmesh.GetMat() == mat)
                {
                    cmesh.m_lastFrameDisplayed = Time.frameCount;
                    cmesh.m_go.GetComponent<Renderer>().sortingOrder = sortingOrder;
                    return cmesh;
                }
            }
        }
        CMeshPoly poly = new CMeshPoly();
        m_meshes.Add(poly as T);
        poly.Init(m_transform, m_layer, mat);
        poly.m_go.GetComponent<Renderer>().sortingOrder = sortingOrder;
        poly.m_lastFrameDisplayed = Time.frameCount;
        return poly;
    }
    public T GetMesh()
    {
        T mesh = null;
        // With 3 pooled meshes, a fourth request in one frame creates and initializes a new mesh,
        // and all four are reused by index in the next frame.
        if (m_nbMeshesDrawn >= m_meshes.Count)
        {
            m_meshes.Add(mesh = new T());
            mesh.Init(m_transform, m_layer);
        }
        else
        {
            mesh = m_meshes[m_nbMeshesDrawn];
        }
        mesh.m_lastFrameDisplayed = Time.frameCount;
        m_nbMeshesDrawn++;
        return mesh;
    }
    public void OnUpdate()
    {
        int nbMeshes = m_meshes.Count;
        for (int i = 0; i < nbMeshes; ++i)
        {
            var mesh = m_meshes[i];
            // Meshes not requested this frame are hidden but kept in the pool.
            var active = mesh.m_lastFrameDisplayed == Time.frameCount;
            mesh.m_go.SetActive(active);
            if (active)
            {
                if (mesh is CMeshPoly)
                {
                    (mesh as CMeshPoly).Update();
                }
                else if (mesh is CMeshQuadLit)
                {
                    (mesh as CMeshQuadLit).Update();
                }
            }
        }
        // The reset follows the activation pass, so that pass still sees this frame's stamps.
        m_nbMeshesDrawn = 0;
    }
}
