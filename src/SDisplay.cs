/*
 * Performs the per-update display bookkeeping. It runs OnUpdate on every mesh list of the five
 * mesh types, then resets the shared sort counter and the last-screen field. It also swaps in the
 * GUI focus chosen during the update, so focus requests take effect one update later. It also cuts
 * bordered sprites into nine cached sub-sprites and computes their rects.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;

public class SDisplay : SSingleton<SDisplay>
{
    public static SScreen m_lastScreenDrawn;

    private CGui m_focusGui;
    private CGui m_focusGuiNextFrame;
    private int m_focusGuiPriority;

    private Dictionary<Sprite, Sprite[]> m_dicoSpritesSpliced = new Dictionary<Sprite,Sprite[]>();

    /// <summary>
    /// Every sprite and text draw increments this counter, and OnUpdate resets it to 0.
    /// </summary>
    public static int m_sortingOrder = 0;

    public CGui GetFocus()
    {
        return m_focusGui;
    }
    /// <summary>
    /// A request with a priority at or above the best so far becomes next update's focus, and later
    /// equal requests replace earlier ones. The return value tells whether gui holds the current
    /// focus.
    /// </summary>
    public bool AskForFocus(CGui gui, int priority = 0)
    {
        if (priority >= m_focusGuiPriority)
        {
            m_focusGuiNextFrame = gui;
            m_focusGuiPriority = priority;
        }
        return m_focusGui == gui;
    }

    protected override void OnInit()
    {
    }

    protected override void OnUpdate()
    {
        SDebug.BeginFPS("\tSDisplay");
        UpdateMeshListDico(CMesh<CMeshText>.m_dicoMeshLists);
        UpdateMeshListDico(CMesh<CMeshSprite>.m_dicoMeshLists);
        UpdateMeshListDico(CMesh<CMeshPoly>.m_dicoMeshLists);
        UpdateMeshListDico(CMesh<CMeshQuad>.m_dicoMeshLists);
        UpdateMeshListDico(CMesh<CMeshQuadLit>.m_dicoMeshLists);
        
        m_sortingOrder = 0;
        m_lastScreenDrawn = null;
        m_focusGui = m_focusGuiNextFrame;
        m_focusGuiNextFrame = null;
        // With priority back at 0, requests with negative priority are never accepted.
        m_focusGuiPriority = 0;
        SDebug.EndFPS("\tSDisplay", float.MinValue);
    }

    /// <summary>
    /// The cache is keyed by sprite alone, so borders passed later for a cached sprite are ignored.
    /// Each piece is a new sprite on the same texture with a centered pivot.
    /// </summary>
    public Sprite[] GetSplicedSprite(Sprite sprite, Vector4 borders)
    {
        Sprite[] splicedSprites = null;
        m_dicoSpritesSpliced.TryGetValue(sprite, out splicedSprites);
        if (splicedSprites == null)
        {
            splicedSprites = new Sprite[9];
            for (int i = 0; i < 9; ++i)
            {
                splicedSprites[i] = Sprite.Create(sprite.texture, GetSplicedRect(sprite.rect,borders,i), Vector2.one * 0.5f);
            }
            m_dicoSpritesSpliced[sprite] = splicedSprites;
        }

        return splicedSprites;
    }
    /// <summary>
    /// Column k % 3 and row k / 3 use borders x, y, z, w as left, bottom, right and top. For rect
    /// (0,0,30,30) with all borders 4, k = 4 gives (4,4,22,22) and k = 8 gives (26,26,4,4).
    /// </summary>
    public Rect GetSplicedRect(Rect rect, Vector4 borders, int k)
    {
        int i = k % 3;
        int j = k / 3;
        return new Rect(rect.x  + (i == 0 ? 0 : (i == 1 ? borders.x : rect.width - borders.z))
                        , rect.y + (j == 0 ? 0 : (j == 1 ? borders.y : rect.height - borders.w))
                        , (i == 0 ? borders.x : (i == 1 ? rect.width - borders.x - borders.z : borders.z))
                        , (j == 0 ? borders.y : (j == 1 ? rect.height - borders.y - borders.w : borders.w)));
    }

    private void UpdateMeshListDico<T>(Dictionary<string, CMeshesList<T>> dico) where T : CMeshBase, new()
    {
        var enumer = dico.GetEnumerator();
        while (enumer.MoveNext())
        {
            enumer.Current.Value.OnUpdate();
        }
    }
}
