/*
 * Batches 2D shapes into one dynamic mesh per material: each Draw call appends vertices, lit
 * vertex colors and triangle indices at the cursors m_iVertex and m_iTri, growing the arrays as
 * needed, and Update uploads the batch to the Mesh and rewinds the cursors. Init must run once
 * first, and draws made after Update start a new batch. UVs come from world position, so textures
 * continue across neighbouring shapes.
 */
using UnityEngine;
using System;

public class CMeshPoly : CMesh<CMeshPoly>
{
    static Vector2[] m_vertCoords2 = new Vector2[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right, Vector2.one * 0.5f };

    /// <summary>
    /// These are parallel arrays, always resized together so one index is valid in all three; their
    /// length is the capacity, while m_iVertex counts the slots in use.
    /// </summary>
    Vector3[] m_vertices = new Vector3[0];
    Color32[] m_colors = new Color32[0];
    Vector2[] m_uvs = new Vector2[0];
    int[] m_triangles = new int[0];
    int m_iVertex = 0;
    int m_iTri = 0;
    int2 m_textureSize = int2.zero;
    Material m_material;
    Mesh m_mesh;
    MeshFilter m_meshFilter;
    MeshRenderer m_meshRenderer;

    public Material GetMat() { return m_material; }

    public void Init(Transform parent, CLayer layer, Material material)
    {
        base.Init(parent, layer);
        m_material = material;
        m_meshRenderer = m_go.AddComponent<MeshRenderer>();
        m_meshRenderer.sharedMaterial = material;
        m_meshRenderer.receiveShadows = false;
        m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        m_meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        m_meshFilter = m_go.AddComponent<MeshFilter>();
        m_mesh = new Mesh();
        m_meshFilter.sharedMesh = m_mesh;
        m_mesh.MarkDynamic();

        if (material.mainTexture != null)
        {
            m_textureSize = new int2(material.mainTexture.width, material.mainTexture.height);
        }
        else
        {
            // Without a main texture, a size of one keeps the UV divisions finite.
            m_textureSize = int2.one;
        }
    }

    /// <summary>
    /// Appends a quad from the first four worldPos corners as triangles 0-1-2 and 2-3-0; its UVs
    /// are world position times 0.3, independent of the texture size.
    /// </summary>
    public void DrawTextureQuad(Vector2[] worldPos, Color color, bool lighting = true)
    {
        ResizeVerticesIFN(m_iVertex + 4, m_vertices.Length + 256);
        ResizeTrianglesIFN(m_iTri + 6, m_triangles.Length + 384);

        for (int v = 0; v < 4; v++)
        {
            m_vertices[m_iVertex + v].x = worldPos[v].x;
            m_vertices[m_iVertex + v].y = worldPos[v].y;
            m_uvs[m_iVertex + v].x = 0.3f * worldPos[v].x;
            m_uvs[m_iVertex + v].y = 0.3f * worldPos[v].y;
            Color light = lighting ? SWorld.Inst.GetLightColor(m_vertices[m_iVertex + v]) : new Color(0.5f, 0.5f, 0.5f);
            // Alpha rises toward 1 as the light darkens. Gray 0.5 light sums to 1.5, so t is 0 and
            // color.a is kept; 0.25 per channel gives t 0.5, halfway to 1; brighter light gives a
            // negative t, which Lerp clamps to 0.
            m_colors[m_iVertex + v] = (Color32)new Color(
                 color.r * light.r,
                 color.g * light.g,
                 color.b * light.b,
                 Mathf.Lerp(color.a, 1, 1f - (light.r + light.g + light.b) / (3 * 0.5f)));
        }

        for (int t = 0; t < 3; t++)
        {
            m_triangles[m_iTri + t] = m_iVertex + t;
            m_triangles[m_iTri + t + 3] = m_iVertex + (t + 2) % 4;
        }

        m_iVertex += 4;
        m_iTri += 6;
    }

