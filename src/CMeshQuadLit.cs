/*
 * Draws one sprite quad whose four vertex colors carry sampled world light. Init builds a fixed
 * unit quad and keeps the UV and color arrays as fields. DrawTile or Draw place the transform,
 * pick the material and rewrite those arrays, but the mesh only receives them in Update, so Update
 * must run after a draw for its UVs and colors to show.
 */
using UnityEngine;

public class CMeshQuadLit : CMesh<CMeshQuadLit>
{
    static Vector2[] m_vertCoords = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
    static Vector2[] m_uvCoords = new Vector2[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
    Mesh m_mesh;
    MeshFilter m_meshFilter;
    MeshRenderer m_meshRenderer;
    Color[] m_colors = new Color[4];
    Vector2[] m_uvs = new Vector2[4];

    public override void Init(Transform parent, CLayer layer)
    {
        base.Init(parent, layer);
        m_meshRenderer = m_go.AddComponent<MeshRenderer>();
        m_meshRenderer.receiveShadows = false;
        m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        m_meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        m_meshFilter = m_go.AddComponent<MeshFilter>();
        m_mesh = new Mesh();
        m_meshFilter.sharedMesh = m_mesh;
        Shader shader = Shader.Find("Custom/SpriteTransparentX2VColor");
        SMisc.Assert(shader != null, "Shader 'Custom/SpriteTransparentX2VColor' not found");
        m_meshRenderer.sharedMaterial = new Material(shader);
        Vector3[] vertices = new Vector3[4];
        Vector3[] normals = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            vertices[i] = m_vertCoords[i];
            m_uvs[i] = m_uvCoords[i];
            m_colors[i] = Color.white;
        }
        int[] triangles = new int[6];
        for (int i = 0; i < 3; i++)
        {
            triangles[i] = i;
            triangles[i + 3] = (2 + i) % 4;
        }
        m_mesh.vertices = vertices;
        m_mesh.uv = m_uvs;
        m_mesh.normals = normals;
        m_mesh.colors = m_colors;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
    }

    /// <summary>
    /// Frames wrap as frame % m_nbImages, and the quad is sized tile.m_tileSize over
    /// G.m_textureResolution, times scale. Vertex alpha is always 1, so the alpha of color is
    /// ignored.
    /// </summary>
    public CMeshQuadLit DrawTile(CTile tile, float frame, Vector3 posCenter, Color color, bool inverseX = false, float angleRad = 0, float scale = 1, bool debug = false)
    {
        int frameID = (int)frame % tile.m_nbImages;
        Sprite spr = tile.m_sprites[frameID].Sprite;
        m_meshRenderer.sortingOrder = SDisplay.m_sortingOrder++;
        // Assigning renderer.material makes a per-renderer copy, not the shared asset.
        m_meshRenderer.material = tile.m_mat.Material;
        m_tr.position = posCenter;
        m_tr.localScale = new Vector3(scale * tile.m_tileSize.x / G.m_textureResolution, scale * tile.m_tileSize.y / G.m_textureResolution, 1);
        m_tr.localRotation = angleRad == 0 ? Quaternion.identity : Quaternion.Euler(0, 0, angleRad * Mathf.Rad2Deg);
        for (int i = 0; i < 4; i++)
        {
            // Maps the corner into the sprite's rect inside its texture; for example, rect x 64
            // and width 32 in a 256-wide texture give u 0.25 and 0.375, and inverseX swaps them
            // per corner.
            m_uvs[i].x = (spr.textureRect.x + (inverseX ? (1 - m_uvCoords[i].x) : m_uvCoords[i].x) * spr.textureRect.width) / spr.texture.width;
            m_uvs[i].y = (spr.textureRect.y + m_uvCoords[i].y * spr.textureRect.height) / spr.texture.height;

            // Light is sampled at each rotated corner, one unit wide, so the lighting follows the
            // sprite; mirroring flips only the UVs, so each corner keeps its own light.
            Vector2 v = m_vertCoords[i];
            if (angleRad != 0)
            {
                float cosA = Mathf.Cos(angleRad);
                float sinA = Mathf.Sin(angleRad);
                // Standard 2D rotation of the corner offset by angleRad, matching the transform's
                // rotation.
                v = new Vector2(v.x * cosA - v.y * sinA, v.x * sinA + v.y * cosA);
            }

            Color light = SWorld.Inst.GetLightColor((Vector2)posCenter + v);
            m_colors[i] = new Color(
                color.r * light.r,
                color.g * light.g,
                color.b * light.b,
                1);
        }
        return this;
    }

    /// <summary>
    /// Unlike DrawTile, this takes the angle in degrees plus a caller-given sorting order and
    /// material, and sizes the quad from the sprite's texture rect. A null sprite returns null
    /// before the renderer is touched.
    /// </summary>
    public CMeshQuadLit Draw(int sortingOrder, Vector3 posCenter, float scale, Material mat, Sprite sp, float alpha = 1, float angleDeg = 0, bool isLighted = true, bool inverseX = false, float forceLightX = -1)
    {
        if (sp == null) { return null; }
        m_meshRenderer.sortingOrder = sortingOrder;
        m_meshRenderer.material = mat;
        // The sprite's bounds center is scaled by 100 over G.m_textureResolution to offset the
        // quad from posCenter.
        m_go.transform.position = posCenter + new Vector3(sp.bounds.center.x, sp.bounds.center.y) * 100.0f / G.m_textureResolution;
        m_go.transform.localScale = new Vector3(scale * (inverseX ? -1 : 1) * sp.textureRect.width / G.m_textureResolution, scale * sp.textureRect.height / G.m_textureResolution, 1);
        m_go.transform.localRotation = angleDeg == 0 ? Quaternion.identity : Quaternion.Euler(0, 0, angleDeg);

        for (int i = 0; i < 4; i++)
        {
            // Light is sampled at unrotated corners one unit apart, ignoring scale and angle; a
            // positive forceLightX puts every sample on that x.
            Vector2 lightPos = new Vector2(posCenter.x, posCenter.y) + m_vertCoords[i];
            m_uvs[i].x = (sp.textureRect.x + m_uvCoords[i].x * sp.textureRect.width) / sp.texture.width;
            m_uvs[i].y = (sp.textureRect.y + m_uvCoords[i].y * sp.textureRect.height) / sp.texture.height;

            if(forceLightX > 0)
            {
                lightPos.x = forceLightX;
            }

            // Unlit sprites get mid-gray 0.5, and alpha goes into the vertex color.
            Color light = isLighted ? SWorld.Inst.GetLightColor(lightPos) : new Color(0.5f, 0.5f, 0.5f);
            m_colors[i] = new Color(light.r, light.g, light.b, alpha);
        }
        return this;
    }

    /// <summary>
    /// Only colors and UVs are pushed; vertices and triangles stay as Init set them.
    /// </summary>
    public void Update()
    {
        m_mesh.colors = m_colors;
        m_mesh.uv = m_uvs;
    }
}
