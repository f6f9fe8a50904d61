/*
 * Draws a single textured quad by moving one GameObject. Init builds a fixed unit quad centered on
 * the origin, with UVs 0 to 1 and its own material. Each Draw call then only repositions, scales
 * and rotates the transform and swaps the material's texture. Each draw takes the next
 * SDisplay.m_sortingOrder, so later draws are drawn over earlier ones.
 */
using UnityEngine;

public class CMeshQuad : CMesh<CMeshQuad>
{
    static Vector2[] m_vertCoords = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
    Mesh m_mesh;
    MeshFilter m_meshFilter;
    MeshRenderer m_meshRenderer;

    public override void Init(Transform parent, CLayer layer)
    {
        base.Init(parent, layer);
        m_meshRenderer = m_go.AddComponent<MeshRenderer>();
        m_meshRenderer.receiveShadows = false;
        m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshFilter = m_go.AddComponent<MeshFilter>();
        m_mesh = new Mesh();
        m_meshFilter.sharedMesh = m_mesh;
        Shader shader = Shader.Find("Custom/SpriteTransparentVColor");
        SMisc.Assert(shader != null, "Shader 'Custom/SpriteTransparentVColor' not found");
        // A new material per instance, so changing its mainTexture affects only this quad.
        m_meshRenderer.sharedMaterial = new Material(shader);
        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        Vector3[] normals = new Vector3[4];
        Color[] colors = new Color[4];
        for (int i = 0; i < 4; i++)
        {
            vertices[i] = m_vertCoords[i];
            uvs[i] = m_vertCoords[i] + int2.one * 0.5f;
            colors[i] = Color.white;
        }
        int[] triangles = new int[6];
        for (int i = 0; i < 3; i++)
        {
            triangles[i] = i;
            triangles[i + 3] = (2 + i) % 4;
        }
        m_mesh.vertices = vertices;
        m_mesh.uv = uvs;
        m_mesh.normals = normals;
        m_mesh.colors = colors;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
    }

    /// <param name="guiRect">increased by 100, e.g. (120, 60) => (1.20, 0.60)</param>
    public CMeshQuad DrawGui(Rect guiRect, Texture texture)
    {
        // For example, Rect(120, 60, 40, 20) becomes (1.2, 0.6, 0.4, 0.2) and is drawn centered at
        // (1.4, 0.7) with size (0.4, 0.2).
        guiRect = new Rect(guiRect.x * 0.01f, guiRect.y * 0.01f, guiRect.width * 0.01f, guiRect.height * 0.01f);
        return Draw(guiRect.center, guiRect.size, texture);
    }

    public CMeshQuad Draw(Vector3 posCenter, Vector2 size, Texture texture)
    {
        // A null texture returns null without taking a sorting order, so chained calls must check
        // the result.
        if (texture == null) { return null; }
        m_meshRenderer.sortingOrder = SDisplay.m_sortingOrder++;
        m_meshRenderer.sharedMaterial.mainTexture = texture;
        m_go.transform.position = posCenter;
        m_go.transform.localScale = new Vector3(size.x, size.y, 1);
        return this;
    }

    public CMeshQuad DrawTile(CTile tile, float frame, Vector3 posCenter, bool inverseX = false, float angleRad = 0, float scale = 1)
    {
        // The frame wraps over the tile's images: frame 7.9 with 4 images truncates to 7 and shows
        // image 3.
        int frameID = (int)frame % tile.m_nbImages;
        Sprite spr = tile.m_sprites[frameID].Sprite;
        float angleDeg = angleRad * Mathf.Rad2Deg;
        m_meshRenderer.sortingOrder = SDisplay.m_sortingOrder++;
        m_meshRenderer.sharedMaterial.mainTexture = spr.texture;
        m_go.transform.position = posCenter;
        m_go.transform.localScale = Vector2.one;
        // Scales by 100 over G.m_textureResolution; a negative x scale mirrors the quad.
        m_go.transform.localScale = new Vector3(scale * (inverseX ? -1 : 1) * 100.0f / G.m_textureResolution, scale * 100.0f / G.m_textureResolution, 1);
        m_go.transform.localRotation = angleDeg == 0 ? Quaternion.identity : Quaternion.Euler(0, 0, angleDeg);
        return this;
    }
}