    /// <summary>
    /// Appends one surface piece in the unit cell centered on pos: a fan from corner vertex 0
    /// across surface points 1 to 5, plus a 0.15-wide outline band on vertices 6 to 13. Types 0, 1
    /// and 2 use 14, 15 and 16 vertices and 15, 16 and 17 triangles, and rot turns the piece in
    /// quarter turns.
    /// </summary>
    public void DrawSurfaceParts(Vector2 pos, int type, int rot, bool isBg, bool flatA = false, bool flatB = false)
    {
        int nbTri = 15 + type;
        int nbVertices = 14 + type;
        ResizeVerticesIFN(m_iVertex + nbVertices, m_vertices.Length + 64 * nbVertices);
        ResizeTrianglesIFN(m_iTri + nbTri * 3, m_triangles.Length + 64 * nbTri * 3);
        bool drawNoiseA = flatA && !isBg;
        bool drawNoiseB = flatB && !isBg;
        // The value depends only on pos and rot, so a cell gets the same jitter each time it is
        // redrawn.
        float rnd = G.m_randomList[(int)(pos.x + 313f * pos.y + 143 * rot) % 1024];
        m_vertices[m_iVertex] = new Vector3(-0.5f, -0.5f);
        if (type == 0)
        {
            m_vertices[m_iVertex + 1] = new Vector3(-0.5f, flatA ? -0.15f : 0);
            // The remainder keeps the jitter smaller than 0.2; when drawNoiseA is set, the jitter
            // is dropped and the point stays at -0.15.
            m_vertices[m_iVertex + 2] = new Vector3(-0.25f, -0.15f + (drawNoiseA ? 0 : rnd * 30 % 0.2f));
            m_vertices[m_iVertex + 3] = new Vector3(-0.075f, -0.075f);
            m_vertices[m_iVertex + 4] = new Vector3(-0.15f + (drawNoiseB ? 0 : rnd * 33 % 0.2f), -0.25f);
            m_vertices[m_iVertex + 5] = new Vector3(flatB ? -0.15f : 0, -0.5f);
            m_vertices[m_iVertex + 6] = m_vertices[m_iVertex + 1] + new Vector3(0, 0.15f);
            m_vertices[m_iVertex + 13] = m_vertices[m_iVertex + 5] + new Vector3(0.15f, 0);
        }
        else if (type == 1)
        {
            m_vertices[m_iVertex + 1] = new Vector3(-0.5f, flatA ? -0.15f : 0);
            m_vertices[m_iVertex + 2] = new Vector3(-0.25f, -0.15f + (drawNoiseA ? 0 : rnd * 30 % 0.2f));
            m_vertices[m_iVertex + 3] = new Vector3(0, -0.15f + (drawNoiseA && drawNoiseB ? 0 : rnd * 31 % 0.25f));
            m_vertices[m_iVertex + 4] = new Vector3(0.25f, -0.15f + (drawNoiseB ? 0 : rnd * 32 % 0.2f));
            m_vertices[m_iVertex + 5] = new Vector3(0.5f, flatB ? -0.15f : 0);
            m_vertices[m_iVertex + 6] = m_vertices[m_iVertex + 1] + new Vector3(0, 0.15f);
            m_vertices[m_iVertex + 13] = m_vertices[m_iVertex + 5] + new Vector3(0, 0.15f);
            m_vertices[m_iVertex + 14] = new Vector2(0.5f, -0.5f);
        }
        else
        {
            m_vertices[m_iVertex + 1] = new Vector3(flatB ? -0.15f : 0, 0.5f);
            m_vertices[m_iVertex + 2] = new Vector3(rnd * 33 % 0.15f + (drawNoiseB ? -0.15f : 0), 0.3f);
            m_vertices[m_iVertex + 3] = new Vector3(0.1f + rnd * 31 % 0.15f, 0.1f + rnd * 32 % 0.15f);
            m_vertices[m_iVertex + 4] = new Vector3(0.3f, rnd * 30 % 0.15f + (drawNoiseA ? -0.15f : 0));
            m_vertices[m_iVertex + 5] = new Vector3(0.5f, flatA ? -0.15f : 0);
            m_vertices[m_iVertex + 6] = m_vertices[m_iVertex + 1] + new Vector3(0.15f, 0);
            m_vertices[m_iVertex + 13] = m_vertices[m_iVertex + 5] + new Vector3(0, 0.15f);
            m_vertices[m_iVertex + 14] = new Vector3(0.5f, -0.5f);
            m_vertices[m_iVertex + 15] = new Vector3(-0.5f, 0.5f);
        }

        // compute angles
        for (int t = 0; t < 4; t++)
        {
            Vector2 diff = m_vertices[m_iVertex + 2 + t] - m_vertices[m_iVertex + 1 + t];
            tmpAngles[t] = Mathf.Atan2(diff.y, diff.x);
        }
        // compute rotation
        for (int t = 0; t < 3; t++)
        {
            // tmpAngles holds the direction of segment t, running from point 1+t to point 2+t. The
            // outline at inner point 2+t sits 0.15 away along that direction plus a quarter turn.
            // It is split into two points, blended 75/25 and 25/75, when d exceeds pi; otherwise
            // it is one shared point at the mean direction. Example: two level segments give d
            // exactly pi, so 7+2t and 8+2t both sit 0.15 above the point.
            float d = Mathf.Abs(tmpAngles[t] + Mathf.PI - tmpAngles[t + 1]);
            if (d > Mathf.PI)
            {
                float a = tmpAngles[t] * 0.75f + tmpAngles[t + 1] * 0.25f + Mathf.PI / 2;
                float a2 = tmpAngles[t] * 0.25f + tmpAngles[t + 1] * 0.75f + Mathf.PI / 2;
                m_vertices[m_iVertex + 7 + t * 2] = m_vertices[m_iVertex + 2 + t] + new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * 0.15f;
                m_vertices[m_iVertex + 8 + t * 2] = m_vertices[m_iVertex + 2 + t] + new Vector3(Mathf.Cos(a2), Mathf.Sin(a2)) * 0.15f;
            }
            else
            {
                float a = (tmpAngles[t] + tmpAngles[t + 1]) * 0.5f + Mathf.PI / 2;
                m_vertices[m_iVertex + 7 + t * 2] = m_vertices[m_iVertex + 8 + t * 2] = m_vertices[m_iVertex + 2 + t] + new Vector3(Mathf.Cos(a), Mathf.Sin(a)) * 0.15f;
            }
        }

        // move, rotate, put texture and light color
        for (int v = 0; v < nbVertices; v++)
        {
            Vector3 p = m_vertices[m_iVertex + v];
            // Applies quarter turns counterclockwise about pos: rot 1 maps (x, y) to (-y, x), rot
            // 2 to (-x, -y) and rot 3 to (y, -x). For example, corner (-0.5, -0.5) with rot 1
            // lands at pos + (0.5, -0.5).
            m_vertices[m_iVertex + v].x = pos.x + (rot % 2 == 0 ? p.x : p.y) * (rot == 1 || rot == 2 ? -1 : 1);
            m_vertices[m_iVertex + v].y = pos.y + (rot % 2 == 0 ? p.y : p.x) * (rot > 1 ? -1 : 1);
            // A world unit spans G.m_textureResolution texels; with 64 and a 256-texel-wide
            // texture, x = 2 gives u = 0.5.
            m_uvs[m_iVertex + v].x = m_vertices[m_iVertex + v].x * G.m_textureResolution / m_textureSize.x;
            m_uvs[m_iVertex + v].y = m_vertices[m_iVertex + v].y * G.m_textureResolution / m_textureSize.y;
            if (v < 6 || v > 13)
            {
                m_colors[m_iVertex + v] = SWorld.Inst.GetLightColor32(m_vertices[m_iVertex + v]);
            }
            else
            {
                // Outline vertex v copies the light of surface point (v-5)/2+1 and darkens it: 6
                // uses point 1, 7 and 8 use point 2, up to 13 using point 5. This needs vertices 1
                // to 5 to have been lit earlier in this same loop.
                Color32 outlineLight = m_colors[m_iVertex + (v - 5) / 2 + 1];
                float shade = isBg ? 0.65f : 0.75f;
                m_colors[m_iVertex + v] = new Color32((byte)(outlineLight.r * shade), (byte)(outlineLight.g * shade), (byte)(outlineLight.b * shade), outlineLight.a);
            }
        }

        // build triangles
        for (int t = 0; t < 4; t++)
        {
            // Indices 0 to 11 fan from vertex 0 over each surface segment; indices 12 to 35 join
            // segment t to its outline pair 6+2t and 7+2t.
            m_triangles[m_iTri + t * 3] = m_iVertex;
            m_triangles[m_iTri + t * 3 + 1] = m_iVertex + 1 + t;
            m_triangles[m_iTri + t * 3 + 2] = m_iVertex + 2 + t;

            m_triangles[m_iTri + 12 + t * 6] = m_iVertex + 1 + t;
            m_triangles[m_iTri + 12 + t * 6 + 1] = m_iVertex + 6 + 2 * t;
            m_triangles[m_iTri + 12 + t * 6 + 2] = m_iVertex + 7 + 2 * t;
            m_triangles[m_iTri + 12 + t * 6 + 3] = m_iVertex + 1 + t;
            m_triangles[m_iTri + 12 + t * 6 + 4] = m_iVertex + 7 + 2 * t;
            m_triangles[m_iTri + 12 + t * 6 + 5] = m_iVertex + 2 + t;
        }

        for (int t = 0; t < 3; t++)
        {
            // Indices 36 to 44 fill each inner join between 7+2t and 8+2t; when the two share one
            // point, the triangle is degenerate and draws nothing.
            m_triangles[m_iTri + 36 + t * 3] = m_iVertex + 2 + t;
            m_triangles[m_iTri + 36 + t * 3 + 1] = m_iVertex + 7 + 2 * t;
            m_triangles[m_iTri + 36 + t * 3 + 2] = m_iVertex + 8 + 2 * t;
        }

        if (type == 1 || type == 2)
        {
            // Types 1 and 2 close the cell to corner vertex 14; type 2 also adds corner vertex 15
            // before point 1.
            m_triangles[m_iTri + 45] = m_iVertex;
            m_triangles[m_iTri + 45 + 1] = m_iVertex + 5;
            m_triangles[m_iTri + 45 + 2] = m_iVertex + 14;
        }

        if (type == 2)
        {
            m_triangles[m_iTri + 48] = m_iVertex;
            m_triangles[m_iTri + 48 + 1] = m_iVertex + 15;
            m_triangles[m_iTri + 48 + 2] = m_iVertex + 1;
        }

        m_iVertex += nbVertices;
        m_iTri += nbTri * 3;
    }

