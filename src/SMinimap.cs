/*
 * Keeps a one-pixel-per-cell texture of the world, and each frame repaints it under every living
 * player's screen, marking cells there as mapped once they are lit or open. ReloadMinimapWorld
 * must run before OnUpdate, because it creates the texture that OnUpdate writes into. GetColor
 * chooses every pixel, and unmapped cells stay black. When the local inventory has an active
 * "Minimapper" item, OnUpdate also draws the texture, the camera frame, the players and a loot
 * marker into minimap space. It then aims a dedicated camera at a render texture sized to the
 * minimap view.
 */
using UnityEngine;
using System;
using System.Linq;
using MoonSharp.Interpreter;

public class SMinimap : SSingleton<SMinimap>
{

    protected override void OnInit()
    {
        // Small starting texture, so the field is never null; OnUpdate releases it and builds a
        // correctly sized one as soon as the sizes differ.
        m_renderTexture = new RenderTexture(2,2,3); // 4 px is <=> 1 meter;
        m_camera = GameObject.Find("_CameraMinimap").GetComponent<Camera>();
    }
    public const int MinimapView_WorldHeight = 100;  // in meters
    public  static readonly int2 MinimapView_GuiSize = new int2(400,250); // in pixels;
    /// <summary>
    /// Fallback for cells with no content, not enough water and no background surface.
    /// </summary>
    private static Color32 ColorNothing = (Color32)SMisc.GetColor(0xF4E3D2);

    public Texture2D MinimapWorldTx { get { return m_txMinimapWorld; } }
    public RenderTexture MinimapRenderTx { get { return m_renderTexture; } }

		internal void ReloadMinimapWorld()
        {
            // Pixel (i,j) is cell (i,j); the whole texture is rebuilt from the mapped flags
            // already stored in the grid.
            m_txMinimapWorld = new Texture2D(SWorld.Gs.x, SWorld.Gs.y, TextureFormat.ARGB32, false,false);
            
            for (int j = 0; j < SWorld.Gs.y; j++) {
                for (int i = 0; i < SWorld.Gs.x; i++)
                {

                    m_txMinimapWorld.SetPixel(i, j, GetColor(i,j));
                }
            }
            m_txMinimapWorld.Apply();
            // Zero means no loot marker.
            m_playerLootPos = Vector2.zero;

        }

		/// <summary>
		/// Only sets the flag; the pixel is repainted by the next OnUpdate pass over that screen.
		/// </summary>
		public void OnCellViewed(int i, int j)
        {
            bool isMapped = SWorld.Grid[i, j].HasFlag(CCell.Flag_IsMapped);
            if (!isMapped)
            {
                 SWorld.Grid[i, j].SetFlag(CCell.Flag_IsMapped, true);
            }
        }

        protected Vector2 GetMinimapView_WorldSize()
        {
            // The width follows the GUI aspect in integer maths, 100*400/250 = 160, and the height
            // is MinimapView_WorldHeight. Zoom doubles both, giving 320x200.
            return new Vector2(MinimapView_WorldHeight * MinimapView_GuiSize.x / MinimapView_GuiSize.y,MinimapView_WorldHeight) * (SDataOptions.MinimapZoomed.Value ? 2 : 1);
        }

        /// <summary>
        /// With checkForFlagIsMapped false, the real colour is returned even for unmapped cells.
        /// </summary>
        internal Color32 GetColor(int i,int j, bool checkForFlagIsMapped = true)
        {
            bool isMapped = SWorld.Grid[i, j].HasFlag(CCell.Flag_IsMapped);
            if (!isMapped && checkForFlagIsMapped)
            {
                return Color.black;
            }
            CItemCell content = SWorld.Grid[i, j].GetContent();
            Color32 color = ColorNothing;
            if (content != null)
            {
                // Grass wins over the content's own colour.
                if (SWorld.Grid[i, j].HasGrass())
                {
                    color = SMisc.GetColor(0xFFFF6Eu); // ugly hack
                }
                else
                {
                    color =  content.m_mainColor;
                }
                   
            }
            else
            {
                // Water at 0.3 or below does not count, so 0.2 falls through to the background
                // surface check.
                if (SWorld.Grid[i, j].m_water > 0.3f)
                {
                    color = SWorld.Grid[i, j].IsLava() ? GColors.m_lava.Color32 : GColors.m_water.Color32;
                    
                }
                else if (SWorld.Grid[i, j].HasBgSurface())
                {
                    color = SWorld.Grid[i, j].GetBgSurface().m_color;
                }
            }
            // Forced opaque so every pixel fully covers the texture.
            color.a = 0xFF;
            return  color;
        }

    internal void OnPlayerDeadDropLoot(Vector2 pos)
    {
        m_playerLootPos = pos;
    }


    protected override void OnUpdate()
        {
            

            for (int pp = 0; pp < SNetwork.Players.Count; pp++)
            {
                CPlayer pl = SNetwork.Players[pp];
                // Dead players uncover nothing.
                if (!pl.HasUnitPlayerAlive()) continue;

                // uncover terrain blocks
                RectInt screen = pl.GetRectAroundScreen(0);
                // The buffer is reused and reallocated only when the screen's cell count changes.
                if (pl.m_minimapViewPixels == null || screen.width * screen.height != pl.m_minimapViewPixels.Length)
                {
                    pl.m_minimapViewPixels = new Color32[screen.width * screen.height];
                }
                for (int j = screen.y; j < screen.yMax; j++)
                {
                    for (int i = screen.x; i < screen.xMax; i++)
                    {
                        // Dark cells are mapped only if they have no background surface; lit cells
                        // (light above 0xF) are always mapped.
                        if (SWorld.Grid[i, j].Light > 0xF || !SWorld.Grid[i, j].HasBgSurface())
                        {
                            SMinimap.Inst.OnCellViewed(i, j);
                        }
                        // Row-major index: with the screen at (10,20) and width 5, cell (12,21)
                        // goes to 2 + 1*5 = 7. Every visible cell is repainted, unmapped ones
                        // black.
                        pl.m_minimapViewPixels[(i - screen.x) + (j - screen.y) * screen.width] = GetColor(i, j);
                    }
                }
                m_txMinimapWorld.SetPixels32(screen.x, screen.y, screen.width, screen.height, pl.m_minimapViewPixels);    
            }
            // One upload after all players' rectangles are written.
            m_txMinimapWorld.Apply();
            if (SItems.GetMyInventory().GetBestActiveOfGroup("Minimapper") != null)
            {
                // draw minimap
                Vector2 orthoPos = G.m_cameraWorld.transform.position;
                // Half-extents of the world camera's view, in world units.
                Vector2 ortho = new Vector2(G.m_cameraWorld.orthographicSize * G.m_cameraWorld.aspect, G.m_cameraWorld.orthographicSize); // @HACK
                // full minimap
                CMesh<CMeshQuad>.GetMeshMinimap().Draw(new Vector3(-10, 0, 0), new Vector2(SWorld.Gs.x / 100.0f, SWorld.Gs.y / 100.0f), m_txMinimapWorld);
                // cam1 pos
                CMesh<CMeshSprite>.GetMeshMinimap().Draw(new Vector3(-10 + (-SWorld.Gs.x / 2.0f + orthoPos.x) / 100.0f, (-SWorld.Gs.y / 2.0f + orthoPos.y) / 100.0f), new Vector2(ortho.x *2 / 100.0f, ortho.y*2 / 100.0f), GResources.m_spUiMinimapCam.Sprite, GColors.m_uiButton.Color);

                for (int pp = 0; pp < SNetwork.Players.Count; pp++)
                {
                    CPlayer pl = SNetwork.Players[pp];
                    // Markers are drawn for players whose unit exists, whether alive or dead.
                    if (!pl.HasUnitPlayer()) continue;

                    // World to minimap: x' = -10 + (x - Gs.x/2)/100. With Gs.x = 1000 and x = 600,
                    // x' = -9.
                    CMesh<CMeshSprite>.GetMeshMinimap().Draw(new Vector3(-10 + (-SWorld.Gs.x / 2.0f + pl.m_unitPlayer.PosCenter.x) / 100.0f , (-SWorld.Gs.y / 2.0f + pl.m_unitPlayer.PosCenter.y) / 100.0f), new Vector2(0.02f, 0.03f), GResources.m_spUiMinimapPlayer.Sprite, GColors.m_uiButton.Color);
                }
                
                // player loot
                if (m_playerLootPos != Vector2.zero)
                {
                    // Reaching the loot alive clears it, but the marker is still drawn this frame.
                    if ((G.m_player.Pos - m_playerLootPos).magnitude < 3.5f && G.m_player.IsAlive())
                    {
                        m_playerLootPos = Vector2.zero;
                    }

                    Debug.DrawLine((Vector2)G.m_cameraWorld.transform.position + Vector2.up * 1.4f, m_playerLootPos, Color.yellow);
                    // The minimap view around the camera, inset by 3 units per side; unzoomed that
                    // is 154x94.
                    Rect r = new Rect(orthoPos-0.5f*GetMinimapView_WorldSize() + Vector2.one * 3, GetMinimapView_WorldSize() - Vector2.one * 6);
                    Vector2 p = m_playerLootPos;
                    if (!r.Contains(p))
                    {
                       // Off-view loot is pinned where the line from loot to camera crosses the
                       // rectangle. A zero result keeps the true position.
                       Vector2 np = SMiscCols.CheckCol_SegmentRect(m_playerLootPos,  (Vector2)G.m_cameraWorld.transform.position + Vector2.up * 1.4f, r);
                        if (np != Vector2.zero)
                        {
                            p = np;
                        }
                    }
                    CMesh<CMeshSprite>.GetMeshMinimap().Draw(new Vector3(-10 + (-SWorld.Gs.x / 2.0f + p.x) / 100.0f, (-SWorld.Gs.y / 2.0f + p.y) / 100.0f), new Vector2(0.1f, 0.1f), GResources.m_spUiMinimapDeath.Sprite, GColors.m_textRed.Color);
                }

                // For example, 160x100 gives 640x400 pixels, and 1280x800 when zoomed.
                int2 renderTextureSize = new int2((int)(GetMinimapView_WorldSize().x * 4), (int)(GetMinimapView_WorldSize().y * 4)); // x4 because 4 px equals 1 meter (render texture size)
                if (renderTextureSize.x != m_renderTexture.width || renderTextureSize.y != m_renderTexture.height || !m_renderTexture.IsCreated())
                {
                
                    // Detached before Release because the camera may still be rendering into it.
                    m_camera.targetTexture = null;
                    m_renderTexture.Release();
                    m_renderTexture = new RenderTexture(renderTextureSize.x, renderTextureSize.y, 0, RenderTextureFormat.ARGB32);
                    m_renderTexture.isPowerOfTwo = false;
                    m_renderTexture.wrapMode = TextureWrapMode.Clamp;
                    m_renderTexture.filterMode = FilterMode.Point;
                    m_renderTexture.Create();
                }

                if (m_camera.gameObject.activeInHierarchy)
                {
                    m_camera.targetTexture = m_renderTexture;
                    m_camera.rect = new Rect(0, 0, 1, 1);
                    // Half the view height in minimap units: 100/2/100 = 0.5, or 1 zoomed.
                    m_camera.orthographicSize = GetMinimapView_WorldSize().y / 2 / (100);
                    // Keeps the view inside the world with a 13-unit margin; with Gs.x = 1000
                    // unzoomed, x stays in [93, 907].
                    orthoPos.x = Mathf.Clamp(orthoPos.x, 0.5f * GetMinimapView_WorldSize().x + 13, SWorld.Gs.x - 0.5f *GetMinimapView_WorldSize().x-13);
                    orthoPos.y = Mathf.Clamp(orthoPos.y, 0.5f * GetMinimapView_WorldSize().y + 13, SWorld.Gs.y - 0.5f *GetMinimapView_WorldSize().y-13);
                    m_camera.transform.position = new Vector3(-10 + (-0.5f * SWorld.Gs.x + orthoPos.x) / 100.0f, (-0.5f * SWorld.Gs.y + orthoPos.y) / 100.0f, -10+9.0f); 
                }
            }
        }
        private Texture2D m_txMinimapWorld;
        private RenderTexture m_renderTexture;
        private Camera m_camera;
    /// <summary>
    /// Set by OnPlayerDeadDropLoot; cleared by ReloadMinimapWorld or by reaching it.
    /// </summary>
    private Vector2 m_playerLootPos = Vector2.zero;
}