    /// <summary>
    /// Appends a rectangle at worldPos spanning worldSize as four triangles fanned around a center
    /// vertex, so light is sampled at the center as well as at the corners; when full, capacity
    /// grows by 64 rectangles.
    /// </summary>
    public void DrawTextureRepeated(Vector2 worldPos, Vector2 worldSize, bool alt)
    {
        ResizeVerticesIFN(m_iVertex + 5, m_vertices.Length + 320);
        ResizeTrianglesIFN(m_iTri + 12, m_triangles.Length + 768);

        for (int v = 0; v < 5; v++)
        {
            m_vertices[m_iVertex + v].x = worldPos.x + m_vertCoords2[v].x * worldSize.x;
            m_vertices[m_iVertex + v].y = worldPos.y + m_vertCoords2[v].y * worldSize.y;
            m_uvs[m_iVertex + v].x = (worldPos.x + m_vertCoords2[v].x * worldSize.x) * G.m_textureResolution / m_textureSize.x;
            m_uvs[m_iVertex + v].y = (worldPos.y + m_vertCoords2[v].y * worldSize.y) * G.m_textureResolution / m_textureSize.y;
            m_colors[m_iVertex + v] = SWorld.Inst.GetLightColor32(m_vertices[m_iVertex + v]);
        }

        for (int t = 0; t < 4; t++)
        {
            m_triangles[m_iTri + t * 3] = m_iVertex + t;
            m_triangles[m_iTri + t * 3 + 1] = m_iVertex + (t + 1) % 4;
            m_triangles[m_iTri + t * 3 + 2] = m_iVertex + 4;
        }

        m_iVertex += 5;
        m_iTri += 12;
    }

    /// <summary>
    /// The whole arrays are uploaded, including slots past m_iVertex and m_iTri. Tail indices are
    /// zero from the previous reset or from Array.Resize, so they form triangles from vertex 0 to
    /// itself that draw nothing.
    /// </summary>
    public void Update()
    {
        ResizeVerticesIfTooMany();
        // Clearing first stops the old triangles from indexing past a shrunken vertex array.
        m_mesh.Clear();
        m_mesh.vertices = m_vertices;
        m_mesh.colors32 = m_colors;
        m_mesh.uv = m_uvs;
        m_mesh.triangles = m_triangles;

        // Reset but don't clear. It improves performance
        for (int i = 0; i < m_triangles.Length; i++) { m_triangles[i] = 0; }
        m_iVertex = 0;
        m_iTri = 0;
    }


    Color32 ColorToColor32(Color c)
    {
        return new Color32(
            (byte)Mathf.Clamp(c.r * 256, 0, 255),
            (byte)Mathf.Clamp(c.g * 256, 0, 255),
            (byte)Mathf.Clamp(c.b * 256, 0, 255),
            (byte)Mathf.Clamp(c.a * 256, 0, 255));
    }

    float[] tmpAngles = new float[5];

    void ResizeVerticesIFN(int nMin, int nResized)
    {
        if (m_vertices.Length < nMin)
        {
            Array.Resize(ref m_vertices, nResized);
            Array.Resize(ref m_colors, nResized);
            Array.Resize(ref m_uvs, nResized);
        }
    }

    void ResizeTrianglesIFN(int nMin, int nResized)
    {
        if (m_triangles.Length < nMin)
        {
            Array.Resize(ref m_triangles, nResized);
        }
    }

    /// <summary>
    /// Shrinks the arrays when more than 2048 vertex slots or 6144 index slots are spare, trimming
    /// to the used count plus 128 and 384. For example, 5000 vertex slots with 200 used become 328.
    /// </summary>
    void ResizeVerticesIfTooMany()
    {
        if (m_vertices.Length > m_iVertex + 2048 || m_triangles.Length > m_iTri + 6144)
        {
            Array.Resize(ref m_vertices, m_iVertex + 128);
            Array.Resize(ref m_colors, m_iVertex + 128);
            Array.Resize(ref m_uvs, m_iVertex + 128);
            Array.Resize(ref m_triangles, m_iTri + 384);
        }
    }
}
